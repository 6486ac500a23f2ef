/*
 * Exposes the diamond panel's close button. Bound callbacks run after a button-click sound, since
 * listeners fire in the order they were added.
 */
using BrataRen.Framework.UI;
using UnityEngine.UI;
using UnityEngine.Events;
using BrataRen.CityMerge.Audio;

namespace BrataRen.CityMerge.UI.Views
{
    public class DiamondPanelView : UIView
    {
        public Button closeButton;

        public void BindOnCloseButton(UnityAction callback)
        {
            closeButton.onClick.AddListener(() => AudioController.Inst.PlayEffect ("buttonClicked", false, 1.0f, 1.0f));
            closeButton.onClick.AddListener(callback);
        }
    }
}
