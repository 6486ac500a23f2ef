/*
 * Runs the panel that offers to double offline earnings through a rewarded video. The constructor
 * looks up the registered view, registers itself under the same id and binds both buttons. A
 * rewarded press either shows the video at once or waits for a load event, with a 5-second timeout
 * that falls back to an error panel. The reward callback closes the panel, grants the doubled gain
 * through the active world's background spawn controller and pushes a confirmation panel. Closing
 * the panel detaches any pending load handler.
 */
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.UI.Views;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Pooling;
using BrataRen.Framework.Services;
using BrataRen.Framework.UI;
using UnityEngine.UI;
using UnityEngine;
namespace BrataRen.CityMerge.UI
{
    public class AccumulatedCurrencyPanelController :IUIController
    {
        private UINavigationController navigationController;
        /// <summary>
        /// Indexed by (int)World.ActiveWorld, so it needs one entry per world type, in enum order.
        /// </summary>
        private readonly World[] _worlds;
    

        private AccumulatedCurrencyPanelView panelView;
        private GameDataContext _gameDataContext;
        

        
        public AccumulatedCurrencyPanelController(UINavigationController navigationController, World[] worlds, GameDataContext gameDataContext)
        {
            this.navigationController = navigationController;
            _worlds = worlds;

            // The view must already be registered under this id, because it is used two lines
            // later to bind the buttons.
            panelView = navigationController.GetRegisteredView<AccumulatedCurrencyPanelView>("accumulated_currency_panel");
            _gameDataContext = gameDataContext;

            navigationController.RegisterController(this, "accumulated_currency_panel");
            

            panelView.BindOnCloseButton(OnPanelClose);
            panelView.BindOnRewardedButton(OnRewarded);
           
        }

        /// <summary>
        /// Resolved on every access, so the reward goes to whichever world is active when the video
        /// finishes, not when the panel opened.
        /// </summary>
        private BackgroundSpawnController BackgroundSpawnController => _worlds[(int) World.ActiveWorld].BackgroundSpawnController;

        /// <summary>
        /// Passed to ShowRewardedVideo as its completion callback. The panel is closed before the
        /// gain is granted and before "doubled_panel" is pushed, so the result panel opens on top
        /// of whatever lay under this one.
        /// </summary>
        void OnGiveReward()
        {
            
            navigationController.CloseView(panelView.viewId);

                BackgroundSpawnController.GiveDoubleOfflineGainRewarded();
           
  
            navigationController.PushView("doubled_panel") ;
            
            Debug.Log(" &&&&&onGiveReward");
        }

        void OnRewarded()
        {
            Debug.Log("pressed rewarded button from doubleOfflineGainRewardedButton");
            // A press while the ad manager is still busy does nothing, so repeated taps cannot
            // start a second video.
            if (!CityMergeServices.GetAdManager().IsProcessing()) {
                if (CityMergeServices.GetAdManager().CanShowRewardedVideo()) {
                    CityMergeServices.GetAdManager().ShowRewardedVideo(OnGiveReward);
                }
                else {
                    _gameDataContext.SetRewardedButtonState("loadingVideo");
                    // Starts the timeout. If no load event arrives within 5 seconds,
                    // ChangeRewardedState shows the error panel.
                    LeanTween.delayedCall(5, ChangeRewardedState);

                    // The old handler is cleared before a new one is added, and the handler clears
                    // itself when it runs, so a single load shows the video only once.
                    CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
                    CityMergeServices.GetAdManager().LoadVideoEventHandler += () => {
                        CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
                        _gameDataContext.SetRewardedButtonState("watchRewarded");
                        CityMergeServices.GetAdManager().ShowRewardedVideo(OnGiveReward);
                    };
                }
            }
        }

        /// <summary>
        /// Runs after the 5-second delay. A handler that is still attached means the video never
        /// loaded, so the error panel opens and the button goes back to "watchRewarded".
        /// </summary>
        void ChangeRewardedState()
        {
            if (CityMergeServices.GetAdManager().HasLoadVideoEventHandler())
            {
                navigationController.PushView("error_panel");
                CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
                
                    _gameDataContext.SetRewardedButtonState("watchRewarded");
                    
            }
        }

        private void OnPanelClose() {
            // Detaching here stops a late load from showing a video after the player has dismissed
            // the panel.
            CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
            navigationController.CloseView(panelView.viewId);
        }


        public void OnViewAppear()
        {
            // Resets the button state on each appearance, so a "loadingVideo" state left from an
            // earlier visit does not carry over.
            _gameDataContext.SetRewardedButtonState("watchRewarded");
        }

        public void OnViewDisappear()
        {
            
        }
        
        
    }
    
 

    
}
