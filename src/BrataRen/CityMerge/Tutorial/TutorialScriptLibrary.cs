/*
 * Drives the tutorial sequence as an Entitas system. It chooses which tutorial to start from flags
 * persisted in the data store and reacts to completion callbacks. Initialize subscribes to
 * TutorialController.OnComplete and may start a tutorial. On the first run it also temporarily
 * locks unlocked grid cells that are not in the tutorial crate position list. Execute advances the
 * active TutorialController each frame; once none is active and "Shop" is unset, it polls for the
 * conditions that start the shop tutorial. OnTutorialComplete records each finished step, clears
 * its trigger, chains into the next tutorial and persists the store.
 */
using System;
using System.Collections.Generic;
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.UI;
using Entitas;
using UnityEngine;

namespace BrataRen.CityMerge.Tutorial
{
    public class TutorialScriptLibrary : IInitializeSystem, IExecuteSystem
    {
        /// <summary>
        /// Assigned from outside. TriggerTutorial reads NewBuildingPanelController.HasDiscover and
        /// the shop completion calls BottomPanelController without a null check, so both must be
        /// set before the shop tutorial is chosen or completed.
        /// </summary>
        public NewBuildingPanelController NewBuildingPanelController { get; set; }
        public BottomPanelController BottomPanelController { get; set; }
        public CurrencyShopPanelController CurrencyShopPanelController { get; set; }

        private readonly WGridController gridController;
        private readonly CrateSpawnController crateSpawnController;
        /// <summary>
        /// Static so that CanGameDrag, CanShowPopup and IsTutorialStepComplete can read flags. It
        /// is only assigned in the constructor, so an instance must exist before those helpers are
        /// called.
        /// </summary>
        private static IDataStore database;
        private readonly DataProvider dataProvider;
        /// <summary>
        /// The running tutorial; null means none is active, which is the state in which Execute
        /// looks for the shop tutorial.
        /// </summary>
        private TutorialController tutorialController;
        private readonly UINavigationController uiNavigationController;
        private readonly MergeCityNavigationController mergeCityNavigationController;
        private readonly GameDataContext gameDataContext;
        /// <summary>
        /// Queue of tutorial crate positions. It starts empty, is filled in Initialize only while
        /// "Stepfff" is unset, and is consumed front-first as tutorial crates open.
        /// </summary>
        private List<CityIntVector2> tutorialPositions = new List<CityIntVector2>();

        public TutorialScriptLibrary(CrateSpawnController crateSpawnController, WGridController gridController, UINavigationController uiNavigationController, MergeCityNavigationController mergeCityNavigationController, GameDataContext gameDataContext)
        {
            this.mergeCityNavigationController = mergeCityNavigationController;
            this.gridController = gridController;
            this.crateSpawnController = crateSpawnController;
            this.uiNavigationController = uiNavigationController;
            this.gameDataContext = gameDataContext;
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            database = ServiceLocator.Instance.GetService<IDataStore>();

			// Subscribes to the static crate-open event; the handler unsubscribes itself once the
			// position queue runs out.
			CrateOpenerController.OnTutorialCrateOpen += TutorialCrateOpenerControllerOnTutorialOnTutorialCrateOpen;
		}

        public void Initialize()
        {
            TutorialController.OnComplete += OnTutorialComplete;
            // Starts a tutorial if either the crate step or the UI-crate step is unfinished;
            // TriggerTutorial picks which one.
            if(!database.GetBool("Stepfff", false) || !database.GetBool("TapUICrate", false))
            {
                TriggerTutorial();
            }
            if (!database.GetBool("Stepfff", false))
            {              
                // Temp-locks every unlocked cell whose coordinate is not a tutorial position,
                // leaving only those positions usable. If the list is empty the inner loop never
                // runs and nothing is locked.
                tutorialPositions = dataProvider.GetSingleData<TutorialCrates>("Data/tutorial_crates").positions;
                foreach (var cell in gridController.GetUnlockedCells())
                {
                    foreach (var intVector in tutorialPositions)
                    {
                        if (!tutorialPositions.Contains(cell.coordinate))
                        {
                            Debug.Log(cell.coordinate);
                            cell.isTempLocked = true;
                        }
                    }
                }
            }
        }

        private void TutorialCrateOpenerControllerOnTutorialOnTutorialCrateOpen()
        {
            // With positions [A, B], the first call spawns at A and leaves [B]; the second spawns
            // at B, empties the list and unsubscribes. With an empty list the call does nothing.
            if (tutorialPositions.Count > 0)
            {
                var spawnPosition = tutorialPositions[0];
                crateSpawnController.SpawnTutorialCrateAt(spawnPosition);
                tutorialPositions.RemoveAt(0);
                if (tutorialPositions.Count <= 0)
                {
                    CrateOpenerController.OnTutorialCrateOpen -= TutorialCrateOpenerControllerOnTutorialOnTutorialCrateOpen;
                }
            }
        }
        public void Execute()
        {
            if (tutorialController != null)
            {
               
                tutorialController.Update(Time.deltaTime);
            }
            else if (!database.GetBool("Shop", false))
            {
                var isAvailable = dataProvider.CanPurchaseAnyBuilding();
                var potentialSpawnPoint = crateSpawnController.GetFreeSpawnPoint(new CityIntVector2(1, 1));
                if (gridController.IsValidX(potentialSpawnPoint.x, 1) && gridController.IsValidY(potentialSpawnPoint.y, 1) && isAvailable && !uiNavigationController.IsShowingPanel())
                {
                    TriggerTutorial();
                    // Spawning pauses only if TriggerTutorial actually created a controller. It
                    // returns early when no name is chosen, for example when HasDiscover is true.
                    CrateSpawnController.Pause = tutorialController != null;
                }
            }
        }

        /// <summary>
        /// While the crate step is unfinished, resets the three sub-step flags so they read as not
        /// done; nothing is persisted here.
        /// </summary>
        public void  CheckTutorialCompletion()
        {
            if (!database.GetBool("Stepfff", false))
            {
                database.SetBool("OpenSecondCrate", false);
                database.SetBool("Welcome", false);
                database.SetBool("TapUICrate", false);
            }
        }
        

        private void TriggerTutorial()
        {

            // Picks the first unfinished tutorial in fixed order: crate, then UI crate, then shop,
            // the last only if the new-building panel has not been discovered.
            if (!database.GetBool("Stepfff", false) || !database.GetBool("Shop", false) || !database.GetBool("TapUICrate", false))
            {
                var tutorialToTrigger = string.Empty;
                if (!database.GetBool("Stepfff", false))
                {
                    tutorialToTrigger = "crate_tutorial";
                }
                else if (!database.GetBool("TapUICrate", false))
                {
                    tutorialToTrigger = "crate_ui_tutorial";
                }
                else if (!database.GetBool("Shop", false) && !NewBuildingPanelController.HasDiscover)
                {
                    tutorialToTrigger = "shop_tutorial";
                }
                
                // Returning here leaves the trigger context and the current controller untouched.
                if (string.IsNullOrEmpty(tutorialToTrigger))
                    return;

                // The trigger goes onto the shared static context before a new controller is built
                // from the full tutorial data. The new controller replaces any previous one and is
                // enabled at once.
                TutorialController.context.AddTrigger(tutorialToTrigger);
                var tutorialDataRoot = dataProvider.GetSingleData<TutorialDataRoot>("Data/tutorial");
                tutorialController = new TutorialController(tutorialDataRoot.tutorialData);
                tutorialController.isEnabled = true;
            }
        }

        /// <summary>
        /// Completion names have the form "&lt;step&gt;_completed", and only one branch runs per
        /// call. The data store is persisted after every call, whichever branch matched, even when
        /// none did.
        /// </summary>
        public void OnTutorialComplete(string tutorial)
        {
            if (tutorial.Equals("Welcome_completed") && !database.GetBool("Welcome", false) )
            {

				// Welcome completion spawns the first tutorial crate by calling the crate-open
				// handler directly.
				TutorialCrateOpenerControllerOnTutorialOnTutorialCrateOpen();
                Debug.Log("11111111");            }

            else if (tutorial.Equals("OpenSecondCrate_completed") && !database.GetBool("OpenSecondCrate"))
            {
                database.SetBool("OpenSecondCrate", true);
            }

            else if (tutorial.Equals("Stepfff_completed") && !database.GetBool("Stepfff"))
            {
                Debug.Log ("******");
                // Finishing the crate step marks both it and "Welcome" done, lifts the temporary
                // locks set in Initialize, removes its trigger and immediately chains into the
                // next tutorial.
                database.SetBool("Stepfff", true);
                database.SetBool("Welcome", true);
                foreach (var cell in gridController.GetUnlockedCells())
                {
                    cell.isTempLocked = false;
                }
                TutorialController.context.RemoveTrigger("crate_tutorial");
                TriggerTutorial();
            }

            else if (tutorial.Equals("TapUICrate_completed"))
            {
                TutorialController.context.RemoveTrigger("crate_ui_tutorial");
                database.SetBool("TapUICrate", true);
                CityMergeServices.GetAdManager().ShowBanner();
                if (CurrencyShopPanelController != null)
                {
                    CurrencyShopPanelController.RestorePurchases();
                }

                // Dropping the controller lets Execute begin checking for the shop tutorial on
                // later frames.
                tutorialController = null;
            }

            else if (tutorial.Equals("Shop_completed"))
            {

                TutorialController.context.RemoveTrigger("shop_tutorial");
                database.SetBool("Shop", true);
                BottomPanelController.UpdateAchievementButton(true);
                mergeCityNavigationController.RestartCoolDown();
                gameDataContext.UpdateRemoveAdsButton();
                gameDataContext.UpdateDoubleGoldProductionActive(true);
                // Resumes the crate spawning that Execute paused when it started the shop
                // tutorial.
                CrateSpawnController.Pause = false;
            }

            database.PersistData();
        }
        public static bool CanGameDrag()
        {
            return database.GetBool("OpenSecondCrate");
        }

        public static bool CanShowPopup()
        {
            return database.GetBool("TapUICrate") && database.GetBool("Shop"); 
        }

        public static bool IsTutorialStepComplete(string tutorial)
        {
            return database.GetBool(tutorial, false);
        }
    }
}
