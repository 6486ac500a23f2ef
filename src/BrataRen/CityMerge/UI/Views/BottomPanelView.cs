/*
 * Shows the day crate in the First world and the sunset crate otherwise, and bounces the progress
 * bar when it is tapped. It shows a crate pointer once five seconds have passed since the last
 * tap, as long as the "maxCrates" game-data flag is false.
 */
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BrataRen.Framework.DataBinding.Core;

namespace BrataRen.CityMerge.UI.Views
{
    public class BottomPanelView : UIView
    {
        public GameObject cratePointer;
        public Button progressBarButton;
        public GameObject crate;
        public GameObject sunsetCrate;
        public GameObject achievementButton;

        private float lastTapTime;

        public BottomPanelView()
        {
        }

        public void Start()
        {
            cratePointer.SetActive(false);
            progressBarButton.onClick.AddListener(OnClickForEffect);

            World.WorldChangeEventHandler += OnWorldChange;

            crate.SetActive(true);
            sunsetCrate.SetActive(false);
        }

        /// <summary>
        /// World.WorldChangeEventHandler is static, so the subscription made in Start is removed
        /// here to stop the event reaching a destroyed view.
        /// </summary>
        void OnDestroy()
        {
            World.WorldChangeEventHandler -= OnWorldChange;
        }

        void OnWorldChange(WorldType oldtype)
        {
            bool daySelected = World.ActiveWorld == WorldType.First;
            crate.SetActive(daySelected);
            sunsetCrate.SetActive(!daySelected);
        }

        void OnClickForEffect()
        {
            // Scales the bar to 1.1 over 0.1 seconds. Only when the tween completes is the tap
            // time recorded, the pointer hidden and the scale reset to 1.
            LeanTween.scale(progressBarButton.gameObject, new Vector3(1.1f, 1.1f, 1f), 0.1f).setEase(LeanTweenType.easeInOutBounce).setOnComplete((object o) =>
            {
                lastTapTime = Time.time;
                cratePointer.SetActive(false);
                progressBarButton.gameObject.transform.localScale = Vector3.one;
            });
        }

        public void BindOnProgressClickedHandler(UnityAction onClick)
        {
            progressBarButton.onClick.AddListener(onClick);
        }
        
        void Update()
        {
            bool maxCrates = ContextManager.Inst["gamedata"].GetValue<bool>("maxCrates");
            // lastTapTime starts at 0, so without any tap the pointer appears once Time.time
            // reaches 5. It is set active every frame the condition holds and is hidden again only
            // by a completed tap tween.
            if (maxCrates == false && Time.time >= lastTapTime + 5f)
            {
                cratePointer.SetActive(true);
            }
        }
    }
}
