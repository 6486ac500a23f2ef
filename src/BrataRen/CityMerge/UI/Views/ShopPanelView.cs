/*
 * Shop panel view that exposes tab toggles, buttons and the item list, and forwards item clicks to
 * handlers set by a controller. Whenever the list binding creates its items, the view collects
 * every ShopItemController under shopItemRoot and subscribes to their buy and reward events, which
 * call the stored buy or reward handler. Tab, close and mystery box bindings add listeners
 * directly to the Unity controls, while each item handler is kept in a single field, so a later
 * bind replaces an earlier one.
 */
using System.Collections.Generic;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
// ReSharper disable InconsistentNaming

namespace BrataRen.CityMerge.UI.Views
{
    public class ShopPanelView : UIView
    {
        public Toggle defaultTab;

        public Toggle residentialTabButton;

        public Toggle servicesTabButton;

        public Toggle commercialTabButton;

        public Button closeButton;

        public Button mysteryBoxButton;
        public Button mysteryBoxCountDownButton;
        public GameObject shopItemRoot;

        public RectTransform scrollViewContent;

        private List<ShopItemController> shopItems;
        public ListComponentBinding shopListComponentBinding;

        private UnityAction<ShopItemController> onShopitemClicked;

        private UnityAction<ShopItemController> onItemRewardButtonClicked;

        protected override void Awake()
        {
            base.Awake();

            // 当shop中的list分配到child了，我们会尝试绑定点击事件
            shopListComponentBinding.OnListItemsCreatedEvent += delegate
            {
                // Rebuilt from the scene each time the list is created, so rows added by the
                // binding are picked up.
                shopItems = new List<ShopItemController>(shopItemRoot.GetComponentsInChildren<ShopItemController>());

                // Detaching before attaching stops a row that was already subscribed from getting
                // a second subscription.
                DetachEventHandlers();
                AttachEventHandlers();
            };
        }

        private void DetachEventHandlers()
        {
            foreach (var item in shopItems)
            {
                item.OnClickedBuyEvent -= OnItemBuyButtonClicked;
                item.OnClickedRewardEvent -= OnItemRewardButtonClicked;
            }
        }

        private void AttachEventHandlers()
        {
            foreach (var item in shopItems)
            {
                item.OnClickedBuyEvent += OnItemBuyButtonClicked;
                item.OnClickedRewardEvent += OnItemRewardButtonClicked;
            }
        }

        /// <summary>
        /// Does nothing while no buy handler has been bound.
        /// </summary>
        private void OnItemBuyButtonClicked(ShopItemController itemController)
        {
            if (onShopitemClicked != null) onShopitemClicked(itemController);
        }

        private void OnItemRewardButtonClicked(ShopItemController itemController)
        {
            if (onItemRewardButtonClicked != null) onItemRewardButtonClicked(itemController);
        }

        public void BindOnMysterBoxClickedHandler(UnityAction onClick)
        {
            mysteryBoxButton.onClick.AddListener(onClick);
        }

        /// <summary>
        /// Stored rather than attached to a control, so it can be bound before the list rows exist.
        /// </summary>
        public void BindOnItemClickedHandler(UnityAction<ShopItemController> onClick)
        {
            onShopitemClicked = onClick;
        }

        public void BindOnItemRewardedClickedHandler(UnityAction<ShopItemController> onClick)
        {
            onItemRewardButtonClicked = onClick;
        }

        public void BindResidentialButtonHandler(UnityAction<bool> onClick)
        {
            residentialTabButton.onValueChanged.AddListener(onClick);
        }

        public void BindCommercialButtonHandler(UnityAction<bool> onClick)
        {
            commercialTabButton.onValueChanged.AddListener(onClick);
        }

        public void BindServicesButtonHandler(UnityAction<bool> onClick)
        {
            servicesTabButton.onValueChanged.AddListener(onClick);
        }

        public void BindCloseButtonHandler(UnityAction onClick)
        {
            closeButton.onClick.AddListener(onClick);
        }
    }
}
