/*
 * Drives a world-map camera whose zoom is a pose in an Animator clip. zoomAnimPosition is the
 * clip's normalized time, clamped between a minimum that depends on the screen's aspect ratio and
 * 1, and each zoom change replays the clip at that time and forces an Animator update. When the
 * animator enters the state watched by ZoomStateHandler, EnableUserControl ends the animated phase
 * and hands control to input. Pinch gestures, drags, focus moves and the view-limit corrections
 * all move the transform through UpdatePassiveDragging, which fires UpdateCameraCallback, and
 * pinch and scripted zooms fire it as well. CameraIsAnimating and FocusingIn keep focus moves from
 * overlapping scripted zooms or each other.
 */
using System;
using UnityEngine;
using Obbenor.Game.IOC;
using Obbenor.Game.UI;
using Obbenor.Game.Core;

namespace Obbenor.Game.Unity
{
    public class WorldCamera : MonoBehaviour
    {
        #region Variables

        /// <summary>
        /// Trigger names set on ZoomAnimator; StartInitialMovement is fired on the first scene
        /// entry.
        /// </summary>
        private const string StartInitialMovementTriggerName = "StartInitialMovement";
        private const string SkipInitialMovementTriggerName = "SkipInitialMovement";
        private const string SkipInitialMovementForMissionTriggerName = "SkipInitialMovementForMission";

        /// <summary>
        /// A two-finger gesture counts as a pinch only when the fingers' frame deltas point more
        /// than 60 degrees apart (cosine below 0.5). To start a pinch, the finger distance must
        /// also change by at least 30 pixels in one frame.
        /// </summary>
        private const float AngleCosineThresholdForZoom = 0.5f;
        private const float DistanceThresholdForZoom = 30f;

        public float MouseZoomSpeed = 0.1f;
        public float PinchZoomSpeed = 0.01f;
        /// <summary>
        /// Starts true, so FocusInObject is refused until EnableUserControl runs; AdjustZoomToLevel
        /// also holds it true while a scripted zoom plays.
        /// </summary>
        public bool CameraIsAnimating = true;
        public bool IntroAnimating = true;
        public Canvas MainCanvas;
        public bool FocusingIn = false;

        public Animator ZoomAnimator;
        /// <summary>
        /// The screen aspect ratio is clamped into this range before it is mapped to the minimum
        /// zoom position.
        /// </summary>
        public float MinRatioForFullZoomOut = 4f / 3f;
        public float MaxRatioForPartialZoomOut = 16f / 9f;

        /// <summary>
        /// World positions that the screen edges may not pass; ValidateCameraMovement moves the
        /// camera to keep them at or outside the edges.
        /// </summary>
        public GameObject LeftViewLimit;
        public GameObject RightViewLimit;
        public GameObject TopViewLimit;
        public GameObject BottomViewLimit;
        public GameObject HighlightShade;

        public float FullZoomOutAnimPosition;
        public float PartialZoomOutAnimPosition = 0.25f;
        #endregion

        #region ImportedComponents
        private static Context context
        {
            get { return MainContext.Instance; }
        }
        private SceneNavigationManager sceneNavigationManager
        {
            get { return context.GetInstance<SceneNavigationManager>(); }
        }
        private CombatModel combatModel
        {
            get { return context.GetInstance<CombatModel>(); }
        }
        #endregion

        /// <summary>
        /// Drag deltas of the previous and current call; moves apply the previous one, and
        /// CameraDragging reads it.
        /// </summary>
        private Vector3 lastFrameDrag = Vector3.zero;
        private Vector3 currentFrameDrag = Vector3.zero;
        private float originalPinchDist;
        private float originalSize;
        /// <summary>
        /// Normalized time in the animator state identified by zoomAnimStateHash; this pair is
        /// replayed on each zoom change.
        /// </summary>
        private float zoomAnimPosition;
        private int zoomAnimStateHash;
        /// <summary>
        /// Once set, FocusInObject ignores targets outside these bounds.
        /// </summary>
        private Bounds validZoomBounds;
        private bool validZoomBoundsSet = false;
        private bool skipCameraMovement = false;

        /// <summary>
        /// Invoked after camera moves and zoom updates, including the clamping moves made during
        /// validation.
        /// </summary>
        public Action UpdateCameraCallback;

        #region Properties
        public Camera CameraComp { get; private set; }
        public bool EnableCameraMovement { get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Called by ZoomStateHandler on its first state entry; after storing the animator state,
        /// it clamps the view into the limits.
        /// </summary>
        public void EnableUserControl(AnimatorStateInfo animStateInfo)
        {
            CameraIsAnimating = false;
            // we have to update these as otherwise it will start reverting back to where it was originally
            zoomAnimStateHash = animStateInfo.shortNameHash;
            zoomAnimPosition = animStateInfo.normalizedTime;

            if (!skipCameraMovement)
                ValidateCameraMovement();
        }

        /// <summary>
        /// Keeps the stored zoom state in step with the animator without validating position, then
        /// notifies listeners.
        /// </summary>
        public void UpdateCamera(AnimatorStateInfo animStateInfo)
        {
            zoomAnimStateHash = animStateInfo.shortNameHash;
            zoomAnimPosition = animStateInfo.normalizedTime;

            if (UpdateCameraCallback != null)
                UpdateCameraCallback();
        }

        #endregion

        #region Start Methods

        protected void Awake()
        {
            // Subscribed here and removed in the handler, so the start trigger fires on the first
            // scene entry only.
            sceneNavigationManager.OnSceneEnter += StartInitialCameraMovement;
        }

        private void StartInitialCameraMovement(Scene scene)
        {
            sceneNavigationManager.OnSceneEnter -= StartInitialCameraMovement;
            ZoomAnimator.SetTrigger(StartInitialMovementTriggerName);
        }

        protected void Start()
        {
            // CameraComp is null until Start runs, and ValidateCameraMovement depends on it.
            CameraComp = GetComponent<Camera>();
            EnableCameraMovement = true;
        }

        #endregion

        #region Update Methods
        public bool UpdateCameraZoom()
        {
            return UpdateCameraZoomFromTouch();
        }

        /// <summary>
        /// Moves the camera by a world-space delta. With validate true, the move is followed by
        /// clamping against the view limits; the validation and pinch code pass false.
        /// </summary>
        public void UpdatePassiveDragging(Vector3 deltaPosition, bool validate = true)
        {
            transform.position += deltaPosition;
            if (validate)
            {
                ValidateCameraMovement();

            }
            if (UpdateCameraCallback != null)
                UpdateCameraCallback();
        }

        public Vector3 UpdateActiveDragging(Vector3 previousDragPos, Vector3 currentDragPos, bool validate = true)
        {
            // The delta is the previous minus the current drag position, so the camera moves
            // opposite to the drag direction.
            return UpdateActiveDragging(previousDragPos - currentDragPos, true);
        }

        private Vector3 UpdateActiveDragging(Vector3 deltaPosition, bool validate = true)
        {
            Vector3 position = transform.position;

            lastFrameDrag = currentFrameDrag;
            currentFrameDrag = deltaPosition;

            // Moves only when both the previous and the current delta are non-zero, and applies
            // the previous frame's delta. The first frame of a drag therefore moves nothing, and
            // the camera runs one frame behind input. Returns the actual displacement, clamping
            // included.
            if (lastFrameDrag != Vector3.zero && deltaPosition != Vector3.zero)
            {
                transform.position += lastFrameDrag;
                if (validate)
                {
                    ValidateCameraMovement();
                }
                if (UpdateCameraCallback != null)
                    UpdateCameraCallback();
            }
            return transform.position - position;
        }

        public void NotifyNoDrag()
        {
            // Pushing a zero delta ends the run of drag frames; after two such calls
            // CameraDragging reports false.
            UpdateActiveDragging(Vector3.zero);
        }
        #endregion

        #region Private Methods
        bool wasZooming = false;
        private bool UpdateCameraZoomFromTouch()
        {

            // Fewer than two touches, or either touch lifting, ends any pinch.
            if (Input.touchCount < 2 || Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(1).phase == TouchPhase.Ended)
            {
                wasZooming = false;
                return false;
            }

            Vector2 deltaTouch0 = Input.GetTouch(0).deltaPosition;
            Vector2 deltaTouch1 = Input.GetTouch(1).deltaPosition;

            float deltaTouch0SqrMagnitude = deltaTouch0.sqrMagnitude;
            float deltaTouch1SqrMagnitude = deltaTouch1.sqrMagnitude;


            if (Mathf.Approximately(deltaTouch0SqrMagnitude, 0) && Mathf.Approximately(deltaTouch1SqrMagnitude, 0))
            {
                wasZooming = false;
                return false;
            }

            // If one finger is still, its normalized delta is zero and the cosine is 0, so the
            // gesture can still count as a pinch.
            float cameraAngleCosine = Vector2.Dot(deltaTouch0.normalized, deltaTouch1.normalized);
            if(cameraAngleCosine  >= AngleCosineThresholdForZoom)
            {
                wasZooming = false;
                return false;
            }

            var touch0Position = Input.GetTouch(0).position;
            var touch1Position = Input.GetTouch(1).position;

            var beforeDistance = (touch0Position - touch1Position).magnitude;
            // beforeDistance is the current finger distance. afterDistance removes each finger's
            // delta, so it is the distance one frame earlier.
            var afterDistance = (touch0Position - deltaTouch0 - touch1Position + deltaTouch1).magnitude;

            var touch0WorldPosition = InputAuxiliary.GetWorldPosFromScreenPos(touch0Position);
            var touch1WorldPosition = InputAuxiliary.GetWorldPosFromScreenPos(touch1Position);

            // World point under the fingers' midpoint, sampled before zooming so it can be kept
            // under the fingers afterwards.
            Vector3 beforeZoomWorldPoint = (touch0WorldPosition + touch1WorldPosition) / 2f;

            // A new pinch needs a 30-pixel change in distance, but once zooming has started any
            // change continues it.
            if(!wasZooming && Mathf.Abs(beforeDistance - afterDistance) < DistanceThresholdForZoom)
            {
                return false;
            }

            // Example: fingers spreading from 100 to 200 pixels give 100 / 200 = 0.5, so the
            // position rises by 0.5 * 0.01 = 0.005. Pinching from 200 to 100 gives 2, which lowers
            // it by 0.01. The result is then clamped.
            ChangeZoomAnimationPosition(-((afterDistance / beforeDistance) - 1) * PinchZoomSpeed);

            // Replaying the state at the new time and forcing an update applies the zoom pose now,
            // so the world points sampled below reflect it.
            ZoomAnimator.Play(zoomAnimStateHash, 0, zoomAnimPosition);
            ZoomAnimator.Update(0.01f);

            wasZooming = true;

            touch0WorldPosition = InputAuxiliary.GetWorldPosFromScreenPos(touch0Position);

            touch1WorldPosition = InputAuxiliary.GetWorldPosFromScreenPos(touch1Position);

            Vector3 afterZoomWorldPoint = (touch0WorldPosition + touch1WorldPosition) / 2f;


            // Shifting by the midpoint's before-minus-after difference keeps the same world point
            // under the fingers; validation is skipped here.
            UpdatePassiveDragging(beforeZoomWorldPoint - afterZoomWorldPoint, false);

            if (UpdateCameraCallback != null)
                UpdateCameraCallback();
            return true;
        }

        /// <summary>
        /// A limit that projects inside a screen edge is moved out to that edge. The edge point is
        /// projected back to world space, and the camera is dragged by the difference from the
        /// limit.
        /// </summary>
        private void ValidateCameraMovement()
        {
            float distTop;
            float distBottom;


            // Squared distances from the screen-centre world point choose which vertical limit to
            // enforce; they are computed before the horizontal corrections.
            Vector3 centerScreenPosition = InputAuxiliary.GetWorldPosFromScreenPos(new Vector3(CameraComp.pixelWidth / 2f, CameraComp.pixelHeight / 2f, 0));

            distTop = (TopViewLimit.transform.position - centerScreenPosition).sqrMagnitude;
            distBottom = (BottomViewLimit.transform.position - centerScreenPosition).sqrMagnitude;


            Vector3 left = CameraComp.WorldToScreenPoint(LeftViewLimit.transform.position);
            if (left.x > 0)
            {
                left.x = 0;
                Vector3 worldPositionUsingLeftMidSide = CameraComp.ScreenToWorldPoint(left);
                UpdatePassiveDragging(LeftViewLimit.transform.position - worldPositionUsingLeftMidSide, false);
            }
            Vector3 right = CameraComp.WorldToScreenPoint(RightViewLimit.transform.position);
            if (right.x < CameraComp.pixelWidth)
            {
                right.x = CameraComp.pixelWidth;
                Vector3 worldPositionUsingRightMidSide = CameraComp.ScreenToWorldPoint(right);
                UpdatePassiveDragging(RightViewLimit.transform.position - worldPositionUsingRightMidSide, false);
            }

            Vector3 top = CameraComp.WorldToScreenPoint(TopViewLimit.transform.position);

            // Only the nearer of the top and bottom limits is enforced, so the two vertical
            // corrections do not push against each other.
            if (top.y < CameraComp.pixelHeight && distTop < distBottom)
            {
                top.y = CameraComp.pixelHeight;
                Vector3 worldPositionUsingTopMidSide = CameraComp.ScreenToWorldPoint(top);
                // The unprojected edge point sits at the limit's camera depth, not its height.
                // Sliding it along forward by the height difference over -forward.y gives it
                // exactly the limit's y, so forward.y must not be zero.
                worldPositionUsingTopMidSide += CameraComp.transform.forward * (worldPositionUsingTopMidSide.y - TopViewLimit.transform.position.y) / -CameraComp.transform.forward.y;
                UpdatePassiveDragging(TopViewLimit.transform.position - worldPositionUsingTopMidSide, false);
            }
            Vector3 bottom = CameraComp.WorldToScreenPoint(BottomViewLimit.transform.position);
            if (bottom.y > 0 && distBottom < distTop)
            {
                bottom.y = 0;
                Vector3 worldPositionUsingBottomMidSide = CameraComp.ScreenToWorldPoint(bottom);
                // Same height matching as for the top limit, with the sign of the difference
                // reversed.
                worldPositionUsingBottomMidSide -= CameraComp.transform.forward * (BottomViewLimit.transform.position.y - worldPositionUsingBottomMidSide.y) / -CameraComp.transform.forward.y;
                UpdatePassiveDragging(BottomViewLimit.transform.position - worldPositionUsingBottomMidSide, false);
            }
        }
        #endregion

        #region Public Methods
        public float GetCameraZoomRate()
        {
            return zoomAnimPosition;
        }

        public bool IsEnableFocusIn()
        {
            return !CameraIsAnimating && !FocusingIn;
        }

        public void FocusInObject(Vector3 targetPosition, Action finishedCallback = null, float animationTime = 0.35f)
        {
            // With movement disabled, the callback runs at once. When the target is out of bounds,
            // or a zoom or focus is running, it returns without invoking the callback.
            if (EnableCameraMovement == false)
            {
                if (finishedCallback != null)
                    finishedCallback();
                return;
            }

            // valid range is defined and target point is not within the range
            if (validZoomBoundsSet && !validZoomBounds.Contains(targetPosition))
            {
                return;
            }

            if (IsEnableFocusIn())
                StartCoroutine(FocusInAnimation(targetPosition, finishedCallback, animationTime));

        }

        public void SetValidZoomBounds(Bounds validZoomBounds)
        {
            this.validZoomBounds = validZoomBounds;
            this.validZoomBoundsSet = true;

        }
        #endregion

        public bool CameraDragging()
        {
            return lastFrameDrag != Vector3.zero;
        }

        public void ZoomOut()
        {
            // Steps down by 0.02 per frame to the minimum allowed for the current aspect ratio.
            StartCoroutine(AdjustZoomToLevel(this.GetMinZoomAnimPositionForResolution(), 0.02f));
        }

        public void ZoomToLevel(float targetLevel, float zoomRate)
        {
            StartCoroutine(AdjustZoomToLevel(targetLevel, zoomRate));
        }

        #region Coroutine
        private System.Collections.IEnumerator FocusInAnimation(Vector3 targetPosition, Action finishedCallback = null, float animationTime = 0.35f)
        {
            FocusingIn = true;

            float timeValue = 0;
            // Aims at a point below screen centre, y = height / (2 + 0.2 * zoom + 0.05). At zoom
            // 0.5 on a 1080-pixel screen that is 1080 / 2.15, about 502 pixels.
            float heightCorrectionValue = (0.20f * zoomAnimPosition) + 0.05f;

            var centerScreenPosition = new Vector3(
                Screen.width / 2f,
                Screen.height / (2f + heightCorrectionValue),
                0f);

            var screenCenterWorldPosition = InputAuxiliary.GetWorldPosFromScreenPos(centerScreenPosition);
            // Both points are flattened to y = 0, so the move stays horizontal.
            screenCenterWorldPosition.y = 0;
            targetPosition.y = 0;

            Vector3 distanceVector = targetPosition - screenCenterWorldPosition;

            // Each frame moves deltaTime / animationTime of the total, and the last step is
            // trimmed so the fractions add up to one.
            while (timeValue <= animationTime)
            {
                float deltaTime = Time.deltaTime;
                float oldTime = timeValue;
                timeValue += deltaTime;
                if (timeValue > animationTime)
                {
                    deltaTime = animationTime - oldTime;
                }
                // validate defaults to true here, so limit clamping can shorten each step.
                UpdatePassiveDragging(distanceVector * deltaTime / animationTime);

                yield return null;
            }


            // Re-samples the aim point after the loop and moves by whatever distance remains to
            // the target.
            screenCenterWorldPosition = InputAuxiliary.GetWorldPosFromScreenPos(centerScreenPosition);
            screenCenterWorldPosition.y = 0;
            UpdatePassiveDragging(targetPosition - screenCenterWorldPosition);

            FocusingIn = false;

            if (finishedCallback != null)
                finishedCallback();
        }

        private System.Collections.IEnumerator AdjustZoomToLevel(float targetLevel, float zoomRate)
        {
            // The direction is fixed at the start, and the loop runs until the position reaches or
            // passes the target, so it can finish up to one zoomRate beyond it.
            bool zoomingIn = targetLevel > zoomAnimPosition ? true : false;
            CameraIsAnimating = true;
            while (zoomAnimPosition < targetLevel == zoomingIn)
            {
                float previousZoomAnimPosition = zoomAnimPosition;

                ChangeZoomAnimationPosition(zoomRate * (zoomingIn ? 1f : -1f));

                // Clamping stops movement at the ends of the range. This break ends the loop when
                // the target lies at or outside the range, as ZoomOut's minimum target does.
                if (previousZoomAnimPosition == zoomAnimPosition) break;

                ZoomAnimator.Play(zoomAnimStateHash, 0, zoomAnimPosition);
                ZoomAnimator.Update(0.01f);
                yield return null;
            }
            CameraIsAnimating = false;
        }
        #endregion

        #region Sequencing Methods
        private void ChangeZoomAnimationPosition(float value)
        {
            float maxLevel = 1f;

            zoomAnimPosition += value;
            // The upper bound is 1, the end of the zoom animation; the lower bound depends on the
            // screen aspect.
            zoomAnimPosition = Mathf.Clamp(zoomAnimPosition, this.GetMinZoomAnimPositionForResolution(), maxLevel);
        }

        private float GetMinZoomAnimPositionForResolution()
        {
            // Example with FullZoomOutAnimPosition 0 and PartialZoomOutAnimPosition 0.25: a 3:2
            // screen is (1.5 - 1.333) / (1.778 - 1.333) = 0.375 of the way, giving 0.09375.
            // Screens wider than 16:9 clamp to 0.25.
            float ratio = Screen.width / (float)Screen.height;

            ratio = Mathf.Clamp(ratio, MinRatioForFullZoomOut, MaxRatioForPartialZoomOut);

            // Linear map of the clamped ratio: at 4:3 returns FullZoomOutAnimPosition, at 16:9
            // returns PartialZoomOutAnimPosition.
            return this.FullZoomOutAnimPosition + ((this.PartialZoomOutAnimPosition - this.FullZoomOutAnimPosition) * (ratio - this.MinRatioForFullZoomOut))
                   / (this.MaxRatioForPartialZoomOut - this.MinRatioForFullZoomOut);
        }
        #endregion
    }
}
