using System;
using System.Collections.Generic;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.Tutorial;
using BrataRen.CityMerge.UI;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.Pooling;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using Entitas;
using Game.Scripts.Controllers;
using Game.Scripts.Controllers.GAchievement;
using UnityEngine;
using Xunit;

namespace CityMerge.Tests
{
    /// <summary>
    /// Both towns with their controllers, joined as Main.Start joins them, driven frame by frame.
    /// </summary>
    [Collection("engine")]
    public class WorldTests
    {
        class MainLoop : MonoBehaviour
        {
            public Systems systems;
            void Update() { systems.Execute(); }
        }

        readonly DataProvider dataProvider = new DataProvider();
        readonly IDataStore dataStore;
        readonly World[] worlds = new World[2];
        readonly GameDataContext context = new GameDataContext("gamedata");
        readonly Systems systems;
        World First { get { return worlds[0]; } }
        WGridController Grid { get { return worlds[0].GridController; } }

        public WorldTests()
        {
            Fresh.Engine();
            Pools.sharedInstance.SetAllPools();
            dataStore = new MultiBackendDatabase(new PlayerPrefsDB(encrypt: false));
            var stackableService = new StackableService();
            ServiceLocator.Boot(new Dictionary<Type, IProvider>
            {
                { typeof(IDataStore), dataStore },
                { typeof(DataProvider), dataProvider },
                { typeof(PoolProvider), Resources.Load<PoolProvider>("PoolingSystem") },
                { typeof(StackableService), stackableService },
            });
            dataProvider.RegisterProvider(dataStore);
            stackableService.RegisterProvider(dataStore);
            ContextManager.Inst.RegisterContext(context);
            context.ListenUpdateEvent();

            foreach (var tag in new[] { "MainCamera", "DragCamera", "UICamera" })
                new GameObject(tag) { tag = tag }.AddComponent<Camera>().transform.position = new Vector3(0, 0, -10);
            foreach (var tag in new[] { "ExperienceBarPivot", "XpIcon" })
                new GameObject(tag) { tag = tag };
            var navigation = new GameObject("navigation").AddComponent<MergeCityNavigationController>();

            var worldManager = new WorldManager();
            var cameraSizeController = new CameraSizeController();
            systems = new Systems().Add(worldManager).Add(cameraSizeController);
            for (int i = 0; i < 2; i++)
            {
                worlds[i] = new World((WorldType)i, worldManager, context, navigation, cameraSizeController, systems);
                systems.Add(worlds[i]);
            }
            foreach (var world in worlds)
            {
                world.MergeHighlightController = new MergeHighlighterController(world);
                var fasterCratesController = new FasterCratesController(context, dataProvider);
                systems.Add(fasterCratesController);
                world.CrateSpawnController = new CrateSpawnController(world, context, fasterCratesController);
                world.SoftCurrGenController = new SoftCurrencyGenerationController(world, context);
                world.GameController = new GameController(world, context);
                world.CrateOpenerController = new CrateOpenerController(world, context);
                world.DraggingController = new DraggingController(world);
                world.DraggingController.AddDragHandler(world.GameController);
                world.RegisterControllers();
            }
            systems.Add(new TutorialScriptLibrary(First.CrateSpawnController, Grid, navigation, navigation, context));
            systems.Add(new ShakeController(worldManager));
            AchievementManager.Instance = null;
            systems.Add(AchievementManager.CreateAchievementManager(worlds));
        }

        /// <summary>Initializes the systems with the tutorial steps done and starts the frames.</summary>
        void Start()
        {
            foreach (var step in new[] { "Stepfff", "OpenSecondCrate", "TapUICrate", "Shop" })
                ((IWDataStore)dataStore).SetBool(step, true);
            systems.Initialize();
            new GameObject("Main").AddComponent<MainLoop>().systems = systems;
        }

        static void Run(float seconds)
        {
            EngineDriver.Run(seconds, 1f / 30f);
        }

        Entity Place(int level, int x, int y)
        {
            var building = dataProvider.GetBuildingByTypeAndLevel(BuildingType.Residential, WorldType.First, level);
            Grid.PositionEntity(building, x, y, true);
            return building;
        }

        [Fact]
        public void GoldGrowsOverTimeWithTheBuildingsOnTheGrid()
        {
            Start();
            var building = Place(1, 2, 2);
            float period = building.softCurrencyGenerator.softCurrencyGenPeriod;
            double rate = SoftCurrencyGenFactory.Instance.GetsoftCurrencyGen(building, WorldType.First);

            Run(2 * period + 0.5f);

            Assert.Equal(2 * rate, dataProvider.GetPlayerSoftCurrency(WorldType.First));
            Assert.Equal(2 * rate, context.GetValue<double>("hud.soft.First"));
        }
    }
}
