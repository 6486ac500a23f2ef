/*
 * One crate of Data/Buildings/building_data. A crate with mysteryLevels is a mystery or gift box:
 * opening it rolls a building of buildingType at one of those levels. A crate entity also carries
 * a building component (the building inside), so the worlds count it among their buildings.
 */
using System;
using BrataRen.CityMerge.WorldArea;
using Entitas;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace BrataRen.CityMerge.Data
{
    [Serializable]
    public class CrateVO
    {
        public string id;
        public string prefabPath;
        [JsonConverter(typeof(StringEnumConverter))]
        public BuildingType buildingType;
        public WorldType worldType;
        public int[] mysteryLevels;
        public int respinCost;
        public float shakeWaitTime;

        public bool IsMysteryBox { get { return mysteryLevels != null && mysteryLevels.Length > 0; } }

        /// <summary>
        /// Makes the crate entity holding buildingData, in buildingData's world; the grid controller
        /// gives it its cell.
        /// </summary>
        public Entity CreateEntity(BuildingVO buildingData, bool wasPurchased)
        {
            var entity = Pools.sharedInstance.game.CreateEntity();
            entity.AddView(UnityEngine.Object.Instantiate(Resources.Load<GameObject>(prefabPath)), -1);
            entity.AddCrate(id, prefabPath, buildingData, wasPurchased);
            entity.AddBuilding(buildingData.buildingType, buildingData.id, buildingData.level, buildingData.prefabPath);
            entity.AddWorld(buildingData.worldType);
            entity.AddGrid(buildingData.dimensions, new CityIntVector2(-1, -1));
            entity.AddShake(shakeWaitTime, Time.time + shakeWaitTime);
            if (IsMysteryBox)
                entity.AddMysteryBox(prefabPath, id);
            return entity;
        }
    }
}
