/*
 * These tests cover DataProvider's currency, experience, building-level and crate-entity rules.
 * Each test starts from a fresh engine with all pools set, and Boot registers one new provider
 * with ServiceLocator.
 */
using System;
using System.Collections.Generic;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;
using Entitas;
using Xunit;

namespace CityMerge.Tests
{
    [Collection("engine")]
    public class DataTests
    {
        readonly DataProvider dataProvider;

        public DataTests()
        {
            Fresh.Engine();
            Pools.sharedInstance.SetAllPools();
            dataProvider = Boot();
        }

        static DataProvider Boot()
        {
            var provider = new DataProvider();
            ServiceLocator.Boot(new Dictionary<Type, IProvider> { { typeof(DataProvider), provider } });
            return provider;
        }

        [Fact]
        public void SpendingMoreGoldThanHeldFailsAndKeepsTheBalance()
        {
            dataProvider.AddSoftCurrency(100, WorldType.First);

            // A spend larger than the balance returns false and leaves the 100 unchanged. A spend
            // of 60 then succeeds and leaves 40.
            Assert.False(dataProvider.SpendGold(150, WorldType.First));
            Assert.Equal(100, dataProvider.GetPlayerSoftCurrency(WorldType.First));
            Assert.True(dataProvider.SpendGold(60, WorldType.First));
            Assert.Equal(40, dataProvider.GetPlayerSoftCurrency(WorldType.First));
        }

        [Fact]
        public void ExperienceOverAThresholdRaisesTheLevelAndTellsTheOldAndNewLevel()
        {
            var changes = new List<(int, int, WorldType)>();
            dataProvider.PlayerLevelChangeHandler += (oldLevel, level, world) => changes.Add((oldLevel, level, world));
            int next = dataProvider.GetExperienceRequired(1, WorldType.First);

            // One point short of the threshold raises no level event.
            dataProvider.GainExperience(next - 1, WorldType.First);
            Assert.Empty(changes);
            dataProvider.GainExperience(1, WorldType.First);

            // The handler receives the old level, the new level and the world, here (1, 2, First),
            // exactly once.
            Assert.Equal(new[] { (1, 2, WorldType.First) }, changes);
            Assert.Equal(2, dataProvider.GetRealPlayerLevel(WorldType.First));
            // Levels are kept per world, so Second stays at level 1.
            Assert.Equal(1, dataProvider.GetRealPlayerLevel(WorldType.Second));
        }

        [Fact]
        public void BuildingLevelsGoUpToTheLastThenThereIsNone()
        {
            var last = dataProvider.GetBuildingById(BuildingNames.SUNSET_RESIDENTIAL_0);
            // The walk through the levels stops at the first building data whose maxMergeMult is
            // 1, which is taken as the top level.
            while ((int)last.maxMergeMult != 1)
                last = dataProvider.GetBuildingDataByTypeAndLevel(BuildingType.Residential, WorldType.Second, last.level + 1);

            for (int level = 1; level <= last.level; level++)
            {
                // Every level up to the top gives an entity with view, animator and party-house
                // components.
                var building = dataProvider.GetBuildingByTypeAndLevel(BuildingType.Residential, WorldType.Second, level);
                Assert.Equal(level, building.building.level);
                Assert.True(building.hasView && building.hasAnimator && building.hasPartyHouse);
            }
            // One level past the top gives null rather than an entity.
            Assert.Null(dataProvider.GetBuildingByTypeAndLevel(BuildingType.Residential, WorldType.Second, last.level + 1));
        }

        [Fact]
        public void ACrateEntityCarriesCrateBuildingViewAndWorld()
        {
            var inside = dataProvider.GetBuildingDataByTypeAndLevel(BuildingType.Residential, WorldType.Second, 0);

            var crate = dataProvider.GetCrateDataById(DataProvider.CRATE_NORMAL_RESIDENTIAL_SUNSET_ID).CreateEntity(inside, true);

            Assert.True(crate.hasCrate && crate.hasBuilding && crate.hasView && crate.hasWorld);
            Assert.Same(inside, crate.crate.buildingData);
            // The true passed to CreateEntity shows up as wasPurchased.
            Assert.True(crate.crate.wasPurchased);
            Assert.Equal(WorldType.Second, crate.world.WorldType);
            Assert.False(crate.hasMysteryBox);
            // Only the mystery-box spawn crate adds the mystery-box component.
            Assert.True(dataProvider.GetCrateDataById(DataProvider.MYSTERY_BOX_SPAWN_ID).CreateEntity(inside, false).hasMysteryBox);
        }
    }
}
