/*
 * These tests check that changes made through DataProvider appear in the "gamedata" context. The
 * constructor registers the context with ContextManager and calls ListenUpdateEvent, which links
 * provider changes to context paths.
 */
using System;
using System.Collections.Generic;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.Services;
using Entitas;
using Xunit;

namespace CityMerge.Tests
{
    [Collection("engine")]
    public class ContextTests
    {
        readonly DataProvider dataProvider = new DataProvider();
        readonly GameDataContext context = new GameDataContext("gamedata");

        public ContextTests()
        {
            Fresh.Engine();
            Pools.sharedInstance.SetAllPools();
            ServiceLocator.Boot(new Dictionary<Type, IProvider>
            {
                { typeof(DataProvider), dataProvider },
                { typeof(StackableService), new StackableService() },
            });
            ContextManager.Inst.RegisterContext(context);
            context.ListenUpdateEvent();
        }

        [Fact]
        public void GoldAndExperienceChangesReachTheContext()
        {
            dataProvider.AddSoftCurrency(100, WorldType.First);
            dataProvider.SpendGold(60, WorldType.First);
            dataProvider.GainExperience(dataProvider.GetExperienceRequired(1, WorldType.First), WorldType.First);

            // 100 added minus 60 spent leaves 40. Experience equal to the level-1 requirement
            // gives level 2.
            Assert.Equal(40, context.GetValue<double>("hud.soft.First"));
            Assert.Equal(dataProvider.GetExperienceRequired(1, WorldType.First), context.GetValue<int>("hud.xp.First"));
            Assert.Equal(2, context.GetValue<int>("hud.level.First"));
        }

        [Fact]
        public void MaxCratesReachesThePathItsReadersUse()
        {
            context.SetHasHitMaxCrates(true);

            // The value is read through ContextManager's registry by name, not through the test's
            // own field.
            Assert.True(ContextManager.Inst["gamedata"].GetValue<bool>("maxCrates"));
        }
    }
}
