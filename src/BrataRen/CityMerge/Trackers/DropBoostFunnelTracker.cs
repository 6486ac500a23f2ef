/*
 * Sends "drop_boost_funnel" with each step of the drop-increase shop (storeOpen, itemClicked, success ...).
 */
using System.Collections.Generic;

namespace BrataRen.CityMerge.Trackers
{
    public static class DropBoostFunnelTracker
    {
        public static void Init()
        {
        }

        public static void Track(string step)
        {
            TrackerPayload.Send("drop_boost_funnel", new Dictionary<string, string> { { "step", step } });
        }
    }
}
