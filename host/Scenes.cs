/*
 * The two scenes of the game, built as the engine would load them from the project: scene 0 is
 * the splash with the Loader, scene 1 the main scene's root objects. Root objects are made in
 * scene order: the cameras, Main (its Awake boots the services that the views' OnEnable uses), then
 * the navigation controller, then the views, which register with it and hide themselves in Awake.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using BrataRen.CityMerge;
using BrataRen.CityMerge.UI;
using BrataRen.CityMerge.UI.Views;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.UI;

namespace CityMerge.Host
{
    public static class Scenes
    {
        public const float FrameDelta = 1f / 30f;

        public static void Register()
        {
            EngineDriver.RegisterScene(0, BuildSplash);
            EngineDriver.RegisterScene(1, BuildMain);
        }

        static void BuildSplash()
        {
            new GameObject("Loader").AddComponent<Loader>();
        }

        static void BuildMain()
        {
            AddCamera("Main Camera", "MainCamera");
            AddCamera("Drag Camera", "DragCamera");
            AddCamera("UI Camera", "UICamera");
            new GameObject("Main").AddComponent<Main>();

            var navigation = new GameObject("Canvas");
            navigation.AddComponent<MergeCityNavigationController>();
            navigation.AddComponent<UIEventSystem>();
            navigation.AddComponent<EventSystem>();

            AddView<BottomPanelView>("bottom_panel_view", v => v.alwaysShow = true);
            AddView<AccumulatedCurrencyPanelView>("accumulated_currency_panel");
            AddView<AchievementPanelView>("achievement_panel", v => AddList(v.achievementListComponentBinding, "achievements.items", v.achievementItemRoot, ListItem<AchievementItemController>()));
            AddView<CurrShopRedirectPanelView>("currency_redirect_shop_view");
            AddView<CurrencyShopPanelView>("currency_shop_view", v => AddList(v.gameObject.AddComponent<ListComponentBinding>(), "store.items", v.shopItemRoot, ListItem<ShopItemController>()));
            AddView<DiamondPanelView>("diamond_panel");
            AddView<DoubleGoldProductionPanelView>("double_gold_production_panel");
            AddView<DoubledPanelView>("doubled_panel");
            AddView<DropIncreaseShopView>("drop_increase_shop_panel");
            AddView<ErrorPanelView>(AppViews.ERROR_PANEL);
            AddView<FasterCratesPanelView>(AppViews.FASTER_CRATES_POPUP);
            AddView<InfoPanelView>(AppViews.INFO_PANEL);
            AddView<UIView>(AppViews.LOADING_PANEL);
            AddView<MysteryBoxPanelView>("mystery_panel");
            AddView<NewBuildingPanelView>(AppViews.NEW_BUILDING_PANEL);
            AddView<RateUsPanelView>(AppViews.RATE_US);
            AddView<RemoveAdsPanelView>("remove_ads_popup");
            AddView<SettingsView>("settings_panel");
            AddView<ShopPanelView>("shop_panel_view", v => AddList(v.shopListComponentBinding, "shop.items", v.shopItemRoot, ListItem<ShopItemController>()));
            AddView<ShopPanelView>("shop_panel_view_Second", v => AddList(v.shopListComponentBinding, "shop.items", v.shopItemRoot, ListItem<ShopItemController>()));
            AddView<UIView>("transitions_panel");

            foreach (var tag in new[] { "ExperienceBarPivot", "XpIcon", "CurrencyIcon", "bonus" })
            {
                new GameObject(tag).tag = tag;
            }
        }

        static Camera AddCamera(string name, string tag)
        {
            var gameObject = new GameObject(name);
            gameObject.tag = tag;
            gameObject.transform.position = new Vector3(0, 0, -10);
            return gameObject.AddComponent<Camera>();
        }

        /// <summary>A view is made inactive, wired, then activated, so its Awake sees the wiring.</summary>
        static T AddView<T>(string viewId, Action<T> wire = null) where T : UIView
        {
            var gameObject = new GameObject(viewId);
            gameObject.SetActive(false);
            var view = gameObject.AddComponent<T>();
            wire?.Invoke(view);
            gameObject.SetActive(true);
            return view;
        }

        static void AddList(ListComponentBinding list, string listPath, GameObject itemRoot, GameObject itemPrefab)
        {
            list.listPath = listPath;
            list.itemRoot = itemRoot.transform;
            list.itemPrefab = itemPrefab;
        }

        /// <summary>The item prefab of a list: an inactive object outside the scene's active tree.</summary>
        static GameObject ListItem<T>() where T : ListItemComponentBinding
        {
            var prefab = new GameObject(typeof(T).Name);
            prefab.SetActive(false);
            prefab.AddComponent<T>();
            return prefab;
        }
    }
}
