using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.Tutorial;
using BrataRen.CityMerge.UI.Views;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using CityMerge.Host;
using Entitas;
using UnityEngine;
using Xunit;

namespace CityMerge.Tests
{
    /// <summary>
    /// The whole program started through the host's scenes and played with the mouse, as a player
    /// plays the first minutes: the tutorial's crate openings, merge and crate-bar tap, then the
    /// crate drops. Each start runs in a new process (the game's assemblies loaded afresh).
    /// </summary>
    [Collection("engine")]
    public class GameTests
    {
        /// <summary>A new process: the engine, the game, the host and these tests loaded again, with static state as at launch.</summary>
        class Process : AssemblyLoadContext
        {
            static readonly string[] Own = { "UnityEngine", "CityMerge", "Host", "CityMerge.Tests" };

            public Process() : base(true) { }

            protected override Assembly Load(AssemblyName name)
            {
                return Own.Contains(name.Name) ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
            }

            /// <summary>Runs a static method of GameTests inside this process.</summary>
            public object Run(string method, params object[] args)
            {
                try
                {
                    return LoadFromAssemblyName(typeof(GameTests).Assembly.GetName()).GetType(typeof(GameTests).FullName)
                        .GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, args);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
            }
        }

        /// <summary>The splash, which loads the main scene after a second; crates draw their buildings from a seeded generator.</summary>
        static void StartGame()
        {
            UnityEngine.Random.InitState(1);
            Scenes.Register();
            EngineDriver.LoadScene(0);
            Run(2f);
        }

        static void Run(float seconds)
        {
            EngineDriver.Run(seconds, Scenes.FrameDelta);
        }

        static WGridController Grid { get { return Main.GetGridController(WorldType.First); } }
        static IDataStore DataStore { get { return ServiceLocator.Instance.GetService<IDataStore>(); } }

        static CityIntVector2 Merged
        {
            get { return ServiceLocator.Instance.GetService<DataProvider>().GetSingleData<TutorialCrates>("Data/tutorial_crates").positions.Last(); }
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

        static void Tap(Vector3 world)
        {
            EngineDriver.MousePosition = ScreenOf(world);
            EngineDriver.MouseDown(0);
            Run(0.1f);
            EngineDriver.MouseUp(0);
            Run(0.1f);
        }

        static void Drag(Entity building, CityIntVector2 to)
        {
            EngineDriver.MousePosition = ScreenOf(building.view.view.transform.position);
            EngineDriver.MouseDown(0);
            Run(0.1f);
            EngineDriver.MousePosition = ScreenOf(Grid.GetCellPosition(to.x, to.y));
            Run(0.2f);
            EngineDriver.MouseUp(0);
            Run(0.5f);
        }

        static int Crates()
        {
            return Grid.Cells.Count(c => Grid.GetEntity(c.coordinate) != null && Grid.GetEntity(c.coordinate).hasCrate);
        }

        /// <summary>The first minutes of a new player, ending with the app sent to the background; gives the merged building's id.</summary>
        static string PlayFirstMinutes(string data)
        {
            StartGame();
            var dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            Assert.NotNull(dataProvider);
            Assert.True(TutorialController.context.HasTrigger("crate_tutorial"));
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<BottomPanelView>());

            var positions = dataProvider.GetSingleData<TutorialCrates>("Data/tutorial_crates").positions.ToArray();
            Run(3.5f);
            Tap(Grid.GetEntity(positions[0]).view.view.transform.position);
            Run(1.5f);
            Tap(Grid.GetEntity(positions[1]).view.view.transform.position);
            int level = Grid.GetEntity(positions[1]).building.level;
            Drag(Grid.GetEntity(positions[0]), positions[1]);
            Assert.Equal(level + 1, Grid.GetEntity(positions[1]).building.level);
            Assert.True(DataStore.GetBool("Stepfff"));
            float crateSpawnTime = dataProvider.GetSingleData<GameConfig>("Data/gameConfig").crateSpawnTime;
            Run(crateSpawnTime + 1);
            Assert.Equal(0, Crates());

            Tap(Vector3.zero);
            Assert.True(DataStore.GetBool("TapUICrate"));
            Run(crateSpawnTime + 1);
            Assert.True(Crates() > 0);

            EngineDriver.SendPause(true);
            string id = Grid.GetEntity(positions[1]).building.id;
            Assert.Contains("\"Stepfff\"", File.ReadAllText(Path.Combine(data, "playerprefs.json")));
            Assert.Contains(id, File.ReadAllText(Path.Combine(data, "Data", "defaultPlayerData.json")));
            return id;
        }

        static void NoExceptionLogged()
        {
            Assert.Empty(EngineDriver.Exceptions);
        }

        static void CheckRestored(string id)
        {
            StartGame();
            Assert.Equal(id, Grid.GetEntity(Merged).building.id);
            Assert.False(TutorialController.context.HasTrigger("crate_tutorial"));
        }

        [Fact]
        public void StartBootsPlaysTheTutorialDropsCratesAndSavesOnPause()
        {
            var process = new Process();
            process.Run(nameof(PlayFirstMinutes), Fresh.Engine());
            process.Run(nameof(NoExceptionLogged));
        }

        [Fact]
        public void ASecondStartRebuildsTheSavedCity()
        {
            var id = new Process().Run(nameof(PlayFirstMinutes), Fresh.Engine());
            new Process().Run(nameof(CheckRestored), id);
        }
    }
}
