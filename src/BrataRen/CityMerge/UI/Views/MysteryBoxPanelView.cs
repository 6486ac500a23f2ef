/*
 * Holds the mystery box popup's objects that the controller switches between the spinning and
 * result states, plus the close and rewarded buttons it binds with a click sound first.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.UI;
using BrataRen.Framework.Services;
using BrataRen.Framework.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.CityMerge.UI.Views
{
	public class MysteryBoxPanelView : UIView
	{
		public Button closeButton;

        public Button rewardedButton;

        // Container that holds the properties that will change when loading the items
        public GameObject rewardedContainer;

        /// <summary>
        /// watchAdsText and lockButton2 are shown as alternatives: the controller shows the lock
        /// for a max-level result and the text otherwise.
        /// </summary>
        public GameObject watchAdsText;
        public GameObject houseImage;
        public GameObject spinning;    
        public GameObject lockButton2;
        /// <summary>
        /// Ribbon color and title font size are set per box type by the controller.
        /// </summary>
        public Image ribbon;
        public TextMeshProUGUI title;

		public void BindOnCloseButton(UnityEngine.Events.UnityAction callback)
        {
            closeButton.onClick.AddListener(() => AudioController.Inst.PlayEffect(AudioEvents.BUTTON_CLICKED));
            closeButton.onClick.AddListener(callback);
        }

        public void BindOnRewardedButton(UnityEngine.Events.UnityAction callback)
        {
            rewardedButton.onClick.AddListener(() => AudioController.Inst.PlayEffect(AudioEvents.BUTTON_CLICKED));
            rewardedButton.onClick.AddListener(callback);
        }		
	}
}
