/*
 * Replaces part of the Entitas library (not the real library): the Pool that makes, keeps and
 * destroys the game's entities, its Groups and the PoolMetaData that names its components.
 * Compiled into the game assembly, since Pool reaches Entity's internal members.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Entitas {
    public class PoolMetaData {
        public readonly string poolName;
        public readonly string[] componentNames;
        public readonly Type[] componentTypes;

        public PoolMetaData(string poolName, string[] componentNames, Type[] componentTypes) {
            this.poolName = poolName;
            this.componentNames = componentNames;
            this.componentTypes = componentTypes;
        }
    }

    public class Pool {
        readonly int _totalComponents;
        readonly Stack<IComponent>[] _componentPools;
        readonly PoolMetaData _metaData;
        readonly List<Entity> _entities = new List<Entity>();
        int _creationIndex;

        public Pool(int totalComponents, int startCreationIndex, PoolMetaData metaData) {
            _totalComponents = totalComponents;
            _creationIndex = startCreationIndex;
            _metaData = metaData;
            _componentPools = new Stack<IComponent>[totalComponents];
        }

        internal IEnumerable<Entity> entities { get { return _entities; } }

        /// <summary>
        /// Each call builds a new Entity. Unlike Entitas, which reuses destroyed entities, this
        /// stub never recycles them.
        /// </summary>
        public Entity CreateEntity() {
            var entity = new Entity(_totalComponents, _componentPools, _metaData);
            entity._creationIndex = _creationIndex++;
            entity.Retain(this);
            _entities.Add(entity);
            return entity;
        }

        public bool HasEntity(Entity entity) {
            return _entities.Contains(entity);
        }

        public void DestroyEntity(Entity entity) {
            if (!_entities.Remove(entity)) {
                throw new EntitasException("'" + _metaData.poolName + "' cannot destroy " + entity + "!",
                    "Did you destroy it already?");
            }
            entity.destroy();
            entity.Release(this);
            entity.removeAllOnEntityReleasedHandlers();
        }

        /// <summary>
        /// Each call returns a new Group that filters all entities on every GetEntities call.
        /// Entitas instead caches one group per matcher and keeps it updated.
        /// </summary>
        public Group GetGroup(IMatcher matcher) {
            return new Group(this, matcher);
        }
    }

    public class Group {
        readonly Pool _pool;
        readonly IMatcher _matcher;

        internal Group(Pool pool, IMatcher matcher) {
            _pool = pool;
            _matcher = matcher;
        }

        public Entity[] GetEntities() {
            return _pool.entities.Where(_matcher.Matches).ToArray();
        }
    }
}
