/*
 * Stores an entity's components in a fixed array indexed by component id, where a null slot means
 * the component is absent. Add, Replace and Remove all report changes through the OnComponent
 * events and clear the cached component lists and ToString text. Every discarded component is
 * pushed onto a per-index Stack from the array passed to the constructor, so CreateComponent can
 * reuse it instead of allocating. Ownership is a set of owner objects: Retain adds one, and
 * Release removes one and fires OnEntityReleased when the set empties. After destroy runs, the
 * entity is disabled and any add, replace or remove throws.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Entitas {
    /// Entity is the core data object in a Pool.
    /// You should only create new entities by calling Pool.CreateEntity().
    /// Use Entity to add, replace or remove IComponent to an entity.
    /// Each IComponent should only store data, no logic at all.
    public partial class Entity {

        /// Occurs when a component gets added.
        public event EntityChanged OnComponentAdded;

        /// Occurs when a component gets removed.
        public event EntityChanged OnComponentRemoved;

        /// Occurs when a component gets replaced.
        public event ComponentReplaced OnComponentReplaced;

        /// Occurs when an entity gets released and is not retained anymore.
        public event EntityReleased OnEntityReleased;

        public delegate void EntityChanged(Entity entity, int index, IComponent component);
        public delegate void ComponentReplaced(Entity entity, int index, IComponent previousComponent, IComponent newComponent);
        public delegate void EntityReleased(Entity entity);

        internal int _creationIndex;
        /// <summary>
        /// Starts true and is cleared only by destroy; once it is false, AddComponent,
        /// RemoveComponent and ReplaceComponent throw EntityIsNotEnabledException.
        /// </summary>
        internal bool _isEnabled = true;

        private readonly int _totalComponents;
        /// <summary>
        /// One slot per component index; a non-null entry means the entity has that component,
        /// which is all HasComponent checks.
        /// </summary>
        private readonly IComponent[] _components;
        /// <summary>
        /// Per-index stacks of discarded components; entries may be null until GetComponentPool
        /// creates them on first use.
        /// </summary>
        private readonly Stack<IComponent>[] _componentPools;
        private readonly PoolMetaData _poolMetaData;

        // cache
        private IComponent[] _componentsCache;
        /// <summary>
        /// Caches for GetComponents, GetComponentIndices and ToString; each is set to null when the
        /// data it reflects changes and is rebuilt on the next read.
        /// </summary>
        private int[] _componentIndicesCache;
        private string _toStringCache;

        /// <summary>
        /// The set of objects currently retaining the entity; HashSet membership is what makes a
        /// second Retain by the same owner throw.
        /// </summary>
        public readonly HashSet<object> owners = new HashSet<object>();

        public Entity(int totalComponents, Stack<IComponent>[] componentPools, PoolMetaData poolMetaData = null) {
            _totalComponents = totalComponents;
            _components = new IComponent[totalComponents];
            _componentPools = componentPools;

            // Without metadata, component names fall back to their index as text, e.g. with 3
            // components the names are "0", "1" and "2", so error messages still have something to
            // print.
            if(poolMetaData != null) {
                _poolMetaData = poolMetaData;
            } else {
                var componentNames = new string[totalComponents];
                for(int i = 0; i < componentNames.Length; i++) {
                    componentNames[i] = i.ToString();
                }
                _poolMetaData = new PoolMetaData("No Pool", componentNames, null);
            }
        }

        public int totalComponents { get { return _totalComponents; } }
        public int creationIndex { get { return _creationIndex; } }
        public bool isEnabled { get { return _isEnabled; } }

        public Stack<IComponent>[] componentPools {
            get { return _componentPools; }
        }

        public PoolMetaData poolMetaData {
            get { return _poolMetaData; }
        }

        /// Adds a component
        /// Entity.AddComponent(GameComponentIds.Player, new PlayerComponent());
        public Entity AddComponent(int index, IComponent component) {
            // The enabled check runs first, so a destroyed entity always reports
            // EntityIsNotEnabledException.
            if(!_isEnabled) {
                throw new EntityIsNotEnabledException(
                    "Cannot add component '" +
                    _poolMetaData.componentNames[index] + "' to " +
                    this + "!");
            }

            if (HasComponent(index)) {
                throw new EntityAlreadyHasComponentException(
                    index,
                    "Cannot add component '" +
                    _poolMetaData.componentNames[index] + "' to " +
                    this + "!",
                    "You should check if an entity already has the component " +
                    "before adding it or use entity.ReplaceComponent()."
                );
            }

            // All three caches are cleared because the component list, the index list and the
            // ToString text all change when a slot is filled.
            _components[index] = component;
            _componentsCache = null;
            _componentIndicesCache = null;
            _toStringCache = null;

            if(OnComponentAdded != null) {
                OnComponentAdded(this, index, component);
            }

            return this;
        }

        /// Entity.RemoveComponent(GameComponentIds.Player);
        public Entity RemoveComponent(int index) {
            if(!_isEnabled) {
                throw new EntityIsNotEnabledException(
                    "Cannot remove component '" +
                    _poolMetaData.componentNames[index] + "' from " +
                    this + "!");
            }

            if(!HasComponent(index)) {
                throw new EntityDoesNotHaveComponentException(
                    index,
                    "Cannot remove component '" +
                    _poolMetaData.componentNames[index] + "' from " +
                    this + "!",
                    "You should check if an entity has the component" +
                    "before removing it."
                );
            }

            // Removal is a replace with null, which raises OnComponentRemoved rather than
            // OnComponentReplaced and recycles the old instance.
            replaceComponent(index, null);

            return this;
        }

        /// Entity.ReplaceComponent(GameComponentIds.Player, new PlayerComponent());
        /// Replaces an existing component or adds it if it doesn't exist.
        public Entity ReplaceComponent(int index, IComponent component) {
            if(!_isEnabled) {
                throw new EntityIsNotEnabledException(
                    "Cannot replace component '" +
                    _poolMetaData.componentNames[index] + "' on " +
                    this + "!");
            }

            // There are three outcomes. A filled slot is replaced, or cleared when component is
            // null; an empty slot given a component gets it added; an empty slot given null is
            // left alone. So ReplaceComponent(i, null) on an entity without i returns quietly,
            // unlike RemoveComponent(i).
            if(HasComponent(index)) {
                replaceComponent(index, component);
            } else if (component != null) {
                AddComponent(index, component);
            }

            return this;
        }

        private void replaceComponent(int index, IComponent replacement) {
            var previousComponent = _components[index];
            // Comparison is by reference. Passing the very instance already stored skips the slot
            // write and the push, and only re-raises OnComponentReplaced with the same object as
            // old and new.
            if(replacement != previousComponent) {
                _components[index] = replacement;
                _componentsCache = null;
                // On a replace the slot stays filled, so only the component cache is cleared here;
                // the index cache and ToString text are cleared only on removal below.
                if(replacement != null) {
                    if(OnComponentReplaced != null) {
                        OnComponentReplaced(this, index, previousComponent, replacement);
                    }
                } else {
                    _componentIndicesCache = null;
                    _toStringCache = null;
                    if(OnComponentRemoved != null) {
                        OnComponentRemoved(this, index, previousComponent);
                    }
                }

                // The discarded instance goes onto this index's stack for reuse by
                // CreateComponent. The push comes after the events, so listeners receive the old
                // instance before it can be handed out again.
                GetComponentPool(index).Push(previousComponent);

            } else if(OnComponentReplaced != null){
                OnComponentReplaced(this, index, previousComponent, replacement);
            }
        }

        /// Entity.GetComponent(GameComponentIds.Player);
        public IComponent GetComponent(int index) {
            // Throws for an empty slot instead of returning null, so callers test HasComponent
            // first.
            if(!HasComponent(index)) {
                throw new EntityDoesNotHaveComponentException(
                    index,
                    "Cannot get component '" +
                    _poolMetaData.componentNames[index] +
                    "' from " + this + "!",
                    "You should check if an entity " +
                    "has the componentbefore getting it."
                );
            }

            return _components[index];
        }

        /// Entity.GetComponents();
        public IComponent[] GetComponents() {
            // Rebuilt only after a change has cleared the cache. A temporary list is borrowed from
            // EntitasCache, copied to an array and handed back, so repeated reads return the same
            // shared array until the next change.
            if(_componentsCache == null) {
                var components = EntitasCache.GetIComponentList();
                for(int i = 0, componentsLength = _components.Length; i < componentsLength; i++) {
                    var component = _components[i];
                    if(component != null) {
                        components.Add(component);
                    }
                }
                _componentsCache = components.ToArray();
                EntitasCache.PushIComponentList(components);
            }

            return _componentsCache;
        }

        /// Entity.GetComponentIndices();
        public int[] GetComponentIndices() {
            // Indices come out in ascending order because the loop walks the slots from 0, e.g. an
            // entity with Grid (4) and View (9) yields [4, 9].
            if(_componentIndicesCache == null) {
                var indices = EntitasCache.GetIntList();
                for(int i = 0, componentsLength = _components.Length; i < componentsLength; i++) {
                    if (_components[i] != null) {
                        indices.Add(i);
                    }
                }
                _componentIndicesCache = indices.ToArray();
                EntitasCache.PushIntList(indices);
            }

            return _componentIndicesCache;
        }

        /// Entity.HasComponent(GameComponentIds.Player);
        public bool HasComponent(int index) {
            return _components[index] != null;
        }

        /// Entity.HasComponents(GameComponentIds.Player, GameComponentIds.Movement);
        public bool HasComponents(int[] indices) {
            // An empty indices array returns true, since there is nothing to miss.
            for(int i = 0, indicesLength = indices.Length; i < indicesLength; i++) {
                if (_components[indices[i]] == null) {
                    return false;
                }
            }

            return true;
        }

        /// Entity.HasAnyComponent(GameComponentIds.Player, GameComponentIds.Movement);
        public bool HasAnyComponent(int[] indices) {
            // An empty indices array returns false, since no slot can match.
            for(int i = 0, indicesLength = indices.Length; i < indicesLength; i++) {
                if (_components[indices[i]] != null) {
                    return true;
                }
            }

            return false;
        }

        /// Entity.RemoveAllComponents();
        public void RemoveAllComponents() {
            // Calls replaceComponent directly, skipping RemoveComponent's enabled check; this is
            // what lets destroy clear components after _isEnabled is already false.
            _toStringCache = null;
            for(int i = 0; i < _components.Length; i++) {
                if(_components[i] != null) {
                    replaceComponent(i, null);
                }
            }
        }

        /// <summary>
        /// Creates the stack for an index on first request and stores it back into the array, so
        /// later calls for that index get the same stack.
        /// </summary>
        public Stack<IComponent> GetComponentPool(int index) {
            var componentPool = _componentPools[index];
            if(componentPool == null) {
                componentPool = new Stack<IComponent>();
                _componentPools[index] = componentPool;
            }

            return componentPool;
        }

        /// Entity.CreateComponent(GameComponentIds.Player, typeof(PlayerComponent));
        public IComponent CreateComponent(int index, System.Type type) {
            var componentPool = GetComponentPool(index);
            // Reuses a discarded instance when this index's stack has one; otherwise it builds a
            // new object with the parameterless constructor via reflection.
            return componentPool.Count > 0 ? componentPool.Pop() : (IComponent)Activator.CreateInstance(type);
        }

        /// Entity.CreateComponent<PlayerComponent>(GameComponentIds.Player);
        public T CreateComponent<T>(int index) where T : new() {
            var componentPool = GetComponentPool(index);
            // The cast assumes everything on this index's stack is a T; the generated Add and
            // Replace methods use one component type per index.
            return componentPool.Count > 0 ? (T)componentPool.Pop() : new T();
        }

        public int retainCount { get { return owners.Count; } }

        /// entity.Retain(this);
        public Entity Retain(object owner) {
            // HashSet.Add returns false for an owner already present, which turns a second Retain
            // by the same object into EntityIsAlreadyRetainedByOwnerException.
            if(!owners.Add(owner)) {
                throw new EntityIsAlreadyRetainedByOwnerException(this, owner);
            }
            _toStringCache = null;

            return this;
        }

        /// entity.Release(this);
        public void Release(object owner) {
            if(!owners.Remove(owner)) {
                throw new EntityIsNotRetainedByOwnerException(this, owner);
            }

            _toStringCache = null;

            // OnEntityReleased fires only when the last owner lets go, e.g. after Retain(a),
            // Retain(b) and Release(a) nothing fires, and Release(b) raises it.
            if(owners.Count == 0) {
                if(OnEntityReleased != null) {
                    OnEntityReleased(this);
                }
            }
        }

        /// Destroying an entity will clean up all internal data.
        /// Only the pool can destroy an entity.
        internal void destroy() {
            // Disabling first makes any add, replace or remove that a listener attempts during the
            // removals below throw.
            _isEnabled = false;
            RemoveAllComponents();

            // Handlers are detached only after RemoveAllComponents, so listeners still get
            // OnComponentRemoved for the final removals. OnEntityReleased is kept here and cleared
            // separately by removeAllOnEntityReleasedHandlers.
            OnComponentAdded = null;
            OnComponentReplaced = null;
            OnComponentRemoved = null;
        }

        internal void removeAllOnEntityReleasedHandlers() {
            OnEntityReleased = null;
        }

        /// Returns a string representation of the entity.
        public override string ToString() {
            if(_toStringCache == null) {
                // The text has the form Entity_5(*2)(...): the creation index, then the retain
                // count after an asterisk, then the component type names passed through
                // RemoveComponentSuffix.
                var sb = new StringBuilder()
                    .Append("Entity_").Append(_creationIndex).Append("(*").Append(retainCount).Append(")")
                    .Append("(");
                var components = GetComponents();
                // lastSeparator leaves off the comma after the final name; an entity with no
                // components prints an empty pair of parentheses.
                var lastSeparator = components.Length - 1;
                for(int i = 0; i < components.Length; i++) {
                    sb.Append(EntityExtension.RemoveComponentSuffix(components[i].GetType().Name));
                    if(i < lastSeparator) {
                        sb.Append(", ");
                    }
                }

                sb.Append(")");
                _toStringCache = sb.ToString();
            }

            return _toStringCache;
        }

        /// Replaces all components with the specified blueprint.
        /// ApplyBlueprint(blueprint);
        /// ApplyBlueprint(blueprint, false);
        public Entity ApplyBlueprint(Entitas.Serialization.Blueprints.Blueprint blueprint, bool replaceComponents = false) {
            var blueprintComponents = blueprint.components;
            var blueprintComponentsCount = blueprintComponents.Length;
            for(int i = 0; i < blueprintComponentsCount; i++) {
                var bc = blueprintComponents[i];
                // With replaceComponents false, a blueprint component whose index the entity
                // already has throws, and the components applied before it stay in place.
                if(replaceComponents) {
                    this.ReplaceComponent(bc.index, bc.CreateComponent(this));
                } else {
                    this.AddComponent(bc.index, bc.CreateComponent(this));
                }
            }

            return this;
        }
    }
}
