/*
 * Building entity data: its type, ID, level and prefab path; the type is written to JSON as its
 * enum name, not as a number.
 */
using Entitas;
using Entitas.CodeGenerator;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BrataRen.CityMerge.Components
{
    [Game]
    public class BuildingComponent : IComponent
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public BuildingType buildingType;
        public string id;
        public int level;
        public string prefabPath;
    }
}
