/*
 * Moves one collected icon in two phases driven from Update. First comes a move-up that eases out
 * from the spawn spot to a nearby point in local space. Then a flight eases in toward a target
 * transform in world space. StartAnimation records the timings and endpoints and calls
 * ChangeSequence, which advances the phase each time the current one runs out and recomputes the
 * start and target for the flight. When the flight time is used up, the object is disabled and the
 * finish callback runs.
 */
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using System;
using UnityEngine;

namespace Obbenor.Game.UI
{
    public class CollectingEffectBehaviour : MonoBehaviour
    {
        private enum AnimSequence
        {
            None,
            MoveUp,
            FlyToUI,
        }

        public Transform ObjectTransform;
        public GameObject TrailObject;

        private bool isWorldObject;
        private float moveUpTime;
        private float flyTime;

        private bool doAnimation;
        /// <summary>
        /// None is the state before ChangeSequence first runs; Update does nothing in it.
        /// </summary>
        private AnimSequence currentSequence = AnimSequence.None;
        private Action onFinish;
        private Transform target;

        private Vector3 startPosition;
        private Vector3 targetPosition;

        private Camera UICamera;

        private float currentAnimTime;

        private static Context context { get { return MainContext.Instance; } }

        private ApoRandom apoRandom { get { return context.GetInstance<ApoRandom>(); } }

        protected void Update()
        {
            if (doAnimation == true)
            {
                switch (currentSequence)
                {
                    case AnimSequence.MoveUp:
                        UpdateMoveUp();
                        break;

                    case AnimSequence.FlyToUI:
                        UpdateFlyToUI();
                        break;
                }
            }
        }

        /// <summary>
        /// Moves the parent, not the icon itself, and flattens z to 0 so the parent sits on the UI
        /// plane.
        /// </summary>
        public void SetToUIPosition(Vector3 position)
        {
            position.z = 0;
            ObjectTransform.parent.position = position;
        }

        public void SetUICamera(Camera camera)
        {
            UICamera = camera;
        }

        public void StartAnimation (float moveUpTime, float flyTime, bool isWorldObject, Vector3 startMoveUpPosition, Vector3 endMoveUpPosition, Transform flyTargetTransform, Action onFinish)
        {
            this.moveUpTime = moveUpTime;
            this.flyTime = flyTime;
            this.isWorldObject = isWorldObject;

            this.target = flyTargetTransform;
            this.onFinish = onFinish;

            this.startPosition = startMoveUpPosition;
            this.targetPosition = endMoveUpPosition;
            this.ObjectTransform.localPosition = startMoveUpPosition;

            doAnimation = true;
            currentAnimTime = 0;
            // Reset to None so that the following ChangeSequence always begins with the move-up
            // phase, even if an earlier animation was interrupted mid-flight.
            currentSequence = AnimSequence.None;

            ChangeSequence();
        }

        public void ChangeSequence ()
        {
            if (doAnimation == false)
            {
                return;
            }

            currentAnimTime = 0;

            if (currentSequence == AnimSequence.None)
            {
                currentSequence = AnimSequence.MoveUp;
                // Move-up works in local coordinates and the flight in world coordinates, so
                // startPosition is re-read from the matching property at each switch.
                startPosition = ObjectTransform.localPosition;
            }
            else if (currentSequence == AnimSequence.None || currentSequence == AnimSequence.MoveUp)
            {
                currentSequence = AnimSequence.FlyToUI;
                startPosition = ObjectTransform.position;
                targetPosition = target.position;

                // For world objects with a UI camera, the target goes through screen space. The UI
                // camera gives a screen point, that becomes a world point, its y is replaced by
                // the negated start height, and the main camera turns it back into a screen point.
                // UpdateFlyToUI converts that screen point to a world point each frame.
                if (isWorldObject == true && UICamera != null)
                {
                    targetPosition = UICamera.WorldToScreenPoint(targetPosition);
                    targetPosition.z = 0;

                    Vector3 worldPosition = InputAuxiliary.GetWorldPosFromScreenPos(targetPosition);
                    worldPosition.y = -startPosition.y;

                    targetPosition = Camera.main.WorldToScreenPoint(worldPosition);
                }
                else if (isWorldObject == false)
                {
                    // UI objects keep their own depth, so the flight stays in one plane.
                    targetPosition.z = startPosition.z;
                }

                if (TrailObject != null)
                {
                    TrailObject.SetActive(true);
                }
            }
        }

        protected void UpdateMoveUp ()
        {
            // A zero moveUpTime passes this test on the first frame, so the phase is skipped and
            // the division below is never reached.
            if (currentAnimTime >= moveUpTime)
            {
                ChangeSequence();

                return;
            }

            // Eased-out progress: f(t) = 2Tt − t², divided by f(T) = T². With T = 1 and t = 0.5
            // this is 0.75, so the icon covers three quarters of the distance in half the time.
            float maxTrailTime = GetMoveUpSpeed(moveUpTime, moveUpTime);
            float currentTrailTime = GetMoveUpSpeed(moveUpTime, currentAnimTime);

            Vector3 position = Vector3.Lerp(startPosition, targetPosition, currentTrailTime / maxTrailTime);

            ObjectTransform.localPosition = position;

            currentAnimTime += Time.deltaTime;
            // Clamping makes the last frame land exactly on the end point before the next Update
            // switches phase.
            currentAnimTime = Mathf.Min(currentAnimTime, moveUpTime);
        }

        private float GetMoveUpSpeed (float totalTime, float currentTime)
        {
            return -currentTime * (currentTime - (2 * totalTime));
        }

        protected void UpdateFlyToUI ()
        {
            if (currentAnimTime >= flyTime)
            {
                doAnimation = false;
                // The object is disabled before the callback runs, so the callback sees it already
                // hidden.
                gameObject.SetActive(false);

                if (onFinish != null)
                {
                    onFinish.Invoke();
                }

                return;
            }

            Vector3 target = targetPosition;

            if (isWorldObject == true)
            {
                target = InputAuxiliary.GetWorldPosFromScreenPos(targetPosition);
                // Height is held at the start y, so world objects fly along a level path.
                target.y = startPosition.y;
            }

            // Eased-in progress t²/T²: with T = 1 and t = 0.5 the icon is a quarter of the way
            // there, and it speeds up as it nears the target.
            float maxTrailTime = GetFlySpeed(flyTime);
            float currentTrailTime = GetFlySpeed(currentAnimTime);

            Vector3 position = Vector3.Lerp(startPosition, target, currentTrailTime / maxTrailTime);

            ObjectTransform.position = position;

            currentAnimTime += Time.deltaTime;
            currentAnimTime = Mathf.Min(currentAnimTime, flyTime);
        }

        private float GetFlySpeed(float currentTime)
        {
            return currentTime * currentTime;
        }
    }
}
