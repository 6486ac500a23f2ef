/*
 * Sends "store_funnel" with each step of the currency store, the item clicked last and the screen
 * the store was opened from.
 */
using System.Collections.Generic;

namespace BrataRen.CityMerge.Trackers
{
    public static class StoreFunnelTracker
    {
        public static string item;
        public static string screen;

        public static void Init()
        {
            item = string.Empty;
            screen = string.Empty;
        }

        public static void Track(string step)
        {
            TrackerPayload.Send("store_funnel", new Dictionary<string, string>
            {
                { "step", step }, { "item", item ?? string.Empty }, { "screen", screen ?? string.Empty },
            });
        }
    }
}
