/*
 * Runs a queue of popup checks when the home site is entered, showing at most one popup at a time
 * in a fixed order. Initialize fills the queue, but only after the tutorial is completed, and
 * starts the ShowPopup coroutine. That coroutine dequeues one check whenever nothing else holds
 * the screen. HQ upgrades that finish while the world map is open add another HQ check through
 * UpdateHQUpgradeRewardUI. That method restarts the coroutine if the queue had already been
 * drained.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Tutorial;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Obbenor.Game.UI
{
    public class HomeSiteEnteringPopupHandler : MonoBehaviour
    {
        static Context context
        {
            get
            {
                return MainContext.Instance;
            }
        }

        IStaticDataModel staticData
        {
            get
            {
                return context.GetInstance<IStaticDataModel>();
            }
        }

        UserDataManager userDataManager
        {
            get
            {
                return context.GetInstance<UserDataManager>();
            }
        }

        UserDataModel userData
        {
            get
            {
                return context.GetInstance<UserDataManager>().GetLocalUserData();
            }
        }

        GlobalManager globalManager
        {
            get
            {
                return GlobalManager.Instance;
            }
        }

        TimerManager timerManager
        {
            get
            {
                return context.GetInstance<TimerManager>();
            }
        }

        InputManager inputManager
        {
            get
            {
                return context.GetInstance<HomeSiteManager>().InputManager;
            }
        }

        WorldMapManager worldMapManager
        {
            get { return context.GetInstance<WorldMapManager>(); }
        }

        TutorialManager tutorialManager
        {
            get { return context.GetInstance<TutorialManager>(); }
        }

        ReviewAndRatingPopupController reviewAndRatingPopupController
        {
            get { return context.GetInstance<ReviewAndRatingPopupController>(); }
        }

        public GameObject RaidNotificationPrefab;

        public GameObject LeaguePromotionPrefab;

        public GameObject HQUgradedPopupPrefab;

        public GameObject SurvivorBonusPopupPrefab;

        /// <summary>
        /// Non-null while ShowPopup is draining the queue; UpdateHQUpgradeRewardUI uses it to avoid
        /// starting a second drain.
        /// </summary>
        Coroutine showPopupCoroutine = null;
        /// <summary>
        /// Each entry checks its own condition and returns the popup it opened, or null when it had
        /// nothing to show.
        /// </summary>
        Queue<Func<GameObject>> popupEventQueue = new Queue<Func<GameObject>>();

        public void Initialize()
        {
            // The enqueue order below is the display order: news, raid, league, HQ upgrade,
            // survivor bonus, then the review prompt.
            if (tutorialManager.HasTutorialBeenCompleted())
            {
                popupEventQueue.Enqueue(CheckAndDisplayNewsPopupUI);

                popupEventQueue.Enqueue(CheckAndDisplayRaidNotifications);

                popupEventQueue.Enqueue(CheckAndDisplayLeaguePromotionUI);

                popupEventQueue.Enqueue(CheckAndDisplayHQUpgradedPopupUI);

                popupEventQueue.Enqueue(CheckAndDisplaySurvivorBonusReward);

                popupEventQueue.Enqueue(CheckAndDisplayReviewRatingPopup);
            }
            else
            {
                // Before the tutorial is finished no checks are queued. The pending news popup is
                // also marked shown and dropped, so it cannot appear later.
                globalManager.GetIngameInformation().DisplayedNewsPopup = true;
                globalManager.GetIngameInformation().NewsPopupContainer = null;
            }

            showPopupCoroutine = StartCoroutine(ShowPopup());

            // Removed again in OnDestroy.
            timerManager.OnTimerCompleted += OnTimerCompleted;
        }

        /// <summary>
        /// Removes the subscription made in Initialize so the timer manager stops calling back into
        /// a destroyed handler.
        /// </summary>
        private void OnDestroy()
        {
            timerManager.OnTimerCompleted -= OnTimerCompleted;
        }

        private IEnumerator ShowPopup()
        {
            GameObject uiObject = null;
            do
            {
                // A new check runs only when four conditions hold. The previous popup must be
                // gone, since Unity's destroyed objects compare equal to null. The world map must
                // be closed and world input must not be blocked. The tutorial reward must also
                // have been received. Otherwise the frame passes and the test repeats.
                if (uiObject == null &&
                    !(worldMapManager != null && worldMapManager.IsOpened()) &&
                    inputManager.BlockWorldInput == 0 &&
                    tutorialManager.HasTutorialBeenCompletedWithReceivingReward())
                {
                    // At most one check runs per frame; a check that returns null lets the next
                    // one run on the following frame.
                    uiObject = popupEventQueue.Dequeue().Invoke();
                }

                yield return null;
            }
            while (popupEventQueue.Count > 0);

            // The loop exits as soon as the queue is empty, without waiting for the last popup to
            // close. Clearing the handle lets UpdateHQUpgradeRewardUI start a new drain.
            showPopupCoroutine = null;
        }

        GameObject CheckAndDisplayRaidNotifications()
        {
            // This session flag limits the raid notification to a single showing.
            if (globalManager.GetIngameInformation().SawRaidNotification)
            {
                return null;
            }

            List<BattleLogRecord> newEntries = userDataManager.GetNewBattleLogEntries();
            List<BattleLogRecord> raidEntries = new List<BattleLogRecord>();
            for (int i = 0; i < newEntries.Count; i++)
            {
                // Keeps only entries where someone else attacked. Example: 3 new entries, one with
                // the user as attacker, pass 2 entries to the notification.
                if (newEntries[i].AttackerName != userData.Name)
                {
                    raidEntries.Add(newEntries[i]);
                }
            }

            GameObject uiObject = null;
            if (raidEntries.Count > 0)
            {
                // Set only when there is something to show, so an empty check can still show the
                // notification later.
                globalManager.GetIngameInformation().SawRaidNotification = true;

                uiObject = Instantiate(RaidNotificationPrefab);
                RaidNotificationManager raidNotificationManager = uiObject.GetComponent<RaidNotificationManager>();
                raidNotificationManager.Initialize(raidEntries);
            }

            return uiObject;
        }

        GameObject CheckAndDisplayLeaguePromotionUI()
        {
            // There are two sources: the in-game LeagueChanged flag, and the PromotedYn/DemotedYn
            // flags stored on the user's league data.
            if (!globalManager.GetIngameInformation().LeagueChanged &&
                !userData.LeagueData.PromotedYn &&
                !userData.LeagueData.DemotedYn)
            {
                return null;
            }

            bool isPromotionPopup = false;
            // The in-game flag wins when set, and each branch clears the source it used so the
            // same change is not announced twice. Example: LeagueChanged false and DemotedYn true
            // give a demotion popup (false), and both stored flags are reset.
            if (globalManager.GetIngameInformation().LeagueChanged)
            {
                isPromotionPopup = globalManager.GetIngameInformation().LeaguePromoted;
                globalManager.GetIngameInformation().LeagueChanged = false;
            }
            else
            {
                if (userData.LeagueData.PromotedYn)
                {
                    isPromotionPopup = true;
                }
                else if (userData.LeagueData.DemotedYn)
                {
                    isPromotionPopup = false;
                }

                userData.LeagueData.PromotedYn = false;
                userData.LeagueData.DemotedYn = false;
            }
            GameObject uiObject = Instantiate(LeaguePromotionPrefab);
            LeaguePromotionUI leaguePromotionUI = uiObject.GetComponent<LeaguePromotionUI>();
            leaguePromotionUI.DisplayUI(isPromotionPopup);

            return uiObject;
        }

        GameObject CheckAndDisplayHQUpgradedPopupUI()
        {
            if (!userDataManager.HQUpgraded)
            {
                return null;
            }

            GameObject uiObject = Instantiate(HQUgradedPopupPrefab);
            HQUpgradedPopup hqUpgradedPopup = uiObject.GetComponent<HQUpgradedPopup>();
            hqUpgradedPopup.DisplayUI(userDataManager.UpgradedHQName);
            // Called only after UpgradedHQName has been handed to the popup.
            userDataManager.InitializeHQUpgrade();

            return uiObject;
        }

        GameObject CheckAndDisplayNewsPopupUI()
        {
            NewsPopupContainer container = globalManager.GetIngameInformation().NewsPopupContainer;
            // News is consumed before any check, so a missing container or prefab still marks it
            // shown and it is not retried.
            globalManager.GetIngameInformation().DisplayedNewsPopup = true;
            globalManager.GetIngameInformation().NewsPopupContainer = null;
            if (container == null || container.PopupPrefab == null ||
                !tutorialManager.HasTutorialBeenCompleted())
            {
                return null;
            }

            GameObject uiObject = Instantiate(container.PopupPrefab);
            NewsPopupUI newsPopupUI = uiObject.GetComponent<NewsPopupUI>();
            newsPopupUI.DisplayUI(container);

            return uiObject;
        }

        GameObject CheckAndDisplaySurvivorBonusReward()
        {
            if (!userDataManager.CheckSurvivorBonusStar(userData))
            {
                return null;
            }

            GameObject uiObject = Instantiate(SurvivorBonusPopupPrefab);
            SurvivorBonusPopup survivorBonusPopup = uiObject.GetComponent<SurvivorBonusPopup>();
            survivorBonusPopup.DisplayUI(true);
            return uiObject;
        }

        private void OnTimerCompleted(TimerEvent timerEvent)
        {
            switch (timerEvent.Type)
            {
                case TimerEvent.EventType.BuildingUpgrade:
                    var structureData = staticData.GetFirstDataComponent<StructureData>(timerEvent.TargetOfEvent);
                    if (structureData.HasTag(StructureTag.Headquarters) &&
                        worldMapManager != null && worldMapManager.IsOpened())
                    {
                        UpdateHQUpgradeRewardUI();
                    }
                    break;
            }
        }

        public void UpdateHQUpgradeRewardUI()
        {
            // Appended behind any checks still waiting; a new drain is started only if none is
            // running.
            popupEventQueue.Enqueue(CheckAndDisplayHQUpgradedPopupUI);

            if (showPopupCoroutine == null)
            {
                showPopupCoroutine = StartCoroutine(ShowPopup());
            }
        }

        GameObject CheckAndDisplayReviewRatingPopup()
        {
            // The controller shows its own popup, so null is returned and the queue moves on
            // without waiting for it.
            if (reviewAndRatingPopupController.CheckEnqueuedEvent())
            {
                reviewAndRatingPopupController.TryToShowPopup();
            }

            return null;
        }
    }
}
