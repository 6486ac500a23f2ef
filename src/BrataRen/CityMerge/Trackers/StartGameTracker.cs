/*
 * Sends "start_game" on the first install and on each return, with the gold and crates both
 * towns earned while the game was away.
 */
using System.Collections.Generic;

namespace BrataRen.CityMerge.Trackers
{
    public static class StartGameTracker
    {
        public static void Init()
        {
        }

        public static void Track()
        {
            TrackerPayload.Send("start_game", new Dictionary<string, string>());
        }

        public static void Track(long offlineCoin, int offlineCrates, long offlineCoinSunset, int offlineCratesSunset)
        {
            TrackerPayload.Send("start_game", new Dictionary<string, string>
            {
                { "offline_coin", offlineCoin.ToString() },
                { "offline_crates", offlineCrates.ToString() },
                { "offline_coin_sunset", offlineCoinSunset.ToString() },
                { "offline_crates_sunset", offlineCratesSunset.ToString() },
            });
        }
    }
}
