/*
 * Controls the doubled panel. It looks up the "doubled_panel" view, registers itself for that id
 * and closes the view when its close button is pressed. Its appear and disappear callbacks do
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using BrataRen.Framework.UI;
using BrataRen.Framework.Services;
using BrataRen.CityMerge.UI.Views;

namespace BrataRen.CityMerge.UI
{
	public class DoubledPanelController : IUIController
	{
		UINavigationController navigationController;
		DoubledPanelView panelView;

		/// <summary>
		/// The view must already be registered with the navigation controller under
		/// "doubled_panel".
		/// </summary>
		public DoubledPanelController (UINavigationController navigationController)
		{
			this.navigationController = navigationController;

			panelView = navigationController.GetRegisteredView<DoubledPanelView> ("doubled_panel");
			navigationController.RegisterController (this, "doubled_panel");

			panelView.BindOnCloseButton (OnPanelClose);
		}

		void OnPanelClose()
		{
			navigationController.CloseView(panelView.viewId);
		}


		#region IUIController implementation

		public void OnViewAppear ()
		{
		}

		public void OnViewDisappear ()
		{
		}

		#endregion
	}
}
