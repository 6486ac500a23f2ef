/*
 * Online gold: each building of the world pays its SoftCurrencyGenFactory rate (doubled inside the
 * factory while its party house has fun, and doubled again in the first world while the double-gold
 * boost runs) once every softCurrencyGenPeriod seconds, counted from when it was made. When
 * the gold makes a shop building affordable that was not before, the shop button shows a
 * notification ("shopNotification" for this world) until the shop is opened.
 */
using Entitas;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Pooling;
using BrataRen.Framework.Services;
using UnityEngine;

namespace BrataRen.CityMerge.Controllers
{
    public class SoftCurrencyGenerationController : IInitializeSystem, IExecuteSystem
    {
        private readonly World _world;
        private readonly GameDataContext gameDataContext;
        private DataProvider dataProvider;
        private bool couldPurchase;

        public SoftCurrencyGenerationController(World world, GameDataContext gameDataContext)
        {
            _world = world;
            this.gameDataContext = gameDataContext;
        }

        public bool HasNewItemInShop
        {
            set { gameDataContext.SetValue("shopNotification", value, _world.Type); }
        }

        public void HideShopNotification()
        {
            gameDataContext.SetValue("shopNotification", false, _world.Type);
        }

        public void Initialize()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            couldPurchase = dataProvider.CanPurchaseAnyBuilding();
        }

        public void Execute()
        {
            bool earned = false;
            foreach (var entity in _world.GetAllBuildingEntities())
            {
                if (entity.hasCrate || !entity.hasSoftCurrencyGenerator)
                    continue;

                var generator = entity.softCurrencyGenerator;
                if (Time.time < generator.nextSoftCurrGenTime)
                    continue;
                Earn(entity);
                earned = true;
                generator.nextSoftCurrGenTime = Time.time + generator.softCurrencyGenPeriod;
            }

            if (!earned)
                return;
            bool canPurchase = dataProvider.CanPurchaseAnyBuilding();
            if (canPurchase && !couldPurchase)
                HasNewItemInShop = true;
            couldPurchase = canPurchase;
        }

        void Earn(Entity entity)
        {
            double amount = SoftCurrencyGenFactory.Instance.GetsoftCurrencyGen(entity, _world.Type);
            if (_world.Type == WorldType.First && CityMergeServices.GetStackableService().enableGoldProduction)
                amount *= 2;
            dataProvider.AddSoftCurrency(amount, _world.Type);

            if (_world.Type == World.ActiveWorld && entity.hasView && entity.view.view != null)
            {
                var fx = ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject(_world.Type == WorldType.First ? "goldFX" : "bucksFX");
                fx.transform.position = entity.view.view.transform.position;
            }
        }
    }
}
