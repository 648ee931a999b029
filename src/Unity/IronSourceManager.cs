using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace Obbenor.Game.Unity
{
    public class IronSourceManager : MonoBehaviour
    {
        public static IronSourceManager Instance;

        private const string IronSourceName = "IronSource";
        private const string IosId = "YOUR_IOS_APP_KEY";
        private const string AndroidId = "YOUR_ANDROID_APP_KEY";

        public GameObject IronSourceEventsPrefab;

        private List<IronSourcePlacement> rewardPlacementList = new List<IronSourcePlacement>();

        private enum PlacementADType
        {
            RewardedVideo,
            Interstitial,
            OfferWall
        }

        public class IronSourceEventName
        {
            public const string StartUp = "StartUp";
            public const string HomeScreen = "Home_Screen";
            public const string MainMenu = "Main_Menu";
            public const string GameScreen = "Game_Screen";
            public const string Achievements = "Achievements";
            public const string LevelStart = "Level_Start";
            public const string LevelComplete = "Level_Complete";
            public const string TurnComplete = "Turn_Complete";
            public const string Quests = "Quests";
            public const string Pause = "Pause";
            public const string IAPStore = "IAP_Store";
            public const string ItemStore = "Item_Store";
            public const string GameOver = "Game_Over";
            public const string Leaderboard = "Leaderboard";
            public const string Settings = "Settings";
            public const string Quit = "Quit";
            public const string GetQSRefugee = "Get_QuarantineStation_Refugee";
        }

        private static IOC.Context context { get { return IOC.MainContext.Instance; } }

        private Util.ILoggerHandler logger { get { return context.GetInstance<Util.ILoggerHandler>(true); } }

        private Util.AdEventListener adEventListener { get { return Util.AdEventListener.Instance; } }

        private IronSource ironSource => IronSource.Agent;

        void Start()
        {
            
            if (IsEditor())
                return;

            StartCoroutine(IEInitializeDelay());
            
        }

        private IEnumerator IEInitializeDelay()
        {
            while (Instance != null)
            {
                yield return null;
            }
            Instance = GetComponent<IronSourceManager>();
            CreateEventObject();
            RegisterAllEvent();
            Initialize();

        }

        void Initialize()
        {
            var myDeviceId = SystemInfo.deviceUniqueIdentifier;
            var appKey = string.Empty;
#if UNITY_ANDROID
            appKey = AndroidId;
#elif UNITY_IPHONE
            appKey =IosId ;
#else   
            appKey =AndroidId ;
#endif

            ironSource.shouldTrackNetworkState(true);
            IronSourceConfig.Instance.setClientSideCallbacks(true);
            ironSource.init(appKey, IronSourceAdUnits.REWARDED_VIDEO);

        }

        private void CreateEventObject()
        {
            if (IronSourceEventsPrefab != null)
            {
                var ob = Instantiate(IronSourceEventsPrefab);
                ob.transform.SetParent(transform);
            }
        }

        private void RegisterAllEvent(bool isRegister = true)
        {
            RegisterEvent(Data.AdEventType.OnIceCreamTruck, IronSourceEventName.GetQSRefugee, PlacementADType.RewardedVideo, isRegister);
        }

        private void RegisterEvent(Data.AdEventType eventType, string placementName, PlacementADType placementType, bool isRegister)
        {
            if (isRegister)
            {
                adEventListener.AddAdEvent(eventType, IronSourceName, GetPlacementAction(placementName, placementType));
            }
            else
            {
                adEventListener.RemoveAdEvent(eventType, IronSourceName);
            }
        }

        private Action GetPlacementAction(string placementName, PlacementADType adType)
        {
            return () =>
            {
                ShowAction(placementName, adType);
            };
        }

        private void ShowAction(string placementName, PlacementADType adType)
        {
            Action<string> showAction = null;

            if (CheckAction(adType, placementName, out showAction))
                showAction(placementName);
            else
                RequestFail();
        }

        private bool CheckAction(PlacementADType adType, string placementName, out Action<string> showAction)
        {
            var result = false;

            switch (adType)
            {
                case PlacementADType.RewardedVideo:
                    showAction = ironSource.showRewardedVideo;
                    result = ironSource.isRewardedVideoAvailable() 
                    && !ironSource.isRewardedVideoPlacementCapped(placementName);
                    break;
                case PlacementADType.Interstitial:
                    showAction = ironSource.showInterstitial;
                    result = ironSource.isInterstitialReady() 
                    && !ironSource.isInterstitialPlacementCapped(placementName);
                    break;
                case PlacementADType.OfferWall:
                    showAction = ironSource.showOfferwall;
                    result = ironSource.isOfferwallAvailable();
                    break;
                default:
                    showAction = null;
                    break;

            }

            return result;
        }

        #region 

        void OnApplicationPause(bool isPaused)
        {
            if (IsEditor()) return;
            ironSource.onApplicationPause(isPaused);
        }

        void OnEnable()
        {
            IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
            IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
            IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoAdEndedEvent;
            IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
            IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;
            IronSourceEvents.onRewardedVideoAdStartedEvent += RewardedVideoAdStartedEvent;
            IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
        }

        void OnDisable()
        {
            IronSourceEvents.onRewardedVideoAdClosedEvent -= RewardedVideoAdClosedEvent;
            IronSourceEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewardedEvent;
            IronSourceEvents.onRewardedVideoAdEndedEvent -= RewardedVideoAdEndedEvent;
            IronSourceEvents.onRewardedVideoAdOpenedEvent -= RewardedVideoAdOpenedEvent;
            IronSourceEvents.onRewardedVideoAdShowFailedEvent -= RewardedVideoAdShowFailedEvent;
            IronSourceEvents.onRewardedVideoAdStartedEvent -= RewardedVideoAdStartedEvent;
            IronSourceEvents.onRewardedVideoAvailabilityChangedEvent -= RewardedVideoAvailabilityChangedEvent;
        }

        /************* RewardedVideo Callbacks *************/
        void RewardedVideoAdClosedEvent()
        {
            Util.AdEventListener.Instance.IsAdPlaying = false;
            logger.Log("Ironsource: Reward video closed");
            // A video closed before its reward came earns nothing.
            if (rewardPlacementList.Count > 0)
            {
                RequestSuccess();
            }
            else
            {
                RequestFail();
            }
        }

        //might get called/triggered multiple times. 
        void RewardedVideoAdRewardedEvent(IronSourcePlacement placement)
        {
            logger.Log("Ironsource: Reward video ad rewarded: " + placement.getPlacementName());
            rewardPlacementList.Add(placement);
        }

        void RewardedVideoAdEndedEvent()
        {
            logger.Log("Ironsource: Reward video ended");
        }

        void RewardedVideoAdOpenedEvent()
        {
            Util.AdEventListener.Instance.IsAdPlaying = true;
            logger.Log("Ironsource: Reward video opened");
        }

        void RewardedVideoAdShowFailedEvent(IronSourceError error)
        {
            Util.AdEventListener.Instance.IsAdPlaying = false;
            logger.Log(String.Format("Ironsource: Reward video failed with error {0} - {1} ", error.getErrorCode(), error.getDescription()));
            RequestFail();
        }

        void RewardedVideoAdStartedEvent()
        {
            logger.Log("Ironsource: Reward video started");
        }

        void RewardedVideoAvailabilityChangedEvent(bool availability)
        {
            //this event will notify you when the rewarded video is available. 
            //you can still call the isRewardedVideoAvailable function to know if the video is available 
            logger.Log("Ironsource: Reward video availability changed to " + availability);
        }

        #endregion


        private void RequestSuccess()
        {
            var quantity = 0;
            var rewardName = string.Empty;
            for (int i = 0; i < rewardPlacementList.Count; i++)
            {
                quantity += rewardPlacementList[i].getRewardAmount();
            }
            if(rewardPlacementList.Count>0)
            {
                rewardName = rewardPlacementList[rewardPlacementList.Count - 1].getRewardName();
            }
            adEventListener.RequestSuccess(rewardName,quantity);
            rewardPlacementList.Clear();
        }

        private void RequestFail()
        {
            adEventListener.RequestFail();
            rewardPlacementList.Clear();
        }

        private void OnDestroy()
        {
            RegisterAllEvent(false);
        }

        bool IsEditor()
        {
#if UNITY_EDITOR || (!UNITY_ANDROID && !UNITY_IPHONE)
            return true;
#endif
            return false;
        }
    }
}
