/*
 * Controls the rate-us popup: closing or pressing unlike just closes the view, while pressing like
 * closes it and then opens the app's store page through Application.OpenURL.
 */
using BrataRen.CityMerge.UI.Views;
using BrataRen.Framework.UI;
using UnityEngine;

namespace BrataRen.CityMerge.UI
{
    public class RateUsPanelController : IUIController
    {
        private UINavigationController navigationController;
        private RateUsPanelView panelView;
        public RateUsPanelController(UINavigationController navigationController)
        {
            this.navigationController = navigationController;
            panelView = navigationController.GetRegisteredView<RateUsPanelView>(AppViews.RATE_US);
            navigationController.RegisterController(this, AppViews.RATE_US);

            panelView.BindOnCloseButton(OnPanelClose);
            // Like and unlike get separate handlers even though only like does more than close.
            panelView.BindOnLikeButton(OnLikePressed);
            panelView.BindOnUnlikeButton(OnUnlikePressed);
        }
        private void OnPanelClose()
        {
            navigationController.CloseView(panelView.viewId);
        }

        private void OnLikePressed()
        {
            // The view is closed before handing off to the store page, so the popup is not left
            // open behind it.
            navigationController.CloseView(panelView.viewId);
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.brataren.mergetown");
        }
        private void OnUnlikePressed()
        {
            navigationController.CloseView(panelView.viewId);
        }
        public void OnViewAppear()
        {
        }

        public void OnViewDisappear()
        {

        }
    }
}
