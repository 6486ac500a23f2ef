using Entitas;
using Entitas.CodeGenerator;

namespace BrataRen.CityMerge.Components
{
    [Game]
    public class GridComponent : IComponent
    {
        public CityIntVector2 dimensions;
        public CityIntVector2 gridPosition;
    }
}
