/*
 * Schedules and cancels local notifications on both iOS and Android in response to game events:
 * timers starting or ending, shield updates, quarantine station refugee changes, survivor bonus
 * completion, language changes, and the app pausing or resuming. Each notification has a string
 * key built from FormatKey, and that key is hashed into the integer id that both platforms
 * receive. Scheduling always cancels that id first, so a new notification replaces any pending one
 * with the same key. Initialize must run first because it subscribes every handler. Sends and
 * cancels are both dropped until play has started and while the tutorial is active.
 */
using System;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Tutorial;

namespace Obbenor.Game.Util
{
    /**
	 * LocalNotificationManager
	 */
    public class LocalNotificationManager : UnitySingleton
    {
        private static LocalNotificationManager instance;
        /// <summary>
        /// The context is resolved again on every access, as are the services below.
        /// </summary>
        private static Context context { get { return UnityContext.Instance; } }

        private TimerManager timerManager { get { return context.GetInstance<TimerManager>(); } }
        private UserDataManager userDataManager { get { return context.GetInstance<UserDataManager>(); } }
        private UserRefugeeManager userRefugeeManager { get { return context.GetInstance<UserRefugeeManager>(); } }
        private TutorialManager tutorialManager { get { return context.GetInstance<TutorialManager>(); } }
        private LocalizationManager localizationManager { get { return context.GetInstance<LocalizationManager>(); } }

        /// <summary>
        /// Every send and cancel goes to both platform wrappers.
        /// </summary>
        private IOSNotification iosNotification = new IOSNotification();
        private AndroidNotification androidNotification = new AndroidNotification();

        /// <summary>
        /// The slot name or building/truck id goes into {0}; for example, StoredTypeShield gives
        /// "NotifKey_Shield".
        /// </summary>
        private const string FormatKey = "NotifKey_{0}";

        /// <summary>
        /// Localization keys, resolved through localizationManager.GetString when a notification is
        /// built.
        /// </summary>
        private const string NotificationTitleCombat = "notification_title_combat";
        private const string NotificationTitleMaintenance = "notification_title_maintenance";

        private const string NotificationMessageShield = "notification_shield_almost_over";
        private const string NotificationMesssageReadyForCombat = "notification_troops_ready";
        private const string NotificationMessageZLabUpgrade = "notification_zlab_upgrade";
        private const string NotificationMessageArmoryUpgrade = "notification_armory_upgrade";
        private const string NotificationMessageBuildingComplete = "notification_building_complete";
        private const string NotificationMessageBuildingUpgrade = "notification_building_upgraded";
        private const string NotificationMessageMissionComplete = "notification_certain_mission_complete";
        private const string NotificationMessageQuarantineStationFull = "notification_qs_full";
        private const string NotificationMessageSurvivorBonusReady = "notification_survivor_bonus_ready";

        /// <summary>
        /// Slot names used in place of an id, so all events of one kind share one notification and
        /// only the latest stays pending.
        /// </summary>
        private const string StoredTypeZUpgrade = "ZUpgrade";
        private const string StoredTypeCargoTruck = "Truck";
        private const string StoredTypeWarTruckAbility = "Ability";
        private const string StoredTypeMission = "Mission";
        private const string StoredTypeShield = "Shield";
        private const string StoredTypeQuarantineStation = "QuarantineStation";
        private const string StoredTypeSurvivorBonus = "SurvivorBonus";

        private const string StoredTypeInactive1Day = "inactive_1day";
        private const string NotificationZombiesAreReady = "notification_zombies_are_ready";

        private const string StoredTypeInactive5Days = "inactive_5days";
        private const string NotificationWorkersAreReady = "notification_workers_are_ready";

        private const string StoredTypeInactive10Days = "inactive_10days";
        private const string NotificationZombiesAreComing = "notification_zombies_are_coming";

        /// <summary>
        /// 86400 seconds.
        /// </summary>
        private const int Inactive1DayTimeInterval = 24 * 60 * 60; // One day in seconds
        /// <summary>
        /// 432000 seconds.
        /// </summary>
        private const int Inactive5DaysTimeInterval = 5 * 24 * 60 * 60; // 5 days in seconds
        /// <summary>
        /// 864000 seconds (10 days).
        /// </summary>
        private const int Inactive10DaysTimeInterval = 10 * 24 * 60 * 60;
        /// <summary>
        /// Added to the quarantine station delay.
        /// </summary>
        private const int ExtraSeconds = 60;

        /// <summary>
        /// 600 seconds; the shield reminder fires this long before expiry.
        /// </summary>
        private const int RemindShieldTimeLeft = 10 * 60; // remind user to increase some time shield before it expires

        /// <summary>
        /// Sentinel that GetTime returns for timers that are already over or about to end.
        /// </summary>
        private const int IgnoreTimerEventCode = -1;
        private const int IgnoreTimerEventThresholdSec = 5;
        private const int TimerEventNotificationDelaySec = 30;

        public void Initialize()
        {
            // Completed, canceled and instant-completed timers all route to the single-argument
            // cancel, which only cancels.
            timerManager.OnTimerStarted += NewTimerNotification;
            timerManager.OnTimerCompleted += CancelTimerNotification;
            timerManager.OnTimerCanceled += CancelTimerNotification;
            timerManager.OnTimerInstantCompleted += CancelTimerNotification;
            userDataManager.OnShieldUpdated += ShieldNotification;
            userRefugeeManager.OnRefugeesChanged += QuarantineStationNotification;
            userDataManager.OnSurvivorBonusCompleted += SurvivorBonusNotification;
            localizationManager.OnLanguageUpdated += RefreshNotification;

            iosNotification.Initialize();

            // Clearing waits for bootstrap because it needs the tutorial state.
            context.GetInstance<BootstrapManager>().OnBootstrapComplete += ClearAllNotificationsOnFirstRun;
        }

        public void SendNotification(int id, string title, string message, int delaySeconds)
        {
            // Both conditions must hold; otherwise the request is dropped, not queued.
            if (GlobalManager.IsPlayStarted && !tutorialManager.IsTutorialActive())
            {
                iosNotification.SendNotification(id, title, message, delaySeconds);
                androidNotification.SendNotification(id, title, message, delaySeconds);
            }
        }

        public void CancelNotification(int id)
        {
            // If the context has no TutorialManager, the cancel is skipped instead of failing on
            // the call below.
            if (tutorialManager == null)
            {
                return;
            }

            // Cancels share the send gate, so a cancel made during the tutorial does not reach the
            // platforms.
            if (GlobalManager.IsPlayStarted && !tutorialManager.IsTutorialActive())
            {
                iosNotification.CancelNotification(id);
                androidNotification.CancelNotification(id);
            }
        }

        /// <summary>
        /// Unity passes true when the app goes to the background: inactivity reminders are
        /// scheduled then and cancelled on return.
        /// </summary>
        private void OnApplicationPause(bool status)
        {
            if (status)
            {
                LaunchInactivityNotifications();
            }
            else
            {
                CancelInactivityNotifications();
            }
        }

        /// <summary>
        /// Clears all notifications on first run.
        /// This is to prevent users seeing old notifications where tutorial has been wiped after re-install.
        /// </summary>
        private void ClearAllNotificationsOnFirstRun()
        {
            // Only runs before the tutorial is completed, and cancels everything directly on both
            // platforms, bypassing the gate in CancelNotification.
            if (!tutorialManager.HasTutorialBeenCompleted())
            {
                iosNotification.CancelAllNotification();
                androidNotification.CancelAllNotifications();
            }
        }

        private int FetchId(string storedId)
        {
            // The same key always gives the same id, which lets a later cancel match an earlier
            // send.
            return storedId.GetHashCode();
        }

        private int GetTime(TimerEvent timerEvent)
        {
            // Whole seconds until expiry, with the fraction truncated; the value is negative for
            // expired timers.
            int time = (int) (timerEvent.ExpirationTime - GlobalManager.Instance.GetTime()).TotalSeconds;

            // For example, 3 seconds left, or a timer already past, gives -1.
            if (time <= IgnoreTimerEventThresholdSec)
            {
                return IgnoreTimerEventCode;
            }

            // For example, 120 seconds left gives a delay of 150.
            return time + TimerEventNotificationDelaySec;
        }

        private void SendNotificationAndStoreId(string storedId, string title, string message, int time)
        {
            // Hashes the key exactly as FetchId does, so ids from sends and cancels agree.
            SendNotification(storedId.GetHashCode(), title, message, time);
        }

        /// <summary>
        /// Triggered by new timer events
        /// </summary>
        /// <seealso cref="TimerManager.OnTimerStarted"/>
        private void NewTimerNotification(TimerEvent timerEvent)
        {
            // Per-building/truck key, kept for BuildingUpgrade and CargoTruckUpgrade; the other
            // cases overwrite it with a shared slot key.
            var storedId = string.Format(FormatKey, timerEvent.BuildingOrTruckId);
            
            string notificationTitle = string.Empty;
            string notificationMessage = string.Empty;
            int level;
            string name;
            // The delay is computed before the switch, so a nearly finished timer of any type
            // schedules nothing.
            int time = GetTime(timerEvent);

            if (time == IgnoreTimerEventCode)
            {
                return;
            }

            switch (timerEvent.Type)
            {
                case TimerEvent.EventType.AbilityUpgrade:
                    name = DataUtil.GetDisplayName(timerEvent.TargetOfEvent);
                    level = DataUtil.GetLevel(timerEvent.TargetOfEvent);

                    storedId = string.Format(FormatKey, StoredTypeWarTruckAbility);
                    notificationTitle = localizationManager.GetString(NotificationTitleMaintenance);
                    notificationMessage = string.Format(localizationManager.GetString(NotificationMessageArmoryUpgrade), name, level);
                    break;

                case TimerEvent.EventType.BuildingUpgrade:
                case TimerEvent.EventType.CargoTruckUpgrade:
                    name = DataUtil.GetDisplayName(timerEvent.TargetOfEvent);
                    level = DataUtil.GetLevel(timerEvent.TargetOfEvent);

                    notificationTitle = localizationManager.GetString(NotificationTitleMaintenance);

                    // Level 1 uses the completion text with only the name; higher levels use the
                    // upgrade text with name and level.
                    if (level == 1)
                    {
                        notificationMessage = string.Format(localizationManager.GetString(NotificationMessageBuildingComplete), name);
                    }
                    else
                    {
                        notificationMessage = string.Format(localizationManager.GetString(NotificationMessageBuildingUpgrade), name, level);
                    }
                    break;

                case TimerEvent.EventType.ZombieUpgrade:
                    level = DataUtil.GetLevel(timerEvent.TargetOfEvent);
                    name = DataUtil.GetDisplayName(timerEvent.TargetOfEvent);

                    storedId = string.Format(FormatKey, StoredTypeZUpgrade);
                    notificationTitle = localizationManager.GetString(NotificationTitleMaintenance);
                    notificationMessage = string.Format(localizationManager.GetString(NotificationMessageZLabUpgrade), name, level);
                    break;

                case TimerEvent.EventType.Mission:
                    name = DataUtil.GetMissionName(timerEvent.TargetOfEvent);

                    storedId = string.Format(FormatKey, StoredTypeMission);

                    notificationTitle = localizationManager.GetString(NotificationTitleMaintenance);
                    notificationMessage = string.Format(localizationManager.GetString(NotificationMessageMissionComplete), name);
                    break;

                case TimerEvent.EventType.CargoTruckReinforce:
                    // This cancels the truck slot and may schedule it for the other trucks, but
                    // the cancel-and-send at the end replaces that with the result computed below.
                    CancelTimerNotification(timerEvent, true);

                    // Picks the latest reinforce expiry among all trucks, including this event.
                    // With this truck at 100 s and another at 300 s, the delay becomes 330.
                    var newExpirationTimerEvent = GetHighestCargoTruckExpirationTimerEvent(timerEvent);

                    // If no timer is found, the delay from the triggering event is kept.
                    if (newExpirationTimerEvent != null)
                    {
                        timerEvent = newExpirationTimerEvent;
                        time = GetTime(timerEvent);
                    }

                    storedId = string.Format(FormatKey, StoredTypeCargoTruck);
                    notificationTitle = localizationManager.GetString(NotificationTitleCombat);
                    notificationMessage = localizationManager.GetString(NotificationMesssageReadyForCombat);
                    break;

                // Other event types get no notification.
                default:
                    return;
            }

            var id = FetchId(storedId);

            // Cancelling before sending replaces any pending notification in the same slot.
            CancelNotification(id);
            SendNotificationAndStoreId(storedId, notificationTitle, notificationMessage, time);
        }

        /// <summary>
        /// Triggered by timer events that occur at building buildings, cargo trucks and war trucks
        /// </summary>
        /// <seealso cref="TimerManager.OnTimerCanceled"/>
        /// <seealso cref="TimerManager.OnTimerCompleted"/>
        /// <seealso cref="TimerManager.OnTimerInstantCompleted"/>
        private void CancelTimerNotification(TimerEvent timerEvent)
        {
            // Plain timer endings only cancel; nothing is rescheduled.
            CancelTimerNotification(timerEvent, false);
        }

        /// <summary>
        /// Overload method incase of user calling CancelCargoTruckReinforceCommand [manually cancel]
        /// </summary>
        /// <param name="timerEvent"></param>
        /// <param name="manualCancel"></param>
        private void CancelTimerNotification(TimerEvent timerEvent, bool manualCancel)
        {
            // Keys must match those built in NewTimerNotification, or the cancel misses the
            // pending notification.
            var storedId = GetStoreId(timerEvent);

            if (storedId == null)
            {
                return;
            }

            var id = FetchId(storedId);

            CancelNotification(id);

            // After a manual reinforce cancel, the truck slot is rescheduled for the latest
            // remaining truck timer; if none remain, it stays cancelled.
            if (manualCancel && timerEvent.Type == TimerEvent.EventType.CargoTruckReinforce)
            {
                timerEvent = GetHighestCargoTruckExpirationTimerEvent(timerEvent, true);

                if (timerEvent != null)
                {
                    var title = localizationManager.GetString(NotificationTitleCombat);
                    var message = localizationManager.GetString(NotificationMesssageReadyForCombat);
                    var time = GetTime(timerEvent);

                    SendNotificationAndStoreId(storedId, title, message, time);
                }
            }
        }

        /// <summary>
        /// Triggered by new shield notifications
        /// </summary>
        /// <seealso cref="UserDataManager.OnShieldUpdated"/>
        private void ShieldNotification()
        {
            var storedId = string.Format(FormatKey, StoredTypeShield);
            var notificationTitle = localizationManager.GetString(NotificationTitleMaintenance);
            var notificationMessage = localizationManager.GetString(NotificationMessageShield);
            // Remaining shield time decides whether a reminder is scheduled at all.
            var expirationDate = userDataManager.GetShieldExpirationDate(userDataManager.GetLocalUserData());
            var time = (int) (expirationDate - GlobalManager.Instance.GetTime()).TotalSeconds;
            var id = FetchId(storedId);
            
            // Cancelled before the check, so an expired or removed shield also clears the old
            // reminder.
            CancelNotification(id);

            if (time > 0) 
            {
                // For example, a shield with 3600 seconds left gives a reminder after 3000
                // seconds.
                SendNotificationAndStoreId(storedId, notificationTitle, notificationMessage, time - RemindShieldTimeLeft);
            }
        }

        /// <summary>
        /// Triggered by new quarantine station notifications
        /// </summary>
        /// <seealso cref="UserRefugeeManager.OnRefugeesChanged"/>
        private void QuarantineStationNotification(UserDataModel userData)
        {
            var storedId = string.Format(FormatKey, StoredTypeQuarantineStation);
            // Find returns null without a quarantine station, and then there is nothing to
            // schedule.
            var building = userData.Buildings.Find(i => i.HasTag(StructureTag.QuarantineStation));
            if (building == null)
            {
                return;
            }
            var arrivalData = userRefugeeManager.GetRefugeeArrivalData(userData, building.Id);
            var refugeesInStation = userRefugeeManager.GetRefugeeCountInStation(arrivalData);
            var totalCapacity = userRefugeeManager.GetStationCapacity(userDataManager.GetLocalUserData(), building.Id);

            // Spare slots left before the station fills.
            var spareCapacity = totalCapacity - refugeesInStation;

            // Don't need to send notification if statiion is full
            if (spareCapacity <= 0)
            {
                // This returns before any cancel, so a reminder already pending stays in place.
                return;
            }

            var notificationTitle = localizationManager.GetString(NotificationTitleMaintenance);
            var notificationMessage = localizationManager.GetString(NotificationMessageQuarantineStationFull);

            // calculate based on spare capacity of quarantine station to determine notification time
            var arrivalInterval = userRefugeeManager.GetArrivalIntervalForStation(userData, building.Id);

            // The interval is truncated to whole seconds before multiplying. For example, 300 s
            // per arrival and 4 free slots give 300 × 4 + 60 = 1260.
            var time = (int) arrivalInterval.TotalSeconds * spareCapacity + ExtraSeconds;

            var id = FetchId(storedId);

            CancelNotification(id);
            SendNotificationAndStoreId(storedId, notificationTitle, notificationMessage, time);
        }

        /// <summary>
        /// Triggered by new survivor bonus notifications
        /// </summary>
        /// <seealso cref="UserDataManager.OnSurvivorBonusCompleted"/>
        private void SurvivorBonusNotification (UserDataModel userData) {

            // Returns without cancelling, so any earlier bonus reminder remains pending.
            if (userDataManager.IsSurvivorActivated(userData))
            {
                return;
            }

            var storedId = string.Format(FormatKey, StoredTypeSurvivorBonus);
            var notificationTitle = localizationManager.GetString(NotificationTitleMaintenance);
            var notificationMessage = localizationManager.GetString(NotificationMessageSurvivorBonusReady);
            var expirationDate = userData.SurvivorBonusData.NextActivatedTime;
            // Unlike timer events, there is no threshold here; the raw seconds until
            // NextActivatedTime are used.
            var time = (int)(expirationDate - GlobalManager.Instance.GetTime()).TotalSeconds;
            var id = FetchId(storedId);

            CancelNotification(id);

            SendNotificationAndStoreId(storedId, notificationTitle, notificationMessage, time);
        }

        /// <summary>
        /// Gets highest cargo truck expiration timer event.
        /// Workaround used to retrieve highest cargo truck expiration time timer event as soon as OnTimerStart OR OnTimerComplete OR OnTimerCancel is triggered
        /// </summary>
        /// <returns>The highest cargo truck expiration timer event.</returns>
        /// <param name="checkTimerEvent">Check timer event.</param>
        /// <param name="ignore">If set to <c>true</c> ignore.</param>
        private TimerEvent GetHighestCargoTruckExpirationTimerEvent(TimerEvent checkTimerEvent, bool ignore = false)
        {
            var userData = userDataManager.GetLocalUserData();
            var cargoTrucks = userData.CargoTrucks;
            // Without ignore, the checked event is the starting candidate, so the result is never
            // null; with ignore, null means no other truck has a reinforce timer.
            var timerEvent = ignore ? null : checkTimerEvent;

            //  ignore = true (in case of cancel reinforce command, we want to ignore the current timer event for calculation)
            //  ignore = false (in case of normal flow, most probably we are expecting to call new reinforce command)
            for (var i = 0; i < cargoTrucks.Count; i++)
            {
                var item = timerManager.GetCargoTruckReinforceTimer(userDataManager.GetLocalUserData(), cargoTrucks[i].Id);

                if (item == null)
                {
                    continue;
                }

                // Events are matched by expiry time, so any truck whose timer ends at exactly the
                // same moment is skipped too.
                if (ignore && checkTimerEvent.ExpirationTime == item.ExpirationTime)
                {
                    continue;
                }

                if (timerEvent == null)
                {
                    timerEvent = item;
                }
                else if (item.ExpirationTime > timerEvent.ExpirationTime)
                {
                    timerEvent = item;
                }
            }

            return timerEvent;
        }

        /// <summary>
        /// Returns null for event types that never get a notification, and callers then skip the
        /// cancel.
        /// </summary>
        private string GetStoreId(TimerEvent timerEvent)
        {
            string notificationId;
            switch (timerEvent.Type)
            {
                case TimerEvent.EventType.AbilityUpgrade:
                    notificationId = string.Format(FormatKey, StoredTypeWarTruckAbility);
                    break;

                case TimerEvent.EventType.BuildingUpgrade:
                case TimerEvent.EventType.CargoTruckUpgrade:
                    notificationId = string.Format(FormatKey, timerEvent.BuildingOrTruckId);
                    break;

                case TimerEvent.EventType.CargoTruckReinforce:
                    notificationId = string.Format(FormatKey, StoredTypeCargoTruck);
                    break;

                case TimerEvent.EventType.ZombieUpgrade:
                    notificationId = string.Format(FormatKey, StoredTypeZUpgrade);
                    break;

                case TimerEvent.EventType.Mission:
                    notificationId = string.Format(FormatKey, StoredTypeMission);
                    break;

                default:
                    return null;
            }

            return notificationId;
        }

        private void LaunchInactivityNotifications()
        {
            var userModel = userDataManager.GetLocalUserData();
            // With no local user data, no reminders are scheduled.
            if (userModel == null)
            {
                return;
            }

            var hasZombieCargoTrucksToReinforce = false;
            var maxZombieCrucksReinforceTime = 0;
            for (int i = 0; i < userModel.TimerEvents.Count; i++)
            {
                var timerEvent = userModel.TimerEvents[i];
                // The flag is set even when the timer is too close to finishing to count toward
                // the maximum.
                if (timerEvent.Type == TimerEvent.EventType.CargoTruckReinforce)
                {
                    hasZombieCargoTrucksToReinforce = true;
                    var time = GetTime(timerEvent);
                    if (time == IgnoreTimerEventCode)
                    {
                        continue;
                    }

                    // The maximum holds GetTime values, so it already includes the 30-second
                    // padding.
                    if (maxZombieCrucksReinforceTime < time)
                    {
                        maxZombieCrucksReinforceTime = time;
                    }
                }
            }

            // With no reinforce timers running, a truck that carries passengers of a set type also
            // qualifies.
            if (!hasZombieCargoTrucksToReinforce)
            {
                for (int i = 0; i < userModel.CargoTrucks.Count; i++)
                {
                    if (userModel.CargoTrucks[i].PassengerCount > 0 && !string.IsNullOrEmpty(userModel.CargoTrucks[i].PassengerType))
                    {
                        hasZombieCargoTrucksToReinforce = true;
                    }
                }
            }

            if (hasZombieCargoTrucksToReinforce)
            {
                var storedId = string.Format(FormatKey, StoredTypeInactive1Day);
                var title = localizationManager.GetString(NotificationTitleMaintenance);
                var message = localizationManager.GetString(NotificationZombiesAreReady);
                // For example, a longest reinforce delay of 600 gives 86400 + 600 = 87000 seconds.
                int time = Inactive1DayTimeInterval + maxZombieCrucksReinforceTime;
               
                var id = FetchId(storedId);
                CancelNotification(id);
                SendNotificationAndStoreId(storedId, title, message, time);
            }

            var maxUpgradeTime = 0;
            for (int i = 0; i < userModel.TimerEvents.Count; i++)
            {
                var timerEvent = userModel.TimerEvents[i];
                // Only building and cargo truck upgrades count toward the 5-day delay.
                if ((timerEvent.Type == TimerEvent.EventType.BuildingUpgrade || timerEvent.Type == TimerEvent.EventType.CargoTruckUpgrade)
                   )
                {
                    var time = GetTime(timerEvent);
                    if (time == IgnoreTimerEventCode)
                    {
                        continue;
                    }

                    if (maxUpgradeTime < time)
                    {
                        maxUpgradeTime = time;
                    }
                }
            }

            {
                // The 5-day reminder is always scheduled, pushed back by the longest upgrade; with
                // no upgrades it fires at 432000 seconds.
                var storedId = string.Format(FormatKey, StoredTypeInactive5Days);
                var title = localizationManager.GetString(NotificationTitleMaintenance);
                var message = localizationManager.GetString(NotificationWorkersAreReady);
                int time = Inactive5DaysTimeInterval + maxUpgradeTime;
               
                var id = FetchId(storedId);
                CancelNotification(id);
                SendNotificationAndStoreId(storedId, title, message, time);
            }

            {
                var storedId = string.Format(FormatKey, StoredTypeInactive10Days);
                var title = localizationManager.GetString(NotificationTitleMaintenance);
                var message = localizationManager.GetString(NotificationZombiesAreComing);
                // Fixed delay, independent of any timers.
                int time = Inactive10DaysTimeInterval;

                var id = FetchId(storedId);
                CancelNotification(id);
                SendNotificationAndStoreId(storedId, title, message, time);
            }
        }

        private void CancelInactivityNotifications()
        {
            // Uses the same three keys as LaunchInactivityNotifications, so each id matches.
            var timerEventsStoreId = string.Format(FormatKey, StoredTypeInactive1Day);
            var timerEventsId = FetchId(timerEventsStoreId);
            CancelNotification(timerEventsId);

            {
                var storedId = string.Format(FormatKey, StoredTypeInactive5Days);
                var id = FetchId(storedId);
                CancelNotification(id);
            }

            {
                var storedId = string.Format(FormatKey, StoredTypeInactive10Days);
                var id = FetchId(storedId);
                CancelNotification(id);
            }
        }

        private void RefreshNotification()
        {
            // Runs only after the tutorial is completed, then rebuilds every notification so the
            // texts come from the new language.
            if (tutorialManager.HasTutorialBeenCompleted())
            {
                iosNotification.CancelAllNotification();
                androidNotification.CancelAllNotifications();

                var userData = userDataManager.GetLocalUserData();

                for (int i = 0; i < userData.TimerEvents.Count; i++)
                {
                    // Each reinforce event recomputes the shared truck slot, and the final state
                    // uses the latest expiry; unsupported types are ignored.
                    NewTimerNotification(userData.TimerEvents[i]);
                }

                // Inactivity reminders are not rebuilt here; they are scheduled on the next pause.
                ShieldNotification();
                QuarantineStationNotification(userData);
                SurvivorBonusNotification(userData);
            }
        }
    }
}
