/*
 * Controls the panel that sends the player to the currency shop. It takes the view registered as
 * "currency_redirect_shop_view", registers itself under the same id, and binds the close and shop
 * buttons.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.UI;
using BrataRen.CityMerge.UI.Views;
using UnityEngine.Events;

namespace BrataRen.CityMerge.UI
{
    public class CurrShopRedirectPanelController : IUIController
    {
        private UINavigationController navigationController;
        private CurrShopRedirectPanelView panelView;

        public CurrShopRedirectPanelController(UINavigationController navigationController)
        {
            this.navigationController = navigationController;
            panelView = navigationController.GetRegisteredView<CurrShopRedirectPanelView>("currency_redirect_shop_view");

            navigationController.RegisterController(this, "currency_redirect_shop_view");

            panelView.BindOnCloseButton(OnPanelClose);
            panelView.BindOnShopButton(OnShopRedirect);
        }

        void OnPanelClose()
        {
            navigationController.CloseView(panelView.viewId);
        }

        /// <summary>
        /// The redirect panel is closed before "currency_shop_view" is pushed, so it does not stay
        /// open behind the shop.
        /// </summary>
        void OnShopRedirect()
        {
            OnPanelClose();
            navigationController.PushView("currency_shop_view", false);
        }

        public void OnViewAppear()
        {
        }

        public void OnViewDisappear()
        {
        }
    }
}
