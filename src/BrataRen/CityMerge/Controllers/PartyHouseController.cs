/*
 * The party houses of the second town (every building there has a PartyHouse component). The
 * party is on while the town holds a max-level building (PlayerData.HasMaxLevelBuilding) or until
 * PlayerData.PartyEndTime; while it is on, each building has fun (its gold doubles in
 * SoftCurrencyGenFactory) and shows bright party notes, else faint ones. The state is laid on the
 * buildings at Initialize, after each merge and crate opening of the town, after a better-crates
 * purchase has upgraded the buildings, and when the party's end time passes.
 */
using System;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;
using UnityEngine;

namespace BrataRen.CityMerge.Controllers
{
    public class PartyHouseController
    {
        private readonly World _world;
        private DataProvider dataProvider;

        public PartyHouseController(World world)
        {
            _world = world;
        }

        public void Initialize()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            _world.GameController.BuildingMergeEvent += (dragged, collided) => UpdateParty();
            _world.CrateOpenerController.CrateOpenEvent += building => UpdateParty();
            UpdateParty();

            var partyLeft = new DateTime(PlayerData.PartyEndTime).Subtract(DateTime.Now).TotalSeconds;
            if (partyLeft > 0)
                LeanTween.delayedCall((float)partyLeft, UpdateParty);
        }

        public void OnBetterCratesPurchased(BetterCrateType type)
        {
            UpdateParty();
        }

        PlayerData PlayerData
        {
            get { return dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData"); }
        }

        void UpdateParty()
        {
            bool party = PlayerData.HasMaxLevelBuilding(_world.Type) || DateTime.Now.Ticks < PlayerData.PartyEndTime;
            foreach (var entity in _world.GetAllBuildingEntities())
            {
                if (entity.hasCrate || !entity.hasPartyHouse || !entity.hasView)
                    continue;
                bool notesShown = entity.view.view.GetComponentInChildren<ParticleSystem>() != null;
                if (entity.partyHouse.HavingFun == party && notesShown)
                    continue;
                if (entity.partyHouse.HavingFun && !party)
                    entity.view.RemovePartyHouse();
                entity.partyHouse.HavingFun = party;
                entity.view.SetPartyHouse(party);
            }
        }
    }
}
