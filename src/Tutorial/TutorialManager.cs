/*
 * Drives the guided tutorial. It keeps an ordered list of tutorial sequences and receives triggers
 * from scenes, timers and the name-setting event. Each trigger goes to the active sequence, or
 * else it picks the first sequence whose flag requirements and start trigger match. When a
 * sequence completes, OnCurrentSequenceComplete raises PreviousTutorialFinished so the next
 * sequence can start. If none starts on that trigger and the main-done flag is absent, the main
 * tutorial is marked done, reported to the server and tracking, and a first worker is rewarded. It
 * also gates touch input, drag/zoom and edit mode for the active step, and swaps character visuals
 * with entry and exit animations across frames. Initialize must run before triggers arrive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Obbenor.Game.IOC;
using Obbenor.Game.UI;
using Obbenor.Game.Data;
using Obbenor.Game.Core;
using Obbenor.Game.Util;
using Obbenor.Game.Network;
using Obbenor.Game.Unity;
using Obbenor.Game.Assets;

namespace Obbenor.Game.Tutorial
{
	/// <summary>
	/// All user data and services are resolved from MainContext on every access through the
	/// accessor properties at the end, so no service reference is held between calls.
	/// </summary>
	public class TutorialManager : UnitySingleton
	{
		public static float TutorialBuildingConstructionTime = 5f;
		public static float TutorialReinforceTime = 5f;

		/// <summary>
		/// Special user flags used by tutorial sequences.
		/// </summary>
		public class TutorialFlags
		{
			/// <summary>
			/// These strings live in the user's tutorial flag list and are matched by exact string
			/// equality through Contains.
			/// </summary>
			public const string BuildGuardTower = "Second_TUTORIAL_DONE";
			public const string ReinforceZombie = "Fifth_TUTORIAL_DONE";
			public const string Battle = "Seventh_TUTORIAL_DONE";
			public const string RefugeeAccept = "Nineth_TUTORIAL_DONE";
		}

		/// <summary>
		/// Tutorial options a tutorial sequence can have.
		/// </summary>
		public enum TutorialTrigger
		{
			/// <summary>
			/// Raised internally after a sequence completes or the tutorial restarts;
			/// TutorialSequence also lets this trigger through during a step's first half second.
			/// </summary>
			PreviousTutorialFinished,
			/// <summary>
			/// Rate limited by OnTrigger: a second one within 0.5 seconds of the last accepted one
			/// is rejected.
			/// </summary>
			LegalSingleInput,
			EnterEditMode,
			NameChanged,
			OpenedStore,
			TimeElapsed,
			HomeSceneStarted,
			WorldMapSceneStarted,
			CombatSceneStarted,
			LeaveEditMode,
			AnyTimerInstantCompleted,
			CombatResultScreenDisplayed,
			BuildOrReinforceTimerCompleted,
			BuildingMovedToPoint,
			WarTruckFull,
			CutsceneFinished,
			RefugeeRewardPopup,
			WallSelected,
			QuarantineStationFirstUse,
			SecondPveStageStarted,
			DefenseTowerHPReachHalf,
		}

		// MAXIMUM time between single inputs the tutorial will accept
        private const float SecondsPerSingleInput = 0.5f;
		/// <summary>
		/// Used both to check whether an Animator defines the parameter and to fire it.
		/// </summary>
		private const string EntryTriggerName = "EntryTrigger";
		private const string ExitTriggerName = "ExitTrigger";
		/// <summary>
		/// Length of the window opened by IgnoreTriggersBriefly during which OnTrigger rejects
		/// every trigger.
		/// </summary>
		private const float IgnoreTriggersTimeSecs = 2f;

		/// <summary>
		/// Static data entity holding the ordered list of purchasable workers read by
		/// GetFirstWorkerReward.
		/// </summary>
		private const string WorkerListEntityName = "WorkerList"; 	
		/// <summary>
		/// Localization key for the notice text on the reward popup.
		/// </summary>
		private const string TutorialWorkerRewardString = "notice_pve_reward_refugee";

		/// <summary>
		/// Order matters: GetFirstValidSequence takes the earliest match, and the index is reported
		/// as the sequence order in tracking. Null entries are removed in Initialize.
		/// </summary>
		public List<TutorialSequence> Sequences;

        /// <summary>
        /// Each sequence subscribes in its Initialize; the first sequence activation invokes all
        /// subscribers once and then sets this to null, so later activations send nothing.
        /// </summary>
        public event Action CheckpointEventTrackingAction;
        
		/// <summary>
		/// Hidden two frames after a trigger that reaches the no-active-sequence path of OnTrigger.
		/// </summary>
		public GameObject ClickBlocker;
        
        /// <summary>
        /// Starts true; set false when the main tutorial ends and true again once the reward asset
        /// has loaded and the worker is granted.
        /// </summary>
        private bool receivedReward = true;

		// the tutorial sequence currently providing direction to the player
		private TutorialSequence currentActiveSequence;
		// last time a single input was registered - used for time-based trigger
		private DateTime lastSingleInputTime;
		// list of visual objects enabled by previous view's AddToActiveVisualObjects call
		private List<GameObject> activeVisualObjects;
		/// <summary>
		/// Holds DateTime.MinValue until IgnoreTriggersBriefly is called, so no ignore window
		/// exists before that.
		/// </summary>
		private DateTime ignoreTriggersStartTime;

		/// <summary>
		/// Initialize the TutorialManager and all of its child tutorial sequences.
		/// </summary>
		public void Initialize()
		{
            // Loops over the live Count because entries may be removed during iteration.
            for (int i = 0; i < Sequences.Count; i++)
            {
                if (Sequences[i] != null)
                {
                    Sequences[i].Initialize(this);
                }
                else
                {
                    // The post-decrement keeps the index on the element that slides into the
                    // removed slot, e.g. [A, null, B]: i=1 removes null, i becomes 0, the loop
                    // increments to 1 and reaches B.
                    Sequences.RemoveAt(i--);
                }
            }

			// These handlers turn service events into NameChanged, AnyTimerInstantCompleted and
			// BuildOrReinforceTimerCompleted triggers.
			userDataManager.OnNameSet += OnNameSet;
			timerManager.OnTimerInstantCompleted += OnTimerInstantComplete;
            timerManager.OnTimerCompleted += OnBuildTimerComplete;

			// Seeding with the current time means a LegalSingleInput within 0.5 seconds of
			// Initialize is rejected.
			lastSingleInputTime = DateTime.Now;
			activeVisualObjects = new List<GameObject>();
		}

		/// <summary>
		/// Coroutine call to activate tutorial on the next frame
		/// </summary>
		/// <param name="trigger">Trigger.</param>
		public void OnDelayedTrigger(TutorialTrigger trigger)
		{
			// Started on GlobalManager because this object deactivates itself while no step is
			// shown, and Unity cannot run coroutines on an inactive object.
			GlobalManager.Instance.StartCoroutine (DoDelayedTrigger (trigger));
		}

		/// <summary>
		/// Activate tutorial trigger.
		/// </summary>
		public bool OnTrigger(TutorialTrigger trigger)
		{
            // If player has skipped tutorial, ignore any trigger calls
            if (userDataModel.TutorialFlags.Contains ("_SKIP_TUTORIAL")) {
                // Deactivating the manager's own object keeps it hidden for the rest of the
                // session; the trigger is reported as not handled.
                this.gameObject.SetActive(false);
                return false;
            }

			// If the trigger is a legal single input, use it to update lastSingleInputTime
			if (trigger == TutorialTrigger.LegalSingleInput)
            {
                // A rejected input does not refresh lastSingleInputTime, so only accepted inputs
                // restart the 0.5 second wait.
                if (!IsReadyForNextSingleInput())
                {
                    return false;
                }

                lastSingleInputTime = DateTime.Now;
            }

            // Hack fix for transparent black tutorial screen blocking touch input for ~2 seconds after combat location is loaded
            if ((DateTime.Now - ignoreTriggersStartTime) < TimeSpan.FromSeconds(IgnoreTriggersTimeSecs))
            {
                return false;
            }

			// Pass the trigger to the current sequence if one exists
			if (currentActiveSequence != null)
			{
                // The sequence returns false only when it has no step or its step started under
                // 0.5 seconds ago; otherwise it returns true even when no progression matched.
                // This path returns before the click blocker is scheduled.
                return currentActiveSequence.OnTrigger(trigger);
			}
			else
			{
				// Leaves currentActiveSequence null when no sequence matches this trigger.
				ActivateFirstValidSequence(trigger);

				// If a main tutorial is needed, defer to the Next Game tutorial now that the main tutorial is complete
				if (!IsTutorialActive() && trigger == TutorialTrigger.HomeSceneStarted)
				{
					// A home scene start with nothing specific to show falls back to whichever
					// sequence waits on PreviousTutorialFinished.
					ActivateFirstValidSequence(TutorialTrigger.PreviousTutorialFinished);
				} 
				else if (!IsTutorialActive () && trigger == TutorialTrigger.PreviousTutorialFinished && !userDataModel.TutorialFlags.Contains ("_TUTORIAL_DONE")) {			
					// Passing an empty list makes every current visual object exit before the main
					// tutorial is marked done.
					UpdateActiveVisualObjects (new List<GameObject> ());

					HandleMainTutorialEnded ();
				}

				// The manager's object stays active only while a sequence points at a step.
				this.gameObject.SetActive(IsTutorialActive());
			}
            
			GlobalManager.Instance.StartCoroutine(this.DisableClickBlockerAfterDelay());
            
			return true;
		}

        /// <summary>
        /// Waits two frames before hiding the blocker.
        /// </summary>
        private IEnumerator DisableClickBlockerAfterDelay()
        {
            yield return null;
            yield return null;
            ClickBlocker.SetActive(false);
        }

		public bool IsReadyForNextSingleInput()
		{
			// Strictly greater: an input exactly 0.5 seconds after the last accepted one is still
			// rejected.
			return DateTime.Now - lastSingleInputTime > TimeSpan.FromSeconds(SecondsPerSingleInput);
		}

		public bool CurrentStepJustStarted()
		{
			if (currentActiveSequence != null)
			{
				return currentActiveSequence.CurrentStepJustStarted();
			}

			return false;
		}

		/// <summary>
		/// Called by a tutorial sequence when it is complete to allow next sequence to activate.
		/// </summary>
		public void OnCurrentSequenceComplete()
		{
			// Visuals are scheduled off before the sequence completes. Calling this with no active
			// sequence throws at the Complete call.
			DeactiveActivatedVisualObjects ();

			currentActiveSequence.Complete();
			currentActiveSequence = null;

            // Re-enters OnTrigger with no active sequence, so the next eligible sequence is
            // chosen, or the main tutorial end is handled.
            OnTrigger(TutorialTrigger.PreviousTutorialFinished);
		}

		/// <summary>
		/// Returns true if the current tutorial needs to control the UI.
		/// </summary>
		public bool IsTutorialActive()
		{
			return currentActiveSequence != null	// If there is an active sequence
				&& currentActiveSequence.CurrentStep != null;	// And it is pointing at a step
		}

		/// <summary>
		/// Returns true if the screen is being dragged by player inputs is allowed.
		/// </summary>
		public bool AllowDragAndZoom()
		{
			return !IsTutorialActive()	// If tutorial isn't active
				|| (currentActiveSequence != null 
				&& currentActiveSequence.CurrentStep != null 
				&& currentActiveSequence.CurrentStep.AllowDragAndZoom);
		}

		/// <summary>
		/// Determines whether a touch position is valid for the current tutorial step.
		/// </summary>
		public bool IsInputValid(Vector3 inputPos, out Vector3 correctedInput)
		{
			// With no step shown, every touch passes through unchanged.
			if (!IsTutorialActive())
			{
				correctedInput = inputPos;
				
				return true;
			}

			if (currentActiveSequence.CurrentStep.InputArea == null)
			{
				correctedInput = inputPos;

				// A step without an input area accepts any touch, unless it waits for a
				// touch-to-continue.
				return !currentActiveSequence.CurrentStep.IsTouchToContinue;
			}

			RectTransform tfInput = (RectTransform) currentActiveSequence.CurrentStep.InputArea.transform;
			Vector2 touchPos = new Vector2(inputPos.x, inputPos.y);
			Vector2 localPosition;
			// A null camera treats the point as a screen-space overlay canvas position; the result
			// is local to the input area's pivot.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(tfInput, touchPos, null, out localPosition);

			// Comparing against the rect in that same local space tells whether the touch landed
			// inside the highlighted area.
			bool inputIsValid = tfInput.rect.Contains(localPosition);
			correctedInput = inputPos;

			if (inputIsValid)
			{
				if (currentActiveSequence.CurrentStep.InputAlwaysHitsCenter)
				{
					// Snaps the touch to the area's screen-space center, so the input behind lands
					// on a fixed point.
					correctedInput = UiUtil.GetScreenPositionOfRectTransform(tfInput, null);
				}

				return true;
			}
			else
			{
				return false;
			}
        }

        /// <summary>
        /// Clears the tutorial flags and marks the tutorial as skipped.
        /// </summary>
        public void SkipTutorial()
        {
            // Clearing first means the server receives a list holding only the skip flag, which
            // OnTrigger and the completion checks look for.
            userDataModel.TutorialFlags.Clear();
            userDataModel.TutorialFlags.Add("_SKIP_TUTORIAL");

            var command = new UpdateTutorialFlagsCommand(userDataModel.TutorialFlags);
            command.Send();

            if (currentActiveSequence != null)
            {
                if (currentActiveSequence.CurrentStep != null)
                {
                    currentActiveSequence.CurrentStep.gameObject.SetActive(false);
                    currentActiveSequence.CurrentStep = null;
                }
                currentActiveSequence.gameObject.SetActive(false);
                currentActiveSequence = null;
            }

            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// Completes the remaining steps of the currently active tutorial sequence.
        /// </summary>
        public void SkipTutorialSequence()
        {
            if (currentActiveSequence == null)
            {
                return;
            }

            // Defaults to Count so the completion loop does nothing when no step is current.
            int i = currentActiveSequence.Steps.Count;
            if (currentActiveSequence.CurrentStep != null)
            {
                currentActiveSequence.CurrentStep.gameObject.SetActive(false);
                // Completion starts at the current step and includes it.
                i = currentActiveSequence.Steps.IndexOf(currentActiveSequence.CurrentStep);
            }
            currentActiveSequence.gameObject.SetActive(false);

            // complete
            for (; i < currentActiveSequence.Steps.Count; i++)
            {
                // Completes every later step in list order, whether or not the progression graph
                // would have reached it.
                currentActiveSequence.Steps[i].Complete();
            }
            // Completes the sequence itself and raises PreviousTutorialFinished to chain onward.
            OnCurrentSequenceComplete();
        }

        /// <summary>
        /// Clears every flag, including the skip and done flags, then raises
        /// PreviousTutorialFinished so the first sequence waiting on it and needing no flags can
        /// start.
        /// </summary>
        public void RestartTutorial()
        {
            if (currentActiveSequence != null)
            {
                // completely destroy the active sequence
                if (currentActiveSequence.CurrentStep != null)
                {
                    currentActiveSequence.CurrentStep.gameObject.SetActive(false);
                }
                currentActiveSequence.gameObject.SetActive(false);
                currentActiveSequence = null;
            }

            // Send the user to the main tutorial.
            // Completely clear all tutorial flags.
            userDataModel.TutorialFlags.Clear();
            var command = new UpdateTutorialFlagsCommand(userDataModel.TutorialFlags);
            command.Send();
            OnTrigger(TutorialTrigger.PreviousTutorialFinished);
        }

        public bool IsEditModeDisallowed()
        {
            // Safe to dereference CurrentStep because IsTutorialActive has just confirmed it is
            // not null.
            return IsTutorialActive() && currentActiveSequence.CurrentStep.DisallowEditMode;
        }

		/// <summary>
		/// Diffs the new visual set against the old one. New objects enter with an entry animation,
		/// unless a same-named object facing the same way is already shown; that counts as a
		/// cut-in, and the old object skips its exit animation. Objects dropped from the list play
		/// an exit animation and hide after one second, or hide at end of frame.
		/// </summary>
		public void UpdateActiveVisualObjects(List<GameObject> objectsBecomingActive)
		{
			List<GameObject> objectsUsingEntryCutIn = new List<GameObject> ();
			for (int i = 0; i < objectsBecomingActive.Count; ++i) {
				if (!activeVisualObjects.Contains (objectsBecomingActive [i])) { //Enter
					// Briefly active so the object's children can be inspected; it is turned off
					// again below and re-enabled at end of frame.
					objectsBecomingActive [i].SetActive (true);
					bool playEntryAnim = false;

					Animator characterAnimator = objectsBecomingActive [i].GetComponentInChildren<Animator>(true);

					if (characterAnimator != null && HasAnimParam (characterAnimator, EntryTriggerName)) {
						GameObject alternatePoseToMatch = GetAlternateActivePose (objectsBecomingActive [i]);
						if (alternatePoseToMatch == null) {
							playEntryAnim = true;
						} else {
							objectsUsingEntryCutIn.Add (alternatePoseToMatch);
                            
                        }
					}

					objectsBecomingActive [i].SetActive (false);
                    
					// Deferred activation lets exits scheduled in the same frame run first.
					GlobalManager.Instance.StartCoroutine (ActivateOnNextFrame (objectsBecomingActive [i], playEntryAnim));
				}
			}
            
			for (int i = 0; i < activeVisualObjects.Count; ++i) {
				if (!objectsBecomingActive.Contains (activeVisualObjects [i])) { //Exit
					Animator characterAnimator = activeVisualObjects [i].GetComponentInChildren<Animator>();

					if (characterAnimator != null && HasAnimParam (characterAnimator, ExitTriggerName) && !objectsUsingEntryCutIn.Contains (activeVisualObjects [i])) {
						characterAnimator.SetTrigger (ExitTriggerName);
						GlobalManager.Instance.StartCoroutine (SetInactiveAfterDelay (activeVisualObjects [i]));
					} else {
						GlobalManager.Instance.StartCoroutine(DeactivateAtEndOfFrame(activeVisualObjects[i]));
					}
				}
			}
            
			// Copied so later changes to the caller's list do not alter the tracked set.
			activeVisualObjects = new List<GameObject> (objectsBecomingActive);
		}
        
		private void DeactiveActivatedVisualObjects()
		{
			for (int i = 0; i < activeVisualObjects.Count; ++i) {
				GlobalManager.Instance.StartCoroutine(DeactivateAtEndOfFrame(activeVisualObjects[i]));
			}

			activeVisualObjects.Clear();
		}

		/// <summary>
		/// Waiting for end of frame keeps the object visible through the current frame's rendering.
		/// </summary>
		private IEnumerator DeactivateAtEndOfFrame(GameObject objectToDeactivate)
		{
			yield return new WaitForEndOfFrame();

			objectToDeactivate.SetActive (false);
		}

		private IEnumerator ActivateOnNextFrame(GameObject objectToActivate, bool playEntryAnim)
		{
			yield return new WaitForEndOfFrame();
            
			objectToActivate.SetActive (true);

			if (playEntryAnim) {
				Animator characterAnimator = objectToActivate.GetComponentInChildren<Animator>();
				characterAnimator.SetTrigger (EntryTriggerName);
            }
		}

		private bool HasAnimParam(Animator animator, string parameterName)
		{
			for (int i = 0; i < animator.parameters.Length; i++) {
				if (animator.parameters [i].name == parameterName) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Finds an already-active object with the same name prefix and facing direction. Example:
		/// "NpcRight_Talk" has Left at -1 and Right at 3, so the prefix is "Npc" and the first
		/// active object whose name contains "Npc" and "Right" is returned. When both words appear,
		/// the earlier one decides the direction.
		/// </summary>
		private GameObject GetAlternateActivePose(GameObject npcImageObject)
		{
			string imageName = String.Empty;
			bool attemptingLeftPose;

			int lookLeftIndex = npcImageObject.name.IndexOf ("Left");
			int lookRightIndex = npcImageObject.name.IndexOf ("Right");

			int earliestIndex;
			if (lookLeftIndex >= 0 && lookRightIndex >= 0) {
				earliestIndex = Math.Min (lookLeftIndex, lookRightIndex);
				attemptingLeftPose = earliestIndex == lookLeftIndex;
			} else if (lookLeftIndex >= 0 || lookRightIndex >= 0) {
				attemptingLeftPose = lookLeftIndex >= 0;
				earliestIndex = attemptingLeftPose ? lookLeftIndex : lookRightIndex;
			} else {
				return null;
			}

			// A name beginning with the direction word gives an empty prefix, which any active
			// name contains.
			imageName = npcImageObject.name.Substring (0, earliestIndex);

			for (int i = 0; i < activeVisualObjects.Count; ++i) {
				if (activeVisualObjects [i].name.Contains (imageName)) {
					if (activeVisualObjects [i].name.Contains (attemptingLeftPose ? "Left" : "Right")) {
						return activeVisualObjects [i];
					}
				}
			}

			return null;
		}

		private IEnumerator SetInactiveAfterDelay(GameObject visualObject)
		{
			// One second leaves room for the exit animation before the object is hidden.
			yield return new WaitForSeconds (1f);

			visualObject.SetActive (false);

			// If the object was shown again during the delay, it is restored rather than left
			// hidden.
			if (activeVisualObjects.Contains (visualObject)) {
				visualObject.SetActive (true); //if the cut-in is still used, the object should be still there.
			}
		}

		/// <summary>
		/// Make sure this instance of Unity singleton is NOT DontDestroyOnLoad.
		/// </summary>
		protected override void Awake()
		{
		}

		private void OnNameSet()
		{
			OnTrigger(TutorialTrigger.NameChanged);
		}

		private void ActivateFirstValidSequence(TutorialTrigger triggerCausingActivation)
		{
			var nextSequence = GetFirstValidSequence(triggerCausingActivation);

			if (nextSequence == null)
			{
				currentActiveSequence = null;
				return;
			}

			// Exactly one sequence GameObject stays active: the one being started.
			for (int i = 0; i < Sequences.Count; i++)
			{
				if (Sequences[i] == nextSequence)
				{
					Sequences[i].gameObject.SetActive(true);
				}
				else
				{
					Sequences[i].gameObject.SetActive(false);
				}
			}

			currentActiveSequence = nextSequence;
			currentActiveSequence.BeginSequence();

            if (CheckpointEventTrackingAction != null)
            {
                CheckpointEventTrackingAction();
                CheckpointEventTrackingAction = null;
            }
		}

		private TutorialSequence GetFirstValidSequence(TutorialTrigger triggerCausingActivation)
		{
			for (int i = 0; i < Sequences.Count; i++)
			{
				// The first sequence in list order that meets its flag rules and waits on this
				// trigger wins.
				if (Sequences[i].RequirementsMet() && Sequences[i].TriggerRequiredToStart == triggerCausingActivation)
				{
					return Sequences[i];
				}
			}

			return null;
		}

		public int GetSequenceOrder(TutorialSequence sequence)
		{
			// Returns -1 for a sequence not in the list.
			return Sequences.IndexOf(sequence);
		}

		public bool HasTutorialBeenCompleted()
		{
			return userDataModel.TutorialFlags.Contains ("_TUTORIAL_DONE")
		    || userDataModel.TutorialFlags.Contains ("_SKIP_TUTORIAL");
		}

		public bool HasTutorialBeenCompletedWithReceivingReward()
		{
			// && binds before ||, so this reads (done and reward received) or skipped.
			return userDataModel.TutorialFlags.Contains ("_TUTORIAL_DONE") && receivedReward
				|| userDataModel.TutorialFlags.Contains ("_SKIP_TUTORIAL");
		}
        
        /// <summary>
        /// Only these three timer types raise the build/reinforce trigger; other completed timers
        /// are ignored.
        /// </summary>
        private void OnBuildTimerComplete(TimerEvent timer)
        {
            // BuildingUpgrade covers building construction too.
            if (timer.Type == TimerEvent.EventType.BuildingUpgrade ||
                timer.Type == TimerEvent.EventType.CargoTruckReinforce ||
                timer.Type == TimerEvent.EventType.CargoTruckUpgrade)
            {
                // Construction (reinforce timers set this also) or warehouse timer.
                OnTrigger(TutorialTrigger.BuildOrReinforceTimerCompleted);
            }
        }

		private void OnTimerInstantComplete(TimerEvent timer) {
			// instant complete some building timer
			OnTrigger (TutorialTrigger.AnyTimerInstantCompleted);
		}
        
		private void HandleMainTutorialEnded()
		{
			// Reward pending until the asynchronous load in GetFirstWorkerReward finishes.
			receivedReward = false;
			// Added without a Contains check: the only caller in this class reaches here only
			// after confirming the flag is absent.
			userDataModel.TutorialFlags.Add ("_TUTORIAL_DONE");

			var command = new UpdateTutorialFlagsCommand(userDataModel.TutorialFlags);
			command.Send();
            
			//Send Tutorial Complete Event
			TrackingEventListener.Instance.PushTrackingEvent(TrackingEventType.OnFinishedTutorial);
            GoogleAnalyticsManager.Instance.PushForTutorialComplete();

            userRefugeeManager.OnTutorialComplete ();

			// The worker reward is granted only when a home site manager resolves from the
			// context.
			if (homeSiteManager != null) {
				homeSiteManager.OnTutorialComplete ();
				GetFirstWorkerReward ();
			}
		}

		/// <summary>
		/// Picks the next unbought worker: the count already paid for is used as the index into the
		/// worker list, e.g. two bought gives entry 2. The rest runs in the asset-load callback, so
		/// receivedReward stays false until the model is loaded.
		/// </summary>
		public void GetFirstWorkerReward()
		{
			PaidPersonListData workerData = staticData.GetFirstDataComponent<PaidPersonListData>(WorkerListEntityName);
			PurchaseManager purchaseManager = context.GetInstance<PurchaseManager> ();
			int workerIndex = purchaseManager.GetPaidPersonCount(workerData);

			PaidPersonData personData = workerData.PaidPersonDataList[workerIndex];
			string refugeeId = personData.RefugeeDataName;
			RefugeeData refugeeData = userRefugeeManager.GetRefugeeData (refugeeId);

			GameObject rewardRefugeeModel = null;

            Util.AssetUtil.LoadRefugeeByID(refugeeData, staticData, assetLoader, 
                delegate(UnityEngine.Object loadedAsset) {
    			rewardRefugeeModel = GameObject.Instantiate(loadedAsset as GameObject);
    			SimulationManager.SetupRefugeeModel (refugeeData, rewardRefugeeModel);
    			rewardRefugeeModel.SetActive (true);

    			peopleInfoUIManager.DisplayPeopleInfo (userDataManager.GetLocalUserData(), refugeeId, true, null, PeopleInfoUIManager.ShowMode.Reward, rewardRefugeeModel); 
    			peopleInfoUIManager.SetRewardNoticeText (localizationManager.GetString(TutorialWorkerRewardString));

    			BuyPersonCommand buyPersonCommand = new BuyPersonCommand (personData.RefugeeDataName);
    			buyPersonCommand.Send ();

    			// Below the refugee cap the worker is accepted outside any station; at or above
    			// it, it is placed in a station.
    			if (userDataModel.Refugees.Count < userRefugeeManager.GetRefugeeMax(userDataModel))
    			{
    				userRefugeeManager.AcceptRefugeeNotInStation (userDataModel, personData.RefugeeDataName);
    			} 
    			else
    			{
    				userRefugeeManager.AddRefugeeInAnyStation (userDataModel, personData.RefugeeDataName);
    			}

                receivedReward = true;
            });
		}
        
        private IEnumerator DoDelayedTrigger(TutorialTrigger trigger)
        {
            // Waits one frame before raising the trigger.
            yield return null;

            OnTrigger(trigger);
        }

        /// <summary>
        /// Adds a tutorial flag with updating the server.
        /// </summary>
        public void AddTutorialFlag(string flagName, bool updateServer = true)
        {
            // The full flag list is sent only when the set changes; adding a flag already present
            // does nothing.
            if (!userDataModel.TutorialFlags.Contains(flagName))
            {
                userDataModel.TutorialFlags.Add(flagName);
                var command = new UpdateTutorialFlagsCommand(userDataModel.TutorialFlags);
                command.Send();
            }
        }

        public void RemoveTutorialFlag(string flagName, bool updateServer = true)
        {
            // Removing an absent flag does nothing and sends no update.
            if (userDataModel.TutorialFlags.Contains(flagName))
            {
                userDataModel.TutorialFlags.Remove(flagName);
                var command = new UpdateTutorialFlagsCommand(userDataModel.TutorialFlags);
                command.Send();
            }
        }

        public bool HasTutorialFlag(string flagName)
        {
            return userDataModel.TutorialFlags.Contains(flagName);
        }

        public bool HasTutorialFlagOrSkipped(string flagName)
        {
            // Skipping the tutorial counts as having every flag.
            return userDataModel.TutorialFlags.Contains(flagName) || userDataModel.TutorialFlags.Contains("_SKIP_TUTORIAL");
        }

        public void IgnoreTriggersBriefly()
        {
            // Opens the IgnoreTriggersTimeSecs window checked at the start of OnTrigger.
            this.ignoreTriggersStartTime = System.DateTime.Now;
        }

        #region Data Accessors

        private static Context context
        {
            get { return MainContext.Instance; }
        }

        private UserDataModel userDataModel
        {
            get { return context.GetInstance<UserDataManager>().GetLocalUserData(); }
        }

        private UserDataManager userDataManager
        {
            get { return context.GetInstance<UserDataManager>(); }
        }

        private TimerManager timerManager
        {
            get { return context.GetInstance<TimerManager>(); }
        }

        private UserRefugeeManager userRefugeeManager
        {
            get { return context.GetInstance<UserRefugeeManager>(); }
        }

		private HomeSiteManager homeSiteManager
		{
			get { return context.GetInstance<HomeSiteManager>(); }
		}

		private PeopleInfoUIManager peopleInfoUIManager
		{
			get { return context.GetInstance<PeopleInfoUIManager>(); }
		}
  
        private IStaticDataModel staticData
        {
            get { return context.GetInstance<IStaticDataModel>(); }
        }
			
		private LocalizationManager localizationManager
		{
			get { return context.GetInstance<LocalizationManager>(); }
		}

		private AssetLoader assetLoader
		{
			get { return context.GetInstance<AssetLoader>(); }
		}
        #endregion
	}
}
