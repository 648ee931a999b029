/*
 * Turns game events into localized in-game notices. The constructor subscribes to timer start and
 * completion events and to the survivor-bonus event of services resolved through the Unity
 * context. Each handler picks a localization key, formats it and passes it to the
 * GameNotificationManager given at construction. Shield warnings come instead from polling: Update
 * compares the user's shield expiry with the game clock on each call and reports only changes of
 * band, so it must be called repeatedly and keeps the last seen band between calls.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.Unity;
using System;
using UnityEngine;
using Obbenor.Game.IOC;
using Obbenor.Game.UI;

namespace Obbenor.Game.Util
{
    public class BackendNotificationHandler
    {
        /// <summary>
        /// Shield bands used by Update; only the Plenty to Low and Low to None changes produce a
        /// message.
        /// </summary>
        private enum ShieldState
        {
            Plenty,
            Low,
            None
        }
        /// <summary>
        /// A shield with less than this many minutes left, but not yet expired, counts as Low.
        /// </summary>
        private const int ShieldLowMinutes = 10;

        private const string ShieldGoneMessage = "notification_shield_expired";
        private const string ShieldLowMessage = "notification_shield_low";
        private const string NewRefugeeFormat = "notification_refugee_arrives";
        private const string ResearchCompleteFormat = "notification_research_complete";
        private const string ConstructionCompleteFormat = "notification_construction_complete";
        private const string ProtectionStartedFormat = "notification_protection_increased";
        private const string ProtectionEndedFormat = "notification_protection_decreased";
        private const string ReinforceCompleteFormat = "notification_reinforcing_complete";
        private const string UpgradingCompleteFormat = "notification_upgrade_complete";
        private const string MissionCompleteFormat = "notification_mission_complete";
        private const string SurvivorBonusReadyFormat = "notification_survivor_bonus_ready";

        /// <summary>
        /// Starts at None, so a handler created while the shield is already low or expired shows
        /// nothing until a later change of band.
        /// </summary>
        private ShieldState shieldState = ShieldState.None;
        private GameNotificationManager gameNotificationManager;
        /// <summary>
        /// Time of the last reinforce-complete notice; the constructor sets it to DateTime.MinValue
        /// so the first notice always passes the spacing check.
        /// </summary>
        private DateTime lastReinforceMessageTime;
        private const int MinSecondsBetweenReinforceCompleteMessages = 10;

        #region Contexts

        /// <summary>
        /// Every service property below resolves from this context on each access rather than
        /// caching, so it reflects whatever instance is registered at call time.
        /// </summary>
        private static Context context
        {
            get { return UnityContext.Instance; }
        }

        private TimerManager timerManager
        {
            get { return context.GetInstance<TimerManager>(); }
        }

        /// <summary>
        /// Looked up anew on each access and may be null, which Update checks before reading the
        /// shield.
        /// </summary>
        private UserDataModel userData
        {
            get { return context.GetInstance<UserDataManager>().GetLocalUserData(); }
        }

        private UserDataManager userDataManager
        {
            get { return context.GetInstance<UserDataManager>(); }
        }

        private IStaticDataModel staticData
        {
            get { return context.GetInstance<IStaticDataModel>(); }
        }

        private PurchaseManager purchaseManager
        {
            get { return context.GetInstance<PurchaseManager>(); }
        }

        private LockManager lockManager
        {
            get { return context.GetInstance<LockManager>(); }
        }

        private LocalizationManager localizationManager
        {
            get { return context.GetInstance<LocalizationManager>(); }
        }

        private UserSiteManager userSiteManager
        {
            get { return context.GetInstance<UserSiteManager>(); }
        }



        #endregion Contexts

        /// <summary>
        /// TimerManager and UserDataManager must already be registered in the context, since their
        /// events are subscribed to here.
        /// </summary>
        public BackendNotificationHandler(GameNotificationManager gameNotificationManager)
        {
            this.gameNotificationManager = gameNotificationManager;
            timerManager.OnTimerCompleted += OnTimerCompleted;
            timerManager.OnTimerStarted += OnTimerStarted;
            userDataManager.OnSurvivorBonusReady += OnSurvivorBonusReady;
            lastReinforceMessageTime = DateTime.MinValue;
        }

        public void Update()
        {
            if (userData == null)
            {
                return;
            }

            ShieldState newState;

            // Example: an expiry 15 minutes ahead gives Plenty; a later call with 9 minutes left
            // gives Low, being under 10 minutes; once the expiry is before the game time, None.
            if (userData.Shield.ExpirationTime < GlobalManager.Instance.GetTime())
                newState = ShieldState.None;
            else if (userData.Shield.ExpirationTime - GlobalManager.Instance.GetTime() < TimeSpan.FromMinutes(ShieldLowMinutes))
                newState = ShieldState.Low;
            else
                newState = ShieldState.Plenty;

            // If the band jumps from Plenty straight to None between two calls, neither branch
            // matches and no message is shown.
            if (shieldState == ShieldState.Plenty && newState == ShieldState.Low)
            {
                gameNotificationManager.ShowMessage(localizationManager.GetString(ShieldLowMessage), GameNotificationManager.InGameMessageType.Notice, 1);
            }
            else if (shieldState == ShieldState.Low && newState == ShieldState.None)
            {
                // The expiry notice uses the overload that also takes the home scene name and a
                // flag, unlike the low-shield notice.
                gameNotificationManager.ShowMessage(localizationManager.GetString(ShieldGoneMessage), GameNotificationManager.InGameMessageType.Notice, Scene.Home.ToString(), true, 1);
            }

            // Stored after the comparison so each change of band is reported only once.
            shieldState = newState;
        }

        private void OnTimerCompleted(TimerEvent timer)
        {

            // Looked up only when the timer has a target; otherwise null is passed on to
            // GetEntireDisplayName.
            DisplayNameData displayNameData = timer.TargetOfEvent != null
                ? staticData.GetFirstDataComponent<DisplayNameData>(timer.TargetOfEvent)
                : null;
            switch (timer.Type)
            {
                case TimerEvent.EventType.AbilityUpgrade:
                    gameNotificationManager.ShowMessage(string.Format(localizationManager.GetString(ResearchCompleteFormat), DataUtil.GetEntireDisplayName(displayNameData)), GameNotificationManager.InGameMessageType.Notice, Scene.Home.ToString(), true, 2);
                    break;
                case TimerEvent.EventType.BuffEffect:
                    // Called with only the localized text, so no placeholders are filled.
                    gameNotificationManager.ShowMessage(string.Format(localizationManager.GetString(ProtectionEndedFormat)), GameNotificationManager.InGameMessageType.Notice, Scene.Home.ToString(), true, 3);
                    break;
                case TimerEvent.EventType.BuildingUpgrade:
                case TimerEvent.EventType.CargoTruckUpgrade:
                    // An entity at level 1 when its timer completes gets the construction text;
                    // any other level gets the upgrade text.
                    if (lockManager.GetEntityLevel(timer.TargetOfEvent) == 1)
                    {
                        gameNotificationManager.ShowMessage(string.Format(localizationManager.GetString(ConstructionCompleteFormat), DataUtil.GetEntireDisplayName(displayNameData)), GameNotificationManager.InGameMessageType.Notice, Scene.Home.ToString(), true, 4);
                    }
                    else
                    {
                        gameNotificationManager.ShowMessage(string.Format(localizationManager.GetString(UpgradingCompleteFormat), DataUtil.GetEntireDisplayName(displayNameData)), GameNotificationManager.InGameMessageType.Notice, Scene.Home.ToString(), true, 4);
                    }
                    break;
                case TimerEvent.EventType.CargoTruckReinforce:
                    // Shown only once no reinforce timers are listed for the user and more than 10
                    // seconds have passed since the last such notice, so two completions 4 seconds
                    // apart give at most one message. The spacing uses DateTime.Now, not the game
                    // clock used for the shield.
                    if (timerManager.GetReinforceTimers(userData).Count == 0 && DateTime.Now - lastReinforceMessageTime > TimeSpan.FromSeconds(MinSecondsBetweenReinforceCompleteMessages))
                    {
                        gameNotificationManager.ShowMessage(string.Format(localizationManager.GetString(ReinforceCompleteFormat)), GameNotificationManager.InGameMessageType.Notice, Scene.Home.ToString(), true, 5);
                        lastReinforceMessageTime = DateTime.Now;
                    }
                    break;
                case TimerEvent.EventType.Mission:
                    gameNotificationManager.ShowMessage(localizationManager.GetString(MissionCompleteFormat), GameNotificationManager.InGameMessageType.Notice, Scene.Home.ToString(), true, 6);
                    break;
                case TimerEvent.EventType.ZombieUpgrade:
                    gameNotificationManager.ShowMessage(string.Format(localizationManager.GetString(ResearchCompleteFormat), DataUtil.GetEntireDisplayName(displayNameData)), GameNotificationManager.InGameMessageType.Notice, Scene.Home.ToString(), true, 7);
                    break;
                case TimerEvent.EventType.ObjectRemoval:
                    // The message fills {0} with the removed count and {1} with the maximum, e.g.
                    // 3 and 5.
                    int removalCount = userSiteManager.GetMaxRemovals();
                    int removedCount = userData.GetRemovedObstaclesCount();
                    gameNotificationManager.ShowMessage(string.Format(localizationManager.GetString(Constants.ObjectsRemovedNotificationFormat), removedCount, removalCount), GameNotificationManager.InGameMessageType.Notice, Scene.Home.ToString(), true, 8);
                    break;
            }
        }

        private void OnTimerStarted(TimerEvent timer)
        {
            // Only buff effects announce their start; every other timer type is ignored here.
            switch (timer.Type)
            {
                case TimerEvent.EventType.BuffEffect:
                    gameNotificationManager.ShowMessage(string.Format(localizationManager.GetString(ProtectionStartedFormat)), GameNotificationManager.InGameMessageType.Notice, 1);
                    break;
            }
        }

        /// <summary>
        /// Formats the refugee name into the arrival text.
        /// </summary>
        private void ShowNewRefugee(string refugeeName)
        {
            gameNotificationManager.ShowMessage(string.Format(localizationManager.GetString(NewRefugeeFormat), refugeeName), GameNotificationManager.InGameMessageType.Notice, 1);
        }

        /// <summary>
        /// Raised by UserDataManager; shows the bonus-ready text without formatting.
        /// </summary>
        private void OnSurvivorBonusReady()
        {
            gameNotificationManager.ShowMessage(localizationManager.GetString(SurvivorBonusReadyFormat), GameNotificationManager.InGameMessageType.Notice, 1);
        }
    }
}
