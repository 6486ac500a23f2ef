/*
 * Looks up how much soft currency a building produces from two per-level tables set in the
 * inspector. One table covers the first world and the other covers every other world. The rate
 * doubles while a party house is having fun.
 */
using UnityEngine;
using Entitas;
using BrataRen.Framework.Services;
using BrataRen.CityMerge.Data;
using BrataRen.Framework.Services.Database;
using System.Timers;
using BrataRen.Framework.SceneAttach;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Context;
using BrataRen.Framework.Services.UserService;
using static BrataRen.CityMerge.Data.DataKeys.DataKeys;
namespace BrataRen.CityMerge {
    [CreateAssetMenu]
    public class SoftCurrencyGenFactory : ScriptableObject {
        [SerializeField]
        private double[] softCurrencyGen;
        [SerializeField]
        private double[] softCurrencyGenSecondWorld;

        private static SoftCurrencyGenFactory instance;

        private SoftCurrencyGenFactory () {

        }

        public static SoftCurrencyGenFactory Instance {
            get {
                // Loaded lazily from a Resources asset named SoftCurrencyGenFactory and then
                // cached; Resources.Load returns null if no such asset exists.
                return instance ?? (instance = Resources.Load<SoftCurrencyGenFactory> ("SoftCurrencyGenFactory"));
            }
        }

        public double GetsoftCurrencyGen (Entity entitiy, WorldArea.WorldType worldType) {
            // level indexes the table directly, so it must be below the table length. Example: a
            // table value of 12.5 with the party running gives 25.
            int level = entitiy.building.level;
            int partyMultiplier = (entitiy.hasPartyHouse && entitiy.partyHouse.HavingFun) ? 2 : 1;

            if (worldType == WorldArea.WorldType.First)
                return softCurrencyGen[level] * partyMultiplier;
            else
                return softCurrencyGenSecondWorld[level] * partyMultiplier;
        }
    }
}
