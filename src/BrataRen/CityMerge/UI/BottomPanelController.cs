/*
 * Handles taps on the bottom panel's crate progress bar. Each tap plays a sound, shortens the
 * active world's crate spawn timer and counts toward the Tap achievement for that world. Other
 * code can also show or hide the achievement button through this controller.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.WorldArea;
using BrataRen.CityMerge.UI.Views;
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.Trackers;
using BrataRen.Framework.UI;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;

using Game.Scripts.Controllers.GAchievement;
using Game.Scripts.Data.GAchievement;


namespace BrataRen.CityMerge.UI
{
    public class BottomPanelController : IUIController
    {
        /// <summary>
        /// Indexed by the numeric value of World.ActiveWorld, so the array order must match the
        /// WorldType values.
        /// </summary>
        private readonly World[] _worlds;

        private BrataRen.CityMerge.Data.DataProvider dataProvider;
        private GameDataContext gameDataContext;
        private UINavigationController navigationController;
        private BottomPanelView bottomView;
        private IDataStore database;

        public BottomPanelController(World[] worlds)
        {
            _worlds = worlds;

            database = ServiceLocator.Instance.GetService<IDataStore>();
            navigationController =
                UnityEngine.Object.FindObjectOfType<UINavigationController>();
            bottomView = navigationController.GetRegisteredView<BottomPanelView>("bottom_panel_view");
            BindButtonHandlers();
        }

        void BindButtonHandlers()
        {
            bottomView.BindOnProgressClickedHandler(OnProgressTapped);
        }

        void OnProgressTapped()
        {
            AudioController.Inst.PlayEffect("crateProgressTap");
            var activeSpawnController = _worlds[(int) World.ActiveWorld].CrateSpawnController;

            // With the "TapUICrate" flag set, a tap takes 1 off the spawn time and increases
            // EndGameTracker's counter. Without the flag, a tap takes 100 off and the counter is
            // left alone.
            if (database.GetBool("TapUICrate"))
            {
                activeSpawnController.SubtractTimeFromSpawnTime(1f);
                EndGameTracker.IncreaseCounter();
            }
            else
            {
                activeSpawnController.SubtractTimeFromSpawnTime(100f);
            }

            AchievementManager.Instance.Update(AchievementType.Tap, World.ActiveWorld);
        }

        public void OnViewAppear()
        {
            //nothing to do here
        }

        public void OnViewDisappear()
        {
            //nothing to do here
        }

        public void UpdateAchievementButton(bool value)
        {
            // Shows the achievement button when value is true and hides it when false.
            bottomView.achievementButton.SetActive(value);
        }
    }
}
