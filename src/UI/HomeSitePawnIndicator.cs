/*
 * Runs the overlay for a home-site pawn, acting only when the pawn is an advertisement pawn. Each
 * frame it shows the quick-collect canvas when nothing else is in progress, counts time after the
 * pawn has arrived on the site and asks IcecreamTruckManager to dismiss it once waitingTime is
 * exceeded. A click on the ad button opens the confirm popup with the resolved reward; from then
 * on watchingAdvertisement hides the canvas and the open popup stops the timer and keeps the pawn
 * stopped. Initialize must run first, since it stores the pawn and reads the waiting time.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Tutorial;
using Obbenor.Game.Unity;
using Obbenor.Game.UI;
using Obbenor.Game.Util;
using Obbenor.Game.World;

namespace Obbenor.Game.UI
{
    public class HomeSitePawnIndicator : ObjectStatusIndicator
    {
        public GameObject RewardMessagePrefab;
        public GameObject QuickCollectCanvas;
        public Button QuickCollectButton;
        public Animator OpenAnimator;

        public CanvasArrangement CanvasArrangement;

        private Pawn pawn;
        /// <summary>
        /// Set by OnTruckAdButtonClick; while true the quick-collect canvas stays hidden.
        /// </summary>
        private bool watchingAdvertisement = false;
        /// <summary>
        /// Seconds counted since the pawn arrived on the site.
        /// </summary>
        private float destroyTruckTime = 0;
        /// <summary>
        /// Default of 20 seconds, replaced from advertisement data for advertisement pawns.
        /// </summary>
        private float waitingTime = 20;
        private GameObject advertisementUI;

        // injection start
        private static Context context
        {
            get
            {
                return MainContext.Instance;
            }
        }

        private IStaticDataModel staticData
        {
            get
            {
                return context.GetInstance<IStaticDataModel>();
            }
        }

        private HomeSiteManager homeSiteManager
        {
            get
            {
                return context.GetInstance<HomeSiteManager>();
            }
        }

        private ILoggerHandler logger
        {
            get
            {
                return context.GetInstance<ILoggerHandler>();
            }
        }

        private GameNotificationManager gameNotificationManager
        {
            get
            {
                return context.GetInstance<GameNotificationManager>();
            }
        }

        private LocalizationManager localizationManager
        {
            get
            {
                return context.GetInstance<LocalizationManager>();
            }
        }

        private CurrencyManager currencyManager
        {
            get
            {
                return context.GetInstance<CurrencyManager>();
            }
        }

        private UserDataModel userData
        {
            get
            {
                return context.GetInstance<UserDataManager>().GetLocalUserData();
            }
        }

        private AdvertisementManager advertisementManager
        {
            get
            {
                return context.GetInstance<AdvertisementManager>();
            }
        }

        private GlobalManager globalManager
        {
            get
            {
                return GlobalManager.Instance;
            }
        }

        private HomePrefabModel homePrefabModel
        {
            get
            {
                return context.GetInstance<HomePrefabModel>();
            }
        }

        private TutorialManager tutorialManager
        {
            get
            {
                return context.GetInstance<TutorialManager>();
            }
        }

        private HomeSiteAudioManager homeSiteAudioManager
        {
            get
            {
                return context.GetInstance<HomeSiteAudioManager>();
            }
        }

        private SimulationManager simulationManager
        {
            get
            {
                return context.GetInstance<SimulationManager>();
            }
        }

        private WorldEngine worldEngine
        {
            get
            {
                return context.GetInstance<WorldEngine>();
            }
        }

        private HomeSiteAdvertisementHandler homeSiteAdvertisementHandler
        {
            get
            {
                return homeSiteManager.HomeSiteAdvertisementHandler;
            }
        }
        // injection end

        public override void Initialize(GameObject visualObject, WorldObject worldObject, bool firstTime)
        {
            base.Initialize(visualObject, worldObject, firstTime);

            pawn = (Pawn)worldObject;
            if (pawn == null)
            {
                logger.LogError("It is not a pawn object");
                return;
            }
            if (pawn.IsAdvertisementPawn)
            {
				waitingTime = advertisementManager.GetAdvertisementData().TruckWaitingTime;
				// Resetting here lets an indicator that is initialized again start a fresh
				// countdown.
				destroyTruckTime = 0f;
            }

        }

        public override void InitializedCollider(Collider collider)
        {
            BoxCollider boxCollider = (BoxCollider)collider;
            if (boxCollider != null)
            {
                Vector3 position = QuickCollectButton.transform.localPosition;
                // Lifts the quick-collect button to the box collider's height, e.g. a collider of
                // size.y 3 puts the button at local y 3.
                position.y = boxCollider.size.y;
                QuickCollectButton.transform.localPosition = position;
            }
        }

        public override void UpdateStatus(float deltaSeconds)
        {
            // While a tutorial is active the canvas, timer and dismissal are all left as they are.
            if (pawn.IsAdvertisementPawn && !tutorialManager.IsTutorialActive())
            {
                // The canvas shows only outside special mode, with nothing selected, the pawn
                // standing still, no ad in progress, no dismissal under way and the pawn no longer
                // entering the site.
                bool activeState = !homeSiteManager.IsSpecialMode() && homeSiteManager.SelectedGameObject == null && !pawn.PawnController.NavManager.IsMoving() && watchingAdvertisement == false && worldEngine.IcecreamTruckManager.IsDismissingTruck() == false && homeSiteAdvertisementHandler.EnteringSite == false;
                // Toggled only on a change, so the canvas is rearranged once per switch rather
                // than every frame.
                if (QuickCollectCanvas.activeSelf != activeState)
                {
                    QuickCollectCanvas.SetActive(activeState);

                    this.CanvasArrangement.SetPosition();
                }
                // The countdown runs only while no popup is open; with a popup the pawn is stopped
                // every frame instead.
                if (advertisementUI == null)
                {
                    if (homeSiteAdvertisementHandler.ArrivedInSite == true)
                    {
                        destroyTruckTime += deltaSeconds;
                    }
                    // With waitingTime 20 and frames of 0.5 s after arrival, the timer reaches
                    // 20.5 on the 41st frame and dismissal begins.
                    if (destroyTruckTime > waitingTime)
                    {
                        DismissPawnForAdvertisement();
                    }
                }
                else
                {
                    pawn.PawnController.NavManager.Stop();
                }
            }
        }

        public void PlayOpenAnimation()
        {
            if (OpenAnimator != null)
            {
                OpenAnimator.SetTrigger("Open");
            }
        }

        public void OnTruckAdButtonClick()
        {
            watchingAdvertisement = true;

            // Storing the popup also pauses the countdown and pins the pawn in UpdateStatus.
            advertisementUI = Instantiate(homePrefabModel.AdvertisementConfirmPopup);
            AdvertisementConfirmPopup adUI = advertisementUI.GetComponent<AdvertisementConfirmPopup>();
            AdRewardType type = homeSiteAdvertisementHandler.RewardType;
            AdvertisementElement table = homeSiteAdvertisementHandler.AdvertisementTable;
            AdRewardData adRewardData = advertisementManager.GetAdvertisementRewardData(table, type);
            CurrencyAmount amount = null;
            // Only Supply, Gas and Diamond rewards carry a currency amount; other types pass null
            // to the popup.
            if (type == AdRewardType.Supply || type == AdRewardType.Gas || type == AdRewardType.Diamond)
            {
                if (adRewardData.ResourcesAmountList.Count > 0)
                {
                    int index = homeSiteAdvertisementHandler.RewardIndex;
                    // An out-of-range RewardIndex falls back to the first entry, e.g. index 5 with
                    // three entries picks entry 0; an empty list gives an empty CurrencyAmount.
                    if (index < adRewardData.ResourcesAmountList.Count)
                    {
                        amount = adRewardData.ResourcesAmountList[index];
                    }
                    else
                    {
                        amount = adRewardData.ResourcesAmountList[0];
                    }
                }
                else
                {
                    amount = new CurrencyAmount();
                }
            }
            // Reports the click to both tracking services before the popup is shown.
            TrackingEventListener.Instance.PushForAdPerformance(userData, AdEventType.OnIceCreamTruck, "Click");
            GoogleAnalyticsManager.Instance.PushForAdPerformance(userData, AdEventType.OnIceCreamTruck, "Click");
            adUI.DisplayUI(type, adRewardData.Amount, amount, pawn);
            homeSiteAudioManager.PlayGeneralButtonSound();
        }

        private void DismissPawnForAdvertisement()
        {
            // Checking first keeps the per-frame timeout from calling dismissal again while one is
            // already running.
            if (worldEngine.IcecreamTruckManager.IsDismissingTruck() == false)
            {
                worldEngine.IcecreamTruckManager.DismissIcecreamTruck();
            }
        }
    }
}
