/*
 * Drives the faster-crates popup, where a watched rewarded video resets the faster-crates timer. A
 * tap on the rewarded button either shows a ready video at once, or marks the button as loading,
 * waits for the ad manager's load event and schedules a five-second check that pushes the error
 * popup if the video still has not loaded. The close path, the load handler and the timeout check
 * each clear the ad manager's load-video handler before acting.
 */
using BrataRen.CityMerge.UI.Views;
using BrataRen.Framework.UI;
using UnityEngine;
using Game.Scripts.Controllers;
using BrataRen.CityMerge.Audio;

namespace BrataRen.CityMerge.UI
{
    public class FasterCratesPanelController : IUIController
    {
        private UINavigationController navigationController;
        private FasterCratesPanelView panelView;
        private GameConfig _gameConfig;
        private GameDataContext _gameDataContext;
        

        private FasterCratesController _fasterCratesController;

        public FasterCratesPanelController(UINavigationController navigationController, FasterCratesController fasterCratesController, GameConfig gameConfig, GameDataContext gameDataContext)
        {
            this.navigationController = navigationController;
            _gameDataContext = gameDataContext;
            _fasterCratesController = fasterCratesController;
            _gameConfig = gameConfig;

            panelView = navigationController.GetRegisteredView<FasterCratesPanelView>(AppViews.FASTER_CRATES_POPUP);
            navigationController.RegisterController(this, AppViews.FASTER_CRATES_POPUP);

            panelView.BindOnCloseButton(OnPanelClose);
            panelView.BindOnRewardedButton(OnRewarded);
        }

        private void OnPanelClose()
        {
            // Clears the pending load handler so a video that finishes loading after the popup
            // closed does not start playing.
            CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
            navigationController.CloseView(panelView.viewId);
        }

        private void OnGiveReward()
        {
            // Assigns the configured duration rather than adding to it, so watching again while
            // the boost is active restarts the full period.
            _fasterCratesController.remainingTime = _gameConfig.fasterCratesTime;
            
            navigationController.CloseView(AppViews.FASTER_CRATES_POPUP);
            Debug.Log("watch faster crates rewarded : " + _gameConfig.fasterCratesTime);
        }

        private void OnRewarded()
        {
            Debug.Log("pressd faster crates rewarded");
            
            Debug.Log("pressed rewarded button from doubleProductionRewardedButton");

            if (!CityMergeServices.GetAdManager().IsProcessing())
            {
                if (CityMergeServices.GetAdManager().CanShowRewardedVideo())
                {
                    CityMergeServices.GetAdManager().ShowRewardedVideo(OnGiveReward);
                }
                else
                {
                    _gameDataContext.SetRewardedButtonState("loadingVideo");

                    // The delayed check fires in five seconds whether or not the video loads; it
                    // only acts if the handler below is still attached.
                    LeanTween.delayedCall(5f, ChangeRewardedState);
                    CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
                    // The handler detaches itself before showing the video, so the later
                    // five-second check finds no handler and does not push the error popup.
                    CityMergeServices.GetAdManager().LoadVideoEventHandler += () =>
                    {
                        CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();

                        _gameDataContext.SetRewardedButtonState("watchRewarded");
                        CityMergeServices.GetAdManager().ShowRewardedVideo(OnGiveReward);
                    };
                }
            }
        }

        private void ChangeRewardedState()
        {
            // A handler still attached after five seconds means the video never loaded, so the
            // error popup is shown and the button is restored for a retry.
            if (CityMergeServices.GetAdManager().HasLoadVideoEventHandler())
            {
                navigationController.PushView(AppViews.ERROR_PANEL, false);
                CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
                _gameDataContext.SetRewardedButtonState("watchRewarded");
            }
        }

        public void OnViewAppear()
        {
            // Resets the button on each appearance, since an earlier visit may have closed while
            // it still showed loading.
            _gameDataContext.SetRewardedButtonState("watchRewarded");
            _gameDataContext.UpdateFasterCratesPopupSlowFastTexts();
        }

        public void OnViewDisappear()
        {

        }
    }
}
