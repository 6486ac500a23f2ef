/*
 * Drives the grid's crate drops, crate openings and drags in a started game. Each body runs
 * through Process.RunFresh in its own process with a fresh engine and data folder. Play.Start is
 * called with its default, so every tutorial step is already marked done. Config and the player
 * data are fetched anew on each use. The bodies write fields on the live config mid-run, and the
 * later asserts rely on the running game reading those same objects.
 */
using System.Linq;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI.Views;
using BrataRen.CityMerge.WorldArea;
using Entitas;
using Game.Scripts.Controllers.GAchievement;
using Game.Scripts.Data.GAchievement;
using UnityEngine;
using Xunit;
using static CityMerge.Tests.Play;

namespace CityMerge.Tests
{
    /// <summary>The grid's jobs, each from a program started through the host's scenes and played with the mouse and the bottom panel.</summary>
    [Collection("engine")]
    public class GridJobTests
    {
        static GameConfig Config { get { return Play.Data.GetSingleData<GameConfig>("Data/gameConfig"); } }

        /// <summary>
        /// Experience of the first town only, where every drop, opening and merge in these bodies
        /// happens.
        /// </summary>
        static int Experience { get { return Play.Data.GetSingleData<PlayerData>("Data/defaultPlayerData").GetExperience(WorldType.First); } }

        [Fact]
        public void CratesDropOnFreeCellsSoonerForBarTapsUpToMaxCratesOrAFullGrid() { Process.RunFresh(typeof(GridJobTests), nameof(CratesDrop)); }

        static void CratesDrop()
        {
            Play.Start();
            // The loop bound compares an int with a float, so an odd spawn time rounds up: with
            // crateSpawnTime 9 the loop runs while i < 4.5, giving five clicks of one second each.
            var bar = Play.View<BottomPanelView>().progressBarButton;
            // half the spawn time played, the other half taken off by the taps
            for (int i = 0; i < Config.crateSpawnTime / 2; i++)
                Play.Click(bar);
            Assert.Single(Crates());

            Config.maxCrates = 2;
            // Three spawn times of play, yet the count must stay at the new cap of two.
            Play.Run(3 * Config.crateSpawnTime);
            Assert.Equal(2, Crates().Count);

            Config.maxCrates = 10;
            Play.Run(10 * Config.crateSpawnTime);
            var crates = Crates();
            // With the cap raised to ten, crates must cover every unlocked cell, so this holds
            // only while the grid has no more than ten unlocked cells and nothing else on them.
            Assert.Equal(Grid().GetUnlockedCells().Count, crates.Count);
            Assert.All(crates, c => Assert.True(Grid().IsCellUnlocked(c.grid.gridPosition)));
            Assert.Empty(EngineDriver.Exceptions);
        }

        /// <summary>
        /// Snapshots the crates, clicks the bar while the count is unchanged, then returns the one
        /// entity not in the snapshot. It returns only once a crate can drop, so it needs a free
        /// cell and room under maxCrates.
        /// </summary>
        static Entity NextCrate()
        {
            var before = Crates();
            while (Crates().Count == before.Count)
                Play.Click(Play.View<BottomPanelView>().progressBarButton);
            return Crates().Except(before).Single();
        }

        [Fact]
        public void ATapOpensACrateIntoABuildingWithExperienceAndAFirstSeenOneShowsItsPanel() { Process.RunFresh(typeof(GridJobTests), nameof(CrateOpens)); }

        static void CrateOpens()
        {
            Play.Start();
            var crate = NextCrate();
            Play.Tap(crate);
            Assert.False(crate.hasCrate);
            Assert.Equal("residential_0", crate.building.id);
            // The first opening gives one experience, and residential_0 brings no new-building
            // panel.
            Assert.Equal(1, Experience);
            Assert.Null(Play.View<NewBuildingPanelView>());

            // A chance of 1 makes the next dropped crate a mystery box; the two seconds let its
            // spin end before the panel is closed.
            Config.mysteryBoxChance = 1;
            var box = NextCrate();
            Play.Tap(box);
            Play.Run(2f);
            Play.Click(Play.View<MysteryBoxPanelView>().closeButton);
            // Experience grows by the expGainOnPurchase of whichever building the box gave.
            Assert.Equal(1 + Play.Data.GetBuildingDataById(box.building.id).expGainOnPurchase, Experience);
            Assert.NotEqual("residential_0", box.building.id);
            Assert.NotNull(Play.View<NewBuildingPanelView>());

            // with better crates bought, the weighted pick still decides the crate's building type
            Play.Data.GetSingleData<PlayerData>("Data/defaultPlayerData").BetterCrateType = BetterCrateType.TierTwo;
            // A Residential weight of 0 leaves Commercial as the only pick, and with TierTwo set
            // the crate is expected to hold commercial_1.
            Play.Data.GetSingleData<BuildingSpawning>("Data/buildingSpawning").buildings = new[]
            {
                new Cargo { weight = 0, type = BuildingType.Residential }, new Cargo { weight = 1, type = BuildingType.Commercial },
            };
            Assert.Equal("commercial_1", NextCrate().crate.buildingData.id);
            Assert.Empty(EngineDriver.Exceptions);
        }

        [Fact]
        public void DragMovesSwapsMergesWithExperienceAndLandAndSnapsBackFromALockedCell() { Process.RunFresh(typeof(GridJobTests), nameof(Drags)); }

        static void Drags()
        {
            Play.Start();
            Play.Run(8 * Config.crateSpawnTime + 1);
            foreach (var crate in Crates())
                Play.Tap(crate);
            var buildings = OnGrid().Where(e => !e.hasCrate).ToList();
            // Eight spawn times plus a second bring eight crates, and each opening adds one
            // experience.
            Assert.Equal(8, buildings.Count);
            Assert.Equal(8, Experience);
            // Single proves exactly one unlocked cell stays empty after the eight openings.
            var free = Grid().GetUnlockedCells().Single(c => Grid().GetEntity(c.coordinate) == null).coordinate;

            var moved = buildings[0];
            var from = moved.grid.gridPosition;
            // let go off the free cell's centre, toward a neighbour, then on the diagonal
            Play.Drag(moved, free, offset: new Vector3(0.4f * Config.cellSizeX, 0));
            // Let go 0.4 cells off centre, the building still lands on the free cell and leaves
            // its old cell empty.
            Assert.Same(moved, Grid().GetEntity(free));
            Assert.Null(Grid().GetEntity(from));
            Play.Drag(buildings[4], from, offset: new Vector3(-0.4f * Config.cellSizeX, 0.4f * Config.cellSizeY));
            Assert.Same(buildings[4], Grid().GetEntity(from));

            var target = buildings[1].grid.gridPosition;
            Assert.False(Grid().IsCellUnlocked(new CityIntVector2(0, 1)));
            // Dropped on buildings[1]'s cell, buildings[2] merges into residential_1, adds its
            // expGain and unlocks cell (0, 1), which was locked before.
            Play.Drag(buildings[2], target);
            var merged = Grid().GetEntity(target);
            Assert.Equal("residential_1", merged.building.id);
            Assert.Equal(8 + merged.experience.expGain, Experience);
            Assert.True(Grid().IsCellUnlocked(new CityIntVector2(0, 1)));
            Assert.NotNull(Play.View<NewBuildingPanelView>());

            var swapped = buildings[3];
            var swappedFrom = swapped.grid.gridPosition;
            // Dropping a different building on the merged one swaps their cells instead of merging
            // them.
            Play.Drag(swapped, target);
            Assert.Same(swapped, Grid().GetEntity(target));
            Assert.Same(merged, Grid().GetEntity(swappedFrom));

            Assert.False(Grid().IsCellUnlocked(new CityIntVector2(0, 0)));
            // A drop on the locked cell (0, 0) is refused, and the view goes back exactly to its
            // own cell's centre.
            Play.Drag(swapped, new CityIntVector2(0, 0));
            Assert.Same(swapped, Grid().GetEntity(target));
            Assert.Equal(Grid().GetCellPosition(target.x, target.y), swapped.view.view.transform.position);

            // a tap lets a building go on its own cell, which is no move; a temp-locked building does not follow the finger
            var mover = AchievementManager.Instance.GetAchievement(AchievementType.Move, WorldType.First);
            double moves = mover.Value;
            Play.Tap(swapped);
            Assert.Equal(moves, mover.Value);
            // Set directly on the cell rather than through play, so the next drag starts from a
            // temp-locked cell.
            Grid().Cells.Single(c => c.coordinate == target).isTempLocked = true;
            Play.Drag(swapped, swappedFrom);
            Assert.Same(swapped, Grid().GetEntity(target));
            Assert.Equal(Grid().GetCellPosition(target.x, target.y), swapped.view.view.transform.position);

            Assert.Empty(EngineDriver.Exceptions);
        }
    }
}
