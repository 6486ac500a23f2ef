/*
 * Runs the cooldown of one world's free mystery box. Initialize reads the claim time from
 * DataProvider, and ClaimMisteryBox sets it two hours ahead and saves it. A one-second timer, each
 * app resume and the per-frame Execute compare that time with the current UTC time. ReadyForClaim
 * drives the shop panel's two buttons and whether a pause listener is registered. The countdown
 * text goes to GameDataContext only while the shop view is open.
 */
using Entitas;
using System;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI.Views;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.SceneAttach;
using BrataRen.Framework.Services;
using UnityEngine;
using System.Timers;

namespace Game.Scripts.Controllers
{
    public class GiftBoxReplenishController : IInitializeSystem, IExecuteSystem, ICleanupSystem
    {
        /// <summary>
        /// Hours between a claim and the next free box.
        /// </summary>
        private const int CoolDown = 2;
        private readonly GameDataContext _gameDataContext;
        private readonly WorldType _worldType;
        private DataProvider _dataProvider;
        private bool _isRunning;
        private bool _updateView;
        private bool _readyForClaim;
        private Timer _timer;
        private DateTime _claimTime;
        private ShopPanelView _shopPanelView;

        public GiftBoxReplenishController(GameDataContext gameDataContext, WorldType worldType)
        {
            _gameDataContext = gameDataContext;
            _worldType = worldType;
        }

        public bool ReadyForClaim
        {
            get { return _readyForClaim; }
            // Clearing the flag removes the pause listener before adding it, so it is never
            // registered twice; setting the flag removes it, so resuming no longer rechecks the
            // countdown.
            set
            {
                _readyForClaim = value;
                if (_readyForClaim)
                    SceneAttachment.RemovePauseListener(OnApplicationPause);
                else
                {
                    SceneAttachment.RemovePauseListener(OnApplicationPause);
                    SceneAttachment.AddPauseListener(OnApplicationPause);
                }
            }
        }

        private void UpdateButtons()
        {
            if (_shopPanelView != null)
            {
                _shopPanelView.mysteryBoxButton.gameObject.SetActive(ReadyForClaim);
                _shopPanelView.mysteryBoxCountDownButton.gameObject.SetActive(!ReadyForClaim);
            }
        }

        /// <summary>
        /// Milliseconds left until the box is free; the value is negative once the claim time has
        /// passed.
        /// </summary>
        public long TimerMilliseconds
        {
            get { return (long)_claimTime.Subtract(DateTime.UtcNow).TotalMilliseconds; }
        }

        public void Initialize()
        {
            // DataProvider must be fetched first because CheckCounter reads the stored claim time.
            _dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            _isRunning = true;
            _updateView = false;
            _readyForClaim = true;
            CheckCounter();
            InitTimer();
            // init forces the first text update even though no view is open yet.
            UpdateText(true);
        }

        private void InitTimer()
        {
            // System.Timers raises Elapsed on a thread-pool thread here, because no
            // SynchronizingObject is set.
            _timer = new Timer(1000);
            _timer.Elapsed += OnTimerTick;
            _timer.Enabled = true;
            _timer.Start();
        }

        private void CheckCounter(bool getTimeFromDatabase = true)
        {
            if (getTimeFromDatabase)
                _claimTime = _dataProvider.GetPlayerMysteryBoxTime(_worldType);

            // Ready when the claim time has passed; a default DateTime, whose year is 1, also
            // counts as ready.
            if (_claimTime.Subtract(DateTime.UtcNow).TotalSeconds <= 0 || _claimTime.Year < 2017)
            {
                ReadyForClaim = true;
            }
            else
            {
                ReadyForClaim = false;
            }
        }

        private void OnApplicationPause(bool pause)
        {
            if (!pause)
            {
                // On resume, the in-memory claim time is rechecked against the clock instead of
                // being reloaded from storage.
                CheckCounter(false);
                UpdateText(false);
            }
        }

        public void OnTimerTick(System.Object source, ElapsedEventArgs e)
        {
            // Ticks do nothing after Close or Cleanup, or while the box is already claimable.
            if (!_isRunning || ReadyForClaim)
                return;

            _claimTime.AddSeconds(-1.0);

            if (_claimTime.Subtract(DateTime.UtcNow).TotalSeconds <= 0)
            {
                ReadyForClaim = true;
            }
        }

        public void UpdateText(bool init = false)
        {
            // Without init, text is pushed only while the shop view is open.
            if (!_updateView && !init)
                return;
            var state = "FREE";
            if (!ReadyForClaim)
            {
                var difference = _claimTime.Subtract(DateTime.UtcNow);
                // Formats the remaining time as hours:minutes:seconds; for example, 1 h 5 min 3 s
                // gives 01:05:03, and FREE is shown when the box is claimable.
                state = string.Format("{0:00}:{1:00}:{2:00}", difference.Hours, difference.Minutes, difference.Seconds);
            }

            _gameDataContext.UpdateMisteryBoxReplenishTime(state);
        }

        public void Close()
        {
            _isRunning = false;
        }

        public void OnViewOpened(ShopPanelView shopPanelView)
        {
            _updateView = true;

            // Keeps the first panel it receives; later calls only re-enable text updates.
            if (_shopPanelView == null)
                _shopPanelView = shopPanelView;
            UpdateText(false);
        }

        public void OnViewClosed()
        {
            _updateView = false;
        }

        public void ClaimMisteryBox()
        {
            var curTime = DateTime.UtcNow;
            // The next free box is CoolDown hours from now. It is saved before the flag flips, so
            // a restart restores the same countdown.
            _claimTime = curTime.AddHours(CoolDown);

            _dataProvider.SetPlayerMysteryBoxTime(_claimTime, _worldType);
            _dataProvider.PersistPlayerData();
            ReadyForClaim = false;
        }

        public void Execute()
        {
            UpdateText();
            UpdateButtons();
        }

        public void Cleanup()
        {
            // Stops ticks first, then stops and disposes the timer if Initialize created one.
            _isRunning = false;
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
            }
        }
    }
}
