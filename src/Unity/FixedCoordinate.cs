/*
 * Each frame, pins the chosen axes of a target transform's position to fixed values and leaves the
 * other axes free. LocalRotation chooses between local and world position.
 */
using UnityEngine;

namespace Obbenor.Game.Unity
{
	public class FixedCoordinate : MonoBehaviour
	{
		public Transform TargetTransform;
		public bool XCoordination;
		public bool YCoordination;
		public bool ZCoordination;
		public Vector3 Position;
		public bool LocalRotation;

		///////////////////////////////////////////////////////////////////////////////////////
		// Core Functionality
		///////////////////////////////////////////////////////////////////////////////////////
		#region Core Functionality

		private void Update()
		{
			// For example, with only XCoordination set, Position.x of 2 and the target at (5, 1,
			// 0), the target is moved to (2, 1, 0).
			var rotation = this.GetRotation();
			if (XCoordination) rotation.x = Position.x;
			if (YCoordination) rotation.y = Position.y;
			if (ZCoordination) rotation.z = Position.z;

			SetRotation(rotation);
		}

		#endregion Core Functionality

		///////////////////////////////////////////////////////////////////////////////////////
		// Private
		///////////////////////////////////////////////////////////////////////////////////////
		#region Private

		private Vector3 GetRotation()
		{
			// Reads localPosition when LocalRotation is set and world position otherwise;
			// SetRotation writes back to the same space.
			return this.LocalRotation ? this.TargetTransform.localPosition : this.TargetTransform.position;
		}

		private void SetRotation(Vector3 position)
		{
			if (LocalRotation) {
				TargetTransform.localPosition = position;
			} else {
				TargetTransform.position = position;
			}
		}
		#endregion Private
	}
}
