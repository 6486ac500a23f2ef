/*
 * Replaces part of the Entitas library (not the real library): the list caches, the name helper,
 * the entity exceptions, the blueprint types, the pool attribute and the view-destroy extension
 * that src/Entitas and the game use.
 */
using System;
using System.Collections.Generic;

namespace Entitas {
    public static class EntitasCache {
        static readonly Stack<List<IComponent>> _componentLists = new Stack<List<IComponent>>();
        static readonly Stack<List<int>> _intLists = new Stack<List<int>>();

        public static List<IComponent> GetIComponentList() {
            return _componentLists.Count > 0 ? _componentLists.Pop() : new List<IComponent>();
        }

        public static void PushIComponentList(List<IComponent> list) {
            list.Clear();
            _componentLists.Push(list);
        }

        public static List<int> GetIntList() {
            return _intLists.Count > 0 ? _intLists.Pop() : new List<int>();
        }

        public static void PushIntList(List<int> list) {
            list.Clear();
            _intLists.Push(list);
        }
    }

    public static class EntityExtension {
        const string COMPONENT_SUFFIX = "Component";

        public static string RemoveComponentSuffix(this string componentName) {
            return componentName.EndsWith(COMPONENT_SUFFIX, StringComparison.Ordinal)
                ? componentName.Substring(0, componentName.Length - COMPONENT_SUFFIX.Length)
                : componentName;
        }
    }

    public class EntitasException : Exception {
        public EntitasException(string message, string hint)
            : base(hint != null ? (message + "\n" + hint) : message) {
        }
    }

    public class EntityIsNotEnabledException : EntitasException {
        public EntityIsNotEnabledException(string message)
            : base(message + "\nEntity is not enabled!", "The entity has already been destroyed.") {
        }
    }

    public class EntityAlreadyHasComponentException : EntitasException {
        public EntityAlreadyHasComponentException(int index, string message, string hint)
            : base(message + "\nEntity already has a component at index " + index + "!", hint) {
        }
    }

    public class EntityDoesNotHaveComponentException : EntitasException {
        public EntityDoesNotHaveComponentException(int index, string message, string hint)
            : base(message + "\nEntity does not have a component at index " + index + "!", hint) {
        }
    }

    public class EntityIsAlreadyRetainedByOwnerException : EntitasException {
        public EntityIsAlreadyRetainedByOwnerException(Entity entity, object owner)
            : base("'" + owner + "' cannot retain " + entity + "!\nEntity is already retained by this object!",
                "The entity must be released by this object first.") {
        }
    }

    public class EntityIsNotRetainedByOwnerException : EntitasException {
        public EntityIsNotRetainedByOwnerException(Entity entity, object owner)
            : base("'" + owner + "' cannot release " + entity + "!\nEntity is not retained by this object!",
                "An entity can only be released from objects that retain it.") {
        }
    }
}

namespace Entitas.Serialization.Blueprints {
    public class ComponentBlueprint {
        public int index;
        public string fullTypeName;

        /// <summary>
        /// This only creates a fresh instance with default field values and ignores entity.
        /// Entitas's blueprint also takes the component from the entity's pool and fills in its
        /// saved members.
        /// </summary>
        public IComponent CreateComponent(Entity entity) {
            return (IComponent)Activator.CreateInstance(Type.GetType(fullTypeName, true));
        }
    }

    public class Blueprint {
        public ComponentBlueprint[] components;
    }
}

namespace Entitas.CodeGenerator {
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class PoolAttribute : Attribute {
        /// <summary>
        /// poolName is dropped in this stub; Entitas's attribute keeps it.
        /// </summary>
        public PoolAttribute(string poolName) {
        }
    }
}

namespace Entitas.Unity.VisualDebugging {
    public static class GameObjectDestroyExtension {
        /// <summary>
        /// This always uses Object.Destroy, unlike Entitas, which calls DestroyImmediate when the
        /// editor is not playing.
        /// </summary>
        public static void DestroyGameObject(this UnityEngine.GameObject gameObject) {
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}
