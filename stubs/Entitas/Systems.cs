/*
 * Replaces part of the Entitas library (not the real library): the system interfaces and the
 * Systems list that initializes and executes them in the order they were added.
 */
using System.Collections.Generic;

namespace Entitas {
    public interface IComponent {
    }

    public interface ISystem {
    }

    public interface IInitializeSystem : ISystem {
        void Initialize();
    }

    public interface IExecuteSystem : ISystem {
        void Execute();
    }

    public interface ICleanupSystem : ISystem {
        void Cleanup();
    }

    public class Systems : IInitializeSystem, IExecuteSystem {
        readonly List<IInitializeSystem> _initializeSystems = new List<IInitializeSystem>();
        readonly List<IExecuteSystem> _executeSystems = new List<IExecuteSystem>();

        /// <summary>
        /// Only initialize and execute systems are kept, so cleanup systems added here are never
        /// called, unlike in Entitas.
        /// </summary>
        public virtual Systems Add(ISystem system) {
            var initializeSystem = system as IInitializeSystem;
            if (initializeSystem != null) {
                _initializeSystems.Add(initializeSystem);
            }
            var executeSystem = system as IExecuteSystem;
            if (executeSystem != null) {
                _executeSystems.Add(executeSystem);
            }
            return this;
        }

        public void Initialize() {
            for (int i = 0; i < _initializeSystems.Count; i++) {
                _initializeSystems[i].Initialize();
            }
        }

        public void Execute() {
            for (int i = 0; i < _executeSystems.Count; i++) {
                _executeSystems[i].Execute();
            }
        }
    }
}
