/*
 * Holds the double production popup's close and rewarded buttons, each bound so that a click sound
 * plays before the callback. It also reports a "ui" analytics event every time the panel is
 * enabled.
 */
using System.Collections.Generic;
using BrataRen.Framework.UI;
using BrataRen.Framework.Services.Analytics;
using BrataRen.CityMerge.Audio;
using UnityEngine.Events;
using UnityEngine.UI;
using BrataRen.Framework.Services;

namespace BrataRen.CityMerge.UI.Views
{
	public class DoubleGoldProductionPanelView : UIView {

		public Button closeButton;
		public Button doubleProductionRewardedButton;
        private AnalyticsService analytics;

		/// <summary>
		/// Runs on every enable, not only the first, so each showing of the popup sends one event.
		/// The analytics service is looked up each time.
		/// </summary>
		void OnEnable()
		{
			analytics = ServiceLocator.Instance.GetService<AnalyticsService>();

			var eventName = "ui";
			var eventData = new Dictionary<string, string>
			{
				{"type", "double_production_pop_up"},
				{"screen", "double_production_pop_up"}
			};
			analytics.TrackEvent(eventName, eventData);
		}

		public void BindOnCloseButton(UnityAction callback)
		{
			closeButton.onClick.AddListener(() => AudioController.Inst.PlayEffect ("buttonClicked", false, 1.0f, 1.0f));
			closeButton.onClick.AddListener(callback);

		}

		public void BindOnRewardedButton(UnityAction callback)
		{
			doubleProductionRewardedButton.onClick.AddListener(() => AudioController.Inst.PlayEffect ("buttonClicked", false, 1.0f, 1.0f));
			doubleProductionRewardedButton.onClick.AddListener (callback);
		}

	}

} // namespace BrataRen.CityMerge.UI.Views
