/*
 * Runs a boost timer that counts down in real time and enables gold production while time remains.
 * The constructor starts a coroutine straight away, but the saved time and the data store arrive
 * only through RegisterProvider. RegisterProvider must therefore run before any method that saves.
 * Added time is capped, every change is written to the store under remainingTime, and time spent
 * offline is subtracted from the saved value.
 */
using UnityEngine;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using System.Timers;
using System.Collections.Generic;
using System;
using BrataRen.Framework.SceneAttach;
using System.Collections;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Context;
using BrataRen.Framework.Services.UserService;
using static BrataRen.CityMerge.Data.DataKeys.DataKeys;

namespace BrataRen.CityMerge
{
    public class StackableService : IProvider, IHasOPDependency<IDataStore>
    {
        #region Events

        public delegate void StackableServiceHandler(int remainingTime);
        public event StackableServiceHandler OnTimeUpdate;

        #endregion

        private Coroutine _timeCoroutine;
        private Action _showCallback;
        public float remainingTime;
        IDataStore database;
        public bool enableGoldProduction = false;

        #region constuctor

        public StackableService()
        {
            StartTimeTracking();
        }

        #endregion

        /// <summary>
        /// Subscribers get the time truncated to whole units: 12.9 is reported as 12.
        /// </summary>
        public void HandleTimeUpdate()
        {
            if (OnTimeUpdate != null)
                OnTimeUpdate((int)remainingTime);
        }

        private void StartTimeTracking()
        {
            var seconds = 1;
            _timeCoroutine = SceneAttachment.AttachCoroutine(UnscaledUpdateLoop(HandleTimeUpdate, seconds));
        }

        /// <summary>
        /// Adds unscaled frame time until more than everySecond has passed, so changes to timeScale
        /// do not slow the timer. While time remains, it enables production and subtracts the whole
        /// elapsed span, which can take remainingTime slightly below zero: 0.5 minus 1.02 gives
        /// -0.52, reported as 0.
        /// </summary>
        IEnumerator UnscaledUpdateLoop(Action update, int everySecond)
        {
            float timeElapsed = 0.0f;
            while(true)
            {
                if (timeElapsed > everySecond)
                {
                    if(remainingTime > 0)
                    {
                        if (!enableGoldProduction)
                            enableGoldProduction = true;

                        remainingTime -= timeElapsed;
                    }
                    else if(enableGoldProduction)
                        enableGoldProduction = false;

                    timeElapsed = 0.0f;
                    update();
                }
            
                timeElapsed += Time.unscaledDeltaTime;
                yield return null;
            }
        }

        public void AddStackableTime(float value)
        {
            remainingTime = value + remainingTime;

            // Example: 28000 remaining plus 1000 gives 29000, which is clamped to 28800.
            if (remainingTime > 28800)
            {
                remainingTime = 28800f;
            }

            database.SetFloat("remainingTime", remainingTime);
        }

        public void SaveRemainingTime()
        {
            database.SetFloat ("remainingTime", remainingTime);   
        }

        public void DecreaseOfflineRemainingTime(float time){
            // Starts from the saved value rather than the in-memory one and clamps at zero: a
            // saved 100 minus 250 offline gives 0.
            float savedValue = database.GetFloat ("remainingTime", 0.0f);
            float val = savedValue - time;

            if(val < 0.0f)
                val = 0.0f;
            remainingTime = val;

            database.SetFloat("remainingTime", val);;
        }

        public void KillCoroutine(){
            if (_timeCoroutine != null) {
                SceneAttachment.KillCoroutine (_timeCoroutine);
                _timeCoroutine = null;
            }
        }

        #region IProvider Implementation

        public void Awake()
        {
        }

        public void Destroy()
        {
        }

        public void Start()
        {
        }
            
        public void RegisterProvider(IDataStore provider)
        {
            database = provider;
            remainingTime = database.GetFloat("remainingTime", 0.0f);
        }


        #endregion
    }
}
