/*
 * Turns the object about the vertical axis to face a target, measured from its rotation at Awake.
 */
using UnityEngine;

namespace Obbenor.Game
{
    namespace Unity
    {
        public class LookAtAttackTarget : MonoBehaviour
        {
            public GameObject PointInForwardDirection;

            Vector3 defaultLookVector;
            Quaternion initialRotationOffset;

            public void Awake()
            {
                // The reference direction comes from a forward marker object, or from world
                // forward if no marker is set; height is ignored.
                defaultLookVector = PointInForwardDirection != null ? (PointInForwardDirection.transform.position - transform.position) : Vector3.forward;
                defaultLookVector.y = 0.0f; // Only concerned with XZ plane

                initialRotationOffset = transform.rotation;
            }

            public void UpdateFocus(Vector3 lookTarget)
            {
                Vector3 newLookVector = lookTarget - transform.position;
                newLookVector.y = 0.0f; // Only concerned with XZ plane

                Quaternion prevParentRotation = transform.parent != null ? Quaternion.Inverse(transform.parent.rotation) : Quaternion.identity;

                // The rotation from Awake, the inverse of the parent's current rotation and the
                // flat turn from the reference direction to the target direction are combined into
                // a local rotation. A reference of (0, 0, 1) and a target straight along +x give a
                // 90° turn about y.
                transform.localRotation = initialRotationOffset * prevParentRotation * Quaternion.FromToRotation(defaultLookVector, newLookVector);
            }
        }
    }
}
