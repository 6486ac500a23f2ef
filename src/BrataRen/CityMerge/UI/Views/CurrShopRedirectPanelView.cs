/*
 * View for the currency redirect panel that wires its close and shop buttons, each with a click
 * sound.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrataRen.CityMerge.UI.Views
{
    public class CurrShopRedirectPanelView : UIView
    {
        public Button closeButton;
        public Button shopButton;

        public void BindOnCloseButton(UnityAction callback)
        {
            // The sound listener is added before the callback, so it plays first. Each call adds
            // both listeners again.
            closeButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
            closeButton.onClick.AddListener(callback);
        }

        public void BindOnShopButton(UnityAction callback)
        {
            shopButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
            shopButton.onClick.AddListener(callback);
        }
    }
}
