/*
 * Error popup view that reports a failed rewarded video to analytics whenever it is enabled and
 * binds a close callback behind a click sound.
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
	public class ErrorPanelView : UIView
	{
        private AnalyticsService analytics;
        public Button closeButton;

        /// <summary>
        /// OnEnable runs on every activation, so each showing of the popup sends one event; the
        /// analytics service is fetched again each time.
        /// </summary>
        private void OnEnable()
        {
            analytics = ServiceLocator.Instance.GetService<AnalyticsService>();
            analytics.TrackEvent(AnalyticsEvents.UI, new Dictionary<string, string>
                {
                    {"type", "rewarded_failed"},
                    {"screen", "error_popup" }
                });
        }

        public void BindOnCloseButton(UnityEngine.Events.UnityAction callback)
        {
            closeButton.onClick.AddListener(() => AudioController.Inst.PlayEffect(AudioEvents.BUTTON_CLICKED));
            closeButton.onClick.AddListener(callback);
        }
    }
}
