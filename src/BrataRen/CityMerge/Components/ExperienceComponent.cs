/*
 * Holds the experience gain of an entity as a whole number.
 */
using Entitas;
using Entitas.CodeGenerator;

namespace BrataRen.CityMerge.Components
{
    [Game]
    public class ExperienceComponent : IComponent
    {
        public int expGain;    
    }
}
