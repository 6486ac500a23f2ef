/*
 * View for the info popup with one close button; binding adds a click-sound listener first and
 * then the caller's callback, so the sound plays before the popup handles the close.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.UI;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.CityMerge.UI.Views
{
	public class InfoPanelView : UIView
	{
        public Button closeButton;

        public void BindOnCloseButton(UnityEngine.Events.UnityAction callback)
        {
            closeButton.onClick.AddListener(() => AudioController.Inst.PlayEffect(AudioEvents.BUTTON_CLICKED));
            closeButton.onClick.AddListener(callback);
        }
    }
}
