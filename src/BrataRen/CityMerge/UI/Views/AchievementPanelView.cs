/*
 * View for the achievement list. Each time the list binding creates its rows, it collects the
 * AchievementItemController components under achievementItemRoot and subscribes to each one's
 * claim event. Every claim is forwarded to the single handler set by the controller. StartItems
 * initialises the rows after the controller has filled the context.
 */
using System.Collections.Generic;
using BrataRen.CityMerge.Audio;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BrataRen.Framework.DataBinding.UnityComponents;

namespace BrataRen.CityMerge.UI.Views
{
    public class AchievementPanelView : UIView
    {
        public Button closeButton;
        public List<AchievementItemController> achievementItems;
        public ListComponentBinding achievementListComponentBinding;
        public GameObject achievementItemRoot;
        /// <summary>
        /// Holds a single handler, so binding again replaces the earlier one.
        /// </summary>
        private UnityAction<AchievementItemController> onItemClicked;

        public void BindCloseButtonHandler(UnityAction onClick)
        {
            closeButton.onClick.AddListener(onClick);
        }

        public void BindOnItemClickedHandler(UnityAction<AchievementItemController> onClick)
        {
            onItemClicked = onClick;
        }

        protected override void Awake()
        {
            base.Awake();

            // Handlers are removed from the newly gathered items before being added. An item
            // already subscribed in an earlier rebuild therefore ends up with exactly one
            // subscription, and removing a handler that was never added does nothing.
            achievementListComponentBinding.OnListItemsCreatedEvent += () =>
            {
                achievementItems = new List<AchievementItemController>(achievementItemRoot.GetComponentsInChildren<AchievementItemController>());
                DetachEventHandlers();
                AttachEventHandlers();
            };
        }

        public void StartItems()
        {
            foreach (AchievementItemController item in achievementItems)
            {
                item.Init();
            }
        }

        void DetachEventHandlers()
        {
            foreach (AchievementItemController item in achievementItems)
            {
                item.OnClaimedEvent -= OnItemClaimed;
            }
        }

        void AttachEventHandlers()
        {
            foreach (AchievementItemController item in achievementItems)
            {
                item.OnClaimedEvent += OnItemClaimed;
            }
        }

        void OnItemClaimed(AchievementItemController itemController)
        {
            // Claims raised before any handler is bound are dropped.
            if (onItemClicked != null)
            {
                onItemClicked(itemController);
            }
        }
    }
}
