/*
 * Wires the error popup to the navigation controller: the constructor looks up the registered
 * view, registers itself under the same id and binds the close button. Each time the popup appears
 * it asks the ad manager to prepare a rewarded video, since the other panels push this popup when
 * a video failed to load in time.
 */
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI.Views;
using BrataRen.Framework.Services;
using BrataRen.Framework.UI;
using BrataRen.Framework.Utils;
using UnityEngine;

namespace BrataRen.CityMerge.UI
{
    public class ErrorPanelController : IUIController
    {
        private UINavigationController navigationController;
        private ErrorPanelView panelView;

        public ErrorPanelController(UINavigationController navigationController)
        {
            this.navigationController = navigationController;
            panelView = navigationController.GetRegisteredView<ErrorPanelView>(AppViews.ERROR_PANEL);
            navigationController.RegisterController(this, AppViews.ERROR_PANEL);

            panelView.BindOnCloseButton(OnPanelClose);
        }

        private void OnPanelClose()
        {
            navigationController.CloseView(panelView.viewId);
        }

        public void OnViewAppear()
        {
            CityMergeServices.GetAdManager().PrepareRewardedVideo();
        }

        public void OnViewDisappear()
        {

        }

    }
}
