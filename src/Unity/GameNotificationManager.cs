/*
 * Queues short on-screen text messages and shows them on a fixed set of Text lines, fading each
 * one out before it expires. ShowMessage puts new messages into a pending queue, or into a holding
 * list when they are tied to a scene that is not active. OnSceneLoaded moves held messages back
 * once their scene loads. Update, while not paused, expires shown messages and moves the head of
 * the pending queue onto screen after its delay. RefreshMessages then redraws every line.
 * Initialize starts the manager paused, so SetPaused(false) must be called before anything is
 * shown.
 */
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Obbenor.Game.Core;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Obbenor.Game.Unity
{
	/// <summary>
	/// Keeps track of notification messages to be displayed on screen.
	/// </summary>
	public class GameNotificationManager : UnitySingleton
    {
		/// <summary>
		/// RefreshMessages starts fading once fewer than DisplayTimeSeconds remain. It divides the
		/// remaining time by FadeTimeSeconds, so the alpha passes through 1 with one second left
		/// and reaches 0 at expiry.
		/// </summary>
		private const float DisplayTimeSeconds = 2f;
		private const float FadeTimeSeconds = 1f;
		private const float DisplayTimeDelay = 1f;

		///////////////////////////////////////////////////////////////////////////////////////
		// Types
		///////////////////////////////////////////////////////////////////////////////////////
		#region Types
		public enum InGameMessageType
		{
			Notice,
			Alert
		}

		/// <summary>
		/// WaitingTime adds up frame time only while the message is at the head of the pending
		/// queue and a line is free. It is compared against DisplayTimeDelay.
		/// </summary>
		private class InGameMessage
		{
			public InGameMessageType MessageType;
            public string Message;
			public DateTime ExpirationTime;
			public float DisplayTimeDelay;
			public float WaitingTime;
            public string SpecialScene;
            public int Id;
        }

        #endregion Types
        ///////////////////////////////////////////////////////////////////////////////////////
        // Public Vars/Accessors
        ///////////////////////////////////////////////////////////////////////////////////////
        #region Public Vars/Accessors

        public Color NoticeTextColour;
        public Color NoticeOutlineColour;
        public Color AlertTextColour;
		public Color AlertOutlineColour;
		public List<Text> MessageLines;
		public List<Outline> MessageOutlines;

        #endregion Public Vars/Accessors
        ///////////////////////////////////////////////////////////////////////////////////////
        // Private Vars/Accessors
        ///////////////////////////////////////////////////////////////////////////////////////
        #region Private Vars/Accessors

        private List<InGameMessage> currentMessages;
		private List<InGameMessage> pendingMessages;
        private List<InGameMessage> holdingMessages;
        private bool paused;
		private BackendNotificationHandler backendHandler;
        /// <summary>
        /// Stays true until a scene named after UI.Scene.Home loads. Until then, ShowMessage drops
        /// messages not flagged showWhenRevisit.
        /// </summary>
        private bool enterHomeSceneFirstTime = true;

        /// <summary>
        /// Optional hooks: PlayError is invoked for each Alert passed to ShowMessage. When
        /// CheckEnableNotifying returns false, Update does nothing that frame.
        /// </summary>
        public Action PlayError;
        public Func<bool> CheckEnableNotifying;

        private static Context context {
            get { return MainContext.Instance; }
        }

        private HomeSiteAudioManager homeSiteAudioManager {
            get { return context.GetInstance<HomeSiteAudioManager>(true); }
        }

        #endregion Private Vars/Accessors

        ///////////////////////////////////////////////////////////////////////////////////////
        // Public Interface
        ///////////////////////////////////////////////////////////////////////////////////////
        #region Public Interface

        public void Initialize()
        {
			// The backend handler is created here and given this manager. Update calls its Update
			// only while unpaused.
			paused = true;
			backendHandler = new BackendNotificationHandler (this);
		}

		public void ShowMessage (string message, InGameMessageType messageType, float displayTimeDelay = DisplayTimeDelay)
        {
            ShowMessage(message, messageType, null, false, -1, displayTimeDelay);
        }

        public void ShowMessage(string message, InGameMessageType messageType, string scene, bool showWhenRevisit, int id, float displayTimeDelay = DisplayTimeDelay)
        {

            // Before the first Home scene load, only showWhenRevisit messages get through. Among
            // those, a message whose id (other than -1) is already pending is dropped as a
            // duplicate.
            if (!showWhenRevisit && enterHomeSceneFirstTime) {
                return;
            }

            if (showWhenRevisit && enterHomeSceneFirstTime) {
                for (int i = 0; i < pendingMessages.Count; i++) {
                    if (id != -1 && pendingMessages[i].Id == id) {
                        return;
                    }
                }
            }

            // first item no delay, right after item is in the delay
            if (pendingMessages.Count == 0 && currentMessages.Count == 0) {
                // When nothing is pending or shown, the message gets no delay, so a lone message
                // appears on the next unpaused frame.
                displayTimeDelay = 0f;
            }

			var inGameMessage = new InGameMessage () 
			{
                Message = message,
				MessageType = messageType,
                SpecialScene = scene,
				DisplayTimeDelay = displayTimeDelay,
                Id = id
			};

            // The error sound plays at enqueue time, even for an Alert that is then held for
            // another scene.
            if (PlayError != null && messageType == InGameMessageType.Alert) {
                PlayError();
            }

            // A message tied to a scene other than the active one waits in holdingMessages until
            // OnSceneLoaded sees that scene.
            if (!String.IsNullOrEmpty(scene)) {
                if (SceneManager.GetActiveScene().name != scene) {
                    this.holdingMessages.Add(inGameMessage);
                    return;
                }
            }

            // Zero-delay messages jump to the front of the queue. Delayed ones go to the back, so
            // each waits its turn at the head.
            if (displayTimeDelay <= 0f) {
				pendingMessages.Insert (0, inGameMessage);
			} else {
				pendingMessages.Add (inGameMessage);
			}
		}

		public void ClearNotifications()
        {
			// Held scene-bound messages are kept. Only the shown and pending lists are emptied
			// before the lines are redrawn.
			currentMessages.Clear ();
			pendingMessages.Clear ();

			RefreshMessages ();
		}

		public void SetPaused(bool paused)
        {
			this.paused = paused;
		}

        public void ToggleVisibility (bool visible)
        {
            for (int i = 0; i < this.MessageLines.Count; ++i) {
                // Only changes active state. RefreshMessages, run on each unpaused Update, sets
                // each line's active state again from currentMessages.
                this.MessageLines[i].gameObject.SetActiveIfNot(visible);
            }
        }
		#endregion Public Interface

		///////////////////////////////////////////////////////////////////////////////////////
		// Unity Overrides
		///////////////////////////////////////////////////////////////////////////////////////
		#region Unity Overrides
		protected void Start () 
		{
			// The shown and pending lists exist only after Start. ShowMessage and Update read them
			// without null checks.
			currentMessages = new List<InGameMessage> ();
			pendingMessages = new List<InGameMessage> ();
		}

        protected override void Awake()
        {
            holdingMessages = new List<InGameMessage>();
            // Subscribed in Awake, with holdingMessages created just before, so held messages can
            // be released on every later scene load.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        protected void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name == UI.Scene.Home.ToString()) {
                this.enterHomeSceneFirstTime = false;
            }

            // Walks backwards so that RemoveAt does not shift entries that have not yet been
            // checked.
            for (int i = this.holdingMessages.Count - 1; i >= 0; --i) {
                InGameMessage holdingMsg = this.holdingMessages[i];
                if (!String.IsNullOrEmpty(holdingMsg.SpecialScene) && holdingMsg.SpecialScene == scene.name) {
                    this.pendingMessages.Add(holdingMsg);
                    holdingMessages.RemoveAt(i);
                }
            }
        }

		protected void Update()
        {
            // While paused or disabled, expiry and the pending queue are skipped entirely. Shown
            // messages keep their ExpirationTime, so they may expire at once when Update resumes.
            if (paused || (CheckEnableNotifying != null && !CheckEnableNotifying())) {
                return;
            }

			if (backendHandler != null) {
				backendHandler.Update ();
			}
            for (int i = 0; i < currentMessages.Count; i++)
            {
				if (DateTime.Now > currentMessages [i].ExpirationTime) {
					// Decrementing i after RemoveAt makes the next pass recheck the entry that
					// slid into this index.
					currentMessages.RemoveAt(i--);
				}
			}

			// A new message is taken only while fewer messages are shown than there are Text
			// lines. Only the head of the queue advances.
			if (currentMessages.Count < MessageLines.Count && pendingMessages.Count > 0) {
				var upNextMessage = pendingMessages [0];
				upNextMessage.WaitingTime += Time.deltaTime;
				if (upNextMessage.WaitingTime >= upNextMessage.DisplayTimeDelay) {
					pendingMessages.RemoveAt (0);
                    if (!String.IsNullOrEmpty(upNextMessage.SpecialScene)) {
                        // The scene is checked again at display time, because the active scene may
                        // have changed while the message waited in the queue.
                        if (SceneManager.GetActiveScene().name != upNextMessage.SpecialScene) {
                            this.holdingMessages.Add(upNextMessage);
                            RefreshMessages ();
                            return;
                        }
                    }

					// Shown messages last three seconds and go in at index 0, so the newest always
					// sits on the first line.
					upNextMessage.ExpirationTime = DateTime.Now + TimeSpan.FromSeconds(3d);
					currentMessages.Insert (0, upNextMessage);
				}
			}
			RefreshMessages ();
		}

		#endregion Unity Overrides
	
		///////////////////////////////////////////////////////////////////////////////////////
		// Private Interface
		///////////////////////////////////////////////////////////////////////////////////////
		#region Private Interface

		private void RefreshMessages()
        {
			// MessageOutlines is indexed alongside MessageLines, so it must have at least as many
			// entries.
			for (int i = 0; i < MessageLines.Count; ++i) {
				if (i < currentMessages.Count) {
					MessageLines [i].text = currentMessages [i].Message;

                    Color textColour = currentMessages[i].MessageType == InGameMessageType.Notice ? NoticeTextColour : AlertTextColour;
					Color outlineColour = currentMessages [i].MessageType == InGameMessageType.Notice ? NoticeOutlineColour : AlertOutlineColour;
                    // The remaining time is in seconds, despite the name. For example, with 0.4 s
                    // left, the alpha is 0.4 / 1 = 0.4. With more than 2 s left, the colours stay
                    // unchanged.
                    var remainingMS = (float)(currentMessages[i].ExpirationTime - DateTime.Now).TotalSeconds;
                    if (remainingMS < DisplayTimeSeconds) {
                        float alpha = remainingMS / FadeTimeSeconds;
                        textColour.a = alpha;
                        outlineColour.a = alpha;
                    }

                    MessageLines[i].color = textColour;
					MessageOutlines [i].effectColor = outlineColour;

					MessageLines [i].gameObject.SetActive (true);
				} else {
					MessageLines [i].gameObject.SetActive (false);
				}
			}
		}

		#endregion Private Interface
	}
}
