using UnityEngine;

namespace Obbenor.Game.Unity
{
	/// <summary>
	/// Used to toggle visibilty of geometry (Used for animations).
	/// </summary>
	public class GeometryToggle : MonoBehaviour
	{
		/// <summary>
		/// The object to toggle.
		/// </summary>
		public GameObject ObjectToToggle;

		///////////////////////////////////////////////////////////////////////////////////////
		// Core Functionality
		///////////////////////////////////////////////////////////////////////////////////////
		#region Core Functionality

		public void ToggleGeometry()
		{
			// Flips the object's own active flag, so each call from an animation event reverses
			// the last one.
			ObjectToToggle.SetActive(!ObjectToToggle.activeSelf);
		}

		#endregion Core Functionality
	}
}
