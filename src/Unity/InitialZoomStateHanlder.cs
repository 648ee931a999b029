/*
 * Lets an animator state drive the world camera: every state update passes the state info to
 * WorldCamera.UpdateCamera, and leaving the state invokes the camera's callback if one is set.
 */
using UnityEngine;

namespace Obbenor.Game.Unity
{
	public class InitialZoomStateHanlder : StateMachineBehaviour
	{
		private WorldCamera worldCamera;

		public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			// Looked up lazily and tried again on each update until the main camera has a
			// WorldCamera.
			if (this.worldCamera == null)
			{
				this.worldCamera = Camera.main.GetComponent<WorldCamera>();
			}
			if (this.worldCamera != null)
			{
				this.worldCamera.UpdateCamera(stateInfo);
			}
		}

		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if (this.worldCamera != null && this.worldCamera.UpdateCameraCallback != null)
			{
				this.worldCamera.UpdateCameraCallback.Invoke();
			}
		}
	}
}
