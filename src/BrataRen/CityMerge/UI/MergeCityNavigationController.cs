/*
 * Drives the main HUD. It binds the HUD buttons to the views they push and treats a mouse down
 * followed by a mouse up outside UI as a tap that closes the current view. It switches between the
 * two worlds with a short transition panel, a background swap and the town-switch bonus button.
 * After a world switch it may show an interstitial, or grant the bonus directly when ads are
 * removed. Shop opens and world switches share one cooldown clock (lastAdShowTime), and two
 * per-session flags let the first shop open and the first world change skip that cooldown. It also
 * picks the crate sprites from the player's crate tier and animates the bonus payout.
 */
using System;
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Controls;
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI.Views;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.Pooling;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.CityMerge.UI {
    public class MergeCityNavigationController : UINavigationController, IActionReceiver {
        public Button shopButton;
        public Button removeAdsButton;
        public Button settingsButton;
        public Button dropIncreaseButton;
        public Button sunsetCrateTimerRewardedButton;
        public Button achievementsButton;
        public Button townSwitchBonusButton;
        public GameObject dropIncreaseIndicator;
        public GameObject mysteryBoxIndicator;
        public Image betterCratesImage;
        public Image betterSunsetCratesImage;
        public Button changeMainWorldButton;
        public Button changeSunsetWorldButton;
        public GameObject backgroundMain;
        public GameObject backgroundSunset;
        public Button doubleGoldButton;

        /// <summary>
        /// Lets the first shop opening of the session skip the cooldown check. It is cleared after
        /// that check whether or not an ad was shown.
        /// </summary>
        private bool firstOpen=true;
        /// <summary>
        /// Like firstOpen, but for world switches. It is cleared only once the persisted
        /// "FirstChangedWorld" flag is already set.
        /// </summary>
        private bool firstWorldChange=true;
        public Camera cam;
        /// <summary>
        /// A tap counts only when this receiver has seen the matching LeftMouseDown, so a release
        /// that starts elsewhere is ignored.
        /// </summary>
        private bool leftMouseDown;
        
        private GameDataContext gameDataContext;

        private DataProvider dataProvider;

        private float coolDownTime;

        /// <summary>
        /// Loaded once in Start. NewWorldData is indexed by (int)World.ActiveWorld to read each
        /// world's town-switch bonus flag.
        /// </summary>
        private PlayerData _playerData;

        /// <summary>
        /// Time.time of the last interstitial or direct bonus. At 0, with a cooldown of 60, the
        /// first non-exempt ad becomes possible once Time.time reaches 60.
        /// </summary>
        private float lastAdShowTime = 0;

        protected override void Start() {
            ContextManager contextManager = ContextManager.Inst;
            
            shopButton.onClick.AddListener(OnShopButtonPressed);
            settingsButton.onClick.AddListener(OnSettingsButtonPressed);
            dropIncreaseButton.onClick.AddListener(OnDropIncreaseButtonPressed);
            doubleGoldButton.onClick.AddListener(OnDoubleGoldButtonPressed);
            changeMainWorldButton.onClick.AddListener(OnChangeMainWorldButtonPressed);
            changeSunsetWorldButton.onClick.AddListener(OnChangeSunsetWorldButtonPressed);
            sunsetCrateTimerRewardedButton.onClick.AddListener(OnSunsetCrateTimerRewardedButtonPressed);
            achievementsButton.onClick.AddListener(OnAchievementsButtonPressed);
            removeAdsButton.onClick.AddListener(OnClickRemoveAdsButton);
            townSwitchBonusButton.onClick.AddListener(OnClickTownSwitchBonusButton);

            // Both actions must be bound for OnActionTrigger to pair a down with an up.
            InputManager.Inst.BindReceiver("LeftMouseDown", this);
            InputManager.Inst.BindReceiver("LeftMouseUp", this);

            gameDataContext = (GameDataContext) contextManager["gamedata"];

            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            // The provider gets a back-reference before CheckProgressButtonIndicatorState runs,
            // which reads through the same provider.
            dataProvider.NavigationController = this;
              
            CheckProgressButtonIndicatorState();
        
            coolDownTime = dataProvider.GetCoolDownTime();
        
            // Start places the world buttons as if the first world were active: the main button
            // slides out to x=19 and the sunset button slides in to -60.
            ButtonAnimation(changeMainWorldButton ,false, 19);
            ButtonAnimation(changeSunsetWorldButton, true, 19);
            ButtonAnimation(townSwitchBonusButton, false, 150);
        
            _playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
            // The bonus button is then set for the active world. It slides in to -60 when that
            // world holds a pending bonus and out to 150 otherwise.
            if (_playerData.NewWorldData[(int)World.ActiveWorld].HasTownSwitchBonus)
            {
                gameDataContext.SetTownSwitchState("greenlandBonus");
                ButtonAnimation(townSwitchBonusButton, true, 19);
            }
            else
            {
                gameDataContext.SetTownSwitchState("disableBonus");
                ButtonAnimation(townSwitchBonusButton, false, 150);
            }

        }
        
        private void OnClickRemoveAdsButton() {
            PushView("remove_ads_popup");
        }

        private void OnShopButtonPressed() {

            gameDataContext.SetItemsAvailableInShop(BuildingType.Residential);
            // The shop view id gets a world suffix from World.GetWorldTypeString, so each world
            // opens its own shop panel.
            var viewIDShop = "shop_panel_view" + World.GetWorldTypeString("_");
            PushView(viewIDShop);
            // Example with a cooldown of 60 and the last ad at 100: an open at 130 shows nothing
            // (130 < 160) unless firstOpen is set, while an open at 170 may show one. If no
            // interstitial is ready, one is prepared and lastAdShowTime stays unchanged, so the
            // next open tries again.
            if (Time.time >= lastAdShowTime + dataProvider.GetCoolDownTime() || firstOpen)
            {
                if (CityMergeServices.GetAdManager().CanShowInterstitial())
                {
                    Debug.Log("Restart cool down : " + Time.time + "-" + lastAdShowTime);
                    lastAdShowTime = Time.time;
                    CityMergeServices.GetAdManager().ShowInterstitial();
                }
                else
                {
                    CityMergeServices.GetAdManager().PrepareInterstitial();
                }
                
                if (firstOpen)
                {
                    firstOpen = false;
                }
            }

            
        }

        /// <summary>
        /// Refetches the provider and its cooldown value. It does not touch lastAdShowTime, so the
        /// time already waited still counts.
        /// </summary>
        public void RestartCoolDown()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            coolDownTime = dataProvider.GetCoolDownTime();
        }

        private void OnDoubleGoldButtonPressed() {
            PushView("double_gold_production_panel");
        }

        private void OnChangeMainWorldButtonPressed()
        {
            // Acts only on a real change. ActiveWorld is set first, because the bonus lookup and
            // ShowInterstitialWhenWorlChange both read it.
            if (World.ActiveWorld != WorldType.First)
            {
                World.ActiveWorld = WorldType.First;
                ButtonAnimation(changeMainWorldButton, false, 19);
                ButtonAnimation(changeSunsetWorldButton, true, 19);
                gameDataContext.SetAreaTransitionsPopup("greenland");
                PushView("transitions_panel");
                // The transition panel closes on its own after one second, whatever else happens.
                LeanTween.delayedCall(1f, CloseTransitionsPanel);
                ChangeBackground(true);
                
                if (_playerData.NewWorldData[(int)World.ActiveWorld].HasTownSwitchBonus)
                {
                    gameDataContext.SetTownSwitchState("greenlandBonus");
                    ButtonAnimation(townSwitchBonusButton, true, 19);
                }
                else
                {
                    gameDataContext.SetTownSwitchState("disableBonus");
                    ButtonAnimation(townSwitchBonusButton, false, 150);
                }
                
                ShowInterstitialWhenWorlChange();
            }
          
        }

        private void ChangeBackground(bool isMain)
        {
            backgroundMain.SetActive(isMain);
            backgroundSunset.SetActive(!isMain);
        }

        private void CloseTransitionsPanel()
        {
            CloseView("transitions_panel");
        }

        private void OnChangeSunsetWorldButtonPressed() {
            if (World.ActiveWorld != WorldType.Second)
            {
                // The store is fetched on each press rather than cached.
                IDataStore dataStore = ServiceLocator.Instance.GetService<IDataStore>();
                ButtonAnimation(changeMainWorldButton, true, 19);
                ButtonAnimation(changeSunsetWorldButton,false,  19);
                
                // One-time hint handling: the first switch to the sunset world after the arrow was
                // shown clears the arrow and updates the shop button. These writes use autosave:
                // false, so they are kept only once the store saves by other means.
                if (dataStore.GetBool("showSunsetButtonArrow", false))
                {
                    dataStore.SetBool("unlockFasterCratesNotification", true, autosave: false);
                    gameDataContext.UpdateShopButton();
                    gameDataContext.UpdateSunsetButtonAnimation(false);
                    dataStore.SetBool("showSunsetButtonArrow", false, autosave: false);
                    dataStore.SetBool("dontShowFasterCratesIAP", false, autosave: false);
                }
                
                
                gameDataContext.SetAreaTransitionsPopup("sunsetland");
                PushView("transitions_panel");
                LeanTween.delayedCall(1f, CloseTransitionsPanel);
                // ActiveWorld changes only after the arrow handling and the transition popup, but
                // before the bonus lookup that indexes by it.
                World.ActiveWorld = WorldType.Second;
                ChangeBackground(false);
                
                if (_playerData.NewWorldData[(int)World.ActiveWorld].HasTownSwitchBonus)
                {
                    gameDataContext.SetTownSwitchState("sunsetlandBonus");
                    ButtonAnimation(townSwitchBonusButton, true, 19);
                }
                else
                {
                    gameDataContext.SetTownSwitchState("disableBonus");
                    ButtonAnimation(townSwitchBonusButton, false, 150);
                }                
                
                ShowInterstitialWhenWorlChange();
            }
        }

        /// <summary>
        /// Runs after every world switch. firstChangedWorld is read before it is written, so the
        /// very first persisted switch only records the flag and neither shows an ad nor grants a
        /// bonus. Later switches that pass the cooldown, or the first switch of the session, show
        /// an interstitial if one is ready. A shown interstitial also stores a pending town-switch
        /// bonus for the new world and slides the bonus button in.
        /// </summary>
        private void ShowInterstitialWhenWorlChange()
        {
            IDataStore _dataStore = ServiceLocator.Instance.GetService<IDataStore>();
            bool firstChangedWorld = _dataStore.GetBool("FirstChangedWorld", false);
            
            if (Time.time >= lastAdShowTime + dataProvider.GetCoolDownTime() || firstWorldChange)
            {
                if (firstChangedWorld == true)
                {
                    if (CityMergeServices.GetAdManager().CanShowInterstitial())
                    {
                        Debug.Log("Restart cool down : " + Time.time + "-" + lastAdShowTime);
                        lastAdShowTime = Time.time;
                        CityMergeServices.GetAdManager().ShowInterstitial();
                        ButtonAnimation(townSwitchBonusButton, true, 19);
                        
                        // The state string follows the world just switched to, matching the states
                        // set in the switch handlers.
                        string bonus = (World.ActiveWorld == WorldType.First) ? "greenlandBonus" : "sunsetlandBonus";
                        dataProvider.SetTownSwitchBonus(World.ActiveWorld, true);
                        gameDataContext.SetTownSwitchState(bonus);
                    }
                    else
                    {
                        CityMergeServices.GetAdManager().PrepareInterstitial();
                    }
                    
                    if (firstWorldChange)
                    {
                        firstWorldChange = false;
                    }
                }
            }

            if (firstChangedWorld == false)
            {
                _dataStore.SetBool("FirstChangedWorld", true, autosave: false);
            }

            // With ads removed there is no interstitial, so this branch grants the pending bonus
            // directly under the same cooldown and first-switch conditions. It moves
            // lastAdShowTime forward so the bonus also follows the cooldown.
            if (dataProvider.IsRemoveAds())
            {
                if (Time.time >= lastAdShowTime + dataProvider.GetCoolDownTime() || firstWorldChange)
                {
                    if (firstChangedWorld == true)
                    {
                        ButtonAnimation(townSwitchBonusButton, true, 19);
                        
                        string bonus = (World.ActiveWorld == WorldType.First) ? "greenlandBonus" : "sunsetlandBonus";
                        dataProvider.SetTownSwitchBonus(World.ActiveWorld, true);
                        gameDataContext.SetTownSwitchState(bonus);
                        lastAdShowTime = Time.time;

                    }

                }
            }
        }

        private void OnSettingsButtonPressed() {
            PushView("settings_panel");
        }

        private void OnDropIncreaseButtonPressed() {
            PushView("currency_shop_view");
        }

        private void OnSunsetCrateTimerRewardedButtonPressed() {
            PushView("faster_crates_popup");
        }

        private void OnAchievementsButtonPressed() {
            PushView("achievement_panel");
        }

        public void CheckProgressButtonIndicatorState() {
            bool dropIncreaseIsAffordableAndCanBePurchased = !dataProvider.HasPurchasedAllBoosters() 
                                                             && !(dataProvider.GetPlayerLevel(WorldType.First) < dataProvider.GetSingleData<GameConfig>("Data/gameConfig").showDropIncreaseLevel);
            // The indicators reflect purchases already made, not what can still be bought.
            dropIncreaseIndicator.gameObject.SetActive(dataProvider.HasPurchasedDropIncrease());
            mysteryBoxIndicator.gameObject.SetActive(dataProvider.HasPurchasedMoreMystery());

            BetterCrateType betterCrateType = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").BetterCrateType;
            string spritePath = "Textures/Crate_ui";
            string sunsetSpritePath = "Textures/Sunset_Crate_ui";
            // Only the Normal tier has a separate sunset sprite. Tiers two to four use the same
            // sprite in both worlds, and any other enum value throws.
            switch (betterCrateType)
            {
                case BetterCrateType.Normal:
                    spritePath = "Textures/Crate_ui";
                    sunsetSpritePath = "Textures/Sunset_Crate_ui";   
                    break;
                case BetterCrateType.TierTwo:
                    spritePath = "Textures/Crate_lvl2_ui";
                    sunsetSpritePath = "Textures/Crate_lvl2_ui";  
                    break;
                case BetterCrateType.TierThree:
                    spritePath = "Textures/Crate_lvl3_ui";
                    sunsetSpritePath = "Textures/Crate_lvl3_ui";  
                    break;
                case BetterCrateType.TierFour:
                    spritePath = "Textures/Crate_lvl4_ui";
                    sunsetSpritePath = "Textures/Crate_lvl4_ui";  
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            betterCratesImage.sprite = Resources.Load<Sprite>(spritePath);
            betterSunsetCratesImage.sprite = Resources.Load<Sprite>(sunsetSpritePath);
        }
        
        private void OnScreenTapped()
        {
            CloseCurrentView();
        }

        private void Update()
        {
            // Editor-only shortcuts. They use the base shop id without the world suffix that
            // OnShopButtonPressed adds.
            if (Application.isEditor)
            {
                if (Input.GetKeyDown(KeyCode.T))
                {
                    PushView("shop_panel_view");
                }
                else if (Input.GetKeyDown(KeyCode.D))
                {
                    CloseView("shop_panel_view");
                }
            }
        }

        public bool OnActionTrigger(
            string actionID, UnityEngine.EventSystems.EventSystem current
        ) {
            switch(actionID) {
            case "LeftMouseDown":
                leftMouseDown = true;
                break;
            case "LeftMouseUp":
                // Closes the current view only for a completed down-up pair that happens outside
                // any transition and not over a UI object. leftMouseDown is cleared on every up,
                // so each press can close at most one view.
                if(leftMouseDown && !IsInTransition() && !Utils.IsUIObject(current)) {
                    OnScreenTapped();
                }
                leftMouseDown = false;
                break;
            }
            return false;
        }

        public bool OnActionEnd(
            string actionID, UnityEngine.EventSystems.EventSystem current
        ) {
            return false;
        }

        /// <summary>
        /// Slides the button along x over 0.2 s: enabled buttons go to -60, disabled ones go to
        /// disableXPos (19 for the world buttons, 150 for the bonus button).
        /// </summary>
        public void ButtonAnimation(Button button, bool enable, float disableXPos = 19f)
        {
            var buttonRect = button.GetComponent<RectTransform>();
            if (enable)
            {
                LeanTween.moveX(buttonRect, -60, .2f);
            }
            else
            {
                LeanTween.moveX(buttonRect, disableXPos, .2f);
            }
        }

        /// <summary>
        /// Consumes the active world's pending bonus. It clears the stored flag and button state
        /// before paying out 20 seconds of production; for example, 3.5 gold per second pays 70.
        /// </summary>
        private void OnClickTownSwitchBonusButton()
        {
            AudioController.Inst.PlayEffect("buildingUnlocked");
            ButtonAnimation(townSwitchBonusButton, false, 150);
            dataProvider.SetTownSwitchBonus(World.ActiveWorld, false);
            gameDataContext.SetTownSwitchState("disableBonus");

            PlayWorldChangeBonusAnimation();
            
            double noGold = gameDataContext.GetNoGoldPerSecond(World.ActiveWorld);
            double bonus = noGold * 20;

            dataProvider.AddSoftCurrency(bonus, World.ActiveWorld);
        }

        /// <summary>
        /// Plays only when an object tagged "CurrencyIcon" exists. The gold effect is used for the
        /// first world and the bucks effect for the second. The floating text and merge effect
        /// start at the "bonus"-tagged object and one unit in front of the camera's z. They are
        /// scaled by orthographicSize/10, so a size of 5 gives 0.5.
        /// </summary>
        public void PlayWorldChangeBonusAnimation()
        {
            Debug.Log("played world change bonus animation");
       
            GameObject icon = GameObject.FindGameObjectWithTag("CurrencyIcon");
            string fxName = "goldFX";
            string targetTag = "bonus";
            if (World.ActiveWorld == WorldType.First)
            {
                fxName = "goldFX";
            }
            else if (World.ActiveWorld == WorldType.Second)
            {
                fxName = "bucksFX";
            }
            
            if (icon != null)
            {
                Vector3 targetPosition = GameObject.FindGameObjectWithTag(targetTag).transform.position;
                
                var text = ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject("floatingBonusFX");
                var fx = ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject("mergeFX");
    
                Vector3 screenSpace = targetPosition;
                screenSpace.z = Camera.main.transform.position.z + 1;
                text.transform.position = screenSpace;
                text.transform.localScale = (Vector3.one / 10) * Camera.main.orthographicSize;
                
                FloatingGameObject floating = text.GetComponent<FloatingGameObject>();
                double noGold = gameDataContext.GetNoGoldPerSecond(World.ActiveWorld);
                // Repeats the payout formula from OnClickTownSwitchBonusButton; a bonus of 70 is
                // shown as "70.00".
                double bonus = noGold * 20;
                var finalText = string.Format("{0:0.00}", bonus);
                floating.SetText(finalText,Color.white);
                floating.SetCurrencyType(World.ActiveWorld);
                
                // Floating
                floating.Animate();
    
                fx.transform.position = screenSpace;
                fx.transform.localScale = (Vector3.one / 10) * Camera.main.orthographicSize;
                
                // animate object to final point
                float movementTime = 1f;
    
                // move a single point to the icon pos
                GameObject currencyFX = ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject(fxName);
                currencyFX.transform.position = targetPosition;
                currencyFX.transform.localScale = (Vector3.one / 8) * Camera.main.orthographicSize;

                // The currency effect reaches the icon after one second, stays one more second,
                // then is deactivated so the pool can hand it out again.
                LeanTween.move(currencyFX, icon.transform.position, movementTime).setOnComplete(() =>
                {
                    LeanTween.delayedCall(movementTime, () => currencyFX.SetActive(false));
                });
    
                // increment the icon at the completion of the animation
                LeanTween.delayedCall(movementTime, () =>
                {
                    // Cancelling the icon's running tweens and resetting its scale keeps
                    // overlapping pulses from leaving it stuck at a larger size. It then scales to
                    // 2x and back, 0.15 s each way.
                    LeanTween.cancel(icon);
                   
                   
                    icon.transform.localScale = Vector3.one;
                    LeanTween.scale(icon, Vector3.one * 2f, .15f).setEase(LeanTweenType.easeOutCubic).setOnComplete(() =>
                    {
                        LeanTween.scale(icon, Vector3.one, .15f).setEase(LeanTweenType.easeInCubic);
                    });
                });
            }
        }
    }
}
