/*
 * Relays buy clicks from the shop's generated item list to a single controller callback and
 * forwards close-button clicks. Whenever the list binding creates its items, the view collects
 * every ShopItemController under shopItemRoot. It then resubscribes to each one's buy event.
 */
using System.Collections.Generic;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.UI;
using BrataRen.CityMerge.Audio;

using UnityEngine.Events;

using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.CityMerge.UI.Views
{
	/// <summary>
	/// View for the currency shop panel
	/// </summary>
	public class CurrencyShopPanelView : UIView
	{
		public Button closeButton;
		public GameObject shopItemRoot;

		List<ShopItemController> shopItems;

		ListComponentBinding currencyShopListBinding;

		UnityAction<ShopItemController> onStoreitemClicked;

		protected override void Awake ()
		{
			base.Awake ();

			currencyShopListBinding = GetComponentInChildren<ListComponentBinding> ();
			// Detaching before attaching keeps an item that survives a rebuild from ending up with
			// two subscriptions. Removing a handler that was never added has no effect in C#.
			currencyShopListBinding.OnListItemsCreatedEvent += delegate {
				shopItems = new List<ShopItemController>(shopItemRoot.GetComponentsInChildren<ShopItemController>());
				DetachEventHandlers();
				AttachEventHandlers();
			};
		}

		private void DetachEventHandlers() {
			foreach (ShopItemController itemController in shopItems) {
				itemController.OnClickedBuyEvent -= OnItemBuyButtonClicked;
			}
		}

		private void AttachEventHandlers() {
			foreach (ShopItemController itemController in shopItems) {
				itemController.OnClickedBuyEvent += OnItemBuyButtonClicked;
			}
		}

		void OnItemBuyButtonClicked(ShopItemController itemController) {
			if (onStoreitemClicked != null) {
				onStoreitemClicked(itemController);
			}
		}

		public void BindOnItemClickedHandler (UnityAction<ShopItemController> onClick)
		{
			// Replaces any earlier callback, so only the last bound handler receives clicks. The
			// close button, by contrast, accumulates listeners.
			onStoreitemClicked = onClick;
		}

		public void BindCloseButtonHandler (UnityAction onClick)
		{
			closeButton.onClick.AddListener (onClick);
		}
	}
}
