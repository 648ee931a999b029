/*
 * Scales a trail's width by how closely the target's movement each frame lines up with the
 * camera's right axis, taken once at Start. Movement along that axis gives MaxWidth; movement
 * across it gives MinWidth.
 */
namespace Obbenor.Game.Unity
{
    using UnityEngine;

    public class TrailRendererComponent : MonoBehaviour
    {
        public TrailRenderer Trail;
        public Transform TargetTransform;
        public float MinWidth;
        public float MaxWidth;

        private Vector3 lastPosition;
        private Vector3 referenceDirection;

        private void Start()
        {
            referenceDirection = Camera.main.transform.right;
            lastPosition = TargetTransform.position;
        }

        void Update()
        {
            Vector3 deltaPosition = TargetTransform.position - lastPosition;
            float dot = Vector3.Dot(referenceDirection, deltaPosition.normalized);
            // A zero dot, which also happens when the target does not move because a zero vector
            // normalizes to zero, keeps the last width. Example: Min 0.1, Max 0.5, dot -0.5 gives
            // 0.4 × 0.5 + 0.1 = 0.3.
            if (dot != 0)
            {
                Trail.widthMultiplier = (MaxWidth - MinWidth) * Mathf.Abs(dot) + MinWidth;
            }
            lastPosition = TargetTransform.position;
        }
    }
}
