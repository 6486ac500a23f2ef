/*
 * View for the new-building popup; unlike the other panel views, its close binding adds no click
 * sound, only the caller's callback.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.UI;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.CityMerge.UI.Views
{
	public class NewBuildingPanelView : UIView
	{
		public Button closeButton;

        public void BindOnCloseButton(UnityEngine.Events.UnityAction callback)
        {
            closeButton.onClick.AddListener(callback);
        }
    }
}
