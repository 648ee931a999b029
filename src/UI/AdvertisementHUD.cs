/*
 * Drives the HUD button for the ice cream truck ad, refreshing it every frame from the ad manager
 * and the home site's ad handler. Start caches the ad data and total ad count that the per-frame
 * check relies on. Each frame decides whether the button shows, and whether it displays a
 * countdown to the next truck or a badge and idle animation for a truck already on site. Clicking
 * focuses the camera on a present truck and opens its ad prompt, or shows a notice explaining why
 * it can't.
 */
using System;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Tutorial;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using UnityEngine.UI;
using TimeSpan = System.TimeSpan;
using UnityEngine;

namespace Obbenor.Game.UI
{
    public class AdvertisementHUD : MonoBehaviour
    {
        public GameObject UIObject;
        public GameObject BadgeObject;
        public GameObject TimerObject;
        public UIColorScaler ButtonColorScaler;
        public Text AdTruckArrivalTimeText;
        public Animator ButtonTruckIdleAnimation;
        /// <summary>
        /// Latches after the idle trigger fires, so the trigger is sent once per stop rather than
        /// every frame.
        /// </summary>
        private bool playOnceIdleAnimation;

        private AdvertisementElement advertisementData;
        private int totalAdvertisementCount;

        private const string UnavailableNotificationMessage = "notification_hud_click_ad_truck_cooldown";
        private const string TruckLeavingNotificationMessage = "notification_hud_click_ad_truck_leaving";

        private static Context context
        {
            get { return MainContext.Instance; }
        }

        private AdvertisementManager advertisementManager
        {
            get { return context.GetInstance<AdvertisementManager>(); }
        }

        private TutorialManager tutorialManager
        {
            get { return context.GetInstance<TutorialManager>(); }
        }

        private HomeSiteManager homeSiteManager
        {
            get { return context.GetInstance<HomeSiteManager>(); }
        }

        private GameNotificationManager gameNotificationManager
        {
            get { return context.GetInstance<GameNotificationManager>(); }
        }

        private LocalizationManager localizationManager
        {
            get { return context.GetInstance<LocalizationManager>(); }
        }

        private HomeSiteAdvertisementHandler homeSiteAdvertisementHandler
        {
            get { return homeSiteManager.HomeSiteAdvertisementHandler; }
        }

        private SimulationManager simulationManager
        {
            get { return context.GetInstance<SimulationManager>(); }
        }

        private WorldEngine worldEngine
        {
            get { return context.GetInstance<WorldEngine>(); }
        }

        private HomeSiteAudioManager homeSiteAudioManager
        {
            get { return context.GetInstance<HomeSiteAudioManager>(); }
        }

        private UserDataModel userDataModel
        {
            get { return context.GetInstance<UserDataManager>().GetLocalUserData(); }
        }

        /// <summary>
        /// Cached once. While advertisementData is null, the HUD stays hidden.
        /// </summary>
        private void Start()
        {
            advertisementData = advertisementManager.GetAdvertisementElementData();
            totalAdvertisementCount = advertisementManager.GetTotalAdvertisementCount(advertisementData);
        }

        private void Update()
        {
            ShowLeftTimeToArriveIcecreamTruck();
        }

        private void ShowLeftTimeToArriveIcecreamTruck()
        {
            // The whole button is hidden during tutorials, without ad data, or once the current ad
            // count reaches the cached total.
            if (tutorialManager.IsTutorialActive() || advertisementData == null || advertisementManager.GetCurrentAdvertisementCount() >= totalAdvertisementCount)
            {
                if (UIObject.activeSelf)
                {
                    UIObject.SetActive(false);
                }

                return;
            }

            bool truckSpawned = homeSiteAdvertisementHandler.IsIcecreamSpawned();
            bool truckEnteringSite = homeSiteAdvertisementHandler.EnteringSite;
            bool adAvailable = homeSiteAdvertisementHandler.GetAdvertisementState();
            // Each visibility change compares activeSelf first, so SetActive runs only when the
            // state actually changes. The button shows only when an ad is available and the truck
            // is not entering the site.
            if (UIObject.activeSelf != (!truckEnteringSite && adAvailable))
            {
                UIObject.SetActive(!truckEnteringSite && adAvailable);
            }

            // The timer and the badge are exclusive: the timer shows while no truck is spawned,
            // the badge once one is.
            if (!truckEnteringSite)
            {
                if (TimerObject.activeSelf != !truckSpawned)
                {
                    TimerObject.SetActive(!truckSpawned);
                }

                if (BadgeObject.activeSelf != truckSpawned)
                {
                    BadgeObject.SetActive(truckSpawned);
                }

                // Because && binds tighter than ||, the countdown shows when no truck is spawned,
                // or when a truck is being dismissed and ExistingSite is set.
                if (!truckSpawned || worldEngine.IcecreamTruckManager.IsDismissingTruck() && homeSiteAdvertisementHandler.ExistingSite)
                {
                    // While ads remain, the value is the next arrival minus the current time, so
                    // an arrival 150 seconds away gives 2:30. Otherwise it is the time left until
                    // the ad data resets.
                    TimeSpan leftArrivalTime = advertisementManager.GetCurrentAdvertisementCount() < advertisementManager.GetTotalAdvertisementCount(
                        advertisementData)
                                                                   ? advertisementManager.GetNextTruckArrivalTime(advertisementData) - GlobalManager.Instance.GetTime()
                                                                   : advertisementManager.GetLeftTimeToResetData();
                    AdTruckArrivalTimeText.text = UiUtil.GetTimeStringWithStringBuilder(leftArrivalTime, false, false);
                    ButtonColorScaler.ChangeColor(true);
                }
                else
                {
                    ButtonColorScaler.ChangeColor(false);
                }

                // The idle animation plays only for a spawned truck that is neither being
                // dismissed nor moving. Any other state disables the animator and clears the
                // latch, so the next stop triggers the animation again.
                if (truckSpawned && !worldEngine.IcecreamTruckManager.IsDismissingTruck() && !homeSiteAdvertisementHandler.spawnedAdvertisementTruck.PawnController.NavManager.IsMoving())
                {
                    if (!playOnceIdleAnimation)
                    {
                        ButtonTruckIdleAnimation.enabled = true;
                        ButtonTruckIdleAnimation.SetTrigger("Idle");
                        playOnceIdleAnimation = true;
                    }
                }
                else
                {
                    ButtonTruckIdleAnimation.enabled = false;
                    playOnceIdleAnimation = false;
                }
            }
        }

        /// <summary>
        /// A present truck that is not being dismissed gets the camera focused on it. It is also
        /// stopped, has its action timer reset to its wander wait interval, and has its indicator's
        /// ad handler invoked. A spawned truck with ExistingSite false shows the leaving notice
        /// instead, and any other state shows the cooldown notice.
        /// </summary>
        public void OnAdvertisementClick()
        {
            if (homeSiteAdvertisementHandler.IsIcecreamSpawned() && !worldEngine.IcecreamTruckManager.IsDismissingTruck())
            {
                Pawn iceCreamTruck = homeSiteAdvertisementHandler.spawnedAdvertisementTruck;
                Vec2 location = iceCreamTruck.Position;
                // Maps the pawn's 2D position onto the ground plane, using y as the world z.
                Vector3 position = new Vector3(location.x, 0.0f, location.y);
                homeSiteManager.WorldCamera.FocusInObject(position, null, 0.35f);

                iceCreamTruck.PawnController.NavManager.Stop();
                iceCreamTruck.PawnController.ActionTimer = iceCreamTruck.PawnController.WaitingIntervalForWander;

                PhysicalObject truckPhysical = simulationManager.GetPhysicalObjectForWorldObject(iceCreamTruck);
                HomeSitePawnIndicator icecreamTruckIndicator = truckPhysical.GetComponent<HomeSitePawnIndicator>();
                icecreamTruckIndicator.OnTruckAdButtonClick();

                // The click is logged to both analytics services only in this truck-present
                // branch.
                TrackingEventListener.Instance.PushForAdPerformance(userDataModel, AdEventType.OnIceCreamTruck, "Button Click");
                GoogleAnalyticsManager.Instance.PushForAdPerformance(userDataModel, AdEventType.OnIceCreamTruck, "Button Click");
            }
            else if (homeSiteAdvertisementHandler.IsIcecreamSpawned() && !homeSiteAdvertisementHandler.ExistingSite)
            {
                gameNotificationManager.ShowMessage(localizationManager.GetString(TruckLeavingNotificationMessage), GameNotificationManager.InGameMessageType.Notice);
                homeSiteAudioManager.PlayGeneralButtonSound();
            }
            else
            {
                gameNotificationManager.ShowMessage(localizationManager.GetString(UnavailableNotificationMessage), GameNotificationManager.InGameMessageType.Notice);
                homeSiteAudioManager.PlayGeneralButtonSound();
            }
        }
    }
}
