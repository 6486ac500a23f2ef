/*
 * View for the rate-us popup with close, like and unlike buttons; each binder adds a click-sound
 * listener before the caller's callback, and enabling the view reports a rate_us event for the
 * main screen.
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
	public class RateUsPanelView : UIView
	{
        private AnalyticsService analytics;
        public Button closeButton;
        public Button likeButton;
        public Button unlikeButton;

        /// <summary>
        /// Runs on every enable, so the event is sent each time the popup is shown rather than once
        /// per session.
        /// </summary>
        private void OnEnable()
        {
            analytics = ServiceLocator.Instance.GetService<AnalyticsService>();
            analytics.TrackEvent(AnalyticsEvents.UI, new Dictionary<string, string>
                {
                    {"type", "rate_us"},
                    {"screen", "main" }
                });
        }

        public void BindOnCloseButton(UnityEngine.Events.UnityAction callback)
        {
            closeButton.onClick.AddListener(() => AudioController.Inst.PlayEffect(AudioEvents.BUTTON_CLICKED));
            closeButton.onClick.AddListener(callback);
        }

        /// <summary>
        /// The like callback is where the controller opens the store page; this view only wires the
        /// click.
        /// </summary>
        public void BindOnLikeButton(UnityEngine.Events.UnityAction callback)
        {
            likeButton.onClick.AddListener(() => AudioController.Inst.PlayEffect(AudioEvents.BUTTON_CLICKED));
            likeButton.onClick.AddListener(callback);
        }

        public void BindOnUnlikeButton(UnityEngine.Events.UnityAction callback)
        {
            unlikeButton.onClick.AddListener(() => AudioController.Inst.PlayEffect(AudioEvents.BUTTON_CLICKED));
            unlikeButton.onClick.AddListener(callback);
        }
    }
}
