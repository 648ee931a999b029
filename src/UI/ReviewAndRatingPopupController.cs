/*
 * Decides when to show the rate-the-app prompt. Initialize subscribes to guide mission,
 * achievement, league promotion and scene entry events; combat results arrive through
 * TryToShowPopup(CombatModel). Every prompt goes through ShowPopup. It shows at most one prompt
 * per scene entry and only while the navigation target is Home; otherwise it queues the type. The
 * other TryToShowPopup overloads show queued types later, and one queued type can survive a
 * restart through PlayerPrefs. Once the user's RatingAppStore flag is set, ShowPopup does nothing.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Obbenor.Game.UI
{
    public class ReviewAndRatingPopupController : ISingleton
    {
        public enum ReviewDisplayType
        {
            PvE1,
            PvE2,
            PvP,
            Achievement,
            GuideMission1,
            GuideMission2,
            PromotedToSilver,
            PromotedToGold,
        }

        /// <summary>
        /// PlayerPrefs keys: two progress counters, plus one saved queued prompt type stored as the
        /// enum's int value.
        /// </summary>
        private const string reviewCheckForPveStage = "ReviewCheckForPvEStage";
        private const string reviewCheckForPvp = "ReviewCheckForPvP";
        private const string reviewCheckForAchievement = "ReviewCheckForAchievement";
        private const string reviewQueuedPromptType = "ReviewQueuedPromptType";

        /// <summary>
        /// PvE trigger windows, inclusive at both ends: stages 7–13 and 14–21.
        /// </summary>
        private const int MinFirstPveEventStageNumber = 7;
        private const int MaxFirstPveEventStageNumber = 13;

        private const int MinSecondPveEventStageNumber = 14;
        private const int MaxSecondPveEventStageNumber = 21;

        private const int PvpClearCheckNumber = 3;

        private const int achivementCheckNumber = 5;

        private const int firstGuideMissionId = 3;
        private const int secondGuideMissionId = 17;
        private const string SilverLeagueData = "second_league-3";
        private const string GoldLeagueData = "third_league-3";

        /// <summary>
        /// Reset by OnSceneEntered, which limits ShowPopup to one displayed prompt per scene entry.
        /// </summary>
        private bool popupHasBeenShown = false;

        private List<ReviewDisplayType> popupsQueue = new List<ReviewDisplayType>();

        private static Context context { get { return MainContext.Instance; } }
        private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(true); } }
        private Obbenor.Game.Core.GlobalManager globalManger { get { return GlobalManager.Instance; } }
        private UserDataModel userData { get { return context.GetInstance<UserDataManager>(true).GetLocalUserData(); } }
        private UserDataManager userDataManager { get { return context.GetInstance<UserDataManager>(true); } }
        private SceneNavigationManager sceneNavigationManager { get { return context.GetInstance<SceneNavigationManager>(true); } }
        private GuideMissionManager guideMissionManager { get { return context.GetInstance<GuideMissionManager>(true); } }
        private AchievementManager achievementManager { get { return context.GetInstance<AchievementManager>(true); } }
        private LeagueManager leagueManager { get { return context.GetInstance<LeagueManager>(true); } }

        /// <summary>
        /// Subscribing twice would run each handler twice per event, so this is called once.
        /// </summary>
        public void Initialize()
        {
            sceneNavigationManager.OnSceneEnter += OnSceneEntered;
            guideMissionManager.OnGuideMissionCompleted += OnGuideMissionComplete;
            achievementManager.OnGetReward += OnGetAchievementReward;
            leagueManager.OnPromoted += OnPromoted;

            // -1 means no saved type. A saved type is queued and its key deleted, so it is
            // restored only once.
            int retrieveData = PlayerPrefs.GetInt(reviewQueuedPromptType, -1);
            if (retrieveData >= 0)
            {
                ReviewDisplayType type = (ReviewDisplayType)retrieveData;
                popupsQueue.Add(type);
                PlayerPrefs.DeleteKey(reviewQueuedPromptType);
            }
        }

        // Try to show queued review rating prompt
        public void TryToShowPopup()
        {
            if (popupsQueue.Count > 0)
            {
                // Takes the oldest queued type. ShowPopup may put it straight back at the end if
                // it still can't be shown.
                ReviewDisplayType type = popupsQueue[0];
                popupsQueue.RemoveAt(0);
                ShowPopup(type);
            }
        }

        public void TryToShowPopup(ReviewDisplayType enqueuedType)
        {
            // Shows the given type only if it is queued; Remove drops its first occurrence.
            if (popupsQueue.Contains(enqueuedType))
            {
                popupsQueue.Remove(enqueuedType);
                ShowPopup(enqueuedType);
            }
        }

        public void TryToShowPopup(CombatModel combatModel)
        {
            if (IsRatingAppStore()) { return; }

            // The PvP branch wins for any PvP combat whose prompt isn't recorded yet, so PvE
            // checks are skipped for those combats.
            if (combatModel.IsPvp() && !userData.AccomplishedActions.Contains(AccomplishedActionData.AccomplishedActionType.RatingReviewPopup_Pvp))
            {
                // Counts PvP results across sessions. On the third one (stored 2, incremented to
                // 3) the action is recorded and the prompt shown. The count isn't saved then,
                // since the action check blocks this branch afterward.
                int videoWatchCounts = PlayerPrefs.GetInt(reviewCheckForPvp, 0);
                videoWatchCounts++;
                if (videoWatchCounts >= PvpClearCheckNumber)
                {
                    userDataManager.AddAccompolishedAction(userData, AccomplishedActionData.AccomplishedActionType.RatingReviewPopup_Pvp);
                    ShowPopup(ReviewDisplayType.PvP);
                }
                else
                {
                    PlayerPrefs.SetInt(reviewCheckForPvp, videoWatchCounts);
                }
            }
            else if (CheckPveCondition(AccomplishedActionData.AccomplishedActionType.RatingReviewPopup_Pve1, combatModel.PveStageNumber, MinFirstPveEventStageNumber, MaxFirstPveEventStageNumber))
            {
                // The stage is passed as min. At stage 7, rateMax is 13 - 7 = 6, and Next(0, 6)
                // returns 0 one time in six. At stage 13, Next(0, 0) always returns 0. A failed
                // roll records nothing, so later stages roll again.
                if (RollDiceForPve(combatModel.PveStageNumber, MaxFirstPveEventStageNumber))
                {
                    userDataManager.AddAccompolishedAction(userData, AccomplishedActionData.AccomplishedActionType.RatingReviewPopup_Pve1);
                    ShowPopup(ReviewDisplayType.PvE1);
                }
            }
            else if (CheckPveCondition(AccomplishedActionData.AccomplishedActionType.RatingReviewPopup_Pve2, combatModel.PveStageNumber, MinSecondPveEventStageNumber, MaxSecondPveEventStageNumber)
                && RollDiceForPve(combatModel.PveStageNumber, MaxSecondPveEventStageNumber))
            {
                userDataManager.AddAccompolishedAction(userData, AccomplishedActionData.AccomplishedActionType.RatingReviewPopup_Pve2);
                ShowPopup(ReviewDisplayType.PvE2);
            }
        }

        private bool CheckPveCondition(AccomplishedActionData.AccomplishedActionType type, int stageNumber, int minStageNumber, int maxStageNumber)
        {
            return !userData.AccomplishedActions.Contains(type) && stageNumber >= minStageNumber && stageNumber <= maxStageNumber;                
        }

        /// <summary>
        /// CheckPveCondition runs first and keeps the stage within the window, so rateMax is never
        /// negative here.
        /// </summary>
        private bool RollDiceForPve(int min, int max)
        {
            int rateMax = max - min;
            System.Random randomSet = new System.Random();
            int diceNum = randomSet.Next(0, rateMax);

            // 1/rate Chance
            if (diceNum == 0)
            {
                return true;
            }
            return false;
        }

        private void ShowPopup(ReviewDisplayType type)
        {
            if (!IsRatingAppStore())
            {
                // Shows the prompt only when the target scene is Home and nothing has been shown
                // since the last scene entry; any other case queues the type.
                if(sceneNavigationManager.GetSceneToLoad() == Scene.Home && !popupHasBeenShown)
                {
                    globalManger.CreateReviewAndRatingPopup().CreateReviewAndRatingPopup(type.ToString());
                    popupHasBeenShown = true;
                }
                else
                {
                    popupsQueue.Add(type);

                    // The newest type is written to PlayerPrefs only when the queue holds two or
                    // more entries, and each write replaces the earlier value. A single queued
                    // type lives only in memory.
                    const int maxEnqueuedItemsNum = 2;

                    if (popupsQueue.Count >= maxEnqueuedItemsNum)
                        PlayerPrefs.SetInt(reviewQueuedPromptType, (int)type);
                }
            }
        }

        private bool IsRatingAppStore()
        {
            return userData.RatingAppStore;
        }
        
        private void OnGuideMissionComplete(GuideMissionData guideMissionData)
        {
            // Only mission ids 3 and 17 trigger prompts. Unlike the PvP, PvE and promotion
            // triggers, no accomplished action is recorded.
            switch (guideMissionData.Id)
            {
                case firstGuideMissionId:
                    ShowPopup(ReviewDisplayType.GuideMission1);
                    break;
                case secondGuideMissionId:
                    ShowPopup(ReviewDisplayType.GuideMission2);
                    break;
            }
        }

        private void OnGetAchievementReward(BaseAchievementData achievementData, AchievementRecord record)
        {
            if (IsRatingAppStore()) { return; }

            // Counts achievement rewards in cycles of five: when the count reaches 5, the stored
            // value goes back to 0.
            if (!PlayerPrefs.HasKey(reviewCheckForAchievement))
            {
                PlayerPrefs.SetInt(reviewCheckForAchievement, 0);
            }

            var currentCounts = PlayerPrefs.GetInt(reviewCheckForAchievement);
            currentCounts++;
            if (achivementCheckNumber > currentCounts)
            {
                PlayerPrefs.SetInt(reviewCheckForAchievement, currentCounts);
            }
            else
            {
                PlayerPrefs.SetInt(reviewCheckForAchievement, 0);
            }
        }

        private void OnPromoted(string leagueId)
        {
            // League ids must match exactly; other promotions do nothing. The accomplished action
            // is recorded even when ShowPopup then skips because the user already rated.
            if (leagueId == SilverLeagueData)
            {
                userDataManager.AddAccompolishedAction(userData, AccomplishedActionData.AccomplishedActionType.RatingReviewPopup_PromotedToSilver);
                ShowPopup(ReviewDisplayType.PromotedToSilver);
            }
            else if (leagueId == GoldLeagueData)
            {
                userDataManager.AddAccompolishedAction(userData, AccomplishedActionData.AccomplishedActionType.RatingReviewPopup_PromotedToGold);
                ShowPopup(ReviewDisplayType.PromotedToGold);
            }
        }

        public bool CheckEnqueuedEvent(ReviewDisplayType type)
        {
            return popupsQueue.Contains(type);
        }

        public bool CheckEnqueuedEvent()
        {
            return popupsQueue.Count > 0;
        }

        private void OnSceneEntered(Scene scene)
        {
            popupHasBeenShown = false;
        }
    }
}
