using Entitas;
using Entitas.CodeGenerator;

namespace BrataRen.CityMerge.Components
{
    [Game]
    public class WorldComponent : IComponent
    {
        public WorldArea.WorldType WorldType;
    }
}
