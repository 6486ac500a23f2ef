/*
 * Holds the settings panel's buttons and notification toggle and lets a controller attach
 * callbacks to them; each Bind method adds a listener, so binding the same callback twice makes it
 * run twice.
 */
using UnityEngine.Events;

namespace BrataRen.CityMerge.UI.Views
{
    using UnityEngine.UI;

    public class SettingsView : BrataRen.Framework.UI.UIView
    {
        public Button SoundToggler;
        public Button MusicToggler;
        public Button Close;
        
        public Button restorePurchases;

        public Toggle localNotificationsToggle;

        public void BindOnSoundToggle(UnityAction callback)
        {
            SoundToggler.onClick.AddListener(callback);
        }

        public void BindOnMusicToggle(UnityAction callback)
        {
            MusicToggler.onClick.AddListener(callback);
        }

        public void BindOnCloseButton(UnityAction callback)
        {
            Close.onClick.AddListener(callback);
        }

        public void BindOnRestorePurchases(UnityAction callback)
        {
            restorePurchases.onClick.AddListener(callback);
        }

        /// <summary>
        /// The callback receives the toggle's new on or off value each time it changes.
        /// </summary>
        public void BindOnLocalNotificationsEnabled(UnityAction<bool> callback)
        {
            localNotificationsToggle.onValueChanged.AddListener(callback);
        }
    }
}
