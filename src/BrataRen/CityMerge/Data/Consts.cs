/*
 * Shared names: the log name, the player data resource path, the data-store flags that light the
 * currency-shop notification, and the residential building ids of both towns.
 */
namespace BrataRen.CityMerge
{
    public static class Consts
    {
        public const string GlobalLogName = "Global";
        public const string DEFAULT_PLAYER_DATA_PATH = "Data/defaultPlayerData";
        public const string UNLOCK_MORE_MYSTERY_NOTIFICATION = "unlockMoreMysteryNotification";
        public const string UNLOCK_FASTER_CRATES_NOTIFICATION = "unlockFasterCratesNotification";
    }
}

namespace BrataRen.CityMerge.Data
{
    public static class BuildingNames
    {
        public const string RESIDENTIAL_0 = "residential_0";
        public const string RESIDENTIAL_1 = "residential_1";
        public const string RESIDENTIAL_2 = "residential_2";
        public const string RESIDENTIAL_3 = "residential_3";
        public const string SUNSET_RESIDENTIAL_0 = "sunset_residential_0";
        public const string SUNSET_RESIDENTIAL_1 = "sunset_residential_1";
        public const string SUNSET_RESIDENTIAL_2 = "sunset_residential_2";
        public const string SUNSET_RESIDENTIAL_3 = "sunset_residential_3";
    }
}
