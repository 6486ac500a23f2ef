/*
 * Keeps the list of entities placed in the world, gives each a numeric id from a fixed table of
 * 1000 slots, and writes buildings and crates back to the saved player data. Initialize must run
 * first, because saving reads through the DataProvider it fetches. AddEntity and RemoveEntity keep
 * the list and the id table in step and, by default, save after each change. The query methods
 * filter that same list by component or world type. DestroyEntity removes the scene object and the
 * Entitas entity but leaves the list and the id table to RemoveEntity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entitas;
using UnityEngine;
using BrataRen.CityMerge.Controls;
using BrataRen.CityMerge.Data;
using BrataRen.Framework;
using BrataRen.Framework.Services;
using BrataRen.Framework.SceneAttach;
using BrataRen.Framework.Context;
using BrataRen.Framework.Services.UserService;
using Game.Scripts.Data;
using static BrataRen.CityMerge.Data.DataKeys.DataKeys;
using BrataRen.Framework.Pooling;

namespace BrataRen.CityMerge
{
    public class WorldManager: IInitializeSystem, IExecuteSystem, IDragHandler
    {
        #region members
        private DataProvider dataProvider;
        /// <summary>
        /// Static, so every WorldManager shares one id table; true marks a slot as taken.
        /// </summary>
        private static readonly bool[] Ids = new bool[1000];
        public List<Entity> worldEntities = new List<Entity>();
        #endregion

        #region methods
        public void Initialize(){
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
        }

        public void Execute()
        {
            foreach (Entity entity in worldEntities)
            {
            }
        }

        /// <summary>
        /// Acts only while the game pool still holds the entity, so a second call does nothing; the
        /// entity is expected to have a view.
        /// </summary>
        public void DestroyEntity(Entity entity){
            if(Pools.sharedInstance.game.HasEntity(entity)){
                UnityEngine.Object.Destroy(entity.view.view);

                Pools.sharedInstance.game.DestroyEntity(entity);
            }
        }

        public void AddEntity(Entity entity, bool persistChange = true)
        {
            // A repeated add returns here, so it never locks a second id or saves again.
            if(worldEntities.Contains(entity))
                return;

            worldEntities.Add(entity);

            // This is the lowest free slot: with slots 0 and 1 taken it is 2. It is written to the
            // view only while entityId is -1, meaning no id has been assigned yet.
            int id = GetAvailableId();
            string buildingID = "NONE";
            if (entity.view.entityId == -1)
            {
                entity.view.entityId = id;
                if (entity.hasCrate)
                {
                    buildingID = entity.crate.crateId;
                }
                else if (entity.hasMysteryBox)
                {
                    buildingID = entity.mysteryBox.crateId;
                }
                else if (entity.hasBuilding)
                {
                    buildingID = entity.building.id;
                }
            }

            LockId(entity.view.entityId);

            // Passing false lets a caller add many entities and then save once with
            // PersistMapChanges.
            if(persistChange)
                PersistMapChanges();
        }

        public void RemoveEntity(Entity entity, bool persistChange = true)
        {
            if(!worldEntities.Contains(entity))
                return;
            worldEntities.Remove(entity);

            // The slot is freed only when the entity still has a view, and UnLockId ignores an
            // entityId of -1.
            if(entity.hasView)
                UnLockId(entity.view.entityId);

            if(persistChange)
                PersistMapChanges();
        }
            
        /// <summary>
        /// Filters by run-time type, so the as cast cannot yield null after the is check.
        /// </summary>
        public List<T> GetEntities<T>() where T : Entity
        {
            var result = new List<T>();

            foreach (var entity in worldEntities)
            {
                if(entity is T)
                {
                    result.Add(entity as T);
                }
            }

            return result;
        }
            
        /// <summary>
        /// Rewrites the saved building lists from scratch: the top-level list and every world's
        /// list are cleared, then refilled from worldEntities. Only entities with a building or
        /// crate component are saved, so mystery boxes and other entities are left out.
        /// </summary>
        public void PersistMapChanges(){
            
            PlayerData player = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null);
            player.playerBuildings.Clear();

            foreach (PlayerNewWorldData worldData in player.NewWorldData){
                worldData.Buildings.Clear();
            }
                
            foreach(Entity entity in worldEntities){
                if(entity.hasBuilding || entity.hasCrate){
                    player.AddPlayerBuilding(entity);
                }
            }
                
            dataProvider.PersistData("Data/defaultPlayerData", player);
        }

        public Entity GetEntityWithView(GameObject view){
            // Searches the Entitas Grid group rather than worldEntities and expects every entity
            // in it to have a view; returns null when no view matches.
            Entity[] entities = Pools.sharedInstance.game.GetGroup(GameMatcher.Grid).GetEntities();
            foreach (Entity entity in entities)
            {
                if (entity.view.view == view)
                {
                    return entity;
                }
            }

            return null;
        }

        public List<Entity> GetAllGridEntities(WorldArea.WorldType type){
            List<Entity> worldGrid = new List<Entity>();
            foreach (Entity entity in worldEntities)
            {
                if (entity.hasGrid && entity.hasWorld && entity.world.WorldType == type)
                {
                    worldGrid.Add(entity);
                }
            }

            return worldGrid;
        }

        public List<Entity> GetAllSoftCurrGenEntities()
        {
            List<Entity> result = new List<Entity>();
            foreach (Entity entity in worldEntities)
            {
                if (entity.hasSoftCurrencyGenerator)
                {
                    result.Add(entity);
                }
            }

            return result;
        }
        /// <summary>
        /// Unlike the grid query, this reads entity.world without checking hasWorld, so every
        /// building must carry a world component; the crate query below has the same requirement.
        /// </summary>
        public List<Entity> GetAllBuildingEntities(WorldArea.WorldType type)
        {
            List<Entity> result = new List<Entity>();
            foreach (Entity entity in worldEntities)
            {
                if(entity.hasBuilding && entity.world.WorldType == type)
                {
                    result.Add(entity);
                }
            }

            return result;
        }

        public List<Entity> GetAllCrateEntities(WorldArea.WorldType type)
        {
            List<Entity> result = new List<Entity>();
            foreach (Entity entity in worldEntities)
            {
                if (entity.hasCrate && entity.world.WorldType == type)
                {
                    result.Add(entity);
                }
            }

            return result;
        }

        public List<Entity> GetAllShakerEntities()
        {
            List<Entity> result = new List<Entity>();
            foreach (Entity entity in worldEntities)
            {
                if (entity.hasShake)
                {
                    result.Add(entity);
                }
            }

            return result;
        }


        /// <summary>
        /// Scans linearly from slot 0 and throws once all 1000 slots are taken.
        /// </summary>
        public int GetAvailableId()
        {
            for (int i = 0; i < Ids.Length; i++)
            {
                if (!Ids[i])
                    return i;
            }

            throw new System.Exception("Not Available Entity Id!");
        }
            
        /// <summary>
        /// Negative ids such as the unassigned -1 are ignored; an id of 1000 or more would throw
        /// IndexOutOfRangeException.
        /// </summary>
        public void LockId(int id)
        {
            if(id > -1)
                Ids[id] = true;
        }

        public void UnLockId(int id)
        {
            if(id > -1)
                Ids[id] = false;
        }
        #endregion

        #region events
        /// <summary>
        /// Both drag handlers return false for every entity.
        /// </summary>
        public bool OnDragStart(Entity entity)
        {
            return false;
        }

        public bool OnDragEnd(Entity entity)
        {
            return false;
        }
        #endregion
    }
}
