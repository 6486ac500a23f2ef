using System;
using System.IO;
using System.Linq;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Tutorial;
using BrataRen.CityMerge.UI.Views;
using BrataRen.CityMerge.WorldArea;
using UnityEngine;
using Xunit;
using static CityMerge.Tests.Play;

namespace CityMerge.Tests
{
    /// <summary>
    /// The whole program started through the host's scenes and played with the mouse, as a player
    /// plays the first minutes: the tutorial's crate openings, merge, tap and first panel, each step
    /// waiting for the player's action, then the crate drops. Each start runs in a new process (the
    /// game's assemblies loaded afresh).
    /// </summary>
    [Collection("engine")]
    public class GameTests
    {
        static CityIntVector2 Merged
        {
            get { return Play.Data.GetSingleData<TutorialCrates>("Data/tutorial_crates").positions.Last(); }
        }

        /// <summary>The tutorial's two crates opened and merged, each step waiting for the one before; gives their cells.</summary>
        static CityIntVector2[] OpenAndMergeTheTutorialCrates()
        {
            var positions = Play.Data.GetSingleData<TutorialCrates>("Data/tutorial_crates").positions.ToArray();
            Assert.True(Grid().GetUnlockedCells().Where(c => !positions.Contains(c.coordinate)).All(c => c.isTempLocked));
            Play.Run(3.5f);
            Assert.Null(Grid().GetEntity(positions[1]));
            Play.Tap(Grid().GetEntity(positions[0]));
            Assert.False(Play.DataStore.GetBool("OpenSecondCrate"));
            Play.Run(1.5f);
            Play.Tap(Grid().GetEntity(positions[1]));
            Assert.True(Play.DataStore.GetBool("OpenSecondCrate"));
            Assert.False(Play.DataStore.GetBool("Stepfff"));
            int level = Grid().GetEntity(positions[1]).building.level;
            Play.Drag(Grid().GetEntity(positions[0]), positions[1]);
            Assert.Equal(level + 1, Grid().GetEntity(positions[1]).building.level);
            Assert.True(Play.DataStore.GetBool("Stepfff"));
            Assert.DoesNotContain(Grid().GetUnlockedCells(), c => c.isTempLocked);
            return positions;
        }

        /// <summary>The first minutes of a new player, ending with the app sent to the background; gives the merged building's id.</summary>
        static string PlayFirstMinutes(string data)
        {
            Play.Start(tutorialDone: false);
            var dataProvider = Play.Data;
            Assert.NotNull(dataProvider);
            Assert.True(TutorialController.context.HasTrigger("crate_tutorial"));
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<BottomPanelView>());

            var positions = OpenAndMergeTheTutorialCrates();
            float crateSpawnTime = dataProvider.GetSingleData<GameConfig>("Data/gameConfig").crateSpawnTime;
            Play.Run(crateSpawnTime + 1);
            Assert.Empty(Crates());

            // The player's finger on the crate bar: its click lands as the finger lifts, and brings the first crate at once.
            EngineDriver.MousePosition = new Vector3(EngineDriver.ScreenWidth / 2, 10, 0);
            EngineDriver.MouseDown(0);
            Play.Run(0.1f);
            Play.View<BottomPanelView>().progressBarButton.onClick.Invoke();
            EngineDriver.MouseUp(0);
            Play.Run(1f);
            Assert.True(Play.DataStore.GetBool("TapUICrate"));
            Assert.NotEmpty(Crates());

            Play.Run(60);
            Assert.True(TutorialController.context.HasTrigger("shop_tutorial"));
            int crates = Crates().Count;
            Play.Run(crateSpawnTime + 1);
            Assert.Equal(crates, Crates().Count);
            var achievementButton = Play.View<BottomPanelView>().achievementButton;
            Assert.False(achievementButton.activeSelf);
            Play.Click(Navigation.shopButton);
            Assert.True(Play.DataStore.GetBool("Shop"));
            Assert.True(achievementButton.activeSelf);
            Play.Run(crateSpawnTime + 1);
            Assert.True(Crates().Count > crates);

            EngineDriver.SendPause(true);
            string id = Grid().GetEntity(positions[1]).building.id;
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
            Play.Start(tutorialDone: false);
            Assert.Equal(id, Grid().GetEntity(Merged).building.id);
            Assert.False(TutorialController.context.HasTrigger("crate_tutorial"));
        }

        [Fact]
        public void StartBootsPlaysTheTutorialDropsCratesAndSavesOnPause()
        {
            var process = new Process();
            process.Run(typeof(GameTests), nameof(PlayFirstMinutes), Fresh.Engine());
            process.Run(typeof(GameTests), nameof(NoExceptionLogged));
        }

        static void QuitAfterTheMerge()
        {
            Play.Start(tutorialDone: false);
            OpenAndMergeTheTutorialCrates();
            EngineDriver.SendPause(true);
        }

        /// <summary>Back after the merge step, the player finds the grid open and the crates that drop after the tap open.</summary>
        static void CheckGridOpen()
        {
            Play.Start(tutorialDone: false);
            Assert.DoesNotContain(Grid().GetUnlockedCells(), c => c.isTempLocked);
            Play.Tap(Vector3.zero);
            Play.Run(Play.Data.GetSingleData<GameConfig>("Data/gameConfig").crateSpawnTime + 1);
            var crate = Crates().First();
            Play.Tap(crate);
            Assert.False(crate.hasCrate);
        }

        [Fact]
        public void APlayerBackAfterTheMergeStepFindsTheGridOpen()
        {
            Fresh.Engine();
            new Process().Run(typeof(GameTests), nameof(QuitAfterTheMerge));
            new Process().Run(typeof(GameTests), nameof(CheckGridOpen));
        }

        [Fact]
        public void ASecondStartRebuildsTheSavedCity()
        {
            var id = new Process().Run(typeof(GameTests), nameof(PlayFirstMinutes), Fresh.Engine());
            new Process().Run(typeof(GameTests), nameof(CheckRestored), id);
        }
    }
}
