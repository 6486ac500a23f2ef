/*
 * Controls the double gold production popup. Its rewarded button shows a rewarded video when one
 * is ready. Otherwise it waits for the ad manager's load event, with a five-second timeout. A
 * watched video grants stackable time. The ad manager's load handler is the shared state: it is
 * removed on close, on timeout and when it fires, and cleared before a new one is attached.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using BrataRen.Framework.UI;
using BrataRen.Framework.Services;
using BrataRen.CityMerge.UI.Views;

namespace BrataRen.CityMerge.UI
{
	public class DoubleGoldProductionPanelController : IUIController {

		UINavigationController navigationController;
		DoubleGoldProductionPanelView panelView;

		GameDataContext _gameDataContext;

		public DoubleGoldProductionPanelController (UINavigationController navigationController, GameDataContext gameDataContext)
		{
			this.navigationController = navigationController;
			_gameDataContext = gameDataContext;

			panelView = navigationController.GetRegisteredView<DoubleGoldProductionPanelView> ("double_gold_production_panel");
			navigationController.RegisterController (this, "double_gold_production_panel");

			panelView.BindOnCloseButton (OnPanelClose);
			panelView.BindOnRewardedButton (OnRewarded);
		}

		void OnPanelClose()
		{
			// Dropping the pending handler stops a video that loads after closing from playing.
			CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
			navigationController.CloseView(panelView.viewId);
		}

		void OnGiveReward() {
			CityMergeServices.GetStackableService().AddStackableTime(7500f);
		}

		void OnRewarded ()
		{
			Debug.Log ("pressed rewarded button from doubleProductionRewardedButton");

			// Presses are ignored while the ad manager is processing.
			if (!CityMergeServices.GetAdManager().IsProcessing())
			{
				if (CityMergeServices.GetAdManager ().CanShowRewardedVideo ()) {
					CityMergeServices.GetAdManager().ShowRewardedVideo(OnGiveReward);
				} else {
					// No video is ready, so the button shows its loading state and
					// ChangeRewardedState runs after 5 seconds as a timeout.
					_gameDataContext.SetRewardedButtonState("loadingVideo");
					LeanTween.delayedCall (5f, ChangeRewardedState);
					CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
					// If the video loads in time, this handler detaches itself, restores the
					// button and plays the video.
					CityMergeServices.GetAdManager().LoadVideoEventHandler+= delegate {
						CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
						_gameDataContext.SetRewardedButtonState("watchRewarded");
						CityMergeServices.GetAdManager().ShowRewardedVideo(OnGiveReward);
					};
				}
			}
				
		}

		/// <summary>
		/// Changes the state of the rewarded button if we cant load ad after some seconds
		/// </summary>
		void ChangeRewardedState() 
		{	
			// A handler that is still attached means no load event arrived within the timeout, so
			// the error panel is shown and the button reset. If the video did load, the handler is
			// already gone and nothing happens.
			if (CityMergeServices.GetAdManager().HasLoadVideoEventHandler()) {
				navigationController.PushView("error_panel", false);
				CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
				_gameDataContext.SetRewardedButtonState("watchRewarded");
			}
		}

		#region IUIController implementation

		public void OnViewAppear ()
		{
			_gameDataContext.SetRewardedButtonState("watchRewarded");
		}

		public void OnViewDisappear ()
		{
		}

		#endregion

	}
}
