/*
 * Controls the info popup and keeps the last instance made by Create in a static field so other
 * code can reach it through Instance. Callers can attach one close callback; closing the popup
 * shuts the view first and then runs that callback once and drops it.
 */
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI.Views;
using BrataRen.Framework.Services;
using BrataRen.Framework.UI;
using BrataRen.Framework.Utils;
using UnityEngine;

namespace BrataRen.CityMerge.UI
{
    public class InfoPanelController : IUIController
    {
        private UINavigationController navigationController;
        private InfoPanelView panelView;

        private DataProvider dataProvider;

        private BackgroundSpawnController backgroundSpawnController;
        public static InfoPanelController Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Only this factory sets Instance; constructing the class directly leaves the static field
        /// unchanged.
        /// </summary>
        public static InfoPanelController Create(UINavigationController navigationController, BackgroundSpawnController backgroundSpawnController)
        {
            _instance = new InfoPanelController(navigationController, backgroundSpawnController);
            return _instance;
        }
        public InfoPanelController(UINavigationController navigationController, BackgroundSpawnController backgroundSpawnController)
        {
            this.navigationController = navigationController;
            panelView = navigationController.GetRegisteredView<InfoPanelView>(AppViews.INFO_PANEL);
            navigationController.RegisterController(this, AppViews.INFO_PANEL);

            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();

            this.backgroundSpawnController = backgroundSpawnController;

            panelView.BindOnCloseButton(OnPanelClose);
        }

        /// <summary>
        /// One-shot callback for the next close; it is assigned, not added to, so a second
        /// AddCloseEventHandler call replaces the first.
        /// </summary>
        private event CloseEventHandler _closeButtonEventHandler;

        private static InfoPanelController _instance;

        private void OnPanelClose()
        {
            navigationController.CloseView(panelView.viewId);

            if(_closeButtonEventHandler != null) {
                _closeButtonEventHandler();
                // Cleared after the call so the callback does not run again on a later close.
                _closeButtonEventHandler = null;
            } 
        }

        public void OnViewAppear()
        {
        }

        public void AddCloseEventHandler(CloseEventHandler closeEventHandler) {
            _closeButtonEventHandler = closeEventHandler;
        }

        public void OnViewDisappear()
        {

        }

    }
}
