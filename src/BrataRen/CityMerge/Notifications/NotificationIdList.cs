/*
 * Defines the ids for the game's notification kinds, one distinct int from 1 to 6 per kind.
 */
using Entitas;
using UnityEngine;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Context;
using BrataRen.Framework.Services.UserService;
using BrataRen.CityMerge.Data;
using static BrataRen.CityMerge.Data.DataKeys.DataKeys;

namespace BrataRen.CityMerge.Notifications
{
    public static class NotificationIdList
    {
        /// <summary>
        /// These are static readonly rather than const, so callers read the value at run time
        /// instead of compiling it into their own code.
        /// </summary>
        public static readonly int Day1Retention = 1;
        public static readonly int Day7Retention = 2;
        public static readonly int LandFull = 3;
        public static readonly int MaxGoldAway = 4;
        public static readonly int DoubleCoinExpired = 5;
        public static readonly int GiftBox = 6;
    }
}
