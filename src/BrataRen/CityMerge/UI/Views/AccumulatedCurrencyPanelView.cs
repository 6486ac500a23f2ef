/*
 * Exposes the panel's close and rewarded buttons. Each bind method adds a click-sound listener and
 * then the caller's callback, so the sound plays before the callback runs. Listeners are appended,
 * so binding twice runs everything twice.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrataRen.CityMerge.UI.Views
{
    public class AccumulatedCurrencyPanelView : UIView
    {
        public Button closeButton;
        public Button doubleOfflineGainRewardedButton;
        public void BindOnCloseButton(UnityAction callback)
        {
            closeButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
            closeButton.onClick.AddListener(callback);
        }
        public void BindOnRewardedButton(UnityAction callback)
        {
            doubleOfflineGainRewardedButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
            doubleOfflineGainRewardedButton.onClick.AddListener(callback);
        }
    }
}
