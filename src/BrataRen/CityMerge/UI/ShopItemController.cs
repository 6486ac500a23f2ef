/*
 * Per-row controller for shop list items: on Start it wires the buy button and the optional
 * rewarded button to events that pass this item to subscribers, and shows the coin icon in the
 * first world or the money icon otherwise. ShopPanelView subscribes to those events.
 */
using System.Collections.Generic;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrataRen.CityMerge.UI
{
    public class ShopItemController : ListItemComponentBinding
    {
        public TextMeshProUGUI costText;
        public Button buyButton;

        public Button rewardedButton;

        private GameDataContext gameDataContext;
        private ShopPanelController shopPanelController;

        /// <summary>
        /// Subscribers receive the clicked item and read its ContextPath to find which building the
        /// row shows.
        /// </summary>
        public delegate void OnClickedBuyDelegate(ShopItemController item);
        public event OnClickedBuyDelegate OnClickedBuyEvent;

        public delegate void OnClickedRewardDelegate(ShopItemController item);
        public event OnClickedRewardDelegate OnClickedRewardEvent;

        public ShopItemController(ShopPanelController shopPanelController)
        {
            this.shopPanelController = shopPanelController;
        }

        public GameObject coin,money;
        private List<SpriteRenderer> childSprites;
        private List<Button> childButtons;

        private DataProvider dataProvider;

        protected override void Start()
        {
            base.Start();

            buyButton.onClick.AddListener(OnClickedBuy);

            // The rewarded button is optional; without it the reward event is never raised.
            if (rewardedButton != null)
                rewardedButton.onClick.AddListener(OnClickedRewarded);

            // Decided once at Start, so the icons do not follow a later change of the active
            // world.
            bool bactive = World.ActiveWorld == WorldType.First;
            if (coin != null)
                coin.SetActive(bactive);

            if (money != null)
                money.SetActive(!bactive);
        }

        private void OnClickedBuy()
        {
            if (OnClickedBuyEvent != null)
            {
                OnClickedBuyEvent(this);
            }
        }

        private void OnClickedRewarded()
        {
            if (OnClickedRewardEvent != null)
            {
                OnClickedRewardEvent(this);
            }
        }
    }
}
