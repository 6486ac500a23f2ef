/*
 * Boots the main game scene. Awake creates the data context, services and DataProvider. Start then
 * builds two worlds, their per-world controllers, the UI panels, audio, ads and event wiring, and
 * each step depends on objects made by an earlier one. All worlds and controllers go into one
 * Entitas Systems collection, which Start initializes once and Update executes every frame. Saved
 * buildings are rebuilt only when a stored flag is set, and player data is written whenever the
 * app pauses or loses focus.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.IO;
using System;
using BrataRen.Framework.Services.Database;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Data;
using Entitas;
using Application = UnityEngine.Application;
using BrataRen.Framework.Services;
using BrataRen.CityMerge.WorldArea;
using Game.Scripts.Data;
using Game.Scripts.Controllers;
using BrataRen.Framework.UI;
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.UI;
using BrataRen.CityMerge.Tutorial;
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Trackers;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.CityMerge.FPS;
using BrataRen.Framework.Logger;
using Game.Scripts.Controllers.GAchievement;

namespace BrataRen.CityMerge
{
	public class Main : MonoBehaviour
	{
        /// <summary>
        /// Static so that GetGridController can reach it. Index i holds the world of type
        /// (WorldType)i, so the rest of the class indexes it by (int)WorldType.
        /// </summary>
        private static World[] _worlds = null;

        private WorldManager worldManager;
        static public bool isSRDebuggerInited = false;

        CameraSizeController cameraSizeController;
        ShakeController shakeController;
        AudioController audioController;
        CurrencyShopPanelHelper currencyShopPanelHelper;

        public VersionManager version = new VersionManager();

        DataProvider dataProvider;
        GameDataContext gameDataContext;
        FramePerSecond fps;
        WorldChangeController _worldChangeController;

        UINavigationController uiNavigationController;
        ShopPanelController shopPanelController;
        ShopItemController shopItemController;
        NewBuildingPanelController newBuildingPanelController;
        InfoPanelController infoPanelController;
        DiamondPanelController _diamondPanelController;
        AccumulatedCurrencyPanelController accumulatedCurrencyPanelController;
        DoubledPanelController doubledPanelController;
        DoubleGoldProductionPanelController doubleGoldProductionPanelController;
        ErrorPanelController errorPanelController;
        RateUsPanelController _rateUsPanelController;
        SettingsPanelController settingsPanelController;
        BottomPanelController bottomPanelController;
        MysteryBoxPanelController mysteryBoxPanelController;
        DropIncreaseShopController dropIncreaseShopController;
        CurrencyShopPanelController storeCurrencyPanelController;
        AchievementPanelController _achievementPanelController;
        CurrShopRedirectPanelController currShopRedirectController;
        TutorialScriptLibrary tutorialScriptLibrary;
        FasterCratesPanelController _fasterCratesPanelController;

        IAdProvider adService;

        StackableService stackableService;

        Systems coreGameSystem;

        AchievementManager _achievementManager;

        FasterCratesController _fasterCratesController;

        RemoveAdsPanelController _removeAdsPanelController;

		/// <summary>
		/// Runs before Start, so the context, services and DataProvider exist before any world is
		/// built. ListenUpdateEvent is called only after the context is registered and refreshed.
		/// </summary>
		void Awake() {
            Input.multiTouchEnabled = false;
            CreateDataContext();
            CityMergeServices.Initialize ();
            gameDataContext.ListenUpdateEvent ();

            // Cached here and used by Start, LoadCity, Update and both save handlers.
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
        }
        
        void Start()
        {
            // A new array is made on every Start, replacing any array already held in the static
            // field.
            _worlds = new World[2];

            Pools.sharedInstance.SetAllPools();

            // TrackerPayload.Init gets the array while both entries are still null, and InitWorlds
            // fills them later.
            InitTrackers();

            // Must be found before InitWorlds and InitControllers, which pass it to the worlds and
            // the tutorial.
            uiNavigationController = FindObjectOfType<UINavigationController>();

            fps = new FramePerSecond();
            worldManager = new WorldManager();
            cameraSizeController = new CameraSizeController();
            
            // Add controllers or createSystems here&
            coreGameSystem = new Systems()
                .Add(worldManager)
                .Add(cameraSizeController);

            // Worlds need worldManager, cameraSizeController and coreGameSystem to exist first,
            // and InitControllers reads each world's Type and GridController. Everything joins
            // coreGameSystem in this order, and Entitas runs Initialize and Execute in add order.
            InitWorlds();
            InitControllers();

            // Runs once, after every world and controller from the two calls above has been added.
            coreGameSystem.Initialize();

            // Must follow InitControllers, because it reads the active world's spawn controllers,
            // _fasterCratesController and tutorialScriptLibrary.
            InitUI();
            InitAudio();

            var dataStore = ServiceLocator.Instance.GetService<IDataStore>();

            // When 'Stepfff' is stored as true, three more flags are forced on and LoadCity
            // rebuilds the saved buildings. Otherwise both grids start empty.
            if (dataStore.GetBool("Stepfff", false))
            {
                dataStore.SetBool("OpenSecondCrate", true);
                dataStore.SetBool("Welcome", true);
                dataStore.SetBool("TapUICrate", true);
                LoadCity();
            }

            // Runs after any LoadCity call, so the empty-cell count includes restored buildings. A
            // world with zero empty cells sets its full flag in the data context.
            foreach (var world in _worlds)
            {
                world.BackgroundSpawnController.GiveAccumulatedResources();

                if (world.GridController.GetNumEmptyCells() == 0)
                {
                    if (world.Type == WorldType.Second)
                    {
                        gameDataContext.UpdateSunsetIsFull(true);
                    }
                    else if (world.Type == WorldType.First)
                    {
                        gameDataContext.UpdateGreenlandIsFull(true);
                    }
                }
            }


            // Guarded by its own flag, so this runs on one start only. If any of the three
            // purchases is owned at that point, ads are removed, and later starts skip the check.
            if (!dataStore.GetBool("HackRemoveAds", false))
            {
                dataStore.SetBool("HackRemoveAds", true);

                if (dataProvider.HasPurchasedTierTwoBetterCratesIncrease() || dataProvider.HasPurchasedDropIncrease()
                    || dataProvider.HasPurchasedMoreMystery()) {
                    dataProvider.EnableRemoveAds();
                }
            }

            // The banner waits for 'TapUICrate', which the restore branch above also sets.
            if (dataStore.GetBool("TapUICrate", false))
            {
                CityMergeServices.GetAdManager().ShowBanner();
            }
            
            // Interstitial and rewarded video are prepared on every start, whatever the flags say.
            CityMergeServices.GetAdManager().PrepareInterstitial();
            CityMergeServices.GetAdManager().PrepareRewardedVideo();

            // Needs panels from InitUI and the Second world's PartyHouseController from
            // InitControllers, so it must come after both.
            InitEvents();

            if (dataStore.GetBool("showSunsetButtonArrow", false))
            {
                gameDataContext.UpdateSunsetButtonAnimation(true);
            }

            RestoreLastPurchases();
        }

        private void RestoreLastPurchases()
        {
            var dataStore = ServiceLocator.Instance.GetService<IDataStore>();
            // The null check and the 'TapUICrate' flag both gate this, so purchases are restored
            // under the same condition as the banner.
            if (storeCurrencyPanelController != null && dataStore.GetBool("TapUICrate", false))
            {
                storeCurrencyPanelController.RestorePurchases();
            }
        }

        /// <summary>
        /// Gives each world its own spawn, merge, drag and background controllers, with one
        /// navigation controller shared by both. It then builds controllers that follow only the
        /// active world (special buildings, gold per minute, tutorial) and the global shake and
        /// achievement systems, adding each to coreGameSystem.
        /// </summary>
        void InitControllers()
        {
            MergeCityNavigationController mergeCityNavigationController = new MergeCityNavigationController();

            for (int i = 0; i < _worlds.Length; i++)
            {
                World world = _worlds[i];
                world.MergeHighlightController = new MergeHighlighterController(world);

                // A new instance is made and added on each pass, so each world's
                // CrateSpawnController gets its own. After the loop the field holds the last
                // world's instance, which InitUI and OnApplicationPause use.
                _fasterCratesController = new FasterCratesController(gameDataContext, dataProvider);
                coreGameSystem.Add(_fasterCratesController);

                // Spawn Controllers
                world.CrateSpawnController = new CrateSpawnController(world, gameDataContext, _fasterCratesController);
                world.SoftCurrGenController = new SoftCurrencyGenerationController(world, gameDataContext);
                // Merge Controllers
                world.GameController = new GameController(world, gameDataContext);
                world.CrateOpenerController = new CrateOpenerController(world, gameDataContext);

                // Navigation Controllers
                world.MergeCityNavigationController = mergeCityNavigationController;
                // Gets the whole array, which is complete because InitWorlds filled both entries
                // before this loop.
                world.BackgroundSpawnController = new BackgroundSpawnController(_worlds, world.Type, world.CrateSpawnController, gameDataContext);
                world.CapacityController = new GridCapacityController(world);

                // Drag Controllers
                world.DraggingController = new DraggingController(world);
                // Drag events from this world's DraggingController are passed to its
                // GameController.
                world.DraggingController.AddDragHandler(world.GameController);
                world.GiftBoxReplenishController = new GiftBoxReplenishController(gameDataContext, world.Type);

                // Only the Second world gets a PartyHouseController. It stays null on the other
                // world, which is why InitEvents checks it.
                if (world.Type == WorldType.Second)
                {
                    world.PartyHouseController = new PartyHouseController(world);
                }

                // Called after every controller property on the world has been set.
                world.RegisterControllers();
            }

            adService = CityMergeServices.GetAdManager();
            stackableService = CityMergeServices.GetStackableService();

            // World.ActiveWorld is read once, so the controllers below bind to whichever world is
            // active at startup.
            World activeWorld = _worlds[(int)World.ActiveWorld];
            SpecialBuildingController specialBuildingController = new SpecialBuildingController(activeWorld.CrateSpawnController);
            coreGameSystem.Add(specialBuildingController);

            activeWorld.GoldPerMinuteController = new GoldPerMinuteController(worldManager, gameDataContext);
            coreGameSystem.Add(activeWorld.GoldPerMinuteController);
            _diamondPanelController = DiamondPanelController.Create(uiNavigationController, gameDataContext);

            CrateSpawnController crateSpawnController = activeWorld.CrateSpawnController;
            // Gets the active world's crate spawner and grid, plus the shared navigation
            // controller. Panel references are set later in InitUI because the panels do not exist
            // yet.
            tutorialScriptLibrary = new TutorialScriptLibrary(crateSpawnController,
                activeWorld.GridController, uiNavigationController, mergeCityNavigationController, gameDataContext);
            coreGameSystem.Add(tutorialScriptLibrary);

            shakeController = new ShakeController(worldManager);
            coreGameSystem.Add(shakeController);

            // Receives both worlds, so achievements can span the First and Second worlds.
            _achievementManager = AchievementManager.CreateAchievementManager(_worlds);
            coreGameSystem.Add(_achievementManager);
        }

        /// <summary>
        /// Each world is created with the shared manager, context, navigation, camera controller
        /// and systems collection, then added to coreGameSystem before any of its controllers.
        /// </summary>
        void InitWorlds()
        {
            for (int i = 0; i < 2; i++)
            {
                WorldType type = (WorldType)i;
                _worlds[i] = new World(type, worldManager, gameDataContext, uiNavigationController, cameraSizeController, coreGameSystem);
                coreGameSystem.Add(_worlds[i]);
            }

            // Tells the data context which world is active at startup.
            gameDataContext.SetWorld(World.ActiveWorld);

        }

        void InitEvents()
        {
            // The active world's GoldPerMinuteController is created in InitControllers, and
            // _diamondPanelController.Ready subscribes to its per-minute currency changes.
            _worlds[(int)World.ActiveWorld].GoldPerMinuteController.CurrencyPerMinuteChangeHandler += _diamondPanelController.Ready;
            settingsPanelController.OnBetterCratesPurchaseHandler += currencyShopPanelHelper.OnBetterCratePurchased;
            _worldChangeController = new WorldChangeController(gameDataContext, cameraSizeController.MainCamera, cameraSizeController);

            foreach (World world in _worlds)
            {
                // Only the Second world passes this check, since it is the only one given a
                // PartyHouseController.
                if (world.PartyHouseController != null)
                {
                    world.PartyHouseController.Initialize();
                }
            }

            // Indexes the Second world directly; its PartyHouseController was created in
            // InitControllers and initialized by the loop above.
            storeCurrencyPanelController.OnBetterCratesPurchaseHandler += _worlds[(int)WorldType.Second].PartyHouseController.OnBetterCratesPurchased;
        }

        void InitAudio()
        {
            // Loads the same default player data entry that InitUI and LoadCity use.
            PlayerData playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
            // Music always starts here; the saved MusicEnabled and AudioEnabled settings are then
            // passed to the data context, which holds the on/off state.
            AudioController.Inst.PlayBackgroundMusic("backgroundMusic", true, 1.0f, 1.0f);

            gameDataContext.SetBGEnabled(playerData.MusicEnabled);
            gameDataContext.SetSFXEnabled(playerData.AudioEnabled);
        }

        /// <summary>
        /// Builds every panel controller, then seeds the data context from saved player data and
        /// store flags. Experience is set for both worlds, but soft currency only for the First
        /// world.
        /// </summary>
        void InitUI()
        {
            BackgroundSpawnController backgroundSpawnController = _worlds[(int)World.ActiveWorld].BackgroundSpawnController;

            shopPanelController = new ShopPanelController(gameDataContext, _worlds);

            shopItemController = new ShopItemController(shopPanelController);
            newBuildingPanelController = new NewBuildingPanelController(uiNavigationController);
            infoPanelController = InfoPanelController.Create(uiNavigationController, backgroundSpawnController);
            accumulatedCurrencyPanelController = new AccumulatedCurrencyPanelController(uiNavigationController, _worlds, gameDataContext);
            doubledPanelController = new DoubledPanelController(uiNavigationController);
            doubleGoldProductionPanelController = new DoubleGoldProductionPanelController(uiNavigationController, gameDataContext);
            errorPanelController = new ErrorPanelController(uiNavigationController);
            _rateUsPanelController = new RateUsPanelController(uiNavigationController);
            settingsPanelController = new SettingsPanelController(uiNavigationController, gameDataContext);
            bottomPanelController = new BottomPanelController(_worlds);
            
            mysteryBoxPanelController = new MysteryBoxPanelController(uiNavigationController, gameDataContext);
            // Assigned as a field because the background spawn controller was created in
            // InitControllers, before this panel existed.
            backgroundSpawnController.mysteryBoxPanelController = mysteryBoxPanelController;

            dropIncreaseShopController = new DropIncreaseShopController(uiNavigationController, gameDataContext);
            storeCurrencyPanelController = new CurrencyShopPanelController(gameDataContext);
            _achievementPanelController = new AchievementPanelController(gameDataContext);
            currShopRedirectController = new CurrShopRedirectPanelController(uiNavigationController);
            currencyShopPanelHelper = new CurrencyShopPanelHelper(storeCurrencyPanelController, _worlds);
            _removeAdsPanelController = new RemoveAdsPanelController(uiNavigationController, gameDataContext);
            _fasterCratesPanelController = new FasterCratesPanelController(uiNavigationController, _fasterCratesController,
                _worlds[0].WorldConfig, gameDataContext);

            PlayerData playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
            gameDataContext.UpdateShopBuildingList(BuildingType.Residential);
            gameDataContext.SetCurrPlayerExperience(playerData.GetExperience(WorldType.First), WorldType.First);
            gameDataContext.SetCurrPlayerExperience(playerData.GetExperience(WorldType.Second), WorldType.Second);
            gameDataContext.SetCurrPlayerSoftCurrency(playerData.GetPlayerCurrency(WorldType.First), WorldType.First);
            gameDataContext.SetCurrPlayerHardCurrency(playerData.PlayerHardCurrency);
            gameDataContext.UpdateMysteryBoxData();
            gameDataContext.SetLocalNotificationsEnabled(playerData.LocalNotifications);
            IDataStore dataStore = ServiceLocator.Instance.GetService<IDataStore>();

            // The same 'Shop' flag drives both double-gold production and the achievement button
            // further down.
            bool shop = dataStore.GetBool("Shop");
            gameDataContext.UpdateDoubleGoldProductionActive(shop);

            bool showCrateTimerRewarded = false;
            // For example, level 2 in the Second world turns on the rewarded crate timer, while
            // level 1 leaves it off.
            if (dataProvider.GetRealPlayerLevel(WorldType.Second) > 1) {
                showCrateTimerRewarded = true;
            }

            gameDataContext.UpdateCrateTimerRewardedActive(showCrateTimerRewarded);

            // These setters link the tutorial to panels that did not exist when it was built in
            // InitControllers.
            tutorialScriptLibrary.NewBuildingPanelController = newBuildingPanelController;
            tutorialScriptLibrary.BottomPanelController = bottomPanelController;

            gameDataContext.UpdateShopButton();
            gameDataContext.UpdateRemoveAdsButton();
            bottomPanelController.UpdateAchievementButton(dataStore.GetBool("Shop"));

            // Links in both directions, so the tutorial and the currency shop can reach each
            // other.
            tutorialScriptLibrary.CurrencyShopPanelController = storeCurrencyPanelController;
            storeCurrencyPanelController.TutorialScriptLibrary = tutorialScriptLibrary;
            settingsPanelController.TutorialScriptLibrary = tutorialScriptLibrary;
        }

        /// <summary>
        /// Static trackers are set up before the worlds exist.
        /// </summary>
        void InitTrackers()
        {
            TrackerPayload.Init(_worlds);
            MergeTracker.Init();
            StartGameTracker.Init();
            EconomyTracker.Init();
            TutorialTracker.Init();
            EndGameTracker.Init();
            EndGameTracker.Init();
            DropBoostFunnelTracker.Init();
            StoreFunnelTracker.Init();
        }

        /// <summary>
        /// Valid only after Start has filled _worlds; before that the array is null and this throws
        /// a NullReferenceException.
        /// </summary>
        public static WGridController GetGridController(WorldType type)
        {
            return _worlds[(int)type].GridController;
        }

        /// <summary>
        /// Rebuilds saved buildings into both grids from the default player data. NewWorldData is
        /// indexed like _worlds, and a building is placed only when its stored WorldType matches
        /// the world being filled.
        /// </summary>
        void LoadCity()
        {
            PlayerData selectedPlayerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
            BuildingData buildingData = dataProvider.GetSingleData<BuildingData>("Data/Buildings/building_data");
            
            for (int index = 0; index < _worlds.Length; index++)
            {
                World foundWorld = _worlds[index];
                PlayerNewWorldData foundPlayerNewWorldData = selectedPlayerData.NewWorldData[index];
                WGridController foundWorldGridController = foundWorld.GridController;
                int count = 0;

                foreach (PlayerBuilding playerBuilding in foundPlayerNewWorldData.Buildings) {
                    if (playerBuilding.WorldType == foundWorld.Type) {
                        count++;
                        // The saved id is locked in the world manager before the entity is
                        // created, then written onto its view so the restored entity keeps that
                        // id.
                        foundWorld.WorldManager.LockId(playerBuilding.EntityId);
                        Entity entity = dataProvider.CreateBuildingFromPlayerData(playerBuilding);
                        entity.view.entityId = playerBuilding.EntityId;
                        foundWorldGridController.PositionEntity(entity, playerBuilding.GridPosition.x, playerBuilding.GridPosition.y);

                        // Each crate adds one to the stored 'crate_count', which starts from 0 if
                        // absent, so two saved crates raise it by 2. Other buildings are recorded
                        // as unlocked for this world.
                        if (playerBuilding.IsCrate) {
                            int crateCount = dataProvider.GetSingleData<int>("crate_count", 0);
                            crateCount++;
                            dataProvider.OverrideData<int>("crate_count", crateCount);
                        }
                        else {
                            dataProvider.AddUnlockedBuilding(entity.building.id,foundWorld.Type);

                            // HavingFun is restored only for Second-world buildings that are not
                            // mystery boxes.
                            if ((playerBuilding.WorldType == WorldType.Second) && !playerBuilding.IsMysteryBox) {
                                entity.partyHouse.HavingFun = playerBuilding.HavingFun;
                            }
                        }

                        // Linear search for the definition with the same id. IsMaxLevel becomes
                        // true when (int)maxMergeMult equals 1; if the value is fractional the
                        // cast truncates it, so 1.5 counts. With no match, IsMaxLevel is left
                        // unchanged.
                        foreach (BuildingVO buildingVO in buildingData.buildingData) {
                            if (buildingVO.id.Equals(playerBuilding.BuildingId)) {
                                playerBuilding.IsMaxLevel = ((int)buildingVO.maxMergeMult == 1);
                                break;
                            }
                        }

                    }
                }
            }
        }

        void CreateDataContext() {
            // The context is registered with ContextManager and the components are refreshed, so
            // context components can find it.
            gameDataContext = new GameDataContext("gamedata");
            ContextManager.Inst.RegisterContext (gameDataContext);
            ContextManager.Inst.RefreshContextComponents ();
        }

        /// <summary>
        /// Each frame runs FPS sampling, every system's Execute in add order, the DataProvider
        /// update and game-duration tracking. Escape, which is also the Android back button in
        /// Unity, quits.
        /// </summary>
        void Update () {
            fps.Update();
            coreGameSystem.Execute();
            dataProvider.Update();
            EndGameTracker.UpdateGameDuration();

            if(Input.GetKeyDown(KeyCode.Escape))
            {
                Application.Quit();
            }
        }

        /// <summary>
        /// On pause this writes the player data and the key-value store, then saves the remaining
        /// time from the FasterCratesController held in the field.
        /// </summary>
        void OnApplicationPause(bool paused) {
            // Toggle PlayerData persistence
            if (paused) {
                GGLogger.GetLogWriter("Global").Info("OnApplicationPause: Write Player Data");
                dataProvider.PersistPlayerData();
                ServiceLocator.Instance.GetService<IDataStore>().PersistData();
                dataProvider.SaveFasterCrateRemainingTime(_fasterCratesController.remainingTime);
            }
        }

        /// <summary>
        /// Losing focus writes the same two stores as pausing but not the faster-crate time. On
        /// platforms that raise both events, the data is written twice.
        /// </summary>
        void OnApplicationFocus(bool hasFocus) {
            // Toggle PlayerData persistence
            if (!hasFocus) {
                GGLogger.GetLogWriter("Global").Info("OnApplicationFocus: Write Player Data");
                dataProvider.PersistPlayerData();
                ServiceLocator.Instance.GetService<IDataStore>().PersistData();
            }
        }
    }
}
