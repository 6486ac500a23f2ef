/*
 * One building of Data/Buildings/building_data: its line, town and level, the experience it gives,
 * its size in cells, its view prefab, its shop price and how often it pays out. maxMergeMult is 1
 * on the last level of a line. AddBuildingProperties turns an entity (a new one or an opened crate)
 * into this building; it replaces what is there, so calling it twice is harmless.
 */
using System;
using BrataRen.CityMerge.WorldArea;
using Entitas;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace BrataRen.CityMerge
{
    [Serializable]
    public class BuildingVO
    {
        public string id;
        public string displayName;
        public string shopImage;
        public string prefabPath;
        [JsonConverter(typeof(StringEnumConverter))]
        public BuildingType buildingType;
        public WorldType worldType;
        public int level;
        public int expGain;
        public int expGainOnPurchase;
        public CityIntVector2 dimensions;
        public float maxMergeMult;
        public float softCurrencyGenPeriod;
        public double price;

        /// <summary>
        /// The entity keeps its world and grid position. With generatesCurrency false the
        /// soft-currency generator is left out (the mystery panel sets the rolled building this way
        /// before the crate opener calls again with true).
        /// </summary>
        public void AddBuildingProperties(Entity entity, bool generatesCurrency = true)
        {
            var world = entity.hasWorld ? entity.world.WorldType : worldType;
            entity.ReplaceWorld(world);
            entity.ReplaceBuilding(buildingType, id, level, prefabPath);
            entity.ReplaceExperience(expGain);
            entity.ReplaceGrid(dimensions, entity.hasGrid ? entity.grid.gridPosition : new CityIntVector2(-1, -1));
            if (world == WorldType.Second && !entity.hasPartyHouse)
                entity.AddPartyHouse(false);
            if (generatesCurrency)
                entity.ReplaceSoftCurrencyGenerator(SoftCurrencyGenFactory.Instance.GetsoftCurrencyGen(entity, world),
                    softCurrencyGenPeriod, Time.time + softCurrencyGenPeriod);
        }

        /// <summary>
        /// Swaps the entity's view for a new instance of this building's prefab at the same place and
        /// takes the prefab's Animator.
        /// </summary>
        public void LoadBuildingPrefabForEntity(Entity entity)
        {
            var view = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(prefabPath));
            var entityId = -1;
            if (entity.hasView)
            {
                entityId = entity.view.entityId;
                if (entity.view.view != null)
                {
                    view.transform.position = entity.view.view.transform.position;
                    UnityEngine.Object.Destroy(entity.view.view);
                }
            }
            entity.ReplaceView(view, entityId);
            entity.ReplaceAnimator(view.GetComponentInChildren<Animator>());
        }
    }
}
