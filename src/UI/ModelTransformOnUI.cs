/*
 * Applies inspector-set local scale, position and rotation to ModelTransform; each of the three
 * can be skipped with its flag.
 */
using UnityEngine;

namespace Obbenor.Game.UI
{
	public class ModelTransformOnUI : MonoBehaviour
	{
		public Transform ModelTransform;
		public Vector3 Scale = Vector3.one;
		public Vector3 Position;
		public Vector3 Rotation;
		public Renderer ModelBasisRenderer;
		public Transform ModelBasisTransform;

		public void SetTransformOnUI(bool setScale = true, bool setPosition = true, bool setRotation = true)
		{
			if (setScale)
			{
				ModelTransform.localScale = Scale;
			}
			
			if (setPosition)
			{
				ModelTransform.localPosition = Position;
			}

			if (setRotation)
			{
				// Rotation holds Euler angles in degrees.
				ModelTransform.localRotation = Quaternion.Euler(Rotation);
			}
		}
	}
}
