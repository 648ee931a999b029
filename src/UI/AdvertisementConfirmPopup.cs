/*
 * Offers a reward tied to the ice cream truck, plays an ad when the player agrees, then shows and
 * grants that reward. A caller first passes the reward kind, amounts and truck to DisplayUI.
 * OnWatchButtonClick starts the ad through PlayAd, and the ad system calls back into
 * OnFinishedWatchingAdvertisement or OnFailedWatchingAdvertisement. Success leads to
 * DisplayRewardUI and then OnAcceptButtonClick, which grants the reward by kind and removes the
 * truck; cancel and failure send the truck away instead. The fields set in DisplayUI and in the
 * success callback are read by all later steps, and closing destroys the popup's own GameObject.
 */
using System.Collections;
using System;
using Obbenor.Game.Assets;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

namespace Obbenor.Game.UI
{
    public class AdvertisementConfirmPopup : MonoBehaviour
    {
        public Text TitleText;
        public Text DescriptionText;
        public UISpriteList RewardIconList;
        public GameObject DoubleRewardLabel;
        public GameObject WatchButtonObject;
        public GameObject AcceptButtonObject;
        public GameObject CloseButtonObject;
        public GameObject RewardEffect;
        public GameObject RewardNoticeUI;
        public Text RewardMessageText;
        public GameObject CollectingRewardPrefab;

        private AdRewardType adRewardType;
        private float rewardAmount;
        private CurrencyAmount rewardCurrency;
        /// <summary>
        /// Set from the string the ad callback returns. The refugee path uses it as the refugee id
        /// for the data lookup, the spawn and the reward grant.
        /// </summary>
        private string rewardEntity;
        private Pawn truckPawn;
        /// <summary>
        /// Becomes true after a finished ad and chooses the step label in the close-pop-up tracking
        /// event.
        /// </summary>
        private bool watchedAds;

        /// <summary>
        /// Seconds to wait before destroying the truck after a refugee reward, so the OpenDoors
        /// animation started in OnAcceptButtonClick has time to play.
        /// </summary>
        private const float DoorOpenDelay = 1.0f;

        /// <summary>
        /// Localization keys for each reward kind's title, looked up by GetTitle and also used as
        /// the refugee reward notice text.
        /// </summary>
        private const string SupplyRewardTitle = "popup_ad_title_supply";
        private const string GasRewardTitle = "popup_ad_title_gas";
        private const string DiamondRewardTitle = "popup_ad_title_diamond";
        private const string RefugeeRewardTitle = "popup_ad_title_refugee";
        private const string ShieldRewardTitle = "popup_ad_title_shield";
        private const string DoubleCombatResultRewardTitle = "popup_ad_title_double_result";

        /// <summary>
        /// Description keys. The currency and shield entries are format strings that receive the
        /// amount.
        /// </summary>
        private const string SupplyRewardDescription = "popup_ad_description_supply";
        private const string GasRewardDescription = "popup_ad_description_gas";
        private const string DiamondRewardDescription = "popup_ad_description_diamond";
        private const string RefugeeRewardDescription = "popup_ad_description_refugee";
        private const string ShieldRewardDescription = "popup_ad_description_shield";
        private const string DoubleCombatResultRewardDescription = "popup_ad_description_double_result";

        /// <summary>
        /// Keys shown after the ad finishes. There is no refugee entry because refugee rewards are
        /// shown through the people info UI instead.
        /// </summary>
        private const string SupplyRewardedDescription = "popup_ad_rewarded_description_supply";
        private const string GasRewardedDescription = "popup_ad_rewarded_description_gas";
        private const string DiamondRewardedDescription = "popup_ad_rewarded_description_diamond";
        private const string ShieldRewardedDescription = "popup_ad_rewarded_description_shield";
        private const string DoubleCombatResultRewardedDescription = "popup_ad_rewarded_description_double_result";

        private const string GetRewardButNoWatchingAdMessage = "notification_truck_ad_get_reward_without_ad";
        private const string GetAdvertisementRewardMessage = "notification_truck_ad_succeeded";
        private const string FailedWatchingAdvertisementMessage = "notification_ad_failed";

        private const string AlertPopupButton = "ok";

        private const string AdvertisingTrackingLimitWarningMessage = "advertising_tracking_limit_warning_message";
        private const string DisplayedAdTrackingLimitWarning = "DisplayedAdTrackingLimitWarning";

        /// <summary>
        /// Each service property below resolves its instance from this context on every read
        /// instead of caching it, so it returns whatever the context holds at call time.
        /// </summary>
        private static Context context
        {
            get { return MainContext.Instance; }
        }

        private ILoggerHandler logger
        {
            get { return context.GetInstance<ILoggerHandler>(); }
        }

        private AudioManager audioManager
        {
            get { return context.GetInstance<AudioManager>(); }
        }

        private HomeSiteAudioManager homeSiteAudioManager
        {
            get { return context.GetInstance<HomeSiteAudioManager>(); }
        }

        private LocalizationManager localizationManager
        {
            get { return context.GetInstance<LocalizationManager>(); }
        }

        private AdvertisementManager advertisementManager
        {
            get { return context.GetInstance<AdvertisementManager>(); }
        }

        /// <summary>
        /// Fetches the local user data on each read; every tracking call in this class receives it.
        /// </summary>
        private UserDataModel userData
        {
            get { return context.GetInstance<UserDataManager>().GetLocalUserData(); }
        }

        private GameNotificationManager gameNotificationManager
        {
            get { return context.GetInstance<GameNotificationManager>(); }
        }

        private WorldEngine worldEngine
        {
            get { return context.GetInstance<WorldEngine>(); }
        }

        private PeopleInfoUIManager peopleInfoUIManager
        {
            get { return context.GetInstance<PeopleInfoUIManager>(); }
        }

        private HomeSiteManager homeSiteManager
        {
            get { return context.GetInstance<HomeSiteManager>(); }
        }

        private SimulationManager simulationManager
        {
            get { return context.GetInstance<SimulationManager>(); }
        }

        private UserRefugeeManager userRefugeeManager
        {
            get { return context.GetInstance<UserRefugeeManager>(); }
        }

        private AssetLoader assetLoader
        {
            get { return context.GetInstance<AssetLoader>(); }
        }

        private IStaticDataModel staticData
        {
            get { return context.GetInstance<IStaticDataModel>(); }
        }

        private UserSiteManager userSiteManager
        {
            get { return context.GetInstance<UserSiteManager>(); }
        }

        private HomeSiteZombieManager homeSiteZombieManager
        {
            get { return context.GetInstance<HomeSiteZombieManager>(); }
        }

        private TaskManager taskManager
        {
            get { return context.GetInstance<TaskManager>(); }
        }

        private HomeSiteUiManager homeSiteUiManager
        {
            get { return context.GetInstance<HomeSiteUiManager>(); }
        }

        /// <summary>
        /// Must run before any button handler, because every later step reads the fields stored
        /// here. The icon is picked by using the enum's integer value as a list index. The
        /// double-reward label appears only for DoubleCombatReward, and the watch button starts
        /// visible with accept hidden until an ad completes.
        /// </summary>
        public void DisplayUI(AdRewardType adRewardType, float rewardAmount, CurrencyAmount currencyRewardAmount, Pawn truckPawn)
        {
            this.adRewardType = adRewardType;
            this.rewardAmount = rewardAmount;
            this.rewardCurrency = currencyRewardAmount;
            this.truckPawn = truckPawn;

            RewardIconList.ChangeImage((int)adRewardType);

            DoubleRewardLabel.SetActive(adRewardType == AdRewardType.DoubleCombatReward);

            TitleText.text = GetTitle();
            DescriptionText.text = GetDescription();

            WatchButtonObject.SetActive(true);
            AcceptButtonObject.SetActive(false);
        }

        /// <summary>
        /// Refugee rewards go to the people info UI. The refugee's gender picks the male or female
        /// pawn entity, whose prefab is loaded asynchronously; the instantiated model is set up and
        /// handed over inactive, with OnAcceptButtonClick as the accept callback. Other kinds reuse
        /// this popup, swapping the watch button for accept and the title for the reward notice.
        /// </summary>
        private void DisplayRewardUI()
        {
            if (adRewardType == AdRewardType.Refugee)
            {
                RefugeeData refugeeData = userRefugeeManager.GetRefugeeData(rewardEntity);
                RefugeeDataListComponent refugeeDataList = staticData.GetFirstDataComponent<RefugeeDataListComponent>(DataUtil.GetRefugeeDataListName());
                string entityType = (refugeeData.Gender == (int)GenderEnum.MALE) ? refugeeDataList.MalePawnEntityName : refugeeDataList.FemalePawnEntityName;
                PawnData pawnData = staticData.GetFirstDataComponent<PawnData>(entityType);
                assetLoader.Load(pawnData.Prefab, delegate(UnityEngine.Object loadedAsset)
                {
                    if (loadedAsset != null)
                    {
                        GameObject pawnObject = Instantiate(loadedAsset as GameObject);
                        SimulationManager.SetupRefugeeModel(refugeeData, pawnObject);
                        pawnObject.SetActive(false);
                        peopleInfoUIManager.DisplayPeopleInfo(userData
                                                              , rewardEntity
                                                              , true
                                                              , OnAcceptButtonClick
                                                              , PeopleInfoUIManager.ShowMode.Reward
                                                              , pawnObject);
                        peopleInfoUIManager.SetRewardNoticeText(localizationManager.GetString(RefugeeRewardTitle));
                    }

                    // Runs whether or not the asset loaded, so a failed load closes the popup
                    // without showing the people info UI.
                    Dismiss();
                }, true);
            }
            else
            {
                RewardEffect.SetActive(true);
                WatchButtonObject.SetActive(false);
                AcceptButtonObject.SetActive(true);

                TitleText.gameObject.SetActive(false);
                RewardNoticeUI.gameObject.SetActive(true);
                RewardMessageText.text = GetTitle();
                DescriptionText.text = GetRewardedDescription();
            }
        }

        /// <summary>
        /// Logs the watch choice to both analytics services, then hides the clicked button before
        /// the ad starts.
        /// </summary>
        public void OnWatchButtonClick()
        {
            audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon);

            TrackingEventListener.Instance.PushForAdRewardPerformance(userData, adRewardType, string.Empty, new string[] { "Watch Ads" });
            GoogleAnalyticsManager.Instance.PushForAdRewardPerformance(userData, adRewardType, string.Empty, new string[] { "Watch Ads" });

            // Hides whatever the EventSystem has selected, which is the button just clicked, so
            // the ad cannot be started a second time while it plays.
            DisableCurrentButton();
            PlayAd();
        }

        /// <summary>
        /// Tells the ad manager the offer was refused and logs whether the close came before or
        /// after an ad. It then sends the truck away rather than destroying it, and destroys the
        /// popup.
        /// </summary>
        public void OnCancelButtonClick()
        {
            advertisementManager.RejectAdvertisement();
            AdRewardCancelEventTracking();
            DismissIcecreamTruck();
            Dismiss();
            audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon);
        }

        private void DisableCurrentButton()
        {
            EventSystem.current.currentSelectedGameObject.SetActive(false);
        }

        private void Dismiss()
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// Grants the reward for the current kind; kinds that match no branch do nothing. Currency
        /// kinds start a collecting effect that credits the reward later, while shield and double
        /// combat rewards are granted at once. Truck-destroying coroutines run on taskManager
        /// rather than on this component, because Dismiss destroys this popup.
        /// </summary>
        public void OnAcceptButtonClick()
        {
            audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon);

            // This branch skips Dismiss because DisplayRewardUI already destroyed the popup before
            // the people info UI offered accept.
            if (adRewardType == AdRewardType.Refugee)
            {
                PhysicalObject truckPhysical = simulationManager.GetPhysicalObjectForWorldObject(truckPawn);
                if (truckPhysical != null)
                {
                    truckPhysical.PlayAnimation("OpenDoors", 0.0f);
                }

                // The refugee is spawned and recorded only when some station id exists. Tracking
                // and truck removal happen either way.
                string siteId = userRefugeeManager.GetAnyStationId(userData);
                if (!string.IsNullOrEmpty(siteId))
                {
                    // Maps the pawn's 2D position onto the ground plane: a truck at (12, 30) drops
                    // the refugee at world (12, 0, 30).
                    Vector3 dropPosition = new Vector3(truckPawn.Position.x, 0, truckPawn.Position.y);
                    homeSiteManager.SpawnRefugee(rewardEntity, siteId, dropPosition);
                    advertisementManager.ReceiveRefugeeReward(siteId, rewardEntity);
                }
                TrackingEventListener.Instance.PushForAdRewardPerformance(userData, adRewardType, "{0} ({1})", new string[] { "Accept", "Rewards" });
                GoogleAnalyticsManager.Instance.PushForAdRewardPerformance(userData, adRewardType, "{0} ({1})", new string[] { "Accept", "Rewards" });

                // Waits DoorOpenDelay so the door animation plays before the truck is destroyed.
                taskManager.StartCoroutine(DestroyIcecreamTruck(DoorOpenDelay));
            }
            else if (adRewardType == AdRewardType.Supply || adRewardType == AdRewardType.Gas || adRewardType == AdRewardType.Diamond)
            {
                // The resource is credited only when the collecting effect's completion callback
                // fires, not here.
                CreateRewardCollectingPrefab(rewardCurrency);
                TrackingEventListener.Instance.PushForAdRewardPerformance(userData, adRewardType, "{0} ({1})", new string[] { "Accept", "Rewards" });
                GoogleAnalyticsManager.Instance.PushForAdRewardPerformance(userData, adRewardType, "{0} ({1})", new string[] { "Accept", "Rewards" });
                Dismiss();
                taskManager.StartCoroutine(DestroyIcecreamTruck());
            }
            else if (adRewardType == AdRewardType.Shield)
            {
                // rewardAmount is passed unchanged; the popup's text shows this value divided by
                // 60.
                advertisementManager.ReceiveShieldReward(rewardAmount);
                taskManager.StartCoroutine(DestroyIcecreamTruck());
                TrackingEventListener.Instance.PushForAdRewardPerformance(userData, adRewardType, "{0} ({1})", new string[] { "Accept", "Rewards" });
                GoogleAnalyticsManager.Instance.PushForAdRewardPerformance(userData, adRewardType, "{0} ({1})", new string[] { "Accept", "Rewards" });
                Dismiss();
            }
            else if (adRewardType == AdRewardType.DoubleCombatReward)
            {
                advertisementManager.ReceiveBonusCombatReward();
                taskManager.StartCoroutine(DestroyIcecreamTruck());
                TrackingEventListener.Instance.PushForAdRewardPerformance(userData, adRewardType, "{0} ({1})", new string[] { "Accept", "Rewards" });
                GoogleAnalyticsManager.Instance.PushForAdRewardPerformance(userData, adRewardType, "{0} ({1})", new string[] { "Accept", "Rewards" });
                Dismiss();
            }
        }

        /// <summary>
        /// Stops the home site music for the ad; both ad callbacks start it again.
        /// </summary>
        private void PlayAd()
        {
            homeSiteAudioManager.StopHomeSiteBGM();
            AdEventListener.Instance.ShowAdvertising(AdEventType.OnIceCreamTruck, OnFinishedWatchingAdvertisement, OnFailedWatchingAdvertisement);
        }

        /// <summary>
        /// Called by the ad system on success. The popup is reactivated if it had been deactivated,
        /// and the close button is hidden so only accept remains. The reward string is stored as
        /// rewardEntity before DisplayRewardUI runs, because the refugee path reads it.
        /// </summary>
        private void OnFinishedWatchingAdvertisement(string reward, bool getRewardWithoutAd)
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            CloseButtonObject.SetActive(false);
            rewardEntity = reward;
            watchedAds = true;

            TrackingEventListener.Instance.PushForAdRewardPerformance(userData, adRewardType, "{0} ({1})", new string[] { "Watch Ads", "Complete" });
            GoogleAnalyticsManager.Instance.PushForAdRewardPerformance(userData, adRewardType, "{0} ({1})", new string[] { "Watch Ads", "Complete" });
            DisplayRewardUI();
            homeSiteAudioManager.PlayHomeSiteBGM();
        }

        /// <summary>
        /// Alerts the player, sends the truck away, restarts the music and destroys the popup, so
        /// no reward is granted.
        /// </summary>
        private void OnFailedWatchingAdvertisement()
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            gameNotificationManager.ShowMessage(localizationManager.GetString(FailedWatchingAdvertisementMessage), GameNotificationManager.InGameMessageType.Alert, 0.0f);

            DismissIcecreamTruck();

            homeSiteAudioManager.PlayHomeSiteBGM();

            Dismiss();
        }

        private void DismissIcecreamTruck()
        {
            worldEngine.IcecreamTruckManager.DismissIcecreamTruck();
        }

        /// <summary>
        /// The default delay of zero destroys the truck on the first step. A positive delay waits
        /// that many seconds first, for example 1.0 for the refugee door animation.
        /// </summary>
        private IEnumerator DestroyIcecreamTruck(float delay = 0.0f)
        {
            if (delay > 0.0f)
            {
                yield return new WaitForSeconds(delay);
            }

            worldEngine.IcecreamTruckManager.DestroyIcecreamTruck();
        }

        /// <summary>
        /// Kinds with no case fall through to an empty title.
        /// </summary>
        private string GetTitle()
        {
            string title = string.Empty;

            switch (adRewardType)
            {
                case AdRewardType.Supply:
                    title = localizationManager.GetString(SupplyRewardTitle);
                    break;
                case AdRewardType.Gas:
                    title = localizationManager.GetString(GasRewardTitle);
                    break;
                case AdRewardType.Diamond:
                    title = localizationManager.GetString(DiamondRewardTitle);
                    break;
                case AdRewardType.Refugee:
                    title = localizationManager.GetString(RefugeeRewardTitle);
                    break;
                case AdRewardType.Shield:
                    title = localizationManager.GetString(ShieldRewardTitle);
                    break;
                case AdRewardType.DoubleCombatReward:
                    title = localizationManager.GetString(DoubleCombatResultRewardTitle);
                    break;
                default:
                    break;
            }

            return title;
        }

        /// <summary>
        /// Currency kinds format their amount into the text. Shield divides rewardAmount by 60
        /// first, so 1800 shows as 30. Refugee and double combat use fixed strings.
        /// </summary>
        private string GetDescription()
        {
            string description = string.Empty;

            switch (adRewardType)
            {
                case AdRewardType.Supply:
                    description = string.Format(localizationManager.GetString(SupplyRewardDescription), rewardCurrency.Amount);
                    break;
                case AdRewardType.Gas:
                    description = string.Format(localizationManager.GetString(GasRewardDescription), rewardCurrency.Amount);
                    break;
                case AdRewardType.Diamond:
                    description = string.Format(localizationManager.GetString(DiamondRewardDescription), rewardCurrency.Amount);
                    break;
                case AdRewardType.Refugee:
                    description = localizationManager.GetString(RefugeeRewardDescription);
                    break;
                case AdRewardType.Shield:
                    description = string.Format(localizationManager.GetString(ShieldRewardDescription), rewardAmount / 60.0f);
                    break;
                case AdRewardType.DoubleCombatReward:
                    description = localizationManager.GetString(DoubleCombatResultRewardDescription);
                    break;
                default:
                    break;
            }

            return description;
        }

        /// <summary>
        /// Same mapping as GetDescription, but for the text shown after the ad. Refugee is absent
        /// because DisplayRewardUI never calls this method for it, and unmatched kinds yield an
        /// empty string.
        /// </summary>
        private string GetRewardedDescription()
        {
            string description = string.Empty;

            switch (adRewardType)
            {
                case AdRewardType.Supply:
                    description = string.Format(localizationManager.GetString(SupplyRewardedDescription), rewardCurrency.Amount);
                    break;
                case AdRewardType.Gas:
                    description = string.Format(localizationManager.GetString(GasRewardedDescription), rewardCurrency.Amount);
                    break;
                case AdRewardType.Diamond:
                    description = string.Format(localizationManager.GetString(DiamondRewardedDescription), rewardCurrency.Amount);
                    break;
                case AdRewardType.Shield:
                    description = string.Format(localizationManager.GetString(ShieldRewardedDescription), rewardAmount / 60.0f);
                    break;
                case AdRewardType.DoubleCombatReward:
                    description = localizationManager.GetString(DoubleCombatResultRewardedDescription);
                    break;
                default:
                    break;
            }

            return description;
        }

        private void AdRewardCancelEventTracking()
        {
            string stepValue = watchedAds ? "After watching ads" : "Before watching ads";
            TrackingEventListener.Instance.PushForAdRewardPerformance(userData, adRewardType, "{0} ({1})", new string[] { "Close Pop-up", stepValue });
            GoogleAnalyticsManager.Instance.PushForAdRewardPerformance(userData, adRewardType, "{0} ({1})", new string[] { "Close Pop-up", stepValue });
        }

        /// <summary>
        /// Does nothing when the context returns no home site UI manager. The effect shows the
        /// amount with group separators (2500 as 2,500 in an English culture) and flies from the
        /// accept button to the matching resource bar. Its completion callback plays the sounds,
        /// grants the reward through the ad manager and animates the shown amount over the
        /// collecting time.
        /// </summary>
        private void CreateRewardCollectingPrefab(CurrencyAmount reward)
        {
            if (homeSiteUiManager != null)
            {
                GameObject rewardCollectingPrefab = Instantiate(CollectingRewardPrefab);
                PopupTextUI effectText = rewardCollectingPrefab.GetComponent<PopupTextUI>();
                effectText.Initialize(reward.Amount.ToString("n0"), false);
                HomeSiteUICollectingEffectManager uiCollectingEffectManager = rewardCollectingPrefab.GetComponent<HomeSiteUICollectingEffectManager>();
                uiCollectingEffectManager.SetToUIPosition(AcceptButtonObject.transform.position);
                uiCollectingEffectManager.SetToResourceIcon(reward.Currency);
                uiCollectingEffectManager.StartEffect(homeSiteUiManager.GetResourceBarUI(reward.Currency), collectingTime =>
                {
                    homeSiteAudioManager.PlayCollectingSound(reward.Currency);
                    homeSiteAudioManager.PlayIncreaseResourcesSound(reward.Currency);
                    advertisementManager.ReceiveResourceReward(adRewardType, rewardCurrency);
                    homeSiteUiManager.ChangeResourceAmount(reward.Currency, reward.Amount, collectingTime);
                });
            }
        }
    }
}
