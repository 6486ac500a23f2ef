/*
 * Controls the new-building discovery popup: while it is shown it plays the discovery sound effect
 * and keeps HasDiscover true, and when it goes away it stops that effect and clears the flag,
 * logging both transitions.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.UI.Views;
using BrataRen.Framework.Logger;
using BrataRen.Framework.UI;
using UnityEngine;

namespace BrataRen.CityMerge.UI
{
    public class NewBuildingPanelController : IUIController
    {
        /// <summary>
        /// True only between OnViewAppear and OnViewDisappear, so other code can tell whether the
        /// popup is up.
        /// </summary>
        public bool HasDiscover;

        private NewBuildingPanelView panelView;
        private UINavigationController navigationController;

        private const string _discoveryEventId = "discoveryBuilding";

        public NewBuildingPanelController(UINavigationController navigationController)
        {
            this.navigationController = navigationController;
            panelView = navigationController.GetRegisteredView<NewBuildingPanelView>(AppViews.NEW_BUILDING_PANEL);
            navigationController.RegisterController(this, AppViews.NEW_BUILDING_PANEL);

            panelView.BindOnCloseButton(OnPanelClose);
        }

        private void OnPanelClose()
        {
            navigationController.CloseView(panelView.viewId);
        }

        public void OnViewAppear()
        {
            AudioController.Inst.PlayEffect(_discoveryEventId);
            HasDiscover = true;
            GGLogger.GetLogWriter(LogCatagories.Global).Info("new_building_panel appeared");
        }

        public void OnViewDisappear()
        {
            // Stops the same effect id started on appear, so the sound does not outlast the popup.
            AudioController.Inst.StopEffect(_discoveryEventId);
            HasDiscover = false;
            GGLogger.GetLogWriter(LogCatagories.Global).Info("new_building_panel disappeared");
        }

    }
}
