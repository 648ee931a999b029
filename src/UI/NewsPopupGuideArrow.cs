/*
 * Places a guide arrow on a UI canvas and removes it on the first tap. The first SetArrowPlace
 * overload anchors the arrow at fixed canvas coordinates and copies the reference object's canvas
 * scaler match setting. The second overload finds a named child in an object's hierarchy and
 * tracks it every frame, projecting its world position through the given camera. If that child or
 * the camera cannot be found, the arrow destroys itself at once.
 */
using Obbenor.Game.Core;
using Obbenor.Game.IOC;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using UnityEngine;
using UnityEngine.UI;
using Graphic = UnityEngine.UI.Graphic;

namespace Obbenor.Game.UI
{
	public class NewsPopupGuideArrow : MonoBehaviour
	{
		public RectTransform ArrowObject;
		public RectTransform CanvasRectTransform;
		public CanvasScaler CanvasScaler;

		/// <summary>
		/// Destroy takes effect only at the end of the frame, so this flag keeps later calls in the
		/// same frame from destroying the object again.
		/// </summary>
		private bool destroying = false;

		private Transform targetTransform;
		private Camera cameraOnTarget;

		public void SetArrowPlace(GameObject referenceObject, float positionX, float positionY, float anchorX, float anchorY)
		{
			var referenceCanvasScaler = referenceObject.GetComponentInChildren<CanvasScaler>();
			if (referenceCanvasScaler != null)
			{
				CanvasScaler.matchWidthOrHeight = referenceCanvasScaler.matchWidthOrHeight;
			}

			Vector2 anchor = new Vector2(anchorX, anchorY);
			// Equal min and max anchors pin the arrow to one point, and the position given next is
			// the offset from that point.
			ArrowObject.anchorMax = anchor;
			ArrowObject.anchorMin = anchor;

			Vector2 positionOffset = new Vector2(positionX, positionY);
			ArrowObject.anchoredPosition = positionOffset;
		}

		public void SetArrowPlace(Camera cameraOnTarget, Transform referenceObject, string parentObjectName, string objectName)
		{
			Transform target = null;
			// The lookup has two steps: the parent name under the reference, then the object name
			// under that parent. An empty parent name leaves target null even when objectName is
			// given, so the arrow destroys itself.
			if (!string.IsNullOrEmpty(parentObjectName) && referenceObject != null)
			{
				target = referenceObject.FindDeepChild(parentObjectName);
			}
			if (!string.IsNullOrEmpty(objectName) && target != null)
			{
				target = target.FindDeepChild(objectName);
			}
			
			if (target == null || cameraOnTarget == null)
			{
				SelfDestroy();
				return;
			}

			this.cameraOnTarget = cameraOnTarget;
			this.targetTransform = target;
			UpdatePosition();
		}

		protected void Update()
		{
			// Any single input anywhere dismisses the arrow.
			if (!destroying && InputAuxiliary.IsSingleInputDown())
			{
				SelfDestroy();
			}

			if (this.targetTransform != null && this.cameraOnTarget != null)
			{
				UpdatePosition();
			}
		}

		protected void SelfDestroy()
		{
			if (!destroying)
			{
				Destroy(this.gameObject);
				destroying = true;
			}
		}

		protected void UpdatePosition()
		{
			if (this.targetTransform != null && this.cameraOnTarget != null)
			{
				// Projects world space to the viewport and then to screen pixels. z is zeroed and
				// the pixel coordinates are written directly to the arrow's world position.
				var positionOnViewport = cameraOnTarget.WorldToViewportPoint(this.targetTransform.position);
				var screenSpace = cameraOnTarget.ViewportToScreenPoint(positionOnViewport);
				screenSpace.z = 0f;
				ArrowObject.position = screenSpace;
			}
		}
	}
}
