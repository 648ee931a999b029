/*
 * Each frame points the object at the main camera, cached in Awake, and then applies the extra
 * Rotate euler offset.
 */
using UnityEngine;
using Obbenor.Game.Util;

namespace Obbenor.Game.Unity
{
	public class Billboard: MonoBehaviour
	{
		public Vector3 Rotate;

		private Transform objectTransform;

		private Transform cameraTransform;

		private void Awake()
		{
			objectTransform = transform;
			cameraTransform = Camera.main.transform;
		}

		public void Update()
		{
			objectTransform.LookAt (cameraTransform);
			objectTransform.Rotate (Rotate);
		}
	}
}
