/*
 * Manages the refugees of the local player's site: their timed arrival at quarantine stations,
 * their move into accommodations when accepted, and their rejection, burial, revival and
 * banishment. Update runs every tick once bootstrap is complete. For each station that is neither
 * full nor upgrading, it sends a server command when NextArrivalTime has passed. The reply,
 * AddFetchedRefugeeToStation, adds the refugee and moves the station's window forward by one
 * interval. Accept, reject and bury calls change the UserDataModel lists, restart the countdown of
 * a station that was full, send a matching server command, push tracking events and raise the
 * public callbacks. Upgrade timer events shift a station's arrival times so its countdown stands
 * still while it upgrades. Station static data is cached per station ID. Refugee data is cached
 * per name and comes either from the static list or is derived from an encoded ID, using its
 * internal id's bits and modulo arithmetic.
 */
#pragma warning disable 0649
using Obbenor.Game.Assets;
using Obbenor.Game.Data;
using Obbenor.Game.Util;
using Obbenor.Game.Network;
using System.Collections.Generic;
using System;
using System.Text;
using System.Security.Cryptography;

namespace Obbenor.Game.Core
{
    /// <summary>
    /// Resolved as a singleton through the IOC context. It holds only caches, the fetch guard and
    /// callbacks; refugee state itself lives in the UserDataModel that is passed in or fetched from
    /// UserDataManager.
    /// </summary>
    public class UserRefugeeManager : IOC.ISingleton
    {
        // Cached refugee data for each quarantine station in the site.
        private Dictionary<string, QuarantineStationData> cachedStationData = new Dictionary<string, QuarantineStationData>();
        /// <summary>
        /// Portrait choices keyed by refugee DataName. Only the grade-based lookup in
        /// GetRefugeePortrait fills it; custom portraits are returned without caching, and nothing
        /// here clears it.
        /// </summary>
        private Dictionary<string, RefugeePortraitData> cachedRefugeePortraitData = new Dictionary<string, RefugeePortraitData>();
        /// <summary>
        /// Stays null until the first GetRefugeeData call creates it. It is keyed by refugee name
        /// and holds both entries found in the static list and entries generated from an encoded
        /// ID.
        /// </summary>
        private Dictionary<string, Data.RefugeeData> cachedRefugeeData;

        /// <summary>
        /// Used by IsStationAlmostFull: when a station has exactly one free slot left, it counts as
        /// almost full if its next arrival is fewer than this many minutes away.
        /// </summary>
        private const int MinimumMinutesToJudgeFullState = 3;

        // Localization string keys.
        private const string StorageAbilityText = "people_ability_storage";
        private const string DefenceAbilityText = "people_ability_defence";
        private const string AttackAbilityText = "people_ability_attack";
        private const string ResearchAbilityText = "people_ability_research";
        private const string ProductionAbilityText = "people_ability_production";
        private const string QuarantineAbilityText = "people_ability_quarantine";
        private const string WorkshopAbilityText = "people_ability_workshop";

        /// <summary>
        /// Added to TutorialFlags the first time a fetched refugee arrives. The Contains check
        /// before adding means the flag update command is sent only once.
        /// </summary>
        private const string FirstRefugeeArrivedFlag = "_FIRST_REFUGEE_ARRIVED";

        /// <summary>
        /// Name of the static float constant that OnTutorialComplete reads to get the delay, in
        /// seconds, before the first arrival at every station.
        /// </summary>
        public const string FirstArrivalTimeConstName = "FirstRefugeeArrivalInterval";
        /// <summary>
        /// Seconds passed to the constant lookup as its default, for when the named constant is
        /// absent.
        /// </summary>
        public const float DefaultFirstArrivalTime = 60f;

        /// <summary>
        /// Set only by the BootstrapManager completion event. Until it is true, Update returns at
        /// once, so no arrival fetch can start during bootstrap.
        /// </summary>
        bool isBootstrapComplete = false;

        #region Callbacks
        /// <summary>
        /// Raised with (refugee name, station ID) after a refugee is added to a station's
        /// CurrentInhabitants, and also by AcceptRefugeeNotInStation.
        /// </summary>
        public System.Action<string, string> OnRefugeeArrived;
        public System.Action<UserDataModel> OnRefugeesChanged;
        public System.Action<string> OnRefugeeBury;
        public System.Action<string> OnRefugeeRevive;
        public System.Action<string> OnBanish;
        /// <summary>
        /// Raised with the station ID and the names accepted. AcceptAllRefugee passes its list even
        /// when it is empty, and AcceptRefugee raises it even when the name was not found in the
        /// station.
        /// </summary>
        public System.Action<string, List<string>> OnAccept;
        #endregion Callbacks

        /// <summary>
        /// Every dependency property below resolves through this context on each access, so the
        /// manager keeps no references of its own to other managers.
        /// </summary>
        private static IOC.Context context
        {
            get
            {
                return IOC.MainContext.Instance;
            }
        }
        private IStaticDataModel staticData
        {
            get { return context.GetInstance<IStaticDataModel>(); }
        }
        private UserDataManager userDataManager
        {
            get { return context.GetInstance<UserDataManager>(); }
        }
        private ILoggerHandler logger
        {
            get { return context.GetInstance<ILoggerHandler>(); }
        }
        private AssignmentManager assignmentManager
        {
            get { return context.GetInstance<AssignmentManager>(); }
        }
        private AssignmentBonusManager assignmentBonusManager
        {
            get { return context.GetInstance<AssignmentBonusManager>(); }
        }
        private UserSiteManager userSiteManager
        {
            get { return context.GetInstance<UserSiteManager>(); }
        }
        private TimerManager timerManager
        {
            get { return context.GetInstance<TimerManager>(); }
        }
        private LockManager lockManager
        {
            get { return context.GetInstance<LockManager>(); }
        }
        private ITimeSource timeSource
        {
            get { return context.GetInstance<ITimeSource>(); }
        }
        private BootstrapManager bootstrapManager
        {
            get { return context.GetInstance<BootstrapManager>(); }
        }
        private AchievementManager achievementManager
        {
            get { return context.GetInstance<AchievementManager>(); }
        }
        private LocalizationManager localizationManager
        {
            get { return context.GetInstance<LocalizationManager>(); }
        }

        /// <summary>
        /// Becomes true at the end of the first Update pass after bootstrap whose loop finishes. A
        /// pass that returns early on an empty station ID leaves it unchanged.
        /// </summary>
        public bool InitialTickDone { get; private set; }

        /// <summary>
        /// Hooks the per-frame update, the bootstrap completion event and the timer events. The
        /// completion handler is subscribed before this step reports itself done to
        /// BootstrapManager.
        /// </summary>
        public void InitializeForUnity()
        {
            context.GetInstance<TaskManager>().OnUpdate += Update;
            bootstrapManager.OnBootstrapComplete += OnBootstrapComplete;
            context.GetInstance<BootstrapManager>().NotifyBootstrapStepComplete();

            // Both handlers receive every timer; each one first checks that the timer belongs to a
            // quarantine station and ignores it otherwise.
            timerManager.OnTimerCanceled += OnQuarantineStationUpgradeCanceled;
            timerManager.OnTimerCompleted += OnQuarantineStationUpgradeCompleted;
        }

        private void OnBootstrapComplete()
        {
            isBootstrapComplete = true;
        }

        /// <summary>
        /// Runs on each TaskManager update. It starts at most one arrival request at a time across
        /// all stations, so when several stations are due together, they are served on later ticks,
        /// one reply at a time.
        /// </summary>
        private void Update(UserDataModel userDataModel)
        {
            if (!isBootstrapComplete)
                return;

            // Check each station to see whether it is time for a refugee to arrive.
            for (int i = 0; i < userDataModel.RefugeeArrivals.Count; i++)
            {
                RefugeeArrivalData refugeeArrivalData = userDataModel.RefugeeArrivals[i];

                // An arrival entry with no station ID ends the whole pass for this tick, not just
                // this entry.
                if (string.IsNullOrEmpty(refugeeArrivalData.StationId))
                {
                    return;
                }

                // Station data is cached lazily. If the second lookup still fails, the building
                // name could not be resolved, so the station is logged and skipped for this tick.
                if (!cachedStationData.ContainsKey(refugeeArrivalData.StationId))
                {
                    CacheStationData(refugeeArrivalData.StationId);
                }
                if (!cachedStationData.ContainsKey(refugeeArrivalData.StationId))
                {
                    logger.LogError("No data for quarantine station with ID " + refugeeArrivalData.StationId);
                    continue;
                }

                // Only stations that are neither full nor upgrading get arrivals; a full station's
                // NextArrivalTime can fall into the past while it waits.
                if (IsAwaitingArrival(userDataModel, refugeeArrivalData))
                {
                    DateTime currentTime = GlobalManager.Instance.GetTime();
                    // Is it time for this station to receive a new arrival?
                    if (currentTime > refugeeArrivalData.NextArrivalTime && isFetching == false)
                    {
                        // The command calls AddFetchedRefugeeToStation with the station ID and the
                        // refugee name the server returns. Setting isFetching keeps further
                        // stations from sending requests until that reply has been handled.
                        GetArrivedRefugeeCommand getArrivedRefugeeCommand = new GetArrivedRefugeeCommand(refugeeArrivalData.StationId,
                            AddFetchedRefugeeToStation);

                        getArrivedRefugeeCommand.Send();

                        isFetching = true;
                    }
                }
            }
            if (!InitialTickDone)
            {
                InitialTickDone = true;
            }
        }

        /// <summary>
        /// Shared by all stations. Update sets it after sending a request, and only the last step
        /// of AddFetchedRefugeeToStation clears it.
        /// </summary>
        private bool isFetching = false;

        /// <summary>
        /// Reply handler for GetArrivedRefugeeCommand. It adds the refugee, advances the station's
        /// arrival window, sets the first-arrival tutorial flag, sorts the arrivals and notifies
        /// listeners.
        /// </summary>
        private void AddFetchedRefugeeToStation(string stationId, string arrivingRefugee)
        {
            UserDataModel userDataModel = userDataManager.GetLocalUserData();
            // Finds the entry by ID. GetRefugeeArrivalData returns the first entry when the ID is
            // empty and null when no entry matches.
            RefugeeArrivalData stationArrivalData = GetRefugeeArrivalData(userDataModel, stationId);

            if (!cachedStationData.ContainsKey(stationArrivalData.StationId))
            {
                CacheStationData(stationArrivalData.StationId);
            }
            if (!cachedStationData.ContainsKey(stationArrivalData.StationId))
            {
                logger.LogError("No data for quarantine station with ID " + stationArrivalData.StationId);
                return;
            }

            // Add the refugee to that station.
            stationArrivalData.CurrentInhabitants.Add(arrivingRefugee);

            //Set new refugee arrival time
            UserDataModel localUserData = userDataManager.GetLocalUserData();
            // The new window starts where the old one ended, not at the current time, so the time
            // spent past the deadline is not lost. For example, if NextArrivalTime was T and the
            // interval is 30 minutes, StartArrivalTime becomes T and NextArrivalTime becomes T+30
            // minutes.
            TimeSpan refugeArrivalInterval = GetArrivalIntervalForStation(localUserData, stationArrivalData.StationId);
            stationArrivalData.StartArrivalTime = stationArrivalData.NextArrivalTime;
            stationArrivalData.NextArrivalTime += refugeArrivalInterval;


            // Flag the first refugee arrival for the tutorial.
            if (!localUserData.TutorialFlags.Contains(FirstRefugeeArrivedFlag))
            {
                // The flag is added locally first, and then the whole flag list is sent to the
                // server.
                localUserData.TutorialFlags.Add(FirstRefugeeArrivedFlag);
                UpdateTutorialFlagsCommand updateTutorialFlagsCommand = new UpdateTutorialFlagsCommand(localUserData.TutorialFlags);
                updateTutorialFlagsCommand.Send();
            }

            // Sort the arrivals by their next arrival time.
            localUserData.RefugeeArrivals.Sort(ArrivalDataSortFunction);

            // Raised after the sort, so listeners read RefugeeArrivals already ordered by
            // NextArrivalTime.
            if (OnRefugeeArrived != null)
            {
                OnRefugeeArrived(arrivingRefugee, stationArrivalData.StationId);
            }

            isFetching = false;
        }

        /// <summary>
        /// Only logs an error; it does not change the user data.
        /// </summary>
        public void FillRefugees(UserDataModel userDataModel)
        {
            logger.LogError("FillRefugees is deprecated");
        }

        /// <summary>
        /// Caches the station under its static data name and opens its first arrival window, one
        /// full interval long, starting now.
        /// </summary>
        public void OnQuarantineStationCreated(UserDataModel userDataModel, string stationName, string stationId, bool onReset)
        {
            CacheStationData(stationName, stationId);
            userDataModel.RefugeeArrivals.Add(new RefugeeArrivalData
            {
                StationId = stationId,
                StartArrivalTime = GlobalManager.Instance.GetTime(),
                NextArrivalTime = GlobalManager.Instance.GetTime() + GetArrivalIntervalForStation(userDataModel, stationId)
            });
            // InitFirstRefugees fills RefugeeArrivals[0], the first entry in the list. That entry
            // is the one just added only if the list was empty before this call.
            if (onReset)
            {
                InitFirstRefugees(userDataModel);
            }
        }

        /// <summary>
        /// Pushes both arrival times later by the upgrade time still to run, so the countdown
        /// pauses during the upgrade. For example, if the upgrade timer expires 10 minutes from
        /// now, NextArrivalTime and StartArrivalTime each move 10 minutes later.
        /// </summary>
        public void OnQuarantineStationUpgradeStarted(UserDataModel userDataModel, string stationId)
        {
            TimerEvent timerEvent = timerManager.GetBuildingUpgradeTimer(userDataModel, stationId);

            RefugeeArrivalData refugeeArrivalData = GetRefugeeArrivalData(userDataModel, stationId);
            TimeSpan diff = timerEvent.ExpirationTime - GlobalManager.Instance.GetTime();
            refugeeArrivalData.NextArrivalTime += diff;
            refugeeArrivalData.StartArrivalTime += diff;
        }

        /// <summary>
        /// Handles an upgrade that finishes by its timer. It takes the full required time of the
        /// next level, minus the time already elapsed since the timer started, back out of the
        /// arrival times.
        /// </summary>
        public void OnQuarantineStationUpgradeCompleteTimer(string stationId)
        {
            UserDataModel userDataModel = userDataManager.GetLocalUserData();

            TimerEvent timerEvent = timerManager.GetBuildingUpgradeTimer(userDataModel, stationId);

            TimeSpan arrivalTimeCut = new TimeSpan(0, 0, 0);
            UpgradableComponent upgradable = null;
            string buildingName = userDataManager.GetBuildingNameFromId(stationId);
            string nextLevelName = lockManager.GetNextLevelEntityName(buildingName);
            upgradable = staticData.GetFirstDataComponent<UpgradableComponent>(nextLevelName);
            // The next level's required upgrade time, in whole seconds, is the full span of the
            // upgrade.
            arrivalTimeCut = new TimeSpan(0, 0, upgradable.RequiredTimeSeconds);

            // Time elapsed since the upgrade timer started, measured by the global clock.
            TimeSpan diff = GlobalManager.Instance.GetTime() - timerEvent.StartTime;

            RefugeeArrivalData refugeeArrivalData = GetRefugeeArrivalData(userDataManager.GetLocalUserData(), timerEvent.BuildingOrTruckId);
            // A full station has its countdown restarted from now. A station that is not full has
            // its times pulled earlier by the part of the upgrade that has not elapsed. For
            // example, with 600 s required and 200 s elapsed, both times move 400 s earlier.
            if (IsStationFull(userDataModel, refugeeArrivalData))
            {
                UpdateStationData(userDataModel, stationId, true);
            }
            else
            {
                refugeeArrivalData.NextArrivalTime -= (arrivalTimeCut - diff);
                refugeeArrivalData.StartArrivalTime -= (arrivalTimeCut - diff);
            }
        }

        /// <summary>
        /// Undoes the part of the pause from OnQuarantineStationUpgradeStarted that had not run
        /// yet. For example, if the timer would have expired 4 minutes from now, both arrival times
        /// move 4 minutes earlier.
        /// </summary>
        public void OnQuarantineStationUpgradeCanceled(TimerEvent timerEvent)
        {
            UserDataModel userDataModel = userDataManager.GetLocalUserData();
            if (!DataUtil.IsQuarantineStation(userDataModel, timerEvent.BuildingOrTruckId))
            {
                return;
            }

            TimeSpan diff = timerEvent.ExpirationTime - GlobalManager.Instance.GetTime();

            RefugeeArrivalData refugeeArrivalData = GetRefugeeArrivalData(userDataManager.GetLocalUserData(), timerEvent.BuildingOrTruckId);
            refugeeArrivalData.NextArrivalTime -= diff;
            refugeeArrivalData.StartArrivalTime -= diff;
        }

        /// <summary>
        /// After an upgrade the building's static data name can change, so the station entry is
        /// looked up and cached again. CacheStationData replaces the old entry, which picks up the
        /// new capacity and arrival interval.
        /// </summary>
        public void OnQuarantineStationUpgradeCompleted(TimerEvent timerEvent)
        {
            UserDataModel userDataModel = userDataManager.GetLocalUserData();
            if (!DataUtil.IsQuarantineStation(userDataModel, timerEvent.BuildingOrTruckId))
            {
                return;
            }
            CacheStationData(timerEvent.BuildingOrTruckId);
        }


        /// <summary>
        /// Adds the configured starting names to the first arrival entry. At least one entry must
        /// exist before this runs.
        /// </summary>
        private void InitFirstRefugees(UserDataModel userDataModel)
        {
            List<string> firstRefugees = DataUtil.GetRefugeesInitialNames();
            for (int i = 0; i < firstRefugees.Count; i++)
            {
                userDataModel.RefugeeArrivals[0].CurrentInhabitants.Add(firstRefugees[i]);
            }
        }

        /// <summary>
        /// Makes sure the station's static data is cached. When resetArrivalTime is true, it starts
        /// a new full arrival window from now. Callers pass whether the station was full before
        /// their change; without the reset, a stale NextArrivalTime in the past would trigger a
        /// fetch on the very next tick.
        /// </summary>
        private void UpdateStationData(UserDataModel userDataModel, string stationId, bool resetArrivalTime)
        {
            if (string.IsNullOrEmpty(stationId))
            {
                return;
            }

            if (!cachedStationData.ContainsKey(stationId))
            {
                CacheStationData(stationId);
            }

            if (resetArrivalTime)
            {
                // Restart the arrival countdown.
                RefugeeArrivalData arrivalData = GetRefugeeArrivalData(userDataModel, stationId);
                arrivalData.NextArrivalTime = GlobalManager.Instance.GetTime() + GetArrivalIntervalForStation(userDataModel, stationId);
                arrivalData.StartArrivalTime = GlobalManager.Instance.GetTime();
            }
        }

        /// <summary>
        /// This command accepts one refugee and notifies it to Userdata and server.
        /// Refugee's name should be entity name not data name.
        /// </summary>
        /// <param name="userDataModel"></param>
        /// <param name="refugeeName"></param>
        /// <param name="stationId"></param>
        public void AcceptRefugee(UserDataModel userDataModel, string refugeeName, string stationId)
        {
            // Nothing happens when the home site is already at its accommodation limit, or when
            // the name is already one of the site's refugees.
            if (userDataModel.Refugees.Count >= GetRefugeeMax(userDataModel) || userDataModel.Refugees.Contains(refugeeName))
                return;

            RefugeeArrivalData radata = GetRefugeeArrivalData(userDataModel, stationId);
            if (radata == null)
                return;

            // A copy is iterated because the matching name is removed from CurrentInhabitants
            // inside the loop.
            List<string> occupants = new List<string>(radata.CurrentInhabitants);
            int occCount = occupants.Count;
            // Captured before the removal, because afterwards the station is no longer full and
            // the countdown restart would be skipped.
            bool isFull = IsStationFull(userDataModel, radata);
            for (int i = 0; i < occCount; i++)
            {
                if (occupants[i] == refugeeName)
                {
                    if (userDataModel.Refugees.Contains(refugeeName))
                    {
                        RejectRefugee(userDataModel, refugeeName, stationId);
                        logger.LogError("Already has the same refugee! Reject him." + refugeeName);
                        return;
                    }

                    userDataModel.Refugees.Add(refugeeName);
                    // The least-occupied accommodation that still has room gets the new refugee.
                    AccommodationData accommodation = GetAccommodationForNextOccupant(userDataModel);
                    accommodation.Occupants.Add(refugeeName);

                    radata.CurrentInhabitants.Remove(refugeeName);

                    // errorOnFail logs when no data exists for the name; the grade read is passed
                    // to the achievement manager.
                    RefugeeData newRefugee = GetRefugeeData(refugeeName, true);
                    achievementManager.SetRefugeeGrade((int)newRefugee.Grade);
                    UpdateStationData(userDataModel, stationId, isFull);

                    List<string> refugees = new List<string> { refugeeName };

                    // The server gets a one-element list, the same shape AcceptAllRefugee uses for
                    // a batch.
                    AcceptRefugeesCommand acceptRefugeesCommand = new AcceptRefugeesCommand(stationId, refugees);
                    acceptRefugeesCommand.Send();

                    // Quarantine and Workshop refugees are assigned to a building right away.
                    OnRefugeesAccepted(refugees);

                    TrackingEventListener.Instance.PushForRefugeeStatus(userDataModel, 1, true, false);
                    TrackingEventListener.Instance.PushForPeopleManagementStatus(userDataModel, "Accept", newRefugee);

                    GoogleAnalyticsManager.Instance.PushForRefugeeStatus(userDataModel, 1, true, false);
                    GoogleAnalyticsManager.Instance.PushForPeopleManagementStatus(userDataModel, "Accept", newRefugee);


                    break;
                }
            }

            // Runs whether or not the name was found in the station, as do the callbacks below.
            assignmentManager.RemanageAccomodations(userDataModel);

            if (OnAccept != null)
            {
                OnAccept(stationId, new List<string> { refugeeName });
            }

            if (OnRefugeesChanged != null)
            {
                OnRefugeesChanged(userDataModel);
            }
        }

        /// <summary>
        /// Adds a refugee straight to the home site without taking it from any station, and without
        /// checking the accommodation limit. The callbacks and the server command use the first
        /// arrival entry's station ID, so at least one entry must exist.
        /// </summary>
        public void AcceptRefugeeNotInStation(UserDataModel userDataModel, string refugeeDataName)
        {
            if (!userDataModel.Refugees.Contains(refugeeDataName))
            {
                userDataModel.Refugees.Add(refugeeDataName);
            }
            else
            {
                logger.LogError("Already has the same refugee! " + refugeeDataName);
                return;
            }

            // Same placement rule as AcceptRefugee: the least-occupied accommodation with room.
            AccommodationData accommodation = GetAccommodationForNextOccupant(userDataModel);
            accommodation.Occupants.Add(refugeeDataName);


            RefugeeData newRefugee = GetRefugeeData(refugeeDataName, true);
            achievementManager.SetRefugeeGrade((int)newRefugee.Grade);

            TrackingEventListener.Instance.PushForRefugeeStatus(userDataModel, 1, true, false);
            TrackingEventListener.Instance.PushForPeopleManagementStatus(userDataModel, "Accept", newRefugee);

            GoogleAnalyticsManager.Instance.PushForRefugeeStatus(userDataModel, 1, true, false);
            GoogleAnalyticsManager.Instance.PushForPeopleManagementStatus(userDataModel, "Accept", newRefugee);

            assignmentManager.RemanageAccomodations(userDataModel);

            if (OnRefugeesChanged != null)
            {
                OnRefugeesChanged(userDataModel);
            }

            // The first station's ID stands in as the source station for the arrival and accept
            // notifications and for the command.
            string stationId = userDataModel.RefugeeArrivals[0].StationId;

            if (OnRefugeeArrived != null)
            {
                OnRefugeeArrived(refugeeDataName, stationId);
            }
            if (OnAccept != null)
            {
                OnAccept(stationId, new List<string> { refugeeDataName });
            }

            //Acceptrefugee
            List<string> refugees = new List<string> { refugeeDataName };
            AcceptRefugeesCommand acceptRefugeesCommand = new AcceptRefugeesCommand(stationId, refugees);
            acceptRefugeesCommand.Send();
            OnRefugeesAccepted(refugees);
        }


        /// <summary>
        /// Accept all refugee in the current station (not Quarantine station)
        /// </summary>
        /// <param name="userDataModel"></param>
        /// <param name="stationId"></param>
        public void AcceptAllRefugee(UserDataModel userDataModel, string stationId)
        {
            RefugeeArrivalData radata = GetRefugeeArrivalData(userDataModel, stationId);
            if (radata == null)
                return;

            // For example, with a limit of 10 and 8 refugees there are 2 free slots; if the
            // station holds 5 alive refugees, occCount starts at 2.
            int freeSlot = GetRefugeeMax(userDataModel) - GetRefugeeCount(userDataModel);
            List<string> occupants = RefugeeUtil.GetAliveRefugeesPhysicallyInStation(stationId);
            List<string> acceptedRefugees = new List<string>();
            int occCount = Math.Min(occupants.Count, freeSlot);
            int acceptedCount = 0;
            // Captured before any removal, so a station that was full gets its countdown restarted
            // after the batch.
            bool isFull = IsStationFull(userDataModel, radata);
            for (int i = 0; i < occCount; i++)
            {
                // occCount can grow past the list length when names are skipped, so this bound
                // check ends the loop.
                if (i >= occupants.Count)
                    break;

                string refugeeName = occupants[i];
                if (userDataModel.Refugees.Contains(refugeeName))
                {
                    // A name already on the site does not use a free slot, so the bound grows by
                    // one to look at one more name.
                    occCount++;
                    continue;
                }

                userDataModel.Refugees.Add(refugeeName);
                AccommodationData accommodation = GetAccommodationForNextOccupant(userDataModel);
                accommodation.Occupants.Add(refugeeName);
                // Called after each placement rather than once at the end of the batch.
                assignmentManager.RemanageAccomodations(userDataModel);

                // The name comes from the RefugeeUtil list and is looked up in this station's
                // CurrentInhabitants to remove it.
                int foundIndex = radata.CurrentInhabitants.FindIndex(item => { return item == refugeeName; });
                if (foundIndex < 0)
                {
                    logger.LogError("Can't find a refugeeName in CurrentInhabitants : " + refugeeName);
                }
                radata.CurrentInhabitants.RemoveAt(foundIndex);

                RefugeeData newRefugee = GetRefugeeData(refugeeName, true);
                achievementManager.SetRefugeeGrade((int)newRefugee.Grade);

                acceptedRefugees.Add(refugeeName);
                // Both counters step back, so the next pass looks at the same index again. A name
                // already accepted there is skipped by the check above, which gives the bound
                // back; the free-slot count thus goes down only for names actually added.
                i--;
                occCount--;
                acceptedCount++;

                TrackingEventListener.Instance.PushForPeopleManagementStatus(userDataModel, "Accept", newRefugee);
                GoogleAnalyticsManager.Instance.PushForPeopleManagementStatus(userDataModel, "Accept", newRefugee);
            }

            // One countdown update, one server command and one auto-assignment pass for the whole
            // batch.
            UpdateStationData(userDataModel, stationId, isFull);
            AcceptRefugeesCommand acceptRefugeesCommand = new AcceptRefugeesCommand(stationId, acceptedRefugees);
            acceptRefugeesCommand.Send();
            OnRefugeesAccepted(acceptedRefugees);

            // The tracking events report the number actually accepted, which can be zero.
            TrackingEventListener.Instance.PushForRefugeeStatus(userDataModel, acceptedCount, true, false);
            GoogleAnalyticsManager.Instance.PushForRefugeeStatus(userDataModel, acceptedCount, true, false);

            if (OnRefugeesChanged != null)
            {
                OnRefugeesChanged(userDataModel);
            }

            if (OnAccept != null)
            {
                OnAccept(stationId, acceptedRefugees);
            }
        }

        /// <summary>
        /// Removes a single named refugee from the station's living occupants, restarts the
        /// countdown if the station was full, and tells the server. Nothing happens if the name is
        /// not there, except the change callback.
        /// </summary>
        public void RejectRefugee(UserDataModel userDataModel, string refugeeName, string stationId)
        {
            RefugeeArrivalData radata = GetRefugeeArrivalData(userDataModel, stationId);
            if (radata == null)
                return;

            // A copy is iterated because the list is changed inside the loop.
            List<string> occupants = new List<string>(radata.CurrentInhabitants);
            int occCount = occupants.Count;
            // Read before the removal, as in AcceptRefugee, so a full station's countdown is
            // restarted.
            bool isFull = IsStationFull(userDataModel, radata);
            for (int i = 0; i < occCount; i++)
            {
                if (occupants[i] == refugeeName)
                {
                    radata.CurrentInhabitants.Remove(refugeeName);

                    UpdateStationData(userDataModel, stationId, isFull);

                    RejectRefugeesCommand rejectRefugeesCommand = new RejectRefugeesCommand(stationId, new List<string> { refugeeName });
                    rejectRefugeesCommand.Send();


                    TrackingEventListener.Instance.PushForRefugeeStatus(userDataModel, 1, false, false);
                    TrackingEventListener.Instance.PushForPeopleManagementStatus(userDataModel, "Reject", GetRefugeeData(refugeeName));

                    GoogleAnalyticsManager.Instance.PushForRefugeeStatus(userDataModel, 1, false, false);
                    GoogleAnalyticsManager.Instance.PushForPeopleManagementStatus(userDataModel, "Reject", GetRefugeeData(refugeeName));

                    break;
                }
            }

            if (OnRefugeesChanged != null)
            {
                OnRefugeesChanged(userDataModel);
            }
        }

        /// <summary>
        /// Rejects every alive refugee that RefugeeUtil lists for the station, in one server
        /// command.
        /// </summary>
        public void RejectAllRefugees(UserDataModel userDataModel, string stationId)
        {
            RefugeeArrivalData radata = GetRefugeeArrivalData(userDataModel, stationId);
            if (radata == null)
                return;

            // The rejection list comes from RefugeeUtil, and each name in it is found by index in
            // CurrentInhabitants before it is removed.
            List<string> currentRefugees = RefugeeUtil.GetAliveRefugeesPhysicallyInStation(stationId);
            int occCount = currentRefugees.Count;
            bool isFull = IsStationFull(userDataModel, radata);

            for (int i = 0; i < occCount; i++)
            {
                int foundIndex = radata.CurrentInhabitants.FindIndex(item =>
                {
                    return item == currentRefugees[i];
                });
                if (foundIndex < 0)
                {
                    logger.LogError("Can't find a refugeeName in CurrentInhabitants : " + currentRefugees[i]);
                }
                TrackingEventListener.Instance.PushForPeopleManagementStatus(userDataModel, "Reject", GetRefugeeData(currentRefugees[i]));
                GoogleAnalyticsManager.Instance.PushForPeopleManagementStatus(userDataModel, "Reject", GetRefugeeData(currentRefugees[i]));

                radata.CurrentInhabitants.RemoveAt(foundIndex);
            }

            // A single countdown update covers the whole batch, using the fullness read before the
            // loop.
            UpdateStationData(userDataModel, stationId, isFull);

            // The server gets the same list that was iterated, and occCount is the count reported
            // below.
            RejectRefugeesCommand rejectRefugeesCommand = new RejectRefugeesCommand(stationId, currentRefugees);
            rejectRefugeesCommand.Send();

            TrackingEventListener.Instance.PushForRefugeeStatus(userDataModel, occCount, false, false);
            GoogleAnalyticsManager.Instance.PushForRefugeeStatus(userDataModel, occCount, false, false);

            if (OnRefugeesChanged != null)
            {
                OnRefugeesChanged(userDataModel);
            }
        }

        #region new_process

        /// <summary>
        /// Registers a new, empty accommodation for the structure, and then redistributes occupants
        /// so it can receive people.
        /// </summary>
        public void OnNewAccommodationCreated(UserDataModel userDataModel, string structureId)
        {
            userDataModel.Accommodations.Add(new AccommodationData()
            {
                StructureId = structureId,
            });

            assignmentManager.RemanageAccomodations(userDataModel);
        }

        #endregion

        /// <summary>
        /// Takes a home-site refugee out of its assignment, its accommodation and the Refugees
        /// list, in that order, and then redistributes occupants. It sends no server command;
        /// BanishRefugee sends its own.
        /// </summary>
        public void RemoveRefugee(UserDataModel userDataModel, string refugeeEntity)
        {
            AssignmentUserData refugeeAssignment = assignmentManager.GetPersonsCurrentAssignment(userDataModel, refugeeEntity);
            if (refugeeAssignment != null)
            {
                assignmentManager.UnassignPersonFromAssignment(userDataModel, refugeeEntity, refugeeAssignment);
            }

            AccommodationData accom = GetAccommodationContainingRefugee(userDataModel, refugeeEntity);
            if (accom != null)
            {
                accom.Occupants.Remove(refugeeEntity);
            }

            userDataModel.Refugees.Remove(refugeeEntity);

            assignmentManager.RemanageAccomodations(userDataModel);

            OnRefugeesChanged(userDataModel);
        }

        /// <summary>
        /// Removes a dead refugee from the station. Dead occupants count toward capacity in
        /// GetRefugeeCountInStation, so burying one can free a slot in a full station.
        /// </summary>
        public void BuryRefugee(UserDataModel userDataModel, string refugeeName, string stationId)
        {
            RefugeeArrivalData radata = GetRefugeeArrivalData(userDataModel, stationId);
            if (radata == null)
                return;

            List<string> occupants = new List<string>(radata.DeadInhabitants);
            int occCount = occupants.Count;
            // Read before the removal so a station that was full gets its countdown restarted.
            bool isFull = IsStationFull(userDataModel, radata);
            for (int i = 0; i < occCount; i++)
            {
                if (occupants[i] == refugeeName)
                {
                    radata.DeadInhabitants.Remove(refugeeName);
                    OnRefugeeBury(refugeeName);

                    UpdateStationData(userDataModel, stationId, isFull);

                    BuryRefugeeCommand buryRefugeeCommand = new BuryRefugeeCommand(refugeeName);
                    buryRefugeeCommand.Send();
                    break;
                }
            }

            assignmentManager.RemanageAccomodations(userDataModel);

            if (OnRefugeesChanged != null)
            {
                OnRefugeesChanged(userDataModel);
            }
        }

        /// <summary>
        /// Moves a refugee from the station's dead list back to its living list. The station's
        /// occupant count stays the same, so the countdown is not touched.
        /// </summary>
        public void ReviveRefugee(UserDataModel userDataModel, string refugeeName, string stationId)
        {
            RefugeeArrivalData radata = GetRefugeeArrivalData(userDataModel, stationId);
            if (radata == null)
                return;

            List<string> occupants = new List<string>(radata.DeadInhabitants);
            int occCount = occupants.Count;
            for (int i = 0; i < occCount; i++)
            {
                if (occupants[i] == refugeeName)
                {
                    radata.DeadInhabitants.Remove(refugeeName);
                    radata.CurrentInhabitants.Add(refugeeName);
                    OnRefugeeRevive(refugeeName);

                    ReviveRefugeeCommand reviveRefugeeCommand = new ReviveRefugeeCommand(refugeeName);
                    reviveRefugeeCommand.Send();
                    break;
                }
            }

            assignmentManager.RemanageAccomodations(userDataModel);

            if (OnRefugeesChanged != null)
            {
                OnRefugeesChanged(userDataModel);
            }
        }

        /// <summary>
        /// Puts a refugee into the station with the given ID, or into the first station when no ID
        /// is given. It does not check capacity. It returns false for an empty ID, for a name with
        /// no refugee data, or when no station matches.
        /// </summary>
        public bool AddRefugeeInAnyStation(UserDataModel userDataModel, string refugeeId, string stationId = null, bool notifyCallback = true)
        {
            if (string.IsNullOrEmpty(refugeeId))
            {
                return false;
            }

            RefugeeData refugeeData = GetRefugeeData(refugeeId);
            if (refugeeData == null)
            {
                logger.LogError("This Refugee name is a unknown name : " + refugeeId);
                return false;
            }

            bool successful = false;
            for (int i = 0; i < userDataModel.RefugeeArrivals.Count; i++)
            {
                // An empty stationId matches the first entry, and the loop stops at the first
                // match.
                if (userDataModel.RefugeeArrivals[i].StationId == stationId || string.IsNullOrEmpty(stationId))
                {
                    userDataModel.RefugeeArrivals[i].CurrentInhabitants.Add(refugeeId);
                    // notifyCallback lets callers add a refugee without raising OnRefugeeArrived.
                    if (OnRefugeeArrived != null)
                    {
                        if (notifyCallback)
                            OnRefugeeArrived(refugeeId, userDataModel.RefugeeArrivals[i].StationId);
                    }
                    successful = true;
                    break;
                }
            }
            return successful;
        }
        /// <summary>
        /// Resets every station so its first arrival comes after the configured delay.
        /// StartArrivalTime is placed one full interval before that deadline, so the countdown
        /// shows an almost finished window. For example, with 60 s and a 30 minute interval, the
        /// start lies 29 minutes in the past.
        /// </summary>
        public void OnTutorialComplete()
        {
            float firstArrivalTime;
            DataUtil.TryGetFloatConstantWithName(staticData, FirstArrivalTimeConstName, out firstArrivalTime, DefaultFirstArrivalTime);
            UserDataModel userData = userDataManager.GetLocalUserData();
            for (int i = 0; i < userData.RefugeeArrivals.Count; i++)
            {
                userData.RefugeeArrivals[i].NextArrivalTime = GlobalManager.Instance.GetTime() + TimeSpan.FromSeconds(firstArrivalTime);
                userData.RefugeeArrivals[i].StartArrivalTime = userData.RefugeeArrivals[i].NextArrivalTime -
                                                            GetArrivalIntervalForStation(userData, userData.RefugeeArrivals[i].StationId);
            }
        }

        /// <summary>
        /// Refuses when the refugee is not on the site, when the site is at or below the minimum
        /// refugee count, or when the refugee is a Quarantine or Workshop person. Otherwise it
        /// removes the refugee, records the achievement, tells the server, notifies listeners and
        /// returns true.
        /// </summary>
        public bool BanishRefugee(UserDataModel userDataModel, string refugeeEntity)
        {
            if (!userDataModel.Refugees.Contains(refugeeEntity))
            {
                logger.LogError("Trying to banish a refugee that is not in your site");
                return false;
            }
            // For example, with a minimum of 3, a site with exactly 3 refugees cannot banish any
            // of them.
            if (userDataModel.Refugees.Count <= DataUtil.GetMinimumRefugeesAmount())
            {
                logger.LogWarning("Trying to banish a refugee with the minimum amount of refugees");
                return false;
            }

            RefugeeData refugeeData = GetRefugeeData(refugeeEntity, true);
            if (refugeeData.AbilityCategory == PeopleAbilityCategory.Workshop ||
                refugeeData.AbilityCategory == PeopleAbilityCategory.Quarantine)
            {
                logger.LogError("Cannot banish a refugee that works the workshop or quarantine station");
                return false;
            }

            RemoveRefugee(userDataModel, refugeeEntity);
            achievementManager.SetBanishRefugee();

            BanishRefugeeCommand banishRefugeeCommand = new BanishRefugeeCommand(refugeeEntity);
            banishRefugeeCommand.Send();

            if (OnBanish != null)
            {
                OnBanish(refugeeEntity);
            }

            TrackingEventListener.Instance.PushForRefugeeStatus(userDataModel, 1, false, true);
            TrackingEventListener.Instance.PushForPeopleManagementStatus(userDataModel, "Banish", refugeeData);

            GoogleAnalyticsManager.Instance.PushForRefugeeStatus(userDataModel, 1, false, true);
            GoogleAnalyticsManager.Instance.PushForPeopleManagementStatus(userDataModel, "Banish", refugeeData);

            return true;
        }
        /// <summary>
        /// Returns the first arrival entry's station ID, or null when there are no stations.
        /// </summary>
        public string GetAnyStationId(UserDataModel userData)
        {
            string stationId = null;
            if (userData.RefugeeArrivals.Count > 0)
            {
                stationId = userData.RefugeeArrivals[0].StationId;
            }

            return stationId;
        }
        /// <summary>
        /// Looks up the station's static data by building name and stores it under the station
        /// instance ID. Any existing entry is removed first, so a re-cache after an upgrade
        /// replaces it instead of throwing on a duplicate key.
        /// </summary>
        private void CacheStationData(string stationName, string stationId)
        {
            if (string.IsNullOrEmpty(stationName) || string.IsNullOrEmpty(stationId))
            {
                return;
            }

            QuarantineStationData stationData = staticData.GetFirstDataComponent<QuarantineStationData>(stationName);

            if (cachedStationData.ContainsKey(stationId))
            {
                cachedStationData.Remove(stationId);
            }

            cachedStationData.Add(stationId, stationData);
        }

        /// <summary>
        /// Resolves the building name from the user data. If either the ID or the name is empty,
        /// nothing is cached, and callers then log the station as missing.
        /// </summary>
        private void CacheStationData(string stationId)
        {
            if (string.IsNullOrEmpty(stationId))
            {
                return;
            }

            string stationName = userDataManager.GetBuildingNameFromId(stationId);
            if (string.IsNullOrEmpty(stationName))
            {
                return;
            }

            CacheStationData(stationName, stationId);
        }

        /// <summary>
        /// Orders entries by NextArrivalTime, earliest first. Equal times fall back to comparing
        /// station IDs as strings, so the order stays the same from one sort to the next.
        /// </summary>
        private int ArrivalDataSortFunction(RefugeeArrivalData arrivalData1, RefugeeArrivalData arrivalData2)
        {
            int result = arrivalData1.NextArrivalTime.CompareTo(arrivalData2.NextArrivalTime);
            if (result != 0)
            {
                return result;
            }

            return arrivalData1.StationId.CompareTo(arrivalData2.StationId);
        }

        /// <summary>
        /// Capacity comes from the cached static data, with a lazy cache on first use. An unknown
        /// non-empty ID logs an error and returns 0.
        /// </summary>
        public int GetStationCapacity(UserDataModel userData, string stationId)
        {
            if (!cachedStationData.ContainsKey(stationId))
            {
                CacheStationData(stationId);
            }

            if (!cachedStationData.ContainsKey(stationId) && !string.IsNullOrEmpty(stationId))
            {
                logger.LogError("No data for quarantine station with ID " + stationId);
                return 0;
            }
            return cachedStationData[stationId].MaximumCapacity;
        }

        /// <summary>
        /// Counts living and dead occupants together, because dead refugees also take up station
        /// space.
        /// </summary>
        public int GetRefugeeCountInStation(RefugeeArrivalData arriverData)
        {
            return arriverData.CurrentInhabitants.Count + arriverData.DeadInhabitants.Count;
        }

        /// <summary>
        /// Counts living and dead occupants whose ability category matches. Each name's data is
        /// looked up through the GetRefugeeData cache.
        /// </summary>
        public int GetRefugeeCountInStation(RefugeeArrivalData arriverData, PeopleAbilityCategory category)
        {
            int count = 0;
            for (int i = 0; i < arriverData.CurrentInhabitants.Count; i++)
            {
                RefugeeData data = GetRefugeeData(arriverData.CurrentInhabitants[i], true);
                if (data.AbilityCategory == category)
                {
                    count++;
                }
            }

            for (int i = 0; i < arriverData.DeadInhabitants.Count; i++)
            {
                RefugeeData data = GetRefugeeData(arriverData.DeadInhabitants[i], true);
                if (data.AbilityCategory == category)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// An entry without a station ID counts as full, so IsAwaitingArrival is false for it.
        /// </summary>
        public bool IsStationFull(UserDataModel userDataModel, RefugeeArrivalData arriverData)
        {
            if (string.IsNullOrEmpty(arriverData.StationId))
            {
                return true;
            }

            // For example, 5 occupants, living and dead together, with capacity 5 makes the
            // station full.
            return GetRefugeeCountInStation(arriverData) >= GetStationCapacity(userDataModel, arriverData.StationId);
        }

        /// <summary>
        /// Full stations count as almost full. With capacity 5 and 4 occupants, the result is true
        /// only when the next arrival is under 3 minutes away; with 3 occupants it is false.
        /// </summary>
        public bool IsStationAlmostFull(UserDataModel userDataModel, RefugeeArrivalData arriverData)
        {
            bool full = true;
            int occup = GetRefugeeCountInStation(arriverData);
            int cap = GetStationCapacity(userDataModel, arriverData.StationId);

            if (occup < cap)
            {
                full = false;

                if ((cap - occup) == 1)
                {
                    if ((arriverData.NextArrivalTime - timeSource.GetTime()).TotalMinutes < MinimumMinutesToJudgeFullState)
                    {
                        full = true;
                    }
                }
            }
            return full;
        }

        /// <summary>
        /// Adds up only the positive free space, so a station over capacity does not reduce the
        /// total. For example, free spaces of 2, 0 and -1 give 2, so 2 refugees fit but 3 do not.
        /// </summary>
        public bool CanRefugeesFitInAnyStations(UserDataModel userDataModel, int refugeeCount)
        {
            int availableSpace = 0;
            for (int i = 0; i < userDataModel.RefugeeArrivals.Count; i++)
            {
                int freeSpace = GetStationCapacity(userDataModel, userDataModel.RefugeeArrivals[i].StationId)
                        - GetRefugeeCountInStation(userDataModel.RefugeeArrivals[i]);
                if (freeSpace > 0)
                {
                    availableSpace += freeSpace;
                }
            }

            return refugeeCount <= availableSpace;
        }


        /// <summary>
        /// The interval is the station's static arrival interval minus any assignment bonus in
        /// seconds. For example, 30 minutes with a 120 s bonus gives 28 minutes. A station without
        /// data logs an error and gets a zero interval.
        /// </summary>
        public TimeSpan GetArrivalIntervalForStation(UserDataModel userDataModel, string stationId)
        {
            if (!cachedStationData.ContainsKey(stationId))
            {
                CacheStationData(stationId);
            }

            if (!cachedStationData.ContainsKey(stationId))
            {
                logger.LogError("No data for quarantine station with ID " + stationId);
                return new TimeSpan();
            }
            TimeSpan arrivalTime = TimeSpan.FromMinutes(cachedStationData[stationId].RefugeeArrivalIntervalMinutes);

            float secAssignmentBonus = assignmentBonusManager.GetRefugeeArrivalTimeSec(userDataModel, stationId);
            if (secAssignmentBonus != 0)
            {
                arrivalTime -= TimeSpan.FromSeconds(secAssignmentBonus);
            }

            return arrivalTime;
        }

        /// <summary>
        /// Empties the station cache; later lookups rebuild each entry from the current building
        /// names.
        /// </summary>
        public void ClearCachedStationData()
        {
            cachedStationData.Clear();
        }

        public bool IsAwaitingArrival(UserDataModel userDataModel, string stationId)
        {
            RefugeeArrivalData arrivalData = GetRefugeeArrivalData(userDataModel, stationId);
            return IsAwaitingArrival(userDataModel, arrivalData);
        }

        /// <summary>
        /// Arrivals run only for a station that has room and no building upgrade running.
        /// </summary>
        public bool IsAwaitingArrival(UserDataModel userDataModel, RefugeeArrivalData arriverData)
        {
            bool awaiting = !IsStationFull(userDataModel, arriverData) &&
                   !timerManager.IsBuildingUpgrading(userDataModel, arriverData.StationId);
            return awaiting;
        }

        /// <summary>
        /// Returns the matching station's NextArrivalTime. When no station matches, it logs an
        /// error and returns the current time.
        /// </summary>
        public DateTime GetCountdownRefugee(UserDataModel userDataModel, string stationId)
        {
            for (int i = 0; i < userDataModel.RefugeeArrivals.Count; i++)
            {
                RefugeeArrivalData arrivalData = userDataModel.RefugeeArrivals[i];
                if (arrivalData.StationId == stationId)
                {
                    return userDataModel.RefugeeArrivals[i].NextArrivalTime;
                }
            }
            logger.LogError("Can't find next arrival time");
            return timeSource.GetTime();
        }

        /// <summary>
        /// True when the matching station has any living or dead occupant; false when no station
        /// has that ID.
        /// </summary>
        public bool AreRefugeesInStation(UserDataModel userDataModel, string stationId)
        {
            for (int i = 0; i < userDataModel.RefugeeArrivals.Count; i++)
            {
                if (userDataModel.RefugeeArrivals[i].StationId == stationId)
                {
                    return GetRefugeeCountInStation(userDataModel.RefugeeArrivals[i]) > 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first entry whose ID matches. An empty stationId returns the first entry in
        /// the list, and the result is null when the list is empty or nothing matches.
        /// </summary>
        public RefugeeArrivalData GetRefugeeArrivalData(UserDataModel userDataModel, string stationId)
        {
            RefugeeArrivalData found = null;
            for (int i = 0; i < userDataModel.RefugeeArrivals.Count; i++)
            {
                if (userDataModel.RefugeeArrivals[i].StationId == stationId || string.IsNullOrEmpty(stationId))
                {
                    found = userDataModel.RefugeeArrivals[i];
                    break;
                }
            }
            return found;
        }

        public int GetRefugeeCount(UserDataModel userDataModel)
        {
            return userDataModel.Refugees.Count;
        }

        /// <summary>
        /// Uses GetRefugeeData without error logging for each refugee on the home site.
        /// </summary>
        public int GetRefugeeCount(UserDataModel userDataModel, PeopleAbilityCategory category)
        {
            int count = 0;
            for (int i = 0; i < userDataModel.Refugees.Count; i++)
            {
                RefugeeData data = GetRefugeeData(userDataModel.Refugees[i]);
                if (data.AbilityCategory == category)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// The home-site refugee limit is the sum of PeopleStorage over buildings tagged
        /// Accommodation, leaving out the site's initial buildings.
        /// </summary>
        public int GetRefugeeMax(UserDataModel userDataModel)
        {
            int max = 0;
            for (int i = 0; i < userDataModel.Buildings.Count; i++)
            {
                string objName = userDataModel.Buildings[i].ObjectName;

                if (userDataModel.Buildings[i].HasTag(StructureTag.Accommodation) &&
                    !userSiteManager.IsInitialBuild(userDataModel, userDataModel.Buildings[i].Id))
                {
                    ResourceStorageData data = staticData.GetFirstDataComponent<ResourceStorageData>(objName);
                    max += data.PeopleStorage;
                }
            }
            return max;
        }

        /// <summary>
        /// Total occupants, living and dead, across all stations.
        /// </summary>
        public int GetTotalWaitingRefugees(UserDataModel userDataModel)
        {
            int count = 0;
            for (int i = 0; i < userDataModel.RefugeeArrivals.Count; i++)
            {
                count += GetRefugeeCountInStation(userDataModel.RefugeeArrivals[i]);
            }
            return count;
        }

        public int GetTotalWaitingRefugees(UserDataModel userDataModel, PeopleAbilityCategory category)
        {
            int count = 0;

            for (int i = 0; i < userDataModel.RefugeeArrivals.Count; i++)
            {
                count += GetRefugeeCountInStation(userDataModel.RefugeeArrivals[i], category);
            }
            return count;
        }

        /// <summary>
        /// Picks the accommodation with the fewest occupants among those with positive
        /// PeopleStorage that are not filled exactly to it; on a tie the earlier one wins. For
        /// example, counts 3/4, 1/2 and 1/4 give the second one. Logs and returns null when none
        /// qualifies.
        /// </summary>
        public AccommodationData GetAccommodationForNextOccupant(UserDataModel userDataModel)
        {
            int foundIndex = -1;
            for (int i = 0; i < userDataModel.Accommodations.Count; i++)
            {
                string objName = userDataManager.GetBuildingNameFromId(userDataModel.Accommodations[i].StructureId, true, userDataModel);
                ResourceStorageData storageData = staticData.GetFirstDataComponent<ResourceStorageData>(objName, true);

                if (storageData == null || storageData.PeopleStorage <= 0
                    || userDataModel.Accommodations[i].Occupants.Count == storageData.PeopleStorage)
                {
                    continue;
                }

                if (foundIndex < 0 || userDataModel.Accommodations[i].Occupants.Count < userDataModel.Accommodations[foundIndex].Occupants.Count)
                {
                    foundIndex = i;
                }
            }

            if (foundIndex >= 0)
            {
                return userDataModel.Accommodations[foundIndex];
            }
            else
            {
                logger.LogError("No accommodation found for occupant");
                return null;
            }
        }

        /// <summary>
        /// First accommodation whose occupant list holds the name, or null.
        /// </summary>
        public AccommodationData GetAccommodationContainingRefugee(UserDataModel userDataModel, string refugeeName)
        {
            for (int i = 0; i < userDataModel.Accommodations.Count; i++)
            {
                if (userDataModel.Accommodations[i].Occupants.Contains(refugeeName))
                    return userDataModel.Accommodations[i];
            }

            return null;
        }

        /// <summary>
        /// Accommodation record for a structure ID, or null when the structure has none.
        /// </summary>
        public AccommodationData GetAccommodationForStructure(UserDataModel userDataModel, string structureId)
        {
            for (int i = 0; i < userDataModel.Accommodations.Count; i++)
            {
                if (userDataModel.Accommodations[i].StructureId == structureId)
                {
                    return userDataModel.Accommodations[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Display name from the refugee data, or an empty string after logging when no data
        /// exists.
        /// </summary>
        public string GetRefugeeNameForRefugee(string refugeeEntity)
        {
            RefugeeData refugeeData = GetRefugeeData(refugeeEntity);
            if (refugeeData == null)
            {
                logger.LogError("Could not find data for refugee " + refugeeEntity);
                return string.Empty;
            }
            return refugeeData.RefugeeName;
        }

        /// <summary>
        /// Maps each known category to its localized text. Any other value falls back to the enum's
        /// name.
        /// </summary>
        public string GetRefugeeCategoryText(PeopleAbilityCategory ability)
        {
            switch (ability)
            {
                case PeopleAbilityCategory.Production:
                    return localizationManager.GetString(ProductionAbilityText);
                case PeopleAbilityCategory.Defence:
                    return localizationManager.GetString(DefenceAbilityText);
                case PeopleAbilityCategory.Attack:
                    return localizationManager.GetString(AttackAbilityText);
                case PeopleAbilityCategory.Research:
                    return localizationManager.GetString(ResearchAbilityText);
                case PeopleAbilityCategory.Storage:
                    return localizationManager.GetString(StorageAbilityText);
                case PeopleAbilityCategory.Quarantine:
                    return localizationManager.GetString(QuarantineAbilityText);
                case PeopleAbilityCategory.Workshop:
                    return localizationManager.GetString(WorkshopAbilityText);
                default:
                    return ability.ToString();
            }
        }

        /// <summary>
        /// First station whose living or dead list holds the refugee, or null when none does.
        /// </summary>
        public string GetStationIdForRefugee(UserDataModel userDataModel, string refugeeEntity)
        {
            for (int i = 0; i < userDataModel.RefugeeArrivals.Count; i++)
            {
                if (userDataModel.RefugeeArrivals[i].CurrentInhabitants.Contains(refugeeEntity) ||
                    userDataModel.RefugeeArrivals[i].DeadInhabitants.Contains(refugeeEntity))
                {
                    return userDataModel.RefugeeArrivals[i].StationId;
                }
            }
            return null;
        }


        /// <summary>
        /// Returns cached data. On a miss, RegisterNewRefugeeData reads the static list or
        /// generates data from the ID. A name that yields nothing is not cached, so each later call
        /// tries again. An empty name returns null, and errorOnFail only controls logging.
        /// </summary>
        public RefugeeData GetRefugeeData(string entityName, bool errorOnFail = false)
        {
            if (string.IsNullOrEmpty(entityName))
            {
                if (errorOnFail)
                {
                    logger.LogError("GetRefugeeData called with empty refugee name");
                }
                return null;
            }

            if (cachedRefugeeData == null)
            {
                cachedRefugeeData = new Dictionary<string, RefugeeData>();
            }
            RefugeeData refugeeData = null;

            if (!cachedRefugeeData.TryGetValue(entityName, out refugeeData))
            {
                refugeeData = RegisterNewRefugeeData(entityName);
            }

            if (refugeeData == null && errorOnFail)
            {
                logger.LogError("No Refugee data: " + entityName);
            }
            return refugeeData;
        }

        /// <summary>
        /// A refugee with a custom entry in the static list uses that pawn entity. Any other
        /// refugee uses the male or female default, chosen by its gender. The name must resolve to
        /// refugee data first, or the result is null.
        /// </summary>
        public string GetRefugeePawnEntityName(string entityName, bool errorOnFail = false)
        {
            RefugeeData refugeeData = GetRefugeeData(entityName, errorOnFail);
            RefugeeDataListComponent customRefugeesComponent = staticData.GetFirstDataComponent<RefugeeDataListComponent>(DataUtil.GetRefugeeDataListName());
            if (refugeeData == null)
            {
                return null;
            }
            for (int i = 0; i < customRefugeesComponent.customRefugeeEntities.Count; i++)
            {
                if (customRefugeesComponent.customRefugeeEntities[i].RefugeeId == entityName)
                {
                    return customRefugeesComponent.customRefugeeEntities[i].EntityName;
                }
            }
            return refugeeData.Gender == Data.GenderEnum.MALE ? customRefugeesComponent.MalePawnEntityName : customRefugeesComponent.FemalePawnEntityName;
        }

        /// <summary>
        /// Returns the static data's list itself, not a copy made here.
        /// </summary>
        public List<RefugeeData> GetAllRefugeeData()
        {
            return staticData.GetFirstDataComponent<RefugeeDataListComponent>(DataUtil.GetRefugeeDataListName()).RefugeeDataList;
        }

        /// <summary>
        /// Value of the first ability of that type, or 0 when the refugee lacks it.
        /// </summary>
        public float GetRefugeeAbilityValue(RefugeeAbilityType type, RefugeeData data)
        {
            for (int i = 0; i < data.AbilityList.Count; i++)
            {
                RefugeeAbilityData ability = data.AbilityList[i];
                if (ability.Type == type)
                {
                    return ability.Value;
                }
            }
            // if the ability is not found, return 0
            return 0f;
        }


        /// <summary>
        /// A legendary ability applies only when its BuildingWhereActive matches the base entity
        /// name of the structure. The structure is first resolved as a building, then as a truck.
        /// Returns 0 when the refugee has no legendary abilities, the structure is unknown or
        /// nothing matches.
        /// </summary>
        public float GetRefugeeLegendaryAbilityValue(RefugeeAbilityType type, RefugeeData data, string structureId, UserDataModel userData)
        {
            if (data.LegendaryAbilityList.Count == 0)
            {
                return 0f;
            }

            string buildingName = userDataManager.GetBuildingNameFromId(structureId, false, userData);
            if (buildingName == null)
            {
                buildingName = userDataManager.GetTruckNameFromId(structureId, true, userData);
                if (buildingName == null)
                {
                    return 0f;
                }
            }
            // Reduces a levelled entity name to its base name, so a match does not depend on the
            // building's level.
            buildingName = lockManager.GetBaseEntityName(buildingName);

            for (int i = 0; i < data.LegendaryAbilityList.Count; i++)
            {
                RefugeeLegendaryAbilityData ability = data.LegendaryAbilityList[i];
                if (ability.Type == type && ability.BuildingWhereActive == buildingName)
                {
                    return ability.Value;
                }
            }
            // if the ability is not found, return 0
            return 0f;
        }

        /// <summary>
        /// Checks only this station's dead list; userData is not read.
        /// </summary>
        public bool IsRefugeeDead(UserDataModel userData, RefugeeArrivalData stationArrivalData, string entityName)
        {
            return stationArrivalData.DeadInhabitants.Contains(entityName);
        }

        /// <summary>
        /// Resolves a refugee's portrait. A cached choice is returned first, then a custom portrait
        /// for the DataName. Otherwise it picks from the grade's pool by BodyPartNumber.
        /// </summary>
        public AssetLink GetRefugeePortrait(RefugeeData refugeeData)
        {
            RefugeePortraitList refugeePortraitList = staticData.GetFirstDataComponent<RefugeePortraitList>(DataUtil.GetRefugeePortraitListName(), true);

            GradeEnum grade = refugeeData.Grade;
            GenderEnum gender = refugeeData.Gender;
            CharacterRace race = refugeeData.Race;
            // Clamped at 0 so the modulo below never gives a negative index.
            int portraitNumber = Math.Max(0, refugeeData.BodyPartNumber);

            // The cache is keyed by DataName and is checked only after the portrait list has been
            // fetched.
            if (cachedRefugeePortraitData.ContainsKey(refugeeData.DataName))
            {
                return cachedRefugeePortraitData[refugeeData.DataName].PortraitData;
            }

            for (int i = 0; i < refugeePortraitList.CustomPortrait.Count; i++)
            {
                if (refugeePortraitList.CustomPortrait[i].RefugeeId == refugeeData.DataName)
                {
                    return refugeePortraitList.CustomPortrait[i].PortraitData;
                }
            }

            List<RefugeePortraitData> gradePortraitList = null;
            List<RefugeePortraitData> portraitList = new List<RefugeePortraitData>();
            switch (grade)
            {
                case GradeEnum.Junior:
                    gradePortraitList = refugeePortraitList.JuniorPortrait;
                    break;
                case GradeEnum.Senior:
                    gradePortraitList = refugeePortraitList.SeniorPortrait;
                    break;
                case GradeEnum.Elite:
                    portraitList = refugeePortraitList.ElitePortrait;
                    break;
                case GradeEnum.Hero:
                    portraitList = refugeePortraitList.HeroPortrait;
                    break;
            }

            // Junior and Senior pools are filtered to the refugee's race and gender. Elite and
            // Hero use their pools whole. Any other grade leaves the list empty and ends in the
            // error below.
            if (grade == GradeEnum.Junior || grade == GradeEnum.Senior)
            {
                int count = gradePortraitList.Count;
                for (int i = 0; i < count; i++)
                {
                    RefugeePortraitData data = gradePortraitList[i];
                    if (data.Race == race && data.Gender == gender)
                    {
                        portraitList.Add(data);
                    }
                }
            }

            if (portraitList.Count == 0)
            {
                logger.LogError("Cannot find the portrait data. Check out the properties.");
                return null;
            }

            // For example, 3 matching portraits and BodyPartNumber 7 pick index 1. The choice is
            // cached, so later calls return it without filtering again.
            RefugeePortraitData portraitData = portraitList[portraitNumber % portraitList.Count];
            cachedRefugeePortraitData.Add(refugeeData.DataName, portraitData);

            return portraitData.PortraitData;
        }

        /// <summary>
        /// Returns the first accommodation with room whose occupant count exceeds the given one's
        /// by at least 2. For example, if the given one holds 1, a candidate holding 3 is returned
        /// and one holding 2 is not. Returns null when none qualifies.
        /// </summary>
        public AccommodationData GetFullestAccomodation(UserDataModel userDataModel, AccommodationData accomodation)
        {
            for (int i = 0; i < userDataModel.Accommodations.Count; i++)
            {
                string objName = userDataManager.GetBuildingNameFromId(userDataModel.Accommodations[i].StructureId);
                ResourceStorageData storageData = staticData.GetFirstDataComponent<ResourceStorageData>(objName, true);

                if (storageData == null || storageData.PeopleStorage <= 0
                    || userDataModel.Accommodations[i].Occupants.Count == storageData.PeopleStorage)
                {
                    continue;
                }

                if (accomodation.Occupants.Count + 1 < userDataModel.Accommodations[i].Occupants.Count)
                {
                    return userDataModel.Accommodations[i];
                }
            }
            return null;
        }

        /// <summary>
        /// True when any station lists the pawn as a living or dead occupant.
        /// </summary>
        public bool IsQuarantineRefugee(UserDataModel userData, string pawnId)
        {
            for (int i = 0; i < userData.RefugeeArrivals.Count; i++)
            {
                if (userData.RefugeeArrivals[i].CurrentInhabitants.Contains(pawnId) ||
                    userData.RefugeeArrivals[i].DeadInhabitants.Contains(pawnId))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// True when the pawn is one of the home-site refugees.
        /// </summary>
        public bool IsHomesiteRefugee(UserDataModel userData, string pawnId)
        {
            if (userData.Refugees.Contains(pawnId))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Quarantine and Workshop refugees form this group. The same two categories block
        /// banishment and trigger automatic assignment on acceptance.
        /// </summary>
        public bool IsPaidPeople(RefugeeData refugeeData)
        {
            if (refugeeData == null)
            {
                return false;
            }

            if (refugeeData.AbilityCategory == PeopleAbilityCategory.Workshop ||
                refugeeData.AbilityCategory == PeopleAbilityCategory.Quarantine)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds refugee data from an encoded ID alone, so the same ID always gives the same
        /// stats, abilities, look and name. It returns null when the ID does not decode.
        /// </summary>
        public RefugeeData GenerateRefugeeDataFromId(string id)
        {
            int level = 1;
            GradeEnum grade = GradeEnum.Junior;
            PeopleAbilityCategory category = PeopleAbilityCategory.None;
            int internalId = 0;
            int legendaryId = -1;
            // The decode fills level, grade, category and internal id, and may supply a legendary
            // index. legendaryId stays -1 when the ID does not give one.
            if (!RefugeeStringId.DecodeRefugeeData(id, ref level, ref grade, ref category, ref internalId, ref legendaryId))
            {
                return null;
            }

            RefugeeData baseStats = new RefugeeData();
            baseStats.DataName = id;
            baseStats.Level = level;
            baseStats.Grade = grade;
            baseStats.AbilityCategory = category;
            baseStats.InternalId = internalId;

            RefugeeStatDistribution refugeeStatDistribution =
                staticData.GetFirstDataComponent<RefugeeStatDistribution>(DataUtil.GetRefugeeDataListName());

            int statCount = refugeeStatDistribution.StatsDistribution.Count;
            for (int i = 0; i < statCount; i++)
            {
                RefugeeStatDistributionEntry entry = refugeeStatDistribution.StatsDistribution[i];
                if (entry.Level == baseStats.Level && entry.Grade == baseStats.Grade)
                {
                    // Health counts up from the minimum. For example, Min 100 and Max 110 give a
                    // range of 11; internal id 23 gives 23 % 11 = 1, so Health is 101.
                    float hpRange = entry.HPSpread.Max - entry.HPSpread.Min + 1;
                    baseStats.Health = entry.HPSpread.Min + baseStats.InternalId % (int)Math.Round(hpRange);
                    float damageRange = entry.DamageSpread.Max - entry.DamageSpread.Min + 1;
                    // Damage counts down from the maximum. For example, Min 15 and Max 20 give a
                    // range of 6; internal id 23 gives 23 % 6 = 5, so Damage is 15.
                    baseStats.Damage = entry.DamageSpread.Max - baseStats.InternalId % (int)Math.Round(damageRange);
                    baseStats.ReloadTime = entry.ReloadTime;
                    break;
                }
            }

            RefugeeAbilitiesByCategory abilitiesByCategory =
            staticData.GetFirstDataComponent<RefugeeAbilitiesByCategory>(DataUtil.GetRefugeeDataListName());
            baseStats.AbilityList = new List<RefugeeAbilityData>(2);
            baseStats.LegendaryAbilityList = new List<RefugeeLegendaryAbilityData>(1);
            int categoryCount = abilitiesByCategory.AbilitiesByCategory.Count;
            // Each ability of the matching category is added with value 0, to be filled from the
            // value distribution below. Only Hero grade gets one legendary ability.
            for (int i = 0; i < categoryCount; i++)
            {
                AbilitiesByCategoryEntry entry = abilitiesByCategory.AbilitiesByCategory[i];
                if (entry.Category == baseStats.AbilityCategory)
                {
                    for (int j = 0; j < entry.Abilities.Count; j++)
                    {
                        baseStats.AbilityList.Add(new RefugeeAbilityData(entry.Abilities[j], 0f));
                    }

                    if (baseStats.Grade == GradeEnum.Hero && entry.LegendaryAbilities.Count > 0)
                    {
                        if (legendaryId == -1)
                        {
                            // With no index from the ID, the internal id picks one. For example, 4
                            // legendary abilities and internal id 10 give index 2.
                            legendaryId = GetLegendaryAbilityIndex(baseStats.InternalId, entry.LegendaryAbilities.Count);
                        }
                        LegendaryAbilityEntry legendaryEntry = entry.LegendaryAbilities[legendaryId];
                        baseStats.LegendaryAbilityList.Add(new RefugeeLegendaryAbilityData(legendaryEntry.Ability, 0f, legendaryEntry.BuildingWhereActive));
                    }
                    break;
                }
            }

            RefugeeAbilityValuesDistribution refugeeAbilityValues =
                staticData.GetFirstDataComponent<RefugeeAbilityValuesDistribution>(DataUtil.GetRefugeeDataListName());
            int valueCount = refugeeAbilityValues.AbilityValues.Count;
            for (int i = 0; i < valueCount; i++)
            {
                RefugeeAbilityValuesDistributionEntry entry = refugeeAbilityValues.AbilityValues[i];
                if (entry.Level == baseStats.Level && entry.Grade == baseStats.Grade && entry.Category == baseStats.AbilityCategory)
                {
                    for (int j = 0; j < entry.Values.Count; j++)
                    {
                        // The j-th value range belongs to the j-th ability added above, so both
                        // lists must follow the same order.
                        baseStats.AbilityList[j].Value = CalculateAbilityValue(entry.Values[j], baseStats.InternalId, j);
                    }
                    break;
                }
            }

            if (baseStats.Grade == GradeEnum.Hero)
            {
                RefugeeLegendaryAbilityValuesDistribution refugeeLegendaryAbilityValues =
                    staticData.GetFirstDataComponent<RefugeeLegendaryAbilityValuesDistribution>(DataUtil.GetRefugeeDataListName());
                valueCount = refugeeLegendaryAbilityValues.LegendaryAbilityValues.Count;
                for (int i = 0; i < valueCount; i++)
                {
                    RefugeeLegendaryAbilityValuesDistributionEntry entry = refugeeLegendaryAbilityValues.LegendaryAbilityValues[i];
                    if (entry.Level == baseStats.Level && entry.Category == baseStats.AbilityCategory)
                    {
                        // The same legendaryId indexes the legendary value ranges, matching the
                        // ability picked above.
                        baseStats.LegendaryAbilityList[0].Value = CalculateLegendaryAbilityValue(entry.Values[legendaryId], baseStats.InternalId);
                        break;
                    }
                }
            }


            // Bit 0 of the internal id sets gender and bit 1 sets race; for example, internal id 6
            // gives MALE and race B. The internal id also serves as the portrait index source.
            baseStats.Gender = GetRefugeeGender(baseStats.InternalId);
            baseStats.Race = GetRefugeeRace(baseStats.InternalId);
            baseStats.BodyPartNumber = baseStats.InternalId;

            // The display name depends only on the ID and the gender.
            baseStats.RefugeeName = GetRefugeeName(baseStats.DataName, baseStats.Gender);
            return baseStats;
        }



        /// <summary>
        /// A static-list entry takes priority over generation. Both kinds are stored in the cache,
        /// which GetRefugeeData created before calling this.
        /// </summary>
        private RefugeeData RegisterNewRefugeeData(string id)
        {
            RefugeeDataListComponent refugeeDataList = staticData.GetFirstDataComponent<RefugeeDataListComponent>(DataUtil.GetRefugeeDataListName());
            RefugeeData refugeeData = refugeeDataList.RefugeeDataList.Find((item) => { return item.DataName == id; });
            if (refugeeData != null)
            {
                cachedRefugeeData.Add(id, refugeeData);
                return refugeeData;
            }

            refugeeData = GenerateRefugeeDataFromId(id);
            if (refugeeData != null)
            {
                cachedRefugeeData.Add(refugeeData.DataName, refugeeData);
            }

            return refugeeData;
        }

        /// <summary>
        /// Picks a name from the gender's list using an MD5 hash of the ID, so a given ID always
        /// gets the same name. Returns an empty string when the gender has no list.
        /// </summary>
        private string GetRefugeeName(string refugeeId, GenderEnum gender)
        {
            RefugeeNames refugeeNames = staticData.GetFirstDataComponent<RefugeeNames>(DataUtil.GetRefugeeNamesObjectName());
            int nameCount = refugeeNames.NamesByGender.Count;
            for (int i = 0; i < nameCount; i++)
            {
                RefugeeNamesEntry entry = refugeeNames.NamesByGender[i];
                if (entry.Gender == gender)
                {
                    return entry.Names[Math.Abs(MD5ToInt(refugeeId)) % entry.Names.Count];
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the static-list name when one exists. Otherwise it decodes the ID for its
        /// internal id and applies the same bit-0 gender rule as GetRefugeeGender. The decode
        /// result is not checked; a failed decode leaves internal id 0, which gives MALE.
        /// </summary>
        public string GetRefugeeName(string refugeeId)
        {
            RefugeeDataListComponent refugeeDataList = staticData.GetFirstDataComponent<RefugeeDataListComponent>(DataUtil.GetRefugeeDataListName());
            RefugeeData refugeeData = refugeeDataList.RefugeeDataList.Find((item) => { return item.DataName == refugeeId; });
            if (refugeeData != null)
                return refugeeData.RefugeeName;

            int level = 1;
            GradeEnum grade = GradeEnum.Junior;
            PeopleAbilityCategory category = PeopleAbilityCategory.None;
            int internalId = 0;
            int legendaryId = -1;
            RefugeeStringId.DecodeRefugeeData(refugeeId, ref level, ref grade, ref category, ref internalId, ref legendaryId);

            GenderEnum gender = (GenderEnum)((internalId & 1) == 0 ? (int)GenderEnum.MALE : (int)GenderEnum.FEMALE);

            return GetRefugeeName(refugeeId, gender);
        }

        /// <summary>
        /// True when the refugee is on the home site or in any station's living or dead list.
        /// </summary>
        public bool HasRefugee(UserDataModel userData, string refugeeId, bool includeQS = true)
        {
            bool exist = false;
            if (userData.Refugees.Contains(refugeeId))
            {
                exist = true;
            }
            else
            {
                for (int i = 0; i < userData.RefugeeArrivals.Count; i++)
                {
                    if (userData.RefugeeArrivals[i].CurrentInhabitants.Contains(refugeeId) ||
                        userData.RefugeeArrivals[i].DeadInhabitants.Contains(refugeeId))
                    {
                        exist = true;
                        break;
                    }
                }
            }

            return exist;
        }

        /// <summary>
        /// Even internal ids are MALE and odd ones FEMALE.
        /// </summary>
        public static GenderEnum GetRefugeeGender(int internalId)
        {
            return (GenderEnum)((internalId & 1) == 0 ? (int)GenderEnum.MALE : (int)GenderEnum.FEMALE);
        }

        /// <summary>
        /// Bit 1 clear gives race A and set gives race B; for example, 2 and 3 give B, while 0 and
        /// 1 give A.
        /// </summary>
        static CharacterRace GetRefugeeRace(int internalId)
        {
            return (CharacterRace)((internalId & 2) == 0 ? (int)CharacterRace.A : (int)CharacterRace.B);
        }

        /// <summary>
        /// Places the value on a grid of steps from min to max, chosen by internal id. Ability 1
        /// mirrors ability 0, so a high first value comes with a low second one. For example, with
        /// min 0, max 10 and increment 2, spectrum is 6 and halfSpectrum 3; internal id 1 gives
        /// step (1+6-3)%6 = 4, or 8, for ability 0, and step 6-4-1 = 1, or 2, for ability 1.
        /// </summary>
        public static float CalculateAbilityValue(ValueRange valueRange, int internalId, int abilityIdx)
        {
            float value = 0f;

            float min = valueRange.Min;
            float max = valueRange.Max;
            // Capping the increment at the range keeps the spectrum at 2 steps or more when a
            // range is smaller than one increment.
            float increment = Math.Min(valueRange.Increment, max - min);

            // A zero range or zero increment has only one possible value, and this return also
            // avoids dividing by zero.
            if (Math.Abs(max - min) < float.Epsilon || Math.Abs(increment) < float.Epsilon)
            {
                return valueRange.Min;
            }

            float checkNumber = (max - min) / increment;
            int spectrum = (int)Math.Round(checkNumber) + 1;
            int halfSpectrum = (spectrum + 1) / 2;

            if (abilityIdx == 0)
            {
                value = min + increment * ((internalId + spectrum - halfSpectrum) % spectrum);
            }
            else
            {
                value = min + increment * (spectrum - (internalId + spectrum - halfSpectrum) % spectrum - 1);
            }
            return value;
        }

        /// <summary>
        /// Picks a legendary ability slot by internal id modulo the number of slots.
        /// </summary>
        static int GetLegendaryAbilityIndex(int internalId, int legendaryAbilityCount)
        {
            return internalId % legendaryAbilityCount;
        }

        /// <summary>
        /// Same grid as CalculateAbilityValue without the mirroring offset. For example, min 0, max
        /// 10, increment 2 and internal id 7 give step 7 % 6 = 1, so the value is 2.
        /// </summary>
        public static float CalculateLegendaryAbilityValue(ValueRange valueRange, int internalId)
        {
            float value = 0f;

            float min = valueRange.Min;
            float max = valueRange.Max;
            float increment = Math.Min(valueRange.Increment, max - min);

            if (Math.Abs(max - min) < float.Epsilon || Math.Abs(increment) < float.Epsilon)
            {
                return valueRange.Min;
            }

            float checkNumber = (max - min) / increment;
            int spectrum = (int)Math.Round(checkNumber) + 1;

            value = min + increment * (internalId % spectrum);

            return value;
        }

        /// <summary>
        /// Hashes the ASCII bytes of the input with MD5 and reads the first four hash bytes as an
        /// int, in the platform's byte order. The result can be negative.
        /// </summary>
        public static int MD5ToInt(string input)
        {
            MD5 md5Hasher = MD5.Create();
            byte[] data =
                md5Hasher.ComputeHash(Encoding.ASCII.GetBytes(input));

            return BitConverter.ToInt32(data, 0);
        }

        /// <summary>
        /// After an accept, each accepted Quarantine or Workshop refugee is assigned to a building.
        /// Other categories are left unassigned.
        /// </summary>
        void OnRefugeesAccepted(List<string> refugees)
        {
            if (refugees != null)
            {
                UserDataModel userData = userDataManager.GetLocalUserData();
                for (int i = 0, count = refugees.Count; i < count; ++i)
                {
                    RefugeeData refugeeData = GetRefugeeData(refugees[i]);
                    if (refugeeData.AbilityCategory == PeopleAbilityCategory.Quarantine || 
                        refugeeData.AbilityCategory == PeopleAbilityCategory.Workshop)
                    {
						assignmentManager.AssignToAnyBuilding(userData, refugeeData.DataName);
                    }
                }
            }
        }
    }
}
