/*
 * Sends "merge" each time two buildings merge (GameController.OnTutorialMerge fires on every merge).
 */
using System.Collections.Generic;
using BrataRen.CityMerge.Controllers;

namespace BrataRen.CityMerge.Trackers
{
    public static class MergeTracker
    {
        public static void Init()
        {
            GameController.OnTutorialMerge -= OnMerge;
            GameController.OnTutorialMerge += OnMerge;
        }

        static void OnMerge()
        {
            TrackerPayload.Send("merge", new Dictionary<string, string>());
        }
    }
}
