/*
 * Holds one of the game's two towns: it picks the config resource for its WorldType, loads a
 * GameConfig through the DataProvider service and builds the grid controller from it. The other
 * controllers are assigned to its properties from outside, and then RegisterControllers sorts them
 * into an initialize list and an execute list. Initialize runs the initialize list and then the
 * activation check, and Execute runs the execute list only while the world is active. The call
 * order is therefore: set the properties, call RegisterControllers, then call Initialize. The
 * second world becomes active once the first world's level reaches WorldActivationLevel. The
 * static ActiveWorld value is shared by both instances and raises a change event.
 */
using BrataRen.Framework.Services.Database;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using Entitas;
using BrataRen.CityMerge.Components;
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI;
using BrataRen.Framework;
using BrataRen.Framework.Services;
using BrataRen.Framework.UI;
using UnityEngine;
using Game.Scripts.Controllers;

namespace BrataRen.CityMerge.WorldArea
{
    /// <summary>
    /// Implements the Entitas system interfaces so that a whole world can be driven as one system,
    /// which forwards each call to the controllers it collected.
    /// </summary>
    public class World : IInitializeSystem, IExecuteSystem
    {
        public WGridController GridController;
        public readonly UINavigationController NavigationController;

        readonly CameraSizeController _cameraSizeController;
        public GameConfig WorldConfig;

        readonly string _configPath;
        public readonly WorldManager WorldManager;
        readonly GameDataContext _gameDataContext;
        readonly Systems _coreGameSystem;
        readonly List<IInitializeSystem> _initializeSystems;
        readonly List<IExecuteSystem> _executeSystems;
        /// <summary>
        /// Compared with &gt;=, so a first-world level of 8 opens the second world and a level of 7
        /// keeps it closed.
        /// </summary>
        public readonly static int WorldActivationLevel = 8;

        public World(WorldType type, WorldManager worldManager, GameDataContext gameDataContext, UINavigationController navigationController,
            CameraSizeController cameraSizeController, Systems coreGameSystem)
        {
            WorldManager = worldManager;
            _gameDataContext = gameDataContext;
            NavigationController = navigationController;
            _cameraSizeController = cameraSizeController;
            _coreGameSystem = coreGameSystem;
            Type = type;

            _initializeSystems = new List<IInitializeSystem>();
            _executeSystems = new List<IExecuteSystem>();

            // Each world type reads its own config resource, and any other enum value throws, so a
            // new WorldType needs a case here before a World can be built for it.
            switch (Type)
            {
                case WorldType.First:
                    _configPath = "Data/gameConfig";
                    break;
                case WorldType.Second:
                    _configPath = "Data/second_world_data";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            var dp = ServiceLocator.Instance.GetService<DataProvider>();
            WorldConfig = dp.GetSingleData<GameConfig>(_configPath);

            // The grid controller is the only controller built here. The rest come in through the
            // properties below and must be set before RegisterControllers runs.
            GridController = new WGridController(Type, WorldConfig, WorldManager, _gameDataContext, NavigationController, _cameraSizeController);
        }

        public WorldType Type { get; private set; }
        public DraggingController DraggingController { get; set; }
        public CrateSpawnController CrateSpawnController { get; set; }
        public SpecialBuildingController SpecialBuildingController { get; set; }
        public GameController GameController { get; set; }
        public CrateOpenerController CrateOpenerController { get; set; }
        public MergeCityNavigationController MergeCityNavigationController { get; set; }
        public BackgroundSpawnController BackgroundSpawnController { get; set; }
        public GoldPerMinuteController GoldPerMinuteController { get; set; }
        public GridCapacityController CapacityController { get; set; }
        public MergeHighlighterController MergeHighlightController { get; set; }
        public SoftCurrencyGenerationController SoftCurrGenController { get; set; }
        public GiftBoxReplenishController GiftBoxReplenishController { get; set; }
        public PartyHouseController PartyHouseController { get; set; }
        public delegate void WorldChangedEventHandler(WorldType oldtype);
        public static event WorldChangedEventHandler WorldChangeEventHandler;

        private static WorldType _activeWorld;
        public bool IsActive { get; set; }

        /// <summary>
        /// Static, so both World instances share it. Setting it always raises
        /// WorldChangeEventHandler with the previous value, even when the new value equals the old
        /// one.
        /// </summary>
        public static WorldType ActiveWorld
        {
            get { return _activeWorld; }
            set
            {
                var oldtype = _activeWorld;

                _activeWorld = value;
                OnWorldChangeEventHandler(oldtype);
            }
        }

        /// <summary>
        /// The first world is always active. The second world checks the first world's real level
        /// once, updates the world buttons to match, and then subscribes to level changes so it can
        /// open later during play.
        /// </summary>
        void CheckForActivation()
        {
            var dataProvider = ServiceLocator.Instance.GetService<DataProvider>();

            if (Type == WorldType.First)
            {
                IsActive = true;
            }
            else
            {
                var firstworldlevel = dataProvider.GetRealPlayerLevel(WorldType.First);
                IsActive = firstworldlevel >= WorldActivationLevel;

                _gameDataContext.UpdateWorldButtons(IsActive);

                dataProvider.PlayerLevelChangeHandler += OnActivateHandler;
            }
        }

        /// <summary>
        /// Acts only while this second world is still inactive and the change comes from the first
        /// world, so once the world opens, later level changes are ignored.
        /// </summary>
        void OnActivateHandler(int oldlevel, int level, WorldType worldtype)
        {
            if (!IsActive && worldtype == WorldType.First && Type == WorldType.Second)
            {
                IsActive = level >= WorldActivationLevel;
                if (level >= WorldActivationLevel)
                {
                    _gameDataContext.UpdateWorldButtons(true);
                    var dataStore = ServiceLocator.Instance.GetService<IDataStore>();
                    // The stored flag limits the popup, the arrow flag and the button animation to
                    // the first unlock ever saved. A session that starts with the level already
                    // high enough becomes active in CheckForActivation and never reaches this
                    // branch.
                    var isSunsetUnlock = dataStore.GetBool("isSunsetUnlock");
                    if (!isSunsetUnlock)
                    {

                        dataStore.SetBool("isSunsetUnlock", true);

                        Debug.Log("1111111---* true");
                        dataStore.SetBool("showSunsetButtonArrow", true);
                        dataStore.SetBool("dontShowFasterCratesIAP", true);

                        _gameDataContext.UpdateSunsetButtonAnimation(true);
                        _gameDataContext.SetInfoPopup("NEW AREA", "SUNSET TOWN\nUNLOCKED!", "onSunset");
                        NavigationController.PushView("info_panel", false);
                    }
                }
            }
        }

        /// <summary>
        /// Initialize systems run before the activation check. If RegisterControllers has not been
        /// called yet, the list is empty and no controller gets initialized.
        /// </summary>
        public void Initialize()
        {
            foreach (var system in _initializeSystems)
                system.Initialize();

            AfterInit();
        }

        void AfterInit()
        {
            CheckForActivation();
        }

        /// <summary>
        /// This order is the order in which the controllers are initialized and then executed each
        /// frame.
        /// </summary>
        public void RegisterControllers()
        {
            RegisterController(GridController);
            RegisterController(MergeHighlightController);
            RegisterController(DraggingController);
            RegisterController(GameController);
            RegisterController(CrateSpawnController);
            RegisterController(CrateOpenerController);
            RegisterController(SoftCurrGenController);
            RegisterController(SpecialBuildingController);
            RegisterController(BackgroundSpawnController);
            RegisterController(GoldPerMinuteController);
            RegisterController(CapacityController);
            RegisterController(GiftBoxReplenishController);
        }

        /// <summary>
        /// A controller that implements both interfaces is added to both lists. A property still
        /// null fails both type checks and is skipped without error.
        /// </summary>
        void RegisterController(ISystem system)
        {
            if (system is IInitializeSystem)
                _initializeSystems.Add(system as IInitializeSystem);
            if (system is IExecuteSystem)
                _executeSystems.Add(system as IExecuteSystem);
        }

        /// <summary>
        /// An inactive world skips all of its execute systems, so a locked second world does no
        /// per-frame work.
        /// </summary>
        public void Execute()
        {
            if (!IsActive)
                return;
            foreach (IExecuteSystem system in _executeSystems)
                system.Execute();
        }

        [NotNull]
        public IEnumerable<Entity> GetAllBuildingEntities()
        {
            return WorldManager.GetAllBuildingEntities(Type);
        }

        [NotNull]
        public IEnumerable<Entity> GetAllCrateEntities()
        {
            return WorldManager.GetAllCrateEntities(Type);
        }

        /// <summary>
        /// Counts this world's building entities that have a crate and whose world component
        /// matches the worldType argument.
        /// </summary>
        public int GetCrateCount(WorldType worldType)
        {
            var buildingEntities = GetAllBuildingEntities();
            return buildingEntities.Count(c => c.hasCrate && c.world.WorldType == worldType);
        }

        /// <summary>
        /// Copying the event into a local before the null check keeps a handler removed between the
        /// check and the call from causing a null invoke.
        /// </summary>
        static void OnWorldChangeEventHandler(WorldType oldtype)
        {
            var handler = World.WorldChangeEventHandler;
            if (handler != null) handler(oldtype);
        }

        /// <summary>
        /// With First active this returns an empty string; with Second active and prefix "_" it
        /// returns "_Second", using the enum's name.
        /// </summary>
        public static string GetWorldTypeString(string prefix)
        {
            return ActiveWorld == WorldType.First ? string.Empty : prefix + World.ActiveWorld;
        }
    }
}
