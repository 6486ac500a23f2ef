/*
 * Recomputes on each Execute how much soft currency the buildings of both worlds produce and
 * publishes the result. Execute sums every non-crate generator entity from WorldManager into a
 * First-world total or an other-world total, and doubles the First total when the stackable gold
 * boost is on. It sends both per-minute totals to TrackerPayload and stores per-second values in
 * GameDataContext. The change event is raised only for the First world.
 */
using System;
using Entitas;
using BrataRen.CityMerge.Trackers;
using BrataRen.CityMerge.WorldArea;

namespace BrataRen.CityMerge.Controllers
{
    public class GoldPerMinuteController : IInitializeSystem, IExecuteSystem
    {
        private WorldManager worldManager;
        private GameDataContext gameDataContext;
        public event CurrencyPerMinuteChange CurrencyPerMinuteChangeHandler;

        public GoldPerMinuteController(WorldManager worldManager, GameDataContext gameDataContext)
        {
            this.worldManager = worldManager;
            this.gameDataContext = gameDataContext;
        }

        public void Initialize()
        {
        }

        public void Execute()
        {
            var cpmGreenland = 0.0;
            var cpmSunsetRise = 0.0;
            var entities = worldManager.GetEntities<Entity>();
            foreach (var entity in entities)
            {
                if (entity.hasCrate || !entity.hasSoftCurrencyGenerator)
                    continue;
                if(entity.world.WorldType == WorldType.First){
                    // The rate per minute is the generated amount divided by the period, times 60;
                    // for example, 5 every 10 s gives 30. Every world type other than First is
                    // added to the sunset total.
                    cpmGreenland += (SoftCurrencyGenFactory.Instance.GetsoftCurrencyGen(entity, entity.world.WorldType)) / entity.softCurrencyGenerator.softCurrencyGenPeriod * 60d;

                }
                else{
                    cpmSunsetRise += (SoftCurrencyGenFactory.Instance.GetsoftCurrencyGen(entity, entity.world.WorldType)) / entity.softCurrencyGenerator.softCurrencyGenPeriod * 60d;
                }
            }
            if(CityMergeServices.GetStackableService().enableGoldProduction)
            {
                cpmGreenland *=2;
            }
            TrackerPayload.SetCurrencyPerMinute(cpmGreenland);
            var prevValue = gameDataContext.GetCurrentGoldPerSecond(WorldType.First);
            var currentValue = cpmGreenland / 60d;
            TrackerPayload.SetCurrencyPerMinuteSunset(cpmSunsetRise);
            var currentValueSunRise = cpmSunsetRise / 60d;
            gameDataContext.SetGoldPerSec(currentValue, WorldType.First);
            gameDataContext.SetGoldPerSec(currentValueSunRise, WorldType.Second);
            // Only a First-world per-second change larger than 0.001 raises the event, and the
            // value passed is per second, not per minute.
            if (Math.Abs(prevValue - currentValue) > 0.001)
                OnCurrencyPerMinuteChangeHandler(currentValue);

        }

        protected virtual void OnCurrencyPerMinuteChangeHandler(double currencyPerMinute)
        {
            var handler = CurrencyPerMinuteChangeHandler;
            if (handler != null) handler(currencyPerMinute);
        }
    }
}
