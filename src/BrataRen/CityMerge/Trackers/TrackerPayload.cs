/*
 * The values every tracker event carries (game index, grid capacity, gold per minute of both
 * towns, the revenue-cheater mark, the active town and its building count), and the one place
 * that hands the events to the AnalyticsService.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.Database;

namespace BrataRen.CityMerge.Trackers
{
    /// <summary>
    /// Holds the context every analytics event carries and adds it in Send, which each tracker
    /// calls. Capacity and both gold-per-minute rates are cached from their setters and sent as
    /// last set. The game index and revenue-cheater mark live in the data store, so they outlast a
    /// session.
    /// </summary>
    public static class TrackerPayload
    {
        const string GAME_INDEX_KEY = "game_index";
        const string REVENUE_CHEATER_KEY = "revenue_cheater";

        /// <summary>
        /// Indexed by the WorldType value of the active town in Send; while it is null, the
        /// building count is left out.
        /// </summary>
        static World[] _worlds;
        static float _capacity;
        static double _currencyPerMinute;
        static double _currencyPerMinuteSunset;

        public static void Init(World[] worlds)
        {
            _worlds = worlds;
        }

        static IDataStore Database
        {
            get { return ServiceLocator.Instance.GetService<IDataStore>(); }
        }

        public static void IncreaseGameIndex()
        {
            Database.SetFloat(GAME_INDEX_KEY, Database.GetFloat(GAME_INDEX_KEY) + 1);
        }

        public static void SetCapacity(float capacity)
        {
            _capacity = capacity;
        }

        public static void SetCurrencyPerMinute(double value)
        {
            _currencyPerMinute = value;
        }

        public static void SetCurrencyPerMinuteSunset(double value)
        {
            _currencyPerMinuteSunset = value;
        }

        public static void MarkAsRevenueCheater()
        {
            Database.SetBool(REVENUE_CHEATER_KEY, true);
        }

        internal static void Send(string eventName, Dictionary<string, string> data)
        {
            var analytics = ServiceLocator.Instance.GetService<AnalyticsService>();
            // Without an analytics service the event is dropped before any common fields are
            // added.
            if (analytics == null)
                return;

            var culture = CultureInfo.InvariantCulture;
            // Common fields are written into the caller's dictionary and replace any same-named
            // key it set; the stored float index is truncated, so 4.0 becomes "4".
            data[GAME_INDEX_KEY] = ((int)Database.GetFloat(GAME_INDEX_KEY)).ToString();
            data[REVENUE_CHEATER_KEY] = Database.GetBool(REVENUE_CHEATER_KEY).ToString();
            data["capacity"] = _capacity.ToString("0.##", culture);
            data["currency_per_minute"] = _currencyPerMinute.ToString("0.##", culture);
            data["currency_per_minute_sunset"] = _currencyPerMinuteSunset.ToString("0.##", culture);
            data["world"] = World.ActiveWorld.ToString();
            var world = _worlds == null ? null : _worlds[(int)World.ActiveWorld];
            if (world != null)
                data["buildings"] = world.GetAllBuildingEntities().Count(e => !e.hasCrate).ToString();
            analytics.TrackEvent(eventName, data);
        }
    }
}
