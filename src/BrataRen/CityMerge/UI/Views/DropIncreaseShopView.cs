/*
 * Exposes close and purchase buttons and binds caller callbacks to them, each preceded by a
 * click-sound listener so the sound plays before the callback runs.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.Framework.Services;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.CityMerge.UI.Views
{
	public class DropIncreaseShopView : UIView
	{
        public Button closeButton;

        public Button purchaseButton;

        public void BindOnCloseButton(UnityEngine.Events.UnityAction callback)
        {
            closeButton.onClick.AddListener(() => AudioController.inst.PlayEffect(AudioEvents.BUTTON_CLICKED));
            // Listeners add up: calling a bind method twice runs the callback twice per click.
            closeButton.onClick.AddListener(callback);
        }

        public void BindOnPurchaseButton(UnityEngine.Events.UnityAction callback)
        {
            purchaseButton.onClick.AddListener(() => AudioController.Inst.PlayEffect(AudioEvents.BUTTON_CLICKED));
            purchaseButton.onClick.AddListener(callback);
        }

    }
}
