/*
 * Drives the ice cream truck advertisement on the home site: each frame it checks whether an
 * advertisement may run and, once the arrival time has passed, asks the advertisement manager for
 * one and, on success, has the world engine spawn the truck. Intialize must be called first, since
 * it loads the advertisement data, subscribes to timer and truck-destroyed events, and caches the
 * availability and total count that Update compares against. The fields tryingToSpawn,
 * requestFailed and availableAdvertisement, together with the spawned truck reference, gate Update
 * so at most one request is pending and a truck is sought only while none exists. When the truck
 * spawns, its tune plays and a coroutine fades it up and then down, and an impression is recorded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Obbenor.Game.IOC;
using Obbenor.Game.World;
using Obbenor.Game.Data;
using Obbenor.Game.Core;
using Obbenor.Game.Tutorial;
using Obbenor.Game.Util;

namespace Obbenor.Game.Unity
{
    public class HomeSiteAdvertisementHandler : MonoBehaviour
    {
        /// <summary>
        /// Per-frame volume step of the fade; going from 0.003 up to 1 takes about 333 frames, and
        /// about as many to fall back to 0.
        /// </summary>
        private const float TruckMusicVolume = 0.003f;

        /// <summary>
        /// Each manager getter below is resolved from the context on every access and never cached,
        /// so OnDestroy tests whatever the context holds at teardown.
        /// </summary>
        private Context context => MainContext.Instance;
        private ILoggerHandler logger => context.GetInstance<ILoggerHandler>();

        // managers
        private IStaticDataModel staticData => context.GetInstance<IStaticDataModel>();
        private UserDataManager userDataManager => context.GetInstance<UserDataManager>();
        private UserDataModel userData => context.GetInstance<UserDataManager>().GetLocalUserData();
        private WorldEngine worldEngine => context.GetInstance<WorldEngine>();
        private HomeSiteManager homeSiteManager => context.GetInstance<HomeSiteManager>();
        private GlobalManager globalManager => GlobalManager.Instance;
        private AdvertisementManager advertisementManager => context.GetInstance<AdvertisementManager>();
        private TutorialManager tutorialManager => context.GetInstance<TutorialManager>();
        private TimerManager timerManager => context.GetInstance<TimerManager>();
        protected AudioManager audioManager => context.GetInstance<AudioManager>();

        /// <summary>
        /// Set when a request is sent and cleared only in the spawn callback; while it is set,
        /// Update sends no new request.
        /// </summary>
        private bool tryingToSpawn;
        private AdvertisementElement advertisementData;
        /// <summary>
        /// Becomes true once the entrance positions have been handed to the truck manager, and
        /// spawning waits for it.
        /// </summary>
        private bool intializeEntrance;
        private bool requestFailed;
        private bool availableAdvertisement;
        /// <summary>
        /// Read once in Intialize; Update stops requesting once the manager's current count is no
        /// longer below it.
        /// </summary>
        private int totalAdvertisementCount;
        /// <summary>
        /// Id of the spawned truck's world object, used as the audio instance key when the fade
        /// sets the volume.
        /// </summary>
        private string audioId;

        public AdRewardType RewardType { get; private set; }
        public int RewardIndex { get; private set; }
        public AdvertisementElement AdvertisementTable { get; private set; }

        public Pawn spawnedAdvertisementTruck { get; private set; }
        public bool ExistingSite { get; set; }
        public bool EnteringSite { get; set; }
        public bool ArrivedInSite { get; set; }
        
        /// <summary>
        /// Until this sets advertisementData, Update returns at once. The data is loaded first
        /// because the availability and count calls both take it, and the three site flags start
        /// out false.
        /// </summary>
        public void Intialize()
        {
            InitializeTruckAdvertisement();
            timerManager.OnTimerCompleted += OnTimerCompleted;
            worldEngine.IcecreamTruckManager.OnIcecreamTruckDestroyed += OnIcecreamTruckDestroyed;
            availableAdvertisement = advertisementManager.AvailableAdvertisement(advertisementData);
            totalAdvertisementCount = advertisementManager.GetTotalAdvertisementCount(advertisementData);
            ExistingSite = false;
            EnteringSite = false;
            ArrivedInSite = false;
        }

        public void FadeIceCreamTruckMusic()
        {
            StartCoroutine(FadeIceCreamTruckMusicOverTime());
        }

        protected void OnDestroy()
        {
            // This check is required in cause of managers arent initialized ==> Ex: SceneSwitch 
            if (timerManager != null)
                timerManager.OnTimerCompleted -= OnTimerCompleted;
            if (worldEngine!= null)
                worldEngine.IcecreamTruckManager.OnIcecreamTruckDestroyed -= OnIcecreamTruckDestroyed;
        }

        protected void Update()
        {
            UpdateTruckAdvertisementState();
        }

        /// <summary>
        /// Adds TruckMusicVolume each frame until the clamp yields exactly 1, then subtracts it
        /// until the clamp yields 0, which ends the loop: 0.003 → 0.006 → … → 1 → 0.997 → … → 0.
        /// The step is added before the first SetVolume, so the first volume applied is 0.006.
        /// </summary>
        IEnumerator FadeIceCreamTruckMusicOverTime()
        {
            var volume = TruckMusicVolume;
            var fadingUp = true; // start fading up
            while (volume > 0)
            {
                volume += fadingUp ? TruckMusicVolume : -TruckMusicVolume;
                volume = Mathf.Clamp(volume, 0f, 1f);
                if (volume == 1f) fadingUp = false;
                audioManager.SetVolume(AudioDataType.IceCreamTruckTune, audioId, volume);
                yield return null;
            }
            // The tune is stopped here only while a truck is still referenced; if the truck was
            // destroyed earlier, OnIcecreamTruckDestroyed has already stopped it.
            if (spawnedAdvertisementTruck != null)
                audioManager.Stop(AudioDataType.IceCreamTruckTune, audioId);
        }

        private void InitializeTruckAdvertisement()
        {
            advertisementData = advertisementManager.GetAdvertisementElementData();
        }

        private void UpdateTruckAdvertisementState()
        {
            // A failed request blocks all further spawn attempts; an unavailable ad is checked
            // again each frame. Only a new successful request result resets requestFailed, and no
            // new request is made while this gate is closed.
            if (advertisementData != null && !availableAdvertisement)
                availableAdvertisement = advertisementManager.AvailableAdvertisement(advertisementData);

            // Missing data, an active tutorial or a closed state gate stops everything below,
            // including entrance setup.
            if (advertisementData == null || tutorialManager.IsTutorialActive() || !GetAdvertisementState())
                return;

            InitializeEntrance();

            var currentTime = globalManager.GetTime();

            // A request goes out only when no truck exists, the entrances are set, no request is
            // pending and the manager's current count is below the total cached in Intialize.
            if (spawnedAdvertisementTruck == null && intializeEntrance && !tryingToSpawn && advertisementManager.GetCurrentAdvertisementCount() < totalAdvertisementCount)
            {
                var arrivalTime = advertisementManager.GetNextTruckArrivalTime(advertisementData);

                if (currentTime > arrivalTime)
                {
                    // Availability is checked once more right before the request is sent.
                    availableAdvertisement = advertisementManager.AvailableAdvertisement(advertisementData);

                    if (availableAdvertisement)
                    {
                        RequestAdvertisementToServer();
                    }
                }
            }
        }

        private void RequestAdvertisementToServer()
        {
            // Set before the request, so the frames that pass before the callback arrives cannot
            // send a second request.
            tryingToSpawn = true;

            // Stored so that the callback looks up reward data in the table that was current when
            // the request was made.
            AdvertisementTable = advertisementManager.GetAdvertisementElementData();
            advertisementManager.RequestAdvertisement(OnRequestVideoReward);
        }

        /// <summary>
        /// On success, stores the reward type and index and spawns the truck only if reward data
        /// exists for that type. Missing reward data counts as a failure and returns before
        /// ArrivedInSite is reset.
        /// </summary>
        private void OnRequestVideoReward(bool result, AdRewardType adType, int rewardIndex)
        {
            requestFailed = !result;

            if (result)
            {
                RewardType = adType;
                RewardIndex = rewardIndex;

                var rewardData = advertisementManager.GetAdvertisementRewardData(AdvertisementTable, RewardType);

                if (rewardData == null)
                {
                    requestFailed = true;
                    return;
                }

                worldEngine.IcecreamTruckManager.SpawnIcecreamTruck(OnSpawnedAdvertsiementTruck);
                ExistingSite = false;
                EnteringSite = true;
            }
            ArrivedInSite = false;
        }

        /// <summary>
        /// Storing the truck as a Pawn stops Update from spawning another; the tune is keyed by the
        /// object id, the fade starts, and one impression goes to each of the two tracking
        /// services.
        /// </summary>
        private void OnSpawnedAdvertsiementTruck(WorldObject worldObject)
        {
            spawnedAdvertisementTruck = (Pawn)worldObject;
            tryingToSpawn = false;

            audioId = worldObject.Id;
            audioManager.Play(CustomAudioSource.Type.Effect, AudioDataType.IceCreamTruckTune, worldObject.Id , false , false);
            FadeIceCreamTruckMusic();
            TrackingEventListener.Instance.PushForAdPerformance(userData, AdEventType.OnIceCreamTruck, "Impression");
            GoogleAnalyticsManager.Instance.PushForAdPerformance(userData, AdEventType.OnIceCreamTruck, "Impression");
        }

        /// <summary>
        /// Runs once, after the environment handler exists, projecting each entrance transform onto
        /// the ground plane by taking position x and z and keeping both arrays in their original
        /// order.
        /// </summary>
        private void InitializeEntrance()
        {
            if (!intializeEntrance && homeSiteManager.EnvironmentHandler != null)
            {
                var insideEntrances = homeSiteManager.EnvironmentHandler.InsideEntrances;
                var outsideEntrances = homeSiteManager.EnvironmentHandler.OutsideEntrances;
                var insideEntrancesVec2 = new Vec2[insideEntrances.Length];
                var outsideEntrancesVec2 = new Vec2[outsideEntrances.Length];

                for (int i = 0; i < insideEntrancesVec2.Length; i++)
                    insideEntrancesVec2[i] = new Vec2(insideEntrances[i].position.x, insideEntrances[i].position.z);

                for (int i = 0; i < outsideEntrancesVec2.Length; i++)
                    outsideEntrancesVec2[i] = new Vec2(outsideEntrances[i].position.x, outsideEntrances[i].position.z);

                worldEngine.IcecreamTruckManager.SetEntrance(insideEntrancesVec2, outsideEntrancesVec2);
                intializeEntrance = true;
            }
        }

        /// <summary>
        /// A finished upgrade of a structure tagged Headquarters reloads the advertisement data
        /// from the manager.
        /// </summary>
        private void OnTimerCompleted(TimerEvent timerEvent)
        {
            if (timerEvent.Type == TimerEvent.EventType.BuildingUpgrade)
            {
                var structureData = staticData.GetFirstDataComponent<StructureData>(timerEvent.TargetOfEvent, errorOnFail: false);

                if (structureData.HasTag(StructureTag.Headquarters))
                {
                    advertisementData = advertisementManager.GetAdvertisementElementData();
                }
            }
        }

        /// <summary>
        /// Stops the destroyed truck's tune and clears the reference, so Update can request again
        /// once the next arrival time passes.
        /// </summary>
        private void OnIcecreamTruckDestroyed()
        {
            audioManager.Stop(AudioDataType.IceCreamTruckTune, spawnedAdvertisementTruck.Id);
            spawnedAdvertisementTruck = null;
        }

        public bool IsIcecreamSpawned()
        {
            return spawnedAdvertisementTruck != null;
        }

        /// <summary>
        /// True only when the last request did not fail and an advertisement is available.
        /// </summary>
        public bool GetAdvertisementState()
        {
            return !requestFailed && availableAdvertisement; 
        }
    }
}
