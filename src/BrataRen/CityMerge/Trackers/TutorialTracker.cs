/*
 * Sends "tutorial" with the step each time a tutorial step completes.
 */
using System.Collections.Generic;
using BrataRen.CityMerge.Tutorial;

namespace BrataRen.CityMerge.Trackers
{
    public static class TutorialTracker
    {
        public static void Init()
        {
            TutorialController.OnComplete -= OnComplete;
            TutorialController.OnComplete += OnComplete;
        }

        static void OnComplete(string step)
        {
            TrackerPayload.Send("tutorial", new Dictionary<string, string> { { "step", step } });
        }
    }
}
