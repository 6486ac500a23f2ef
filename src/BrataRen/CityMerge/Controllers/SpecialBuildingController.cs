/*
 * Special buildings (Monuments) come only while the special-buildings toggle of the DataProvider is
 * on: then, whenever no Monument (as crate or building) stands in the town the spawner drops crates
 * for, one Monument crate drops there, whatever the crate count. The shipped building data holds
 * no Monument, so none drops.
 */
using System.Linq;
using Entitas;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;

namespace BrataRen.CityMerge.Controllers
{
    public class SpecialBuildingController : IInitializeSystem, IExecuteSystem
    {
        private readonly CrateSpawnController crateSpawnController;
        private readonly WorldType worldType;
        private DataProvider dataProvider;

        public SpecialBuildingController(CrateSpawnController crateSpawnController)
        {
            this.crateSpawnController = crateSpawnController;
            worldType = World.ActiveWorld;
        }

        public void Initialize()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
        }

        public void Execute()
        {
            if (!dataProvider.GetCanSpawnSpecialBuilding())
                return;

            var buildings = Pools.sharedInstance.game.GetGroup(GameMatcher.Building).GetEntities();
            if (buildings.Any(e => e.building.buildingType == BuildingType.Monument && e.hasWorld && e.world.WorldType == worldType))
                return;

            var monument = dataProvider.GetBuildingDataByTypeAndLevel(BuildingType.Monument, worldType, 0);
            if (monument == null)
                return;
            monument.worldType = worldType;
            crateSpawnController.SpawnCrate(monument, true, DataProvider.CRATE_NORMAL_RESIDENTIAL_ID);
        }
    }
}
