using Obbenor.Game.UI;
using UnityEngine;

namespace Obbenor.Game.Unity
{
	/// <summary>
	/// Used on the Inside camera to stay in sync with the Outside camera.
	/// </summary>
	public class FieldOfViewMatcher : MonoBehaviour
	{
		///////////////////////////////////////////////////////////////////////////////////////
		// Editor Vars/Accessors
		///////////////////////////////////////////////////////////////////////////////////////
		#region Vars Accessors

		public Camera CameraToMatch;
		private Camera thisCamera;

		#endregion Vars Accessors

		///////////////////////////////////////////////////////////////////////////////////////
		// Core Functionality
		///////////////////////////////////////////////////////////////////////////////////////
		#region Core Functionality

		protected void Start()
		{
			// Assumes this object carries a Camera and CameraToMatch is assigned, since Update
			// reads both without checks.
			thisCamera = GetComponent<Camera>();
		}
		protected void Update()
		{
			// Writes only on change, copying just the field of view every frame, not position or
			// other settings.
			if (thisCamera.fieldOfView != CameraToMatch.fieldOfView) {
				thisCamera.fieldOfView = CameraToMatch.fieldOfView;
			}
		}

		#endregion Core Functionality
	}
}
