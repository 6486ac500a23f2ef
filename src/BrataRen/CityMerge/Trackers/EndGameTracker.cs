/*
 * Counts the length of a game and the taps on the crate bar, and sends them as "end_game" when the
 * game goes to the background. typeInt tells how the game ended: 0 by the player, 1 by an interstitial.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace BrataRen.CityMerge.Trackers
{
    public static class EndGameTracker
    {
        public static int typeInt;
        static float _duration;
        static int _counter;

        public static void Init()
        {
            _duration = 0;
            _counter = 0;
        }

        public static void UpdateGameDuration()
        {
            _duration += Time.unscaledDeltaTime;
        }

        public static void IncreaseCounter()
        {
            _counter++;
        }

        public static void SendEvent()
        {
            TrackerPayload.Send("end_game", new Dictionary<string, string>
            {
                { "duration", ((int)_duration).ToString(CultureInfo.InvariantCulture) },
                { "crate_taps", _counter.ToString() },
                { "type", typeInt.ToString() },
            });
            Init();
        }
    }
}
