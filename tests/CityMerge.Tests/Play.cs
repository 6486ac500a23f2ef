using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using CityMerge.Host;
using Entitas;
using UnityEngine;
using UnityEngine.UI;

namespace CityMerge.Tests
{
    /// <summary>A new process: the engine, the game, the host and these tests loaded again, with static state as at launch.</summary>
    public class Process : AssemblyLoadContext
    {
        static readonly string[] Own = { "UnityEngine", "CityMerge", "Host", "CityMerge.Tests" };

        public Process() : base(true) { }

        protected override Assembly Load(AssemblyName name)
        {
            return Own.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
        }

        /// <summary>Runs a static method (public or not) of a test class inside this process.</summary>
        public object Run(Type type, string method, params object[] args)
        {
            try
            {
                return LoadFromAssemblyName(type.Assembly.GetName()).GetType(type.FullName)
                    .GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>A fresh engine and data folder, then the static method run in a new process.</summary>
        public static object RunFresh(Type type, string method)
        {
            Fresh.Engine();
            return new Process().Run(type, method);
        }
    }

    /// <summary>The program as a player meets it: started from the host's scenes, played with the mouse and the UI's buttons.</summary>
    public static class Play
    {
        public static readonly string[] TutorialSteps = { "Stepfff", "OpenSecondCrate", "TapUICrate", "Shop", "Welcome" };

        /// <summary>The splash, which loads the main scene after a second; crates draw their buildings from a seeded generator. With tutorialDone the player's saved data says every tutorial step is done.</summary>
        public static void Start(bool tutorialDone = true)
        {
            UnityEngine.Random.InitState(1);
            if (tutorialDone)
            {
                var store = new PlayerPrefsDB(encrypt: false);
                foreach (var step in TutorialSteps) store.SetBool(step, true);
            }
            Scenes.Register();
            EngineDriver.LoadScene(0);
            Run(2f);
        }

        public static void Run(float seconds)
        {
            EngineDriver.Run(seconds, Scenes.FrameDelta);
        }

        public static T Service<T>() { return ServiceLocator.Instance.GetService<T>(); }

        public static IDataStore DataStore { get { return Service<IDataStore>(); } }

        public static DataProvider Data { get { return Service<DataProvider>(); } }

        public static WGridController Grid(WorldType world = WorldType.First) { return Main.GetGridController(world); }

        public static T View<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

        public static GameDataContext Context { get { return (GameDataContext)ContextManager.Inst["gamedata"]; } }

        public static MergeCityNavigationController Navigation { get { return View<MergeCityNavigationController>(); } }

        /// <summary>The buildings and crates on a town's grid.</summary>
        public static List<Entity> OnGrid(WorldType world = WorldType.First)
        {
            var grid = Grid(world);
            return grid.Cells.Select(c => grid.GetEntity(c.coordinate)).Where(e => e != null).ToList();
        }

        public static List<Entity> Crates(WorldType world = WorldType.First) { return OnGrid(world).Where(e => e.hasCrate).ToList(); }

        /// <summary>The screen point over a world position, for the orthographic main camera.</summary>
        public static Vector3 ScreenOf(Vector3 world)
        {
            var camera = Camera.main;
            float width = EngineDriver.ScreenWidth, height = EngineDriver.ScreenHeight;
            var offset = world - camera.transform.position;
            return new Vector3((offset.x / (camera.orthographicSize * width / height) + 1) / 2 * width,
                (offset.y / camera.orthographicSize + 1) / 2 * height, 0);
        }

        public static void Tap(Vector3 world)
        {
            EngineDriver.MousePosition = ScreenOf(world);
            EngineDriver.MouseDown(0);
            Run(0.1f);
            EngineDriver.MouseUp(0);
            Run(0.1f);
        }

        public static void Tap(Entity entity)
        {
            Tap(entity.view.view.transform.position);
        }

        /// <summary>A building dragged and let go over a cell, offset from its centre.</summary>
        public static void Drag(Entity building, CityIntVector2 to, WorldType world = WorldType.First, Vector3 offset = default)
        {
            EngineDriver.MousePosition = ScreenOf(building.view.view.transform.position);
            EngineDriver.MouseDown(0);
            Run(0.1f);
            EngineDriver.MousePosition = ScreenOf(Grid(world).GetCellPosition(to.x, to.y) + offset);
            Run(0.2f);
            EngineDriver.MouseUp(0);
            Run(0.5f);
        }

        /// <summary>A UI button pressed by the player, then a second for its panels to move.</summary>
        public static void Click(Button button)
        {
            button.onClick.Invoke();
            Run(1f);
        }
    }
}
