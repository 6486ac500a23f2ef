using System;
using System.Collections.Generic;
using System.Linq;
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
    /// Both towns with their controllers, joined as Main.Start joins them, driven frame by frame
    /// with the mouse. Mystery boxes are turned off and crates hold the first residential level,
    /// so every drop is alike.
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
            foreach (var path in new[] { "Data/gameConfig", "Data/second_world_data" })
                dataProvider.GetSingleData<GameConfig>(path).mysteryBoxChance = 0;
            var spawning = dataProvider.GetSingleData<BuildingSpawning>("Data/buildingSpawning");
            spawning.buildings = spawning.buildings.Where(b => b.level == 0).ToArray();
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

        /// <summary>Initializes the systems, by default with the tutorial steps done, and starts the frames.</summary>
        void Start(bool tutorialDone = true)
        {
            foreach (var step in new[] { "Stepfff", "OpenSecondCrate", "TapUICrate", "Shop" })
                ((IWDataStore)dataStore).SetBool(step, tutorialDone);
            systems.Initialize();
            new GameObject("Main").AddComponent<MainLoop>().systems = systems;
        }

        static void Run(float seconds)
        {
            EngineDriver.Run(seconds, 1f / 30f);
        }

        /// <summary>The screen point over a world position, for the orthographic main camera.</summary>
        static Vector3 ScreenOf(Vector3 world)
        {
            var camera = Camera.main;
            float width = EngineDriver.ScreenWidth, height = EngineDriver.ScreenHeight;
            var offset = world - camera.transform.position;
            return new Vector3((offset.x / (camera.orthographicSize * width / height) + 1) / 2 * width,
                (offset.y / camera.orthographicSize + 1) / 2 * height, 0);
        }

        void Tap(Vector3 world)
        {
            EngineDriver.MousePosition = ScreenOf(world);
            EngineDriver.MouseDown(0);
            Run(0.1f);
            EngineDriver.MouseUp(0);
            Run(0.1f);
        }

        void Drag(Entity building, int x, int y)
        {
            EngineDriver.MousePosition = ScreenOf(building.view.view.transform.position);
            EngineDriver.MouseDown(0);
            Run(0.1f);
            EngineDriver.MousePosition = ScreenOf(Grid.GetCellPosition(x, y));
            Run(0.2f);
            EngineDriver.MouseUp(0);
            Run(0.5f);
        }

        Entity Place(int level, int x, int y)
        {
            var building = dataProvider.GetBuildingByTypeAndLevel(BuildingType.Residential, WorldType.First, level);
            Grid.PositionEntity(building, x, y, true);
            return building;
        }

        [Fact]
        public void CratesDropOnceTheTutorialLetsThemAndNotPastMaxCrates()
        {
            Start();
            var config = First.WorldConfig;
            config.maxCrates = 2;
            ((IWDataStore)dataStore).SetBool("TapUICrate", false);
            Run(config.crateSpawnTime + 1);
            Assert.Equal(0, First.GetCrateCount(WorldType.First));

            ((IWDataStore)dataStore).SetBool("TapUICrate", true);
            Run(config.crateSpawnTime + 2);
            var crate = First.GetAllCrateEntities().Single();
            Assert.True(Grid.IsCellUnlocked(crate.grid.gridPosition));

            Run(3 * config.crateSpawnTime);
            Assert.Equal(2, First.GetCrateCount(WorldType.First));
            Assert.True(context.GetValue<bool>("maxCrates"));
        }

        [Fact]
        public void TappingACrateOpensItIntoABuildingAndGrantsExperience()
        {
            Start();
            First.CrateSpawnController.SpawnWeightedCrate();
            Run(1.5f);
            var crate = First.GetAllCrateEntities().Single();

            Tap(crate.view.view.transform.position);

            Assert.False(crate.hasCrate);
            Assert.Equal(BuildingNames.RESIDENTIAL_0, crate.building.id);
            int expGain = dataProvider.GetBuildingDataById(crate.building.id).expGain;
            Assert.Equal(expGain, dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").GetExperience(WorldType.First));
            Assert.Equal(expGain, context.GetValue<int>("hud.xp.First"));
        }

        [Fact]
        public void DraggingMergesEqualBuildingsSwapsOthersAndPutsBackFromALockedCell()
        {
            Start();
            var dragged = Place(0, 1, 1);
            Place(0, 2, 1);
            var other = Place(1, 1, 3);

            Drag(dragged, 2, 1);
            Assert.Null(Grid.GetEntity(1, 1));
            var merged = Grid.GetEntity(2, 1);
            Assert.Equal(1, merged.building.level);
            Assert.Equal(BuildingType.Residential, merged.building.buildingType);

            var moved = Place(0, 3, 3);
            Drag(moved, 1, 3);
            Assert.Same(moved, Grid.GetEntity(1, 3));
            Assert.Same(other, Grid.GetEntity(3, 3));

            Assert.False(Grid.IsCellUnlocked(new CityIntVector2(0, 0)));
            Drag(moved, 0, 0);
            Assert.Same(moved, Grid.GetEntity(1, 3));
            Assert.Equal(Grid.GetCellPosition(1, 3), moved.view.view.transform.position);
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

        [Fact]
        public void TutorialOpensItsTwoCratesAndMergesThemBeforeTheGridUnlocks()
        {
            var positions = new List<CityIntVector2>(dataProvider.GetSingleData<TutorialCrates>("Data/tutorial_crates").positions);
            Start(tutorialDone: false);
            Assert.True(Grid.GetUnlockedCells().Where(c => !positions.Contains(c.coordinate)).All(c => c.isTempLocked));

            Run(3.5f);
            var first = Grid.GetEntity(positions[0]);
            Tap(first.view.view.transform.position);
            Run(1.5f);
            var second = Grid.GetEntity(positions[1]);
            Tap(second.view.view.transform.position);
            Assert.True(dataStore.GetBool("OpenSecondCrate"));
            Assert.False(dataStore.GetBool("Stepfff"));

            Drag(first, positions[1].x, positions[1].y);
            Assert.Equal(1, Grid.GetEntity(positions[1]).building.level);
            Assert.True(dataStore.GetBool("Stepfff"));
            Assert.DoesNotContain(Grid.GetUnlockedCells(), c => c.isTempLocked);
        }
    }
}
