/*
 * View for the faster-crates popup: it sends an analytics event each time it is enabled and lets
 * the controller bind its close and rewarded-video buttons, each with a click sound that runs
 * before the callback.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.UI;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.CityMerge.UI.Views
{
	public class FasterCratesPanelView : UIView
	{
        private AnalyticsService analytics;
        public Button closeButton;
        public Button fasterCratesRewardedButton;

        /// <summary>
        /// Fires on every enable, so each time the popup is shown counts as one view in analytics.
        /// </summary>
        private void OnEnable()
        {
            analytics = ServiceLocator.Instance.GetService<AnalyticsService>();
            analytics.TrackEvent(AnalyticsEvents.UI, new Dictionary<string, string>
                {
                    {"type", "faster_crates_pop_up"},
                    {"screen", "faster_crates_pop_up" }
                });
        }

        public void BindOnCloseButton(UnityEngine.Events.UnityAction callback)
        {
            closeButton.onClick.AddListener(() => AudioController.Inst.PlayEffect(AudioEvents.BUTTON_CLICKED));
            closeButton.onClick.AddListener(callback);
        }

        /// <summary>
        /// Bound once in the controller's constructor; binding again would add a second pair of
        /// listeners.
        /// </summary>
        public void BindOnRewardedButton(UnityEngine.Events.UnityAction callback)
        {            
            fasterCratesRewardedButton.onClick.AddListener(() => AudioController.Inst.PlayEffect(AudioEvents.BUTTON_CLICKED));
            fasterCratesRewardedButton.onClick.AddListener(callback);
        }
		
    }
}
