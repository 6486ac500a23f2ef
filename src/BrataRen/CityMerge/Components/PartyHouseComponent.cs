/*
 * Party-house entity flag; HavingFun holds the on or off state.
 */
using Entitas;
using Entitas.CodeGenerator;

namespace BrataRen.CityMerge.Components
{
    [Game]
    public class PartyHouseComponent : IComponent
    {
        public bool HavingFun;
    }
}
