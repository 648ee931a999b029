/*
 * Turns battle objective progress into star animations and notices. Objective messages are fetched
 * from WorldEngine. Each distinct message is shown once, in order, together with the next star
 * animator and a star sound. FinishAllScoreEvent catches up on any messages not yet shown, then
 * hands control back through a callback. That happens at once when all stars have already played,
 * or otherwise one second after an animation finishes with every message shown. Initialize hooks
 * the message text lookup into the objective, and OnDestroy removes it.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using static Obbenor.Game.World.Objective;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class CombatConditionMessageUI : MonoBehaviour
    {
        public Text DestructionPointText;
        public Text KillPointText;
        public Animator[] StarAnimator;

        private const string halfOfAllBuildingDestroyed = "combat_half_buildings_destroyed";
        private const string allBuildingDestroyed = "combat_all_buildings_destroyed";
        private const string headQuarterDestroyed = "combat_hq_destroyed";
        private const string halfOfAllPeopleKilled = "combat_half_enemies_killed";
        private const string allPeopleKilled = "combat_all_enemies_killed";
        private const string PtcValueFormat = "{0}%";

        /// <summary>
        /// Messages already shown, in the order they appeared. Its count also indexes StarAnimator,
        /// so there must be no more distinct messages than animators.
        /// </summary>
        private List<string> acquireMessages = new List<string>();

        private const float AnimationFinishDelaySec = 1f;

        private Action onFinishedArrangeEvent;

        /// <summary>
        /// Index of the next message to animate; it equals acquireMessages.Count once all have been
        /// shown.
        /// </summary>
        private int currentScoreAnimationIndex;
        private int playingAnimationCount;

        private Context context { get { return MainContext.Instance; } }

        private WorldEngine worldEngine { get { return context.GetInstance<WorldEngine>(); } }

        private GameNotificationManager gameNotificationManager { get { return context.GetInstance<GameNotificationManager>(); } }

        private CombatAudioManager combatAudioManager { get { return context.GetInstance<CombatAudioManager>(); } }

        private LocalizationManager localizationManager { get { return context.GetInstance<LocalizationManager>(); } }

        private CombatUIManager combatUIManager { get { return context.GetInstance<CombatUIManager>(); } }

        public void Initialize()
        {
            // Lets the objective ask this UI for the localized text of an end condition.
            worldEngine.Objective.OnGetMessage += GetWinCoditionMessage;
        }

        private void OnDestroy()
        {
            worldEngine.Objective.OnGetMessage -= GetWinCoditionMessage;
        }

        private void ShowMessage (string message)
        {
            gameNotificationManager.ShowMessage(message, GameNotificationManager.InGameMessageType.Notice, 1f);
        }

        public void UpdateCombatPoint(int destructionPct, int killPct)
        {
            // PtcValueFormat turns 45 into "45%".
            DestructionPointText.text = string.Format(PtcValueFormat, destructionPct);
            KillPointText.text = string.Format(PtcValueFormat, killPct);
        }

        public void UpdateScoreEvent ()
        {
            List<string> allScoreMessages = worldEngine.Objective.GetWinConditionMessage();

            for (int i = 0; i < allScoreMessages.Count; i++)
            {
                DisplayConditionMessage(allScoreMessages[i]);
            }
        }

        private void DisplayConditionMessage(string message)
        {
            // Matching is by exact string, so a message returned again by later polls is not shown
            // twice.
            if (acquireMessages.Contains(message) == true)
            {
                return;
            }

            acquireMessages.Add(message);

            ShowScoreAnimation();
        }

        public void FinishAllScoreEvent (Action onFinished)
        {
            onFinishedArrangeEvent = onFinished;

            var allScoreMessages = worldEngine.Objective.GetWinConditionMessage();

            // Unequal counts mean messages remain to be shown; the callback then waits for
            // OnAnimationFinish instead of running here.
            if (allScoreMessages.Count != acquireMessages.Count)
            {
                for (int i = 0; i < allScoreMessages.Count; i++)
                {
                    DisplayConditionMessage(allScoreMessages[i]);
                }
            }
            else
            {
                if (currentScoreAnimationIndex >= acquireMessages.Count)
                {
                    if (onFinishedArrangeEvent != null)
                    {
                        onFinishedArrangeEvent.Invoke();
                        onFinishedArrangeEvent = null;
                    }
                }
            }
        }

        private void ShowScoreAnimation()
        {
            if (currentScoreAnimationIndex < acquireMessages.Count)
            {
                string message = acquireMessages[currentScoreAnimationIndex];
                ShowMessage(message);

                StarAnimator[currentScoreAnimationIndex].SetTrigger("Play");

                currentScoreAnimationIndex++;
                playingAnimationCount++;

                // Recurses until every queued message has been shown, so several new messages
                // start their stars in the same frame; the star sound plays once per message as
                // the calls return.
                ShowScoreAnimation();

                combatAudioManager.PlayIncreaseStar();
            }
        }

        public void OnAnimationFinish()
        {
            playingAnimationCount -= 1;

            // Every finish after the last message starts its own delay, but the callback is
            // cleared on its first invoke, so it runs once.
            if (currentScoreAnimationIndex >= acquireMessages.Count)
            {
                StartCoroutine(DelayedFinish());
            }
        }

        private IEnumerator DelayedFinish()
        {
            yield return new WaitForSeconds(AnimationFinishDelaySec);

            if (onFinishedArrangeEvent != null)
            {
                onFinishedArrangeEvent.Invoke();
                onFinishedArrangeEvent = null;
            }
        }

        private string GetWinCoditionMessage (EndCondition endCondition)
        {
            string description = string.Empty;

            if (endCondition == EndCondition.HalfOfAllBuildingsDestroyed)
            {
                description = halfOfAllBuildingDestroyed;
            }
            else if (endCondition == EndCondition.AllBuildingsDestroyed)
            {
                description = allBuildingDestroyed;
            }
            else if (endCondition == EndCondition.CriticalBuildingDestroyed)
            {
                description = headQuarterDestroyed;
            }
            else if (endCondition == EndCondition.HalfOfAllEnemiesKilled)
            {
                description = halfOfAllPeopleKilled;
            }
            else if (endCondition == EndCondition.AllEnemiesKilled)
            {
                description = allPeopleKilled;
            }

            return localizationManager.GetString(description);
        }

        public void PlayStarAnimation (int starCount)
        {
            for (int i = 0; i < starCount; i++)
            {
                // Triggers the first starCount stars directly, without messages; starCount must
                // not exceed the length of StarAnimator.
                StarAnimator[i].SetTrigger("Play");
            }
        }
    }
}
