/*
 * Drives the building shop and the mystery box in a started game, each body in its own process
 * with a fresh engine. Views are found through the navigation controller's registered names. Shop
 * items are matched by the id bound under their context path, and messages are read from the
 * data-binding context. ShopBody takes one building through a gold purchase, a refused buy, a
 * video reward, the timed gift box and a full grid. MysteryBody spins a gift box twice and places
 * the result.
 */
using System;
using System.Linq;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI;
using BrataRen.CityMerge.UI.Views;
using BrataRen.CityMerge.WorldArea;
using Entitas;
using UnityEngine;
using Xunit;
using static CityMerge.Tests.Play;

namespace CityMerge.Tests
{
    /// <summary>The shop and the mystery box, opened and played through their buttons in the started program.</summary>
    [Collection("engine")]
    public class ShopJobTests
    {
        static ShopPanelView Shop { get { return Navigation.GetRegisteredView<ShopPanelView>("shop_panel_view"); } }

        static ShopItemController[] Items() { return Shop.shopItemRoot.GetComponentsInChildren<ShopItemController>(); }

        static string Id(ShopItemController item) { return Context.GetValue<string>(item.ContextPath + ".id"); }

        /// <summary>
        /// Looks only at the items the open tab shows; Single fails when the id is absent or
        /// repeated.
        /// </summary>
        static ShopItemController Item(string id) { return Items().Single(i => Id(i) == id); }

        static InfoPanelView Info { get { return Navigation.GetRegisteredView<InfoPanelView>(AppViews.INFO_PANEL); } }

        static double Gold { get { return Play.Data.GetPlayerSoftCurrency(WorldType.First); } }

        [Fact]
        public void ShopListsEachTypeSellsForGoldGivesAVideoBuildingAndAGiftBoxEveryTwoHours()
        {
            Process.RunFresh(typeof(ShopJobTests), nameof(ShopBody));
        }

        static void ShopBody()
        {
            Play.Start();
            // Eleven seconds bring exactly one crate; opening it leaves a single building, whose
            // id is used for every buy below.
            Play.Run(11f);
            Play.Tap(Crates().Single());
            string owned = Play.Grid().Cells.Select(c => Play.Grid().GetEntity(c.coordinate)).Single(e => e != null).building.id;

            Play.Click(Navigation.shopButton);
            Assert.True(Shop.gameObject.activeSelf);
            var tabs = new[] { (Shop.servicesTabButton, BuildingType.Service), (Shop.commercialTabButton, BuildingType.Commercial), (Shop.residentialTabButton, BuildingType.Residential) };
            foreach (var (tab, type) in tabs)
            {
                tab.onValueChanged.Invoke(true);
                Play.Run(0.1f);
                // Each tab must list the first town's buildings of its type, in the data file's
                // order.
                Assert.Equal(Play.Data.GetSingleData<BuildingData>("Data/Buildings/building_data").buildingData
                    .Where(b => b.worldType == WorldType.First && b.buildingType == type).Select(b => b.id), Items().Select(Id));
            }

            double price = Play.Data.GetPurchaseCostOfBuildingId(owned);
            // Adding price + 1 leaves at least 1 gold after the buy. The upper bound of price also
            // needs the starting gold below the price: with price 50 and a start of 0, 51 is added
            // and 1 remains.
            Play.Data.AddSoftCurrency(price + 1, WorldType.First);
            Play.Click(Item(owned).buyButton);
            var bought = Crates().Single();
            Assert.True(bought.crate.wasPurchased);
            Assert.Equal(owned, bought.crate.buildingData.id);
            Assert.InRange(Gold, 1, price);

            double gold = Gold;
            Play.Click(Item(owned).buyButton);
            // The second buy is refused: the info panel shows the message, no crate is added and
            // gold has not gone down.
            Assert.Equal("NOT ENOUGH GOLD!", Context.GetValue<string>("info.text"));
            Assert.True(Info.gameObject.activeSelf);
            Assert.Single(Crates());
            Assert.True(Gold >= gold);
            Play.Click(Info.closeButton);

            Play.Click(Item(owned).rewardedButton);
            // The video reward places a crate with the movie spawn id holding the same building
            // and closes the shop.
            var free = Crates().Single(c => c.crate.crateId == DataProvider.MOVIE_BOX_SPAWN_ID);
            Assert.Equal(owned, free.crate.buildingData.id);
            Assert.Equal("onMovie", Context.GetValue<string>("info.icon"));
            Assert.False(Shop.gameObject.activeSelf);
            Assert.True(Gold >= gold);
            Play.Click(Info.closeButton);

            Play.Click(Navigation.shopButton);
            Play.Click(Shop.mysteryBoxButton);
            Assert.Single(Crates(), c => c.crate.crateId == DataProvider.GIFT_BOX_SHOP_ID);
            Assert.Equal("onGift", Context.GetValue<string>("info.icon"));
            Play.Click(Info.closeButton);
            // Claiming the gift box hides its button and starts a two-hour wait, seen as a 01:59
            // countdown and a stored time 119 to 120 minutes ahead.
            Assert.False(Shop.mysteryBoxButton.gameObject.activeSelf);
            Assert.StartsWith("01:59:", Context.GetValue<string>("shop.giftBox.time"));
            Assert.InRange(Play.Data.GetPlayerMysteryBoxTime(WorldType.First), DateTime.UtcNow.AddMinutes(119), DateTime.UtcNow.AddMinutes(120));
            Play.Click(Shop.mysteryBoxButton);
            // A click on the hidden button must not add a second gift box.
            Assert.Single(Crates(), c => c.crate.crateId == DataProvider.GIFT_BOX_SHOP_ID);

            Play.Click(Shop.closeButton);
            // A minute of crate drops with the shop closed fills the land, so even with 1,000 more
            // gold the buy fails for lack of land.
            Play.Run(60f);
            Play.Data.AddSoftCurrency(1000, WorldType.First);
            gold = Gold;
            Play.Click(Navigation.shopButton);
            Play.Click(Item(owned).buyButton);
            Assert.Equal("NOT ENOUGH LAND!", Context.GetValue<string>("info.text"));
            Assert.True(Gold >= gold);
            Assert.Empty(EngineDriver.Exceptions);
        }

        [Fact]
        public void MysteryBoxSpinsGivesABuildingAndRespinsForAVideo()
        {
            Process.RunFresh(typeof(ShopJobTests), nameof(MysteryBody));
        }

        static void MysteryBody()
        {
            Play.Start();
            Play.Click(Navigation.shopButton);
            Play.Click(Shop.mysteryBoxButton);
            Play.Click(Info.closeButton);
            var box = Crates().Single();
            var cell = box.grid.gridPosition;
            var panel = Navigation.GetRegisteredView<MysteryBoxPanelView>("mystery_panel");

            Play.Tap(box);
            Assert.True(panel.gameObject.activeSelf);
            // While spinning, the name reads "Spinning..." and the close button stays hidden until
            // the spin ends within 1.5 seconds.
            Assert.Equal("Spinning...", Context.GetValue<string>("mystery.name"));
            Assert.False(panel.closeButton.gameObject.activeSelf);
            Play.Run(1.5f);
            Assert.True(panel.closeButton.gameObject.activeSelf);
            Assert.Equal("GIFT BOX", Context.GetValue<string>("mystery.title"));
            string first = Context.GetValue<string>("mystery.name");

            // The rewarded button spins again, and with Play.Start's seeded generator the new name
            // must differ from the first.
            Play.Click(panel.rewardedButton);
            Assert.Equal("Spinning...", Context.GetValue<string>("mystery.name"));
            Play.Run(1f);
            string second = Context.GetValue<string>("mystery.name");
            Assert.NotEqual(first, second);

            Play.Click(panel.closeButton);
            Assert.False(panel.gameObject.activeSelf);
            var building = Play.Grid().GetEntity(cell);
            // Closing the panel leaves a plain, unlocked building on the box's cell, whose display
            // name is the last spin's result.
            Assert.False(building.hasCrate || building.hasMysteryBox);
            Assert.Equal(second, Play.Data.GetBuildingById(building.building.id).displayName);
            Assert.True(Play.Data.IsBuildingUnlocked(building.building.id));
            Assert.Empty(EngineDriver.Exceptions);
        }
    }
}
