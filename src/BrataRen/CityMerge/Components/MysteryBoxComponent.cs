/*
 * Mystery box entity data: the prefab path to spawn and the ID of its crate.
 */
using Entitas;
using Entitas.CodeGenerator;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BrataRen.CityMerge.Components
{
    [Game]
    public class MysteryBoxComponent : IComponent
    {
        public string prefabPath;
        public string crateId;
    }
}
