/*
 * Opens crates that the player taps. Initialize binds this receiver to the input manager's
 * LeftMouseDown action. A tap is raycast against the Crate layer and matched to an entity of this
 * world, whose crate component is then removed. Mystery boxes are passed to the mystery panel,
 * which later calls back into OpenCrateAndShowBuilding; ordinary crates are opened at once.
 * Opening turns the entity into its building, grants experience, updates unlocks and the saved
 * crate count, plays effects, persists the map and raises the tutorial and crate-open events.
 */
using Entitas;
using Game.Scripts.Controllers.GAchievement;
using Game.Scripts.Data.GAchievement;
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Controls;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Pooling;
using BrataRen.Framework.Services;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrataRen.CityMerge.Controllers
{
    public class CrateOpenerController : IActionReceiver, IInitializeSystem {

        public delegate void TutorialOpenCrate();

        /// <summary>
        /// Static, so one subscription hears crate openings from every instance.
        /// </summary>
        public static event TutorialOpenCrate OnTutorialCrateOpen;

        public event CrateOpenEvent CrateOpenEvent;

        DataProvider dataProvider;

        readonly World _world;
        GameDataContext gameDataContext;

        EventSystem currentEventSystem;

        public CrateOpenerController(World world, GameDataContext gameDataContext)
        {
            _world = world;
            this.gameDataContext = gameDataContext;
        }

        public void Initialize()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            Singleton<InputManager>.Inst.BindReceiver("LeftMouseDown", this);
        }

        public bool OnActionTrigger(string actionID, EventSystem current)
        {
            // Kept so GetSelectedCrate can tell whether the pointer is over UI.
            currentEventSystem = current;

            if (string.Equals("LeftMouseDown", actionID))
            {
                // Returns true only when a crate was opened or handed to the mystery panel.
                return HandleLeftMouseDown();
            }

            return false;
        }

        public bool OnActionEnd(string actionID, EventSystem current)
        {
            return true;
        }

        bool HandleLeftMouseDown()
        {
            GameObject crateSelected = GetSelectedCrate();

            if (crateSelected != null)
            {
                var entity = _world.WorldManager.GetEntityWithView(crateSelected);
                // A crate belonging to another world is ignored by this instance.
                if (entity != null && entity.hasCrate && entity.world.WorldType == _world.Type)
                {
                    // Read before RemoveCrate, since they live on the component being removed.
                    var buildingData = entity.crate.buildingData;
                    var wasPurchased = entity.crate.wasPurchased;
                    entity.RemoveCrate();

                    if (entity.hasShake)
                    {
                        entity.RemoveShake();
                    }

                    if (entity.hasMysteryBox)
                    {
                        var mysteryBoxPanel = _world.NavigationController
                                                             .GetController<MysteryBoxPanelController>();
                        mysteryBoxPanel.PassBuildingEntity(entity, _world.Type);
                        _world.NavigationController.PushView("mystery_panel");
                        // The callback is set after the view is pushed. The mystery box component
                        // itself is removed later in ShowFX.
                        mysteryBoxPanel.SetCallBack(OpenCrateAndShowBuilding);
                        
                        AchievementManager.Instance.Update(AchievementType.UnboxMystery, _world.Type);
                    }
                    else
                    {
                        OpenCrateAndShowBuilding(wasPurchased, buildingData, entity, "crateOpenFX");
                        AchievementManager.Instance.Update(AchievementType.UnboxCrate, _world.Type);
                    }

                    return true;
                }
            }

            return false;
        }

        void OpenCrateAndShowBuilding(bool wasPurchasedOrMystery, BuildingVO buildingData, Entity entity, string fx)
        {
            // The building is added and positioned on the grid before TryUnlockCells runs.
            buildingData.AddBuildingProperties(entity);
            buildingData.LoadBuildingPrefabForEntity(entity);
            _world.GridController.PositionEntity(entity, true);
            // Purchased or mystery openings grant expGainOnPurchase, otherwise expGain. The XP
            // effect below is based on expGain in both cases.
            if (wasPurchasedOrMystery)
            {
                dataProvider.GainExperience(buildingData.expGainOnPurchase, _world.Type);
            }
            else
            {
                dataProvider.GainExperience(buildingData.expGain, _world.Type);
            }

            _world.GridController.TryUnlockCells();
            // Save state
            DecreaseCrateCount();
            AddUnlockedBuilding(entity, buildingData);
            AudioController.Inst.PlayEffect("crateOpened");
            ShowFX(entity, fx, buildingData.expGain > 0);
            _world.WorldManager.PersistMapChanges();

            if (OnTutorialCrateOpen != null) OnTutorialCrateOpen();

            OnCrateOpenEvent(entity);
        }

        void AddUnlockedBuilding(Entity entity, BuildingVO buildingData)
        {
            // Returns true the first time this building id is unlocked in this world. Level-0
            // residential buildings get no discovery popup.
            bool newBuilding = dataProvider.AddUnlockedBuilding(entity.building.id, _world.Type);
            if (newBuilding)
            {
                if (entity.building.level > 0 || entity.building.buildingType != BuildingType.Residential)
                {
                    gameDataContext.SetDiscroveredBuilding(buildingData.shopImage, buildingData.displayName);
                    _world.NavigationController.PushView("new_building_panel");
                }
            }
        }

        void ShowFX(Entity entity, string fxId, bool showExpFX)
        {
            GameObject crateOpenFX = ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject(fxId);
            // The pooled effect is placed at the entity's view.
            crateOpenFX.transform.position = entity.view.view.transform.position;

            if (entity.hasMysteryBox)
            {
                entity.RemoveMysteryBox();
            }

            if (showExpFX)
            {
                // The XP orb flies to the experience bar over movementTime and is hidden one more
                // movementTime later. On arrival the icon grows to 2× and shrinks back, 0.15 s
                // each way.
                float movementTime = dataProvider.GetSingleData<GameConfig>("Data/gameConfig").expFXTime;

                GameObject xpFX = ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject("xpFX");
                xpFX.transform.position = entity.view.view.transform.position;

                LeanTween.move(xpFX, GameObject.FindGameObjectWithTag("ExperienceBarPivot").transform.position,
                        movementTime)
                    .setOnComplete(() =>
                        {
                            LeanTween.delayedCall(movementTime, () => { xpFX.SetActive(false); });
                        }
                    );

                LeanTween.delayedCall(movementTime, () =>
                {
                    var icon = GameObject.FindGameObjectWithTag("XpIcon");
                    // Cancelling and resetting scale makes overlapping pulses restart from 1
                    // instead of stacking.
                    LeanTween.cancel(icon);
                    icon.transform.localScale = Vector3.one;

                    LeanTween.scale(icon, Vector3.one * 2, 0.15f).setEase(LeanTweenType.easeOutCubic)
                        .setOnComplete(
                            () => { LeanTween.scale(icon, Vector3.one, 0.15f).setEase(LeanTweenType.easeInCubic); });
                });
            }
        }

        void DecreaseCrateCount()
        {
            int value = dataProvider.GetSingleData<int>("crate_count");
            value--;
            // The count is decremented with no lower bound.
            dataProvider.OverrideData<int>("crate_count", value);
        }

        GameObject GetSelectedCrate()
        {
            // check for ignore raycast and whether they are a crate
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            // only crates are raycastable
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Crate")))
            {
                var entity = _world.WorldManager.GetEntityWithView(hit.transform.gameObject);
                if (entity != null)
                {
                    // A hit is rejected when its cell is temporarily locked or the pointer is over
                    // UI. A hit with no entity is still returned, and HandleLeftMouseDown then
                    // drops it.
                    if (_world.GridController.IsCellTempLocked(entity.grid.gridPosition) || Utils.IsUIObject(currentEventSystem))
                    {
                        return null;
                    }
                }
                return hit.transform.gameObject;
            }

            return null;
        }

        protected virtual void OnCrateOpenEvent(Entity building)
        {
            // The handler is copied to a local before the null check and the call.
            CrateOpenEvent handler = CrateOpenEvent;
            if (handler != null)
            {
                handler(building);
            }
        }
    }
}
