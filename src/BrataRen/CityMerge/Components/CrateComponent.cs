/*
 * Crate entity data: its ID, its prefab path, the building it holds and a purchase flag that
 * starts as false.
 */
using Entitas;
using Entitas.CodeGenerator;

namespace BrataRen.CityMerge.Components
{
    [Game]
    public class CrateComponent: IComponent
    {
        public string crateId;
        public string cratePrefabPath;
        public BuildingVO buildingData;
        public bool wasPurchased = false;
    }
}
