/*
 * The tutorial's step machine. Data/tutorial lists the steps in order, each with the trigger that
 * lets it run and what it waits for. A step runs while its trigger is in the shared context (the
 * TutorialScriptLibrary adds and removes triggers); the first step not yet done is the current one,
 * and once what it waits for has happened it is done and "<id>_completed" goes to OnComplete.
 * The steps of the script library wait for:
 *   Welcome (crate_tutorial), "time" duration 2: the welcome shows for 2 seconds; the first tutorial crate drops then.
 *   OpenSecondCrate (crate_tutorial), "crateOpen" count 2: both tutorial crates opened; dragging opens then.
 *   Stepfff (crate_tutorial), "merge": the two buildings merged; the grid unlocks then.
 *   TapUICrate (crate_ui_tutorial), "tap": any tap, done as the finger lifts, after the crate bar's click
 *   (the step points at the crate bar); crates drop from then on.
 *   Shop (shop_tutorial), "panel": any panel on screen (the step points at the shop); crate drops go on then.
 */
using System;
using System.Collections.Generic;
using BrataRen.CityMerge.Controllers;
using BrataRen.Framework.UI;
using UnityEngine;

namespace BrataRen.CityMerge.Tutorial
{
    public class TutorialController
    {
        public static event Action<string> OnComplete;
        public static readonly TutorialContext context = new TutorialContext();

        public bool isEnabled;

        readonly List<TutorialStepData> steps;
        readonly HashSet<TutorialStepData> done = new HashSet<TutorialStepData>();
        int cratesOpened;
        bool merged;
        float elapsed;

        public TutorialController(List<TutorialStepData> tutorialData)
        {
            steps = tutorialData;
            CrateOpenerController.OnTutorialCrateOpen += () => { if (IsCurrent("crateOpen")) cratesOpened++; };
            GameController.OnTutorialMerge += () => { if (IsCurrent("merge")) merged = true; };
        }

        TutorialStepData Current
        {
            get { return steps.Find(s => !done.Contains(s) && context.HasTrigger(s.trigger)); }
        }

        bool IsCurrent(string waitFor)
        {
            var step = Current;
            return isEnabled && step != null && step.waitFor == waitFor;
        }

        public void Update(float dt)
        {
            var step = Current;
            if (!isEnabled || step == null)
                return;
            elapsed += dt;
            if (!IsMet(step))
                return;

            done.Add(step);
            cratesOpened = 0;
            merged = false;
            elapsed = 0;
            if (OnComplete != null)
                OnComplete(step.id + "_completed");
        }

        bool IsMet(TutorialStepData step)
        {
            switch (step.waitFor)
            {
                case "time":
                    return elapsed >= step.duration;
                case "tap":
                    return Input.GetMouseButtonUp(0);
                case "crateOpen":
                    return cratesOpened >= step.count;
                case "merge":
                    return merged;
                case "panel":
                    var navigation = UnityEngine.Object.FindObjectOfType<UINavigationController>();
                    return navigation != null && navigation.IsShowingPanel();
                default:
                    return true;
            }
        }
    }

    /// <summary>
    /// The triggers that let tutorial steps run.
    /// </summary>
    public class TutorialContext
    {
        readonly HashSet<string> triggers = new HashSet<string>();

        public void AddTrigger(string trigger)
        {
            triggers.Add(trigger);
        }

        public void RemoveTrigger(string trigger)
        {
            triggers.Remove(trigger);
        }

        public bool HasTrigger(string trigger)
        {
            return triggers.Contains(trigger);
        }
    }
}
