using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Obbenor.Game.IOC;
using Obbenor.Game.Data;
using Obbenor.Game.Core;
using Obbenor.Game.Network;
using Obbenor.Game.Util;

namespace Obbenor.Game.Tutorial
{
	/// <summary>
	/// A sequence starts only when its required flags are present, its excluding flags are absent,
	/// and TriggerRequiredToStart arrives while no other sequence runs.
	/// </summary>
	public class TutorialSequence : TutorialView
	{
		/// <summary>
		/// Steps in the tutorial sequence.
		/// </summary>
		public List<TutorialStep> Steps;

		/// <summary>
		/// User tutorial flags that must be present in order for this tutorial sequence to activate.
		/// </summary>
		public List<string> RequiredFlags;

		/// <summary>
		/// User tutorial flags that must not be present in order for this tutorial sequence to activate.
		/// </summary>
		public List<string> ExcludingFlags;

		/// <summary>
		/// Tutorial step currently active in the sequence.
		/// </summary>
		[HideInInspector]
		public TutorialStep CurrentStep;

		/// <summary>
		/// MINIMUM time between single and double inputs the tutorial will accept.
		/// </summary>
        private const float MinimumStepTimeSecs = 0.5f;
		
		public TutorialManager.TutorialTrigger TriggerRequiredToStart;
		private TutorialManager tutorialManager;
		private DateTime currentStepStartedTime;

		/// <summary>
		/// Initialize all child tutorial steps.
		/// </summary>
		public void Initialize(TutorialManager manager)
		{
            tutorialManager = manager;
            this.gameObject.SetActive(false);
            for (int i = 0; i < Steps.Count; i++)
            {
                if (Steps[i] != null)
                {
                    Steps[i].Initialize(manager);
                }
                else
                {
                    // The index is stepped back so the step shifted into slot i is still visited.
                    Steps.RemoveAt(i--);
                }
            }

            // The manager calls this handler once and then clears the event, on the first sequence
            // activation.
            tutorialManager.CheckpointEventTrackingAction += SendTutorialCheckPointEvent;
		}

		/// <summary>
		/// Check if the sequence is valid to begin.
		/// </summary>
		public bool RequirementsMet()
		{
			for (int i = 0; i < RequiredFlags.Count; i++)
			{
				if (!userDataModel.TutorialFlags.Contains(RequiredFlags[i]))
				{
					return false;
				}
			}

			for (int i = 0; i < ExcludingFlags.Count; i++)
			{
				if (userDataModel.TutorialFlags.Contains(ExcludingFlags[i]))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Makes the current step respond to a trigger.
		/// </summary>
		public bool OnTrigger(TutorialManager.TutorialTrigger trigger)
		{
			// These two triggers bypass the debounce because they come from the system, not from a
			// fresh player tap.
			if (this.CurrentStep == null 
		        || (trigger != TutorialManager.TutorialTrigger.PreviousTutorialFinished
				    && trigger != TutorialManager.TutorialTrigger.CombatResultScreenDisplayed
		            && this.CurrentStepJustStarted()))
			{
				// A null step or a debounced trigger reports false, so the caller treats the
				// trigger as not consumed.
				return false;
			}

			// Only the first progression matching the trigger is used.
			TutorialProgression progressionForTrigger = CurrentStep.NextSteps.Find(
				delegate(TutorialProgression progression) 
				{
					return progression.Trigger == trigger;
				});

			// If the active step has a valid progression for this trigger...
			if (progressionForTrigger != null)
			{
				// Complete out any UI changes caused by current step
				CurrentStep.Complete();

				//Send analytics about how long since user connected, step, etc
                TrackingEventListener.Instance.PushForTutorialStep(this.tutorialManager.GetSequenceOrder(this), Steps.IndexOf(CurrentStep), DateTime.Now - currentStepStartedTime, "0.0.0");
                // Sequence and step indices come from list positions, so reordering either list
                // shifts the analytics values.
                GoogleAnalyticsManager.Instance.PushForTutorialStep(this.tutorialManager.GetSequenceOrder(this), Steps.IndexOf(CurrentStep), DateTime.Now - currentStepStartedTime);

				// Activate the next step if it exists
				if (progressionForTrigger.NextStep != null)
				{
					this.CurrentStep = progressionForTrigger.NextStep;
					this.currentStepStartedTime = DateTime.Now;
					CurrentStep.BeginStep();
				}
				else // If sequence is complete, inform parent manager
				{
					tutorialManager.OnCurrentSequenceComplete();
				}
			}

			// True even when no progression matched; the trigger counts as handled by this
			// sequence.
			return true;
		}

		public bool CurrentStepJustStarted()
		{
			return DateTime.Now - currentStepStartedTime < TimeSpan.FromSeconds(MinimumStepTimeSecs);
		}

		/// <summary>
		/// Activate the first known valid tutorial step.
		/// </summary>
		public void BeginSequence()
		{
            
			if (Steps.Count == 0) 
			{
				logger.LogWarning("No steps in tutorial sequence: " + this.gameObject.name);
				return;
			}

			for (int i = 0; i < Steps.Count; i++)
			{
				Steps[i].gameObject.SetActive(false);
			}

			bool beganTutorial = false;
            
			// The first step with none of its excluding flags present is where the player resumes.
			for (int i = 0; i < Steps.Count; i++)
			{
				bool flagFound = false;
				for (int j = 0; j < Steps[i].ExcludingFlags.Count; j++)
				{
					if (userDataModel.TutorialFlags.Contains(Steps[i].ExcludingFlags[j]))
					{
						flagFound = true;
						break;
					}
				}

				if (!flagFound)
				{
					CurrentStep = Steps[i];
					this.currentStepStartedTime = DateTime.Now;
					CurrentStep.BeginStep();
					beganTutorial = true;
					break;
				}
			}
            
			if (!beganTutorial)
			{
				logger.LogError("All tutorial steps are excluded by tutorial flags in sequence " + this.gameObject.name);
			}
		}

        private void SendTutorialCheckPointEvent()
        {
            const string checkpointFlagString = "CHECKPOINT";

            //Find checkpoint flag of sequence
            string flag = userDataModel.TutorialFlags.Find(delegate(string tutorialFlag)
            {
                return tutorialFlag.Contains(checkpointFlagString);
            });

            if (!string.IsNullOrEmpty(flag) && HasCheckpointFlag(flag))
            {
                bool isFlagInStep = HasCheckpointFlagInTutorialStep(flag);
                // A checkpoint found only in FlagsToAddOnComplete reports step 0 of the next
                // sequence.
                int stepIndex = isFlagInStep ? GetLastIndexForCheckPointStep(flag) : 0;

                SendTutorialCheckPointData(stepIndex, string.Empty, flag, isFlagInStep);
            }
        }

        private void SendTutorialCheckPointData(int stepIndex, string tutorialDescription, string tutorialFlag, bool flagInStep)
        {
            //Tracking accept by sequence order, step index will -1 when sequence complete with no sequence finish event
            int sequenceOrder = tutorialManager.GetSequenceOrder(this);
            if (flagInStep)
            {
                // Reports the step after the last one excluded by the flag. A flag on step 2 gives
                // index 3.
                stepIndex++;
            }
            else
            {
                // The flag came from completing this sequence, so the next sequence's order is
                // reported.
                sequenceOrder++;
            }

            TrackingEventListener.Instance.PushForTutorialCheckpoint(sequenceOrder, stepIndex, tutorialFlag, "0.0.0");
            GoogleAnalyticsManager.Instance.PushForTutorialCheckpoint(sequenceOrder, stepIndex, tutorialFlag);
        }

        private int GetLastIndexForCheckPointStep(string userCheckPointFlag)
        {
            return Steps.FindLastIndex(delegate(TutorialStep step)
            {
                string findFlag = step.ExcludingFlags.Find(delegate(string target)
                {
                    return target.Equals(userCheckPointFlag);
                });

                return !string.IsNullOrEmpty(findFlag);
            });
        }

        private bool HasCheckpointFlag(string userCheckPointFlag)
        {
            string findFlag = this.FlagsToAddOnComplete.Find(delegate(string flag)
            {
                return flag.Equals(userCheckPointFlag);
            });

            if (string.IsNullOrEmpty(findFlag))
            {
                findFlag = FindCheckPointInSteps(userCheckPointFlag);
            }

            return !string.IsNullOrEmpty(findFlag);
        }

        private bool HasCheckpointFlagInTutorialStep(string userCheckPointFlag)
        {
            return !string.IsNullOrEmpty(FindCheckPointInSteps(userCheckPointFlag));
        }

        private string FindCheckPointInSteps(string userCheckPointFlag)
        {
            string findFlag = string.Empty; 
            for (int i = 0; i < Steps.Count; i++)
            {
                findFlag = Steps[i].ExcludingFlags.Find(delegate(string target)
                {
                    return target.Equals(userCheckPointFlag);
                });

                if (!string.IsNullOrEmpty(findFlag))
                {
                    break;
                }
            }

            return findFlag;
        }

		private Context context
		{
			get { return MainContext.Instance; }
		}

		private UserDataModel userDataModel
		{
			get { return context.GetInstance<UserDataManager>().GetLocalUserData(); }
		}

		private ILoggerHandler logger
		{
			get { return context.GetInstance<ILoggerHandler>(); }
		}
	}
}
