/*
 * Holds the Unity Animator that belongs to a game entity.
 */
using Entitas;
using Entitas.CodeGenerator;
using UnityEngine;

namespace BrataRen.CityMerge.Components
{
    [Game]
    public class AnimatorComponent : IComponent {

        public Animator animator;
    }
}
