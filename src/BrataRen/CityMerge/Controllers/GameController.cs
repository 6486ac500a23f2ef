/*
 * Handles the end of a building drag on a world's grid and the merge that can follow it. OnDragEnd
 * finds the grid cell nearest the pointer and then takes one of four paths: it snaps the building
 * back, moves it to an empty unlocked cell, swaps it with the building already there, or calls
 * MergeBuildings when both buildings share type and level. MergeBuildings replaces the pair with
 * the next-level building from DataProvider on the collided cell. It also grants experience,
 * updates achievements and the world's full flag, and plays the merge effects unless justLogical
 * is set. Moves and merges are reported through BuildingMoveEvent and BuildingMergeEvent.
 */
using Entitas;
using BrataRen.CityMerge.WorldArea;
using BrataRen.CityMerge.Controls;
using UnityEngine;
using BrataRen.Framework.Services;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI;
using BrataRen.CityMerge.FX;
using BrataRen.Framework.UI;
using BrataRen.Framework.Pooling;
using BrataRen.CityMerge.Audio;
using Game.Scripts.Controllers.GAchievement;
using Game.Scripts.Data.GAchievement;

namespace BrataRen.CityMerge.Controllers {
    public class GameController : IInitializeSystem, IDragHandler
    {
        private DataProvider dataProvider;
        private readonly World _world;
        private GameDataContext gameDataContext;
        private UINavigationController uiNavigationController;
        private GameConfig gameConfig;
        public delegate void Merge();
        /// <summary>
        /// Static, so every GameController instance raises it; it fires after each successful
        /// merge, including logical-only ones.
        /// </summary>
        public static event Merge OnTutorialMerge;
        public event BuildingMoveEvent BuildingMoveEvent;
        public event BuildingMergeEvent BuildingMergeEvent;

        /// <summary>
        /// Takes the data provider from ServiceLocator and the config and navigation controller
        /// from the given world, so the world must already hold them when this runs.
        /// </summary>
        public GameController(World world, GameDataContext gameDataContext)
        {
            _world = world;
            this.gameDataContext = gameDataContext;
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            gameConfig = _world.WorldConfig;
            uiNavigationController = _world.NavigationController;
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// Accepts every drag; all checks happen in OnDragEnd.
        /// </summary>
        public bool OnDragStart(Entity entity)
        {
            return true;
        }

        public bool OnDragEnd(Entity entity)
        {
            var mouseWorldPosition = DraggingController.GetMouseTerrainPos();
            var gridController = _world.GridController;
            var cell = gridController.GetNerbyCell(mouseWorldPosition);
            
            // The cell is looked up before this check, but only building entities can be dropped;
            // anything else returns false with no movement.
            if (!entity.hasBuilding) return false;

            var isTempLocked = gridController.IsCellTempLocked(cell.coordinate.x, cell.coordinate.y);

            // A temp-locked cell, or the building's own cell, puts the building back on its
            // current position with no move event or achievement.
            if (isTempLocked || gridController.GetEntity(cell.coordinate) == entity)
            {
                gridController.PositionEntity(entity, true);
                return false;
            }

            if (gridController.IsOccupied(cell))
            {
                var collidedEntity = gridController.GetEntity(cell.coordinate);
                // A merge needs a different entity of the same type and level that is not a crate.
                // It is the only path that returns true, and it skips the idle trigger below.
                if (collidedEntity != null && collidedEntity.hasBuilding && entity.building.buildingType == collidedEntity.building.buildingType && entity.building.level == collidedEntity.building.level && !collidedEntity.hasCrate && collidedEntity!=entity)
                {
                    MergeBuildings(entity, collidedEntity);

                    return true;
                }

                // Otherwise the two buildings swap. Both positions are captured before the lerps,
                // and each entity tweens to the other's cell over 0.1 s. One Move achievement step
                // is counted for the whole swap, and each move event gets that entity's position
                // from before the swap.
                var collidedPosition = collidedEntity.grid.gridPosition;
                var entityPosition = entity.grid.gridPosition;
                gridController.LerpEntityToPosition(entity, collidedPosition.x, collidedPosition.y, true, collidedEntity, LeanTweenType.easeOutExpo, 0.1f);
                gridController.LerpEntityToPosition(collidedEntity, entityPosition.x, entityPosition.y, true, entity, LeanTweenType.easeOutExpo, 0.1f);
                AchievementManager.Instance.Update(AchievementType.Move, _world.Type, 1, "native");
                OnBuildingMoveEvent(entity, entityPosition);
                OnBuildingMoveEvent(collidedEntity, collidedPosition);
            }
            else if (gridController.IsCellUnlocked(cell.coordinate))
            {
                gridController.LerpEntityToPosition(entity, cell.coordinate.x, cell.coordinate.y, true, entity, LeanTweenType.easeOutExpo, 0.1f);
                AchievementManager.Instance.Update(AchievementType.Move, _world.Type, 1, "native");
                OnBuildingMoveEvent(entity, entity.grid.gridPosition);
            }
            else if (!gridController.IsCellUnlocked(cell.coordinate))
            {
                gridController.PositionEntity(entity, true);
            }
            // Reached by every outcome except the early returns, and sets the animator back to
            // idle.
            entity.animator.animator.SetTrigger("idle");

            return false;
        }

        /// <summary>
        /// When justLogical is true, the data changes still happen, but the discovery panel, merge
        /// and XP effects, spawn animation and sound are skipped.
        /// </summary>
        public void MergeBuildings(Entity dragged, Entity collided, bool justLogical = false)
        {
            // Example: two level-3 buildings look up level 4 of the same type in this world. A
            // null result means no higher level exists, so the dragged building is put back on its
            // cell and nothing else changes.
            var nextLevel = dragged.building.level + 1;
            var nexylelevelBuilding = dataProvider.GetBuildingByTypeAndLevel(dragged.building.buildingType, _world.Type, nextLevel);
            var gridController = _world.GridController;
            var worldManager = _world.WorldManager;
            if (nexylelevelBuilding == null)
            {
                Debug.Log(string.Format("{0} & {1} have reached max level", dragged.building.id, collided.building.id));
                gridController.PositionEntity(dragged, true);
            }
            else
            {
                nexylelevelBuilding.world.WorldType = _world.Type;
                // Both parents leave the world before the new building is placed on the collided
                // cell, so the result appears where the building was dropped.
                worldManager.RemoveEntity(dragged, true);
                worldManager.RemoveEntity(collided, true);
                gridController.PositionEntity(nexylelevelBuilding, collided.grid.gridPosition.x, collided.grid.gridPosition.y, true);
                dataProvider.GainExperience(nexylelevelBuilding.experience.expGain, _world.Type);

                AchievementManager.Instance.Update(AchievementType.Merge, _world.Type, 1, "native");

                // The merge event fires before the parents are destroyed, so handlers can still
                // read both entities.
                OnBuildingMergeEvent(dragged, collided);
                worldManager.DestroyEntity(dragged);
                worldManager.DestroyEntity(collided);

                // A merge frees one cell, so locked cells are rechecked for unlocking.
                gridController.TryUnlockCells();

                // The discovered-building panel is pushed only when AddUnlockedBuilding returns
                // true for the new id and the merge is not logical-only.
                if(dataProvider.AddUnlockedBuilding(nexylelevelBuilding.building.id, _world.Type)  && !justLogical)
                {
                    var buildingVo = dataProvider.GetBuildingDataById(nexylelevelBuilding.building.id);
                    gameDataContext.SetDiscroveredBuilding(buildingVo.shopImage, buildingVo.displayName);
                    uiNavigationController.PushView("new_building_panel");
                }

                // This cast requires the navigation controller to be a
                // MergeCityNavigationController; any other type throws InvalidCastException.
                var mergeCityUiController = (MergeCityNavigationController)uiNavigationController;
                mergeCityUiController.CheckProgressButtonIndicatorState();

                if (!justLogical)
                {
                    var mergeAnimation = ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject("mergeFX");
                    mergeAnimation.transform.position = nexylelevelBuilding.view.view.transform.position;
                    // Shows the experience gained; for example, an expGain of 25 renders as +25.
                    mergeAnimation.GetComponent<TMPTextSetter>().SetText($"+{nexylelevelBuilding.experience.expGain}");

                    GameObject expBarPivot = GameObject.FindGameObjectWithTag("ExperienceBarPivot");

                    if (expBarPivot != null)
                    {
                        float movementTime = gameConfig.expFXTime;

                        var xpFX = ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject("xpFX");
                        xpFX.transform.position = nexylelevelBuilding.view.view.transform.position;

                        // The XP orb flies to the experience bar pivot in expFXTime seconds, then
                        // waits at the pivot another expFXTime before it is deactivated.
                        LeanTween.move(xpFX, GameObject.FindGameObjectWithTag("ExperienceBarPivot").transform.position, movementTime).setOnComplete(() =>
                        {
                            LeanTween.delayedCall(movementTime, () =>
                            {
                                xpFX.SetActive(false);
                            });
                        });

                        // Timed to the orb's arrival. The XP icon's running tweens are cancelled
                        // and its scale reset to one, so back-to-back merges always pulse from the
                        // base size: up to double in 0.15 s, then back in 0.15 s.
                        LeanTween.delayedCall(movementTime, () =>
                        {
                            GameObject icon = GameObject.FindGameObjectWithTag("XpIcon");
                            LeanTween.cancel(icon);

                            icon.transform.localScale = Vector3.one;
                            LeanTween.scale(icon, Vector3.one * 2, 0.15f).setEase(LeanTweenType.easeOutCubic).setOnComplete(() =>
                            {
                                LeanTween.scale(icon, Vector3.one, 0.15f).setEase(LeanTweenType.easeInCubic);
                            });
                        });
                    }

                    nexylelevelBuilding.animator.animator.SetTrigger("Spawn");

                    AudioController.Inst.PlayEffect("buildingsMerged");
                }

                if(OnTutorialMerge != null)
                {
                    OnTutorialMerge();
                }
                // Any empty cell left after the merge clears this world's full flag; Second maps
                // to the sunset flag and First to the greenland flag.
                if(_world.GridController.GetNumEmptyCells() != 0)
                {
                    if(_world.Type == WorldType.Second){
                        gameDataContext.UpdateSunsetIsFull(false);
                    }
                    else if(_world.Type == WorldType.First){
                        gameDataContext.UpdateGreenlandIsFull(false);
                    }
                }
            }
        }

        /// <summary>
        /// Weights each building by 2 to the power of its level and returns the sum as text; for
        /// example, levels 0, 1 and 3 give 1 + 2 + 8 = 11.
        /// </summary>
        public string GetTotalBuilding()
        {
            var all = _world.GetAllBuildingEntities();
            int result = 0;
            foreach (var entity in all)
            {
                result += (int)Mathf.Pow(2, entity.building.level);
            }
            return result.ToString();
        }

        /// <summary>
        /// Copies the delegate to a local before the null check, so an unsubscribe between the
        /// check and the call cannot leave it null.
        /// </summary>
        protected virtual void OnBuildingMoveEvent(Entity building, CityIntVector2 oldPosition)
        {
            var handler = BuildingMoveEvent;
            if (handler != null) handler(building, oldPosition);
        }

        protected virtual void OnBuildingMergeEvent(Entity dragged, Entity collided)
        {
            var handler = BuildingMergeEvent;
            if (handler != null) handler(dragged, collided);
        }
    }
}
