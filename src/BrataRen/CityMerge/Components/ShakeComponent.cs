/*
 * Shake timing for an entity: when the next shake is due and the wait between shakes, which
 * defaults to 1.
 */
using Entitas;
using Entitas.CodeGenerator;

namespace BrataRen.CityMerge.Components
{
    [Game]
    public class ShakeComponent : IComponent
    {
        public float nextShakeTime;
        public float shakeWaitTime = 1f;
    }
}
