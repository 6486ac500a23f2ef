/*
 * Grants the coins and crates a world earned while the app was paused or closed, and schedules
 * local reminder notifications when it goes to the background. Initialize resolves services,
 * registers OnApplicationPause with the scene attachment and records the first install. On pause
 * the current time is persisted under the quit-time key and the notifications are rebuilt. On
 * resume, GiveAccumulatedResources reads that time, clamps the elapsed seconds to the configured
 * maximum offline time, and grants this world's coins and crates. The Second-world instance reads
 * the offline totals that the First-world instance left in its public fields, so it relies on that
 * instance having handled the same resume first.
 */
using System;
using System.Linq;
using Entitas;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.Notifications;
using BrataRen.CityMerge.Trackers;
using BrataRen.CityMerge.Tutorial;
using BrataRen.CityMerge.UI;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Notification;
using BrataRen.Framework.SceneAttach;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.UI;
using UnityEngine;

namespace BrataRen.CityMerge.Controllers
{
    public class BackgroundSpawnController : IInitializeSystem
    {
        private WorldManager worldManager;
        /// <summary>
        /// The pause moment is stored here as the string form of DateTime.Now.ToBinary(), so it is
        /// local time.
        /// </summary>
        public const string QUIT_TIME_KEY = "quit_time";
        /// <summary>
        /// Only the presence of this key is checked; once it is set, first-install tracking is
        /// never sent again.
        /// </summary>
        public const string FIRST_INSTALL_KEY = "first_install";
        readonly World _world;
        /// <summary>
        /// Indexed by (int)WorldType; _world is the entry this instance serves.
        /// </summary>
        readonly World[] _worlds;
        CrateSpawnController crateSpawnController;
        private DataProvider dataProvider;
        private IDataStore database;
        private GameConfig gameConfig;
        private GameDataContext gameDataContext;
        private UINavigationController uiNavigationController;
        private MergeCityNavigationController mergeCityNavigationController;
        public MysteryBoxPanelController mysteryBoxPanelController;
        private INotification notificationManager;
        private WGridController gridController;
        /// <summary>
        /// Both are passed by ref to Utils.GetFormattedValue, and whatever they hold afterwards is
        /// printed in the popup next to the returned suffix.
        /// </summary>
        double newVal;
        double newVal2x;
        /// <summary>
        /// -1 means no popup is pending. A positive value is an amount earned while this world was
        /// not active, kept until OnWorldChange shows it.
        /// </summary>
        double totalEarnedAccumulated = -1; 
        /// <summary>
        /// Last offline coin grant after the 0.1 scaling; GiveDoubleOfflineGainRewarded adds it
        /// once more, and it is not cleared there.
        /// </summary>
        double doubleCoinAmount;
        
        /// <summary>
        /// Set on a resume where EndGameTracker.typeInt is 1, so the next pause/resume call skips
        /// the end-game event and the grant and only clears the flag.
        /// </summary>
        private bool lastEndGameFromInterstitial;

        /// <summary>
        /// Written only by the First-world instance and read by the Second-world instance for the
        /// combined start-game tracking call.
        /// </summary>
        public long firstWorldOfllineCoin;
        public int firstWorldOfllineBox;

        public BackgroundSpawnController(World[] worlds, WorldType worldType,
            CrateSpawnController crateSpawnController, GameDataContext gameDataContext)
        {
            _worlds = worlds;
            // worldType must be a valid index into worlds, because its enum integer value picks
            // this controller's world.
            _world = _worlds[(int) worldType];
            gridController = _world.GridController;
            worldManager = _world.WorldManager;
            this.crateSpawnController = crateSpawnController;
            this.gameDataContext = gameDataContext;
            uiNavigationController = _world.NavigationController;
            mergeCityNavigationController = _world.MergeCityNavigationController;
        }

        public void Initialize()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            gameConfig = _world.WorldConfig;

            database = ServiceLocator.Instance.GetService<IDataStore>();
            notificationManager = ServiceLocator.Instance.GetService<INotification>();
            // From here on OnApplicationPause runs for both pause (true) and resume (false).
            SceneAttachment.AddPauseListener(OnApplicationPause);

            if (!database.HasKey(FIRST_INSTALL_KEY))
            {
                database.SetBool(FIRST_INSTALL_KEY, true);
                StartGameTracker.Track();
            }

            
            // Only the First-world instance advances the game index, so it moves once per launch
            // however many worlds there are.
            if(_world.Type == WorldType.First)
                TrackerPayload.IncreaseGameIndex();
        }

        private void OnApplicationPause(bool pause)
        {
            // Runs before any branching, so the boost's remaining time is saved on both pause and
            // resume.
            CityMergeServices.GetStackableService().SaveRemainingTime();
            
            Debug.Log("### 11111 lastendgamefromint : " + lastEndGameFromInterstitial);
            if (pause)
            {
                // Every pause saves the time and reschedules notifications, even while
                // lastEndGameFromInterstitial is set.
                SaveCurrentTime();
            }

            // Trace: a resume with typeInt 1 sets the flag, the next call takes the else branch
            // and clears it, and the call after that is handled normally again.
            if (lastEndGameFromInterstitial == false)
            {
                Debug.Log("### 22222 pause value : " + pause);
                if (pause == true)
                {
                    Debug.Log("### 33333 worldtype : " + _world.Type);
                    if (_world.Type == WorldType.First)
                    {
                        Debug.Log("### 44444 endgmae : ");
                        EndGameTracker.SendEvent();
                        Debug.Log("Send end game event : " + EndGameTracker.typeInt);
                    }
                }
                else
                {
                    // typeInt 0 starts a new game index, 1 arms the skip flag, and any other value
                    // does neither; the grant still runs in every case.
                    if (EndGameTracker.typeInt == 0)
                    {
                        if(_world.Type == WorldType.First)
                            TrackerPayload.IncreaseGameIndex();
                    }
                    else if (EndGameTracker.typeInt == 1)
                    {
                        lastEndGameFromInterstitial = true;
                    }
                    GiveAccumulatedResources();
                }
            }
            else
            {
                lastEndGameFromInterstitial = false;
            }
        }

        public void SaveCurrentTime()
        {
            var time = DateTime.Now.ToBinary().ToString();
            database.SetString(QUIT_TIME_KEY, time);
            // Persisted at once so the quit time survives the process being killed while in the
            // background.
            database.PersistData();

            // Cancel pending notifications
            notificationManager.ClearAll();
            // Every pending notification is removed first, so after each pause only the set
            // scheduled below exists.
            notificationManager.CancelAll();

            // Nothing is rescheduled unless local notifications are enabled and the player has
            // already been asked about them.
            if (dataProvider.GetLocalNotificationsEnabled() && dataProvider.GetIsAskForLocalNotification())
            {
                ScheduleDay1Notification();
                ScheduleDay7Notification();
                ScheduleLandFullNotification();
                ScheduleBankFullNotification();
                
                ScheduleDoubleCoinExpiredNotification();
                
                ScheduleGiftBoxNotification();
            }
        }

        void ScheduleDay1Notification()
        {
            // Add only if the id is missing, then Notify in either case. The delay is one day, or
            // 86,400,000 ms.
            if (!notificationManager.HasNotificationWithId(NotificationIdList.Day1Retention))
            {
                notificationManager.Add(
                    new NotificationData(NotificationIdList.Day1Retention, "Merge Town!",
                        "Its been a while. Those buildings won't merge themselves!",
                        (long) new TimeSpan(1, 0, 0, 0).TotalMilliseconds)
                );
            }

            notificationManager.Notify(NotificationIdList.Day1Retention);
        }

        bool IsReadyForGiftNotificatin()
        {
            // AND-folds across every world: true only when no world's gift box is ready to claim.
            // An empty array yields true.
            return _worlds.Aggregate(true,
                (current, world) => current && !world.GiftBoxReplenishController.ReadyForClaim);
        }
        
        void ScheduleGiftBoxNotification()
        {
            // The gift reminder is also limited to players whose saved data says they have had a
            // gift before.
            bool hasGiftBeen = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).HasGiftBefore;
            if (IsReadyForGiftNotificatin() && hasGiftBeen)
            {
                if (!notificationManager.HasNotificationWithId(NotificationIdList.GiftBox))
                {
                    notificationManager.Add(
                        new NotificationData(NotificationIdList.GiftBox, "Merge Town!",
                             "Free Gift Box is now available!",
                             _world.GiftBoxReplenishController.TimerMilliseconds)
                    );
                }

                notificationManager.Notify(NotificationIdList.GiftBox);
            }
        }

        void ScheduleDay7Notification()
        {
            // The delay is seven days, or 604,800,000 ms.
            if (!notificationManager.HasNotificationWithId(NotificationIdList.Day7Retention))
            {
                notificationManager.Add(
                    new NotificationData(NotificationIdList.Day7Retention, "Merge Town!",
                        "Your neighbors miss you and your town is full of building crates. Come home!",
                        (long) new TimeSpan(7, 0, 0, 0).TotalMilliseconds)
                );
            }

            notificationManager.Notify(NotificationIdList.Day7Retention);
        }

        void ScheduleBankFullNotification()
        {
            if (!notificationManager.HasNotificationWithId(NotificationIdList.MaxGoldAway))
            {
                notificationManager.Add(
                    new NotificationData(NotificationIdList.MaxGoldAway, Application.productName,
                        "Your bank is full. Come back to spend your gold and discover new buildings!",
                        (long) new TimeSpan(0, 0, (int) (gameConfig.maxOfflineTime / 60f), 0).TotalMilliseconds)
                );
            }

            notificationManager.Notify(NotificationIdList.MaxGoldAway);
        }

        void ScheduleLandFullNotification()
        {
            // The spawn time is truncated to whole seconds. With the drop-increase purchase it is
            // halved by integer division, so 15 becomes 7.
            long limit = (long) gameConfig.crateSpawnTime;
            if (dataProvider.HasPurchasedDropIncrease())
            {
                limit /= 2;
            }

            // Empty cells are summed over every world, not just this one.
            int emptyCells = _worlds.Sum(w => w.GridController.GetNumEmptyCells());
            if (!notificationManager.HasNotificationWithId(NotificationIdList.LandFull))
            {
                notificationManager.Add(
                    new NotificationData(NotificationIdList.LandFull, Application.productName,
                        "Land is full. So many building crates to open!",
                        (long) new TimeSpan(0, 0, 0, emptyCells * (int) limit).TotalMilliseconds)
                );
            }

            notificationManager.Notify(NotificationIdList.LandFull);
        }
        
        void ScheduleDoubleCoinExpiredNotification()
        {
            float remainingTime = CityMergeServices.GetStackableService().remainingTime;
            
            // Scheduled only while boost time remains; the delay is the remaining seconds,
            // truncated.
            if (remainingTime > 0)
            {
                if (!notificationManager.HasNotificationWithId(NotificationIdList.DoubleCoinExpired))
                {
                    notificationManager.Add(
                        new NotificationData(NotificationIdList.DoubleCoinExpired, Application.productName,
                            "Your Double Coin Production Boost has expired! Activate it again for more coins!",
                            (long) new TimeSpan(0, 0, 0, (int)(remainingTime)).TotalMilliseconds)
                    );
                }

                notificationManager.Notify(NotificationIdList.DoubleCoinExpired);
            }
        }

        public void GiveAccumulatedResources()
        {
            // After a rewarded video, only the active world re-sends start tracking. The grant
            // below is skipped because it requires that no video is being watched.
            if (database.HasKey(QUIT_TIME_KEY) && ShopPanelController.IsWatchingRewardingVideo && _world.Type == World.ActiveWorld)
            {
                StartGameTracker.Track();
            }
            if (database.HasKey(QUIT_TIME_KEY) && !ShopPanelController.IsWatchingRewardingVideo)
            {
                // The now-based fallback never applies here because HasKey was checked first.
                string timeString = database.GetString(QUIT_TIME_KEY, DateTime.Now.ToBinary().ToString());
                long timeBinary = Convert.ToInt64(timeString);
                DateTime pausedTime = DateTime.FromBinary(timeBinary);
                TimeSpan quitTime = DateTime.Now.Subtract(pausedTime);
                float quitTimeFloat = (float) quitTime.TotalSeconds;
                // A negative span, such as after a clock change, becomes 0; long absences are
                // capped at maxOfflineTime seconds.
                quitTimeFloat = Mathf.Clamp(quitTimeFloat, 0, gameConfig.maxOfflineTime);

                PlayerData playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null);
                bool maxLevel = playerData.HasMaxLevelBuilding(_world.Type);
                
                // PartyEndTime is read as DateTime ticks.
                long longPartyEndTime = playerData.PartyEndTime;
                DateTime partyEndTime = new DateTime(longPartyEndTime);
                TimeSpan partyEndTimeSpan = partyEndTime.Subtract(DateTime.Now);
                float partyDiff;
                
                // partyDiff is the number of party seconds to credit. It is the whole absence when
                // the world has a max-level building or the party is still running. Otherwise it
                // is the time from pause to party end, and 0 if the party ended before the pause.
                if (maxLevel)
                {
                    partyDiff = quitTimeFloat;
                }
                else
                {
                    if (partyEndTimeSpan.TotalMilliseconds >= 0)
                    {
                        partyDiff = quitTimeFloat;
                    }
                    else
                    {
                        // Example: paused at 10:00, party ended 10:20, now 11:00, giving partyDiff
                        // = 1200 s.
                        TimeSpan span = partyEndTime.Subtract(new DateTime(pausedTime.Ticks));
                        partyDiff = span.TotalMilliseconds > 0 ? (float) span.TotalSeconds : 0;
                    }
                }

                if(_world.Type == WorldType.First)
                {
                    // The First world passes partyDiff 0, so it gets no party credit.
                    firstWorldOfllineCoin = GiveAccumulatedSoftCurrency(quitTimeFloat, 0);
                    firstWorldOfllineBox = GiveAccumulatedCrates(quitTimeFloat);
                }

                if (_world.Type == WorldType.Second)
                {
                    // The Second world grants its own coins and crates and reports them together
                    // with the First world's stored totals.
                    StartGameTracker.Track(_worlds[0].BackgroundSpawnController.firstWorldOfllineCoin,
                        _worlds[0].BackgroundSpawnController.firstWorldOfllineBox,
                        GiveAccumulatedSoftCurrency(quitTimeFloat, partyDiff),
                        GiveAccumulatedCrates(quitTimeFloat)
                    );
                    
                    // Only the Second-world instance shortens the boost, so the decrease happens
                    // once per resume. It comes after the First world has already used the
                    // undecreased remaining time.
                    CityMergeServices.GetStackableService().DecreaseOfflineRemainingTime(quitTimeFloat);
                }
            }
        }

        /* quitTime is 'current time - paused time' in seconds :: Does not depend on party time */
        private long GiveAccumulatedSoftCurrency(float quitTime, double partyDiff)
        {
            float remainingTime = CityMergeServices.GetStackableService().remainingTime;

            double amount = 0.0;
            // Absences of 120 s or less grant nothing and return 0.
            if (quitTime > 120f)
            {
                var buildings = _world.GetAllBuildingEntities().Where(e => e.hasSoftCurrencyGenerator).ToList();
                for (int i = 0; i < buildings.Count; ++i)
                {
                    Entity building = buildings[i];
                    bool partiedBefore = building.hasPartyHouse && building.partyHouse.HavingFun;
                    
                    // Counts whole generation periods: floor(quitTime / period).
                    int newQuitTime = (int) (quitTime / building.softCurrencyGenerator.softCurrencyGenPeriod);
                    double totalCurrency = SoftCurrencyGenFactory.Instance.GetsoftCurrencyGen(building, _world.Type);
                    
                    // Partying buildings count at half rate here; the party credit below uses that
                    // same halved rate.
                    totalCurrency /= partiedBefore ? 2 : 1;
                    
                    double givenAmount = newQuitTime * totalCurrency;

                    if (remainingTime > 0 && _world.Type == WorldType.First)
                    {
                        // The boost adds one extra rate for the overlap of absence and remaining
                        // boost time, counted in fractional periods. It applies only in the First
                        // world.
                        float remainTimeTemp = quitTime > remainingTime ? remainingTime : quitTime;
                        givenAmount += totalCurrency * (remainTimeTemp / building.softCurrencyGenerator.softCurrencyGenPeriod);
                    }

                    if (partiedBefore)
                    {
                        // Party credit adds whole periods within partyDiff at the halved rate.
                        newQuitTime = (int) (partyDiff / building.softCurrencyGenerator.softCurrencyGenPeriod);
                        givenAmount += newQuitTime * totalCurrency;
                    }

                    amount += givenAmount;
                }

                // Example: quitTime 600, period 10, rate 50, no party or boost: 60 × 50 = 3000,
                // times 0.1 = 300 coins. With 300 s of boost left: 3000 + 50 × 30 = 4500, times
                // 0.1 = 450 coins.
                amount *= 0.1f;

                // Coins are credited before and regardless of the popup; the fractional part is
                // lost by the cast.
                dataProvider.AddSoftCurrency((long) amount, _world.Type);
                
                doubleCoinAmount = amount;

                // The popup appears only for more than one coin and when the tutorial allows it.
                if (amount > 1
                    && TutorialScriptLibrary.CanShowPopup())
                {
                    newVal = amount;
                    double doubleAmount = amount * 2;
                    newVal2x = 2 * newVal;

                    var suffix = Utils.GetFormattedValue(amount, ref newVal);
                    var doubleSuffix = Utils.GetFormattedValue(doubleAmount, ref newVal2x);

                    if (World.ActiveWorld == _world.Type)
                    {
                        gameDataContext.SetAccumulatedCurrencyPopup("WELCOME BACK",
                            $"You earned : {newVal.ToString("#.##")}{suffix}",
                            $"Watch an ad to double it to", $"{newVal2x.ToString("#.##")}{doubleSuffix}");
                        uiNavigationController.PushView("accumulated_currency_panel");
                        totalEarnedAccumulated = -1;
                    }
                    else
                    {
                        totalEarnedAccumulated = amount;
                        // Unsubscribing before subscribing keeps OnWorldChange registered at most
                        // once.
                        World.WorldChangeEventHandler -= OnWorldChange;
                        World.WorldChangeEventHandler +=
                            OnWorldChange;
                    }
                }
            }

            return (long) amount;
        }
        
        private void OnWorldChange(WorldType oldtype)
        {
            // The handler fires at the first world change after the amount was stored, whichever
            // world becomes active. It then shows the popup and unsubscribes.
            if (totalEarnedAccumulated > 0)
            {
                var suffix = Utils.GetFormattedValue(totalEarnedAccumulated, ref newVal);
                var doubleSuffix = Utils.GetFormattedValue(totalEarnedAccumulated * 2, ref newVal2x);
                gameDataContext.SetAccumulatedCurrencyPopup("WELCOME BACK",
                    $"You earned : {newVal.ToString("#.##")}{suffix}",
                    $"Watch an ad to double it to", $"{newVal2x.ToString("#.##")}{doubleSuffix}");
                uiNavigationController.PushView("accumulated_currency_panel");
                totalEarnedAccumulated = -1;
                World.WorldChangeEventHandler -=
                    OnWorldChange;
            }
        }
        
        public void GiveDoubleOfflineGainRewarded()
        {
            // Because doubleCoinAmount is not reset, each call adds the same amount again.
            dataProvider.AddSoftCurrency((long)doubleCoinAmount, _world.Type);
        }
        
        int GiveAccumulatedCrates(float quitTime)
        {
            if (TutorialScriptLibrary.CanShowPopup())
            {
                // The drop-increase purchase halves the seconds per crate. For example, 3600 s at
                // 60 s per crate becomes 30 s per crate, giving 120 spawn attempts.
                float crateSpawnTime = dataProvider.HasPurchasedDropIncrease()
                    ? gameConfig.crateSpawnTime / 2f
                    : gameConfig.crateSpawnTime;
                int count = (int) (quitTime / crateSpawnTime);

                int spawnedCount = 0;
                for (int i = 0; i < count; i++)
                {
                    // An attempt counts only while this world is under maxCrates and
                    // SpawnWeightedCrate returns true, so the result can be lower than count.
                    if (_world.GetCrateCount(_world.Type) < gameConfig.maxCrates 
                        && crateSpawnController.SpawnWeightedCrate())
                    {
                        spawnedCount++;
                    }
                }
                return spawnedCount;
            }

            // While the tutorial blocks popups, no crates are granted for the absence.
            return 0;
        }
    }
}
