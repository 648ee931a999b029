/*
 * Exposes a single method that, when called, fires whatever listeners are set up on EventList in
 * the inspector.
 */
using UnityEngine;
using System;

namespace Obbenor.Game.Unity
{
	#region EventReceiver

	/// <summary>
	/// Event callback.
	/// </summary>
	public class EventCallbackReciever : MonoBehaviour {
		#region EventCallback

		/// <summary>
		/// Marked Serializable so that Unity stores the EventList field and shows it for editing.
		/// </summary>
		[Serializable]
		public class EventCallback : UnityEngine.Events.UnityEvent {
		}

		#endregion EventCallback

		///////////////////////////////////////////////////////////////////////////////////////
		// Public
		///////////////////////////////////////////////////////////////////////////////////////
		#region Public

		public EventCallback EventList;

		public void OnEventCallback() {
			if (EventList != null) {
				EventList.Invoke();
			}
		}

		#endregion Public
	}

	#endregion EventReceiver
}
