/*
 * Holds the remove-ads popup's close and buy buttons and the price label that the controller fills
 * with the store's price text.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.UI;
using BrataRen.Framework.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.CityMerge.UI.Views
{
	public class RemoveAdsPanelView : UIView
	{
		public Button closeButton;
        public Button buyRemoveAdsButton;
        public TextMeshProUGUI priceText;

        public void BindOnCloseButton(UnityEngine.Events.UnityAction callback)
        {

        }

        public void BindOnBuyRemoveAdsButton(UnityEngine.Events.UnityAction callback)
        {
        }
    }
}
