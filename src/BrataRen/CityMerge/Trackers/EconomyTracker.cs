/*
 * Sends "economy" when gold buys a building in the shop and when diamonds pay for a mystery box respin.
 */
using System.Collections.Generic;
using System.Globalization;

namespace BrataRen.CityMerge.Trackers
{
    /// <summary>
    /// Turns gold spent in the shop and diamonds spent on respins into "economy" events through one
    /// helper that adds the building's type, id and level, then hands them to TrackerPayload.Send
    /// for the shared fields.
    /// </summary>
    public static class EconomyTracker
    {
        public static void Init()
        {
        }

        public static void SpendSoftCurrency(BuildingType type, string id, int level, double price)
        {
            // "0.##" keeps up to two decimals with a dot whatever the device locale: 99.999
            // becomes "100", 12.5 stays "12.5".
            Track("spend_soft_currency", type, id, level, price.ToString("0.##", CultureInfo.InvariantCulture));
        }

        public static void TrackGemSpendForRespin(BuildingType type, string id, int level, int cost)
        {
            Track("spend_hard_currency_respin", type, id, level, cost.ToString());
        }

        static void Track(string action, BuildingType type, string id, int level, string amount)
        {
            TrackerPayload.Send("economy", new Dictionary<string, string>
            {
                { "action", action }, { "building_type", type.ToString() }, { "building_id", id },
                { "building_level", level.ToString() }, { "amount", amount },
            });
        }
    }
}
