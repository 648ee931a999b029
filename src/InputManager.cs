/*
 * Turns each frame's touches into camera zoom, camera dragging with a short glide after a quick
 * swipe, drags handed to SimulationManager, or a single tap that is raycast into the world. Update
 * runs its steps in a fixed order: it refreshes the inactivity clock, then skips the rest while
 * the camera is focusing or animating or BlockWorldInput is positive. After that it latches
 * touches on UI, lets zoom take priority over dragging, and last decides whether a released touch
 * counts as a tap. Dragging is a state machine kept in dragState and the drag* fields, which
 * ResetDrag reinitialises. The tutorial manager can veto touches or move the screen point they act
 * on.
 */
using Obbenor.Game.IOC;
using Obbenor.Game.Tutorial;
using Obbenor.Game.Util;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Obbenor.Game
{
    namespace Unity
    {
        public class InputManager : MonoBehaviour
        {
            /// <summary>
            /// NotDragging moves to PreDrag on an approved touch. PreDrag becomes
            /// ExternalHandlingOfDragging when the simulation accepts the drag, and DraggingCamera
            /// otherwise. DraggingCamera ends either in PostDragMovement after a quick swipe or
            /// back in NotDragging.
            /// </summary>
            enum DragState
            {
                NotDragging = 0,
                PreDrag,
                ExternalHandlingOfDragging,
                DraggingCamera,
                PostDragMovement,
            }

            // The input manager handles both camera movement, zoom, and building interaction via raycast
            // This is currently done in the same layer

            private const float MaxRayWorldDistance = 50.0f;

            /// <summary>
            /// Seconds a touch may stay in PreDrag before it is promoted to a drag.
            /// </summary>
            private const float DragStartTimeThreshold = 0.2f;
            /// <summary>
            /// Largest part of the pre-drag movement fed back to the camera per frame, in world
            /// units.
            /// </summary>
            private const float DragCatchUpSpeed = 3.5f;
            /// <summary>
            /// Length, in world units, of the glide vector set when a quick swipe ends.
            /// </summary>
            private const float CameraPostDragDistance = 4.0f;
            /// <summary>
            /// A drag must end within this many seconds of its start to glide.
            /// </summary>
            private const float CameraPostDragSwipeLifetimePrerequisite = 0.25f;
            private const float CameraPostDragMaxMovementTime = 2.0f;
            private const float CameraPostDragSqrMagnitudeThreshold = 0.1f;
            /// <summary>
            /// Each glide frame multiplies the vector by this. Starting at 4 units it goes 3.0,
            /// 2.25, 1.69 and so on, and the glide stops after nine frames, when the remaining
            /// 0.30-unit vector squares to 0.09, below the 0.1 threshold.
            /// </summary>
            private const float DragFrictionCoefficient = 0.75f;
            /// <summary>
            /// Compared with a squared world distance, so the touch must move about 2.83 units to
            /// be promoted: moving 3 units (squared 9) is enough.
            /// </summary>
            private const float DragStartDeltaThreshold = 8.0f;

            private WorldCamera worldCamera;
            private float maxRayDistance;
            private EventSystem eventSystem;

            private SimulationManager simManager;

            private bool handlingCameraZoomNow;
            private bool handlingUIInputNow;

            /// <summary>
            /// Cleared once more than one finger is down or a real drag starts, and set again only
            /// when every finger has lifted. A tap therefore cannot end a gesture that dragged or
            /// used two fingers.
            /// </summary>
            private bool isSingleClickPossible = true;
            /// <summary>
            /// Finger ids seen by the last UpdateDragConfiguration call.
            /// </summary>
            private List<int> activeFingerIds = new List<int>(5);

            private DragState dragState = DragState.NotDragging;
            private DateTime dragStartTime;
            private Vector3 dragStartScreenPos;
            /// <summary>
            /// World movement made during PreDrag, handed to the camera a little per frame once
            /// camera dragging starts.
            /// </summary>
            private Vector3 dragAccumulatedInitialDistance;
            private Vector3 dragLastWorldPos;
            /// <summary>
            /// True when the last HandleDrag frame ended with no movement, which forces one more
            /// camera update.
            /// </summary>
            private bool dragLastFrameZeroDelta;
            private Vector3 dragStartWorldPos;
            private Vector3 dragLastDeltaPos;
            private float dragPostMovementStartTime;
            /// <summary>
            /// Reset at the start of each Update, and set when a simulation drag ends this frame,
            /// so the same release is not also treated as a tap.
            /// </summary>
            private bool hasDragExistedAtThisFrame;

            private static Context context { get { return MainContext.Instance; } }
            /// <summary>
            /// These properties look the instance up in the main context on every access.
            /// </summary>
            private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(); } }
            private TutorialManager tutorialManager { get { return context.GetInstance<TutorialManager>(); } }

            /// <summary>
            /// Update skips all world input while this is above zero; because it is a count,
            /// several blocks can overlap.
            /// </summary>
            public int BlockWorldInput { get; set; }

            // Use this for initialization
            void Start()
            {
                simManager = context.GetInstance<SimulationManager>();
                worldCamera = Camera.main.GetComponent<WorldCamera>();
                eventSystem = EventSystem.current;
                dragState = DragState.NotDragging;
                handlingUIInputNow = false;
                handlingCameraZoomNow = false;
                // Ray length is twice the sum of the camera's distance from the world origin and
                // 50 units: a camera 30 units out gives 160.
                maxRayDistance = (Camera.main.transform.position.magnitude + InputManager.MaxRayWorldDistance) * 2.0f;
            }

            void OnDestroy()
            {
                // Multi-touch is a global Input setting, so it is turned back on when this manager
                // is destroyed.
                EnableMultiTouch(true);
            }

            // Update is called once per frame
            void Update()
            {
                hasDragExistedAtThisFrame = false;

                // Runs before the early return, so taps still refresh the inactivity clock while
                // world input is blocked.
                InputAuxiliary.UpdateClickTime();

                if (worldCamera.FocusingIn || worldCamera.CameraIsAnimating || this.BlockWorldInput > 0)
                {
                    return;
                }

                CheckUIInputStatus();

                if (!handlingUIInputNow)
                {
                    // Zoom runs only when the tutorial allows it. When zoom handles the input this
                    // frame, any drag is reset and dropped.
                    handlingCameraZoomNow = tutorialManager.AllowDragAndZoom() && worldCamera.UpdateCameraZoom();
                    if (!handlingCameraZoomNow)
                    {
                        UpdateDragging();
                    }
                    else
                    {
                        ResetDrag();
                        dragState = DragState.NotDragging;
                    }

                    // Runs after UpdateDragging, so a drag promoted this frame already rules out a
                    // tap.
                    UpdateSingleClickPossibility();

                    if (isSingleClickPossible && IsApprovedSingleInputUp())
                    {
                        // During a tutorial, a tap on the frame its step has just started is
                        // ignored.
                        if (tutorialManager.IsTutorialActive() == false || tutorialManager.CurrentStepJustStarted() == false)
                        {
                            if (!hasDragExistedAtThisFrame)
                            {
                                // The raycast uses the tutorial-adjusted point, which can differ
                                // from where the finger lifted.
                                Vector3 approvedScreenPos = GetApprovedSingleInputScreenPos();
                                RaycastHit[] raycastHits = GetRaycastHits(approvedScreenPos);
                                simManager.OnSimulationInput(raycastHits);
                                tutorialManager.OnTrigger(TutorialManager.TutorialTrigger.LegalSingleInput);
                            }
                        }
                    }
                }
            }

            void UpdateSingleClickPossibility()
            {
                if (isSingleClickPossible)
                {
                    isSingleClickPossible = isSingleClickPossible &&
                    Input.touchCount <= 1 &&
                    (dragState == DragState.NotDragging || dragState == DragState.PreDrag);
                }
                else
                {
                    // Only a frame with no touches makes taps possible again, even if the drag has
                    // already ended.
                    isSingleClickPossible = Input.touchCount == 0;
                }
            }

            void CheckUIInputStatus()
            {
                if (!handlingUIInputNow)
                {
                    // The flag latches on when any touch begins over a UI element.
                    for (int fingerIndex = 0; fingerIndex < Input.touchCount && !handlingUIInputNow; fingerIndex++)
                    {
                        Touch curTouch = Input.GetTouch(fingerIndex);
                        handlingUIInputNow = curTouch.phase == TouchPhase.Began && eventSystem.IsPointerOverGameObject(curTouch.fingerId);
                    }
                }
                else
                {
                    // Once latched, world input stays off until every touch is gone, even if later
                    // touches start outside the UI.
                    handlingUIInputNow = Input.touchCount > 0;
                }
            }

            void ResetDrag()
            {
                // Takes the start time, the world point and the tutorial-adjusted screen point
                // from the first touch, and clears any pre-drag movement.
                dragStartTime = DateTime.Now;
                dragLastWorldPos = InputAuxiliary.GetSingleInputWorldPos();
                dragStartWorldPos = dragLastWorldPos;
                dragLastDeltaPos = Vector3.zero;
                dragStartScreenPos = GetApprovedSingleInputScreenPos();
                dragAccumulatedInitialDistance = Vector3.zero;
            }

            void UpdateDragging()
            {
                switch (dragState)
                {
                    case DragState.NotDragging:

                        // UpdateDragConfiguration is called here only to record the current finger
                        // ids, so the next HandlePreDrag sees no change.
                        if (IsApprovedSingleInputDown() || IsApprovedSingleInputHeldDown())
                        {
                            dragState = DragState.PreDrag;
                            ResetDrag();
                            UpdateDragConfiguration();
                        }

                        break;
                    case DragState.PreDrag:

                        HandlePreDrag();

                        break;
                    case DragState.DraggingCamera:
                        HandleDrag();
                        break;
                    case DragState.ExternalHandlingOfDragging:

                        // Only PreDrag passes the hit objects; later frames pass null.
                        Vector3 currentWorldPos = InputAuxiliary.GetSingleInputWorldPos();

                        // The drag ends when the simulation declines a frame or all touches are
                        // up, and OnSimulationEndDrag is called in either case.
                        if (!simManager.OnSimulationDrag(dragLastWorldPos, currentWorldPos, null) || InputAuxiliary.AreAllInputsUp())
                        {
                            simManager.OnSimulationEndDrag();
                            dragState = DragState.NotDragging;
                            hasDragExistedAtThisFrame = true;
                        }

                        dragLastWorldPos = currentWorldPos;

                        break;
                    case DragState.PostDragMovement:
                        UpdatePostDragCameraMovement();
                        break;
                }
            }

            void HandlePreDrag()
            {
                // Adding or lifting a finger during PreDrag cancels the drag, and a later frame
                // can start a new one from NotDragging.
                if (this.UpdateDragConfiguration())
                {
                    ResetDrag();
                    dragState = DragState.NotDragging;
                    return;
                }

                Vector3 currentWorldPos = InputAuxiliary.GetSingleInputWorldPos();
                // Promotion happens after 0.2 seconds or when the squared world movement passes 8,
                // whichever comes first.
                if ((DateTime.Now - dragStartTime).TotalSeconds > DragStartTimeThreshold ||
                    (currentWorldPos - dragLastWorldPos).sqrMagnitude > DragStartDeltaThreshold)
                {
                    List<GameObject> hitObjects = new List<GameObject>();
                    // Hits come from where the touch started, so the simulation sees the object
                    // first touched, not the one under the finger now.
                    RaycastHit[] raycastHits = GetRaycastHits(dragStartScreenPos);
                    for (int hitIndex = 0; hitIndex < raycastHits.Length; hitIndex++)
                    {
                        if (raycastHits[hitIndex].collider != null)
                        {
                            hitObjects.Add(raycastHits[hitIndex].collider.gameObject);
                        }
                    }

                    if (simManager.OnSimulationDrag(dragLastWorldPos, currentWorldPos, hitObjects))
                    {
                        dragState = DragState.ExternalHandlingOfDragging;
                    }
                    else
                    {
                        // The movement made while waiting is stored so the camera can catch up to
                        // it gradually instead of jumping.
                        dragAccumulatedInitialDistance = currentWorldPos - dragLastWorldPos;

                        dragState = DragState.DraggingCamera;
                    }

                    dragLastWorldPos = currentWorldPos;
                    // Runs the new state's handler in the same frame.
                    UpdateDragging();
                }
                else if (InputAuxiliary.AreAllInputsUp())
                {
                    // For a touch lifted before promotion, Update decides whether it counts as a
                    // tap.
                    dragState = DragState.NotDragging;
                }
            }

            void HandleDrag()
            {
                if (!tutorialManager.AllowDragAndZoom() || InputAuxiliary.AreAllInputsUp())
                {
                    worldCamera.NotifyNoDrag();

                    // The glide vector points from the finger's last world point back toward the
                    // drag's start, scaled to CameraPostDragDistance.
                    dragLastDeltaPos = ((dragStartWorldPos - InputAuxiliary.GetSingleInputWorldPos()).normalized * CameraPostDragDistance);
                    // Only a drag that ends within 0.25 seconds of ResetDrag glides: a 0.2-second
                    // flick glides, while a 0.3-second drag stops at once.
                    if (dragLastDeltaPos.sqrMagnitude > 0 && (float)(DateTime.Now - dragStartTime).TotalSeconds < InputManager.CameraPostDragSwipeLifetimePrerequisite)
                    {
                        dragPostMovementStartTime = Time.time;
                        dragState = DragState.PostDragMovement;
                    }
                    else
                    {
                        dragState = DragState.NotDragging;
                    }

                    return;
                }

                if (this.UpdateDragConfiguration())
                {
                    ResetDrag();
                    dragState = DragState.NotDragging;
                }

                Vector3 currentWorldPos = InputAuxiliary.GetSingleInputWorldPos();

                // dragLastWorldPos is moved back by at most 3.5 units per frame, so the pre-drag
                // movement reaches the camera gradually. Example: (5, 0, 0) is cut to (1.5, 0, 0)
                // on the first frame, because 25 > 12.25, and is cleared on the next.
                if (dragAccumulatedInitialDistance.sqrMagnitude > 0)
                {
                    if (dragAccumulatedInitialDistance.sqrMagnitude > (DragCatchUpSpeed * DragCatchUpSpeed))
                    {
                        Vector3 catchUpDistance = dragAccumulatedInitialDistance.normalized * DragCatchUpSpeed;
                        dragAccumulatedInitialDistance -= catchUpDistance;
                        dragLastWorldPos -= catchUpDistance;
                    }
                    else
                    {
                        dragLastWorldPos -= dragAccumulatedInitialDistance;
                        dragAccumulatedInitialDistance = Vector3.zero;
                    }
                }

                // The camera is updated when the finger moved or when the previous frame ended
                // with no movement.
                if ((currentWorldPos - dragLastWorldPos).sqrMagnitude > float.Epsilon || dragLastFrameZeroDelta)
                {
                    // The offset the camera returns is added to both points, so they shift
                    // together.
                    Vector3 distanceAdded = worldCamera.UpdateActiveDragging(dragLastWorldPos, currentWorldPos);
                    currentWorldPos += distanceAdded;
                    dragLastWorldPos += distanceAdded;
                }

                dragLastFrameZeroDelta = currentWorldPos == dragLastWorldPos;

                dragLastDeltaPos = dragLastWorldPos - currentWorldPos;
                dragLastWorldPos = currentWorldPos;
            }

            bool UpdateDragConfiguration()
            {
                bool hasTouchConfigChanged = false;
                // The configuration is new when the touch count changes or any current finger id
                // is missing from the list; for example, fingers {0} becoming {0, 1} returns true.
                if (Input.touchCount != activeFingerIds.Count)
                {
                    hasTouchConfigChanged = true;
                }
                else
                {
                    for (int fingerIndex = 0; fingerIndex < Input.touchCount && !hasTouchConfigChanged; fingerIndex++)
                    {
                        hasTouchConfigChanged |= activeFingerIds.Contains(Input.GetTouch(fingerIndex).fingerId) == false;
                    }
                }

                if (hasTouchConfigChanged)
                {
                    // The list is rebuilt from the current touches, so the next call compares
                    // against them.
                    activeFingerIds.Clear();
                    for (int fingerIndex = 0; fingerIndex < Input.touchCount; fingerIndex++)
                    {
                        activeFingerIds.Add(Input.GetTouch(fingerIndex).fingerId);
                    }
                }

                return hasTouchConfigChanged;
            }

            void UpdatePostDragCameraMovement()
            {
                bool dragAgain = IsApprovedSingleInputDown();
                // Gliding continues only while the start time is above zero, less than 2 seconds
                // have passed since the glide began, no touch has just begun, and the squared
                // vector is above 0.1.
                if (tutorialManager.AllowDragAndZoom() && dragPostMovementStartTime > 0
                         && (Time.time - dragPostMovementStartTime) < InputManager.CameraPostDragMaxMovementTime
                         && dragAgain == false
                         && dragLastDeltaPos.sqrMagnitude > InputManager.CameraPostDragSqrMagnitudeThreshold)
                {
                    dragLastDeltaPos *= InputManager.DragFrictionCoefficient;
                    worldCamera.UpdatePassiveDragging(dragLastDeltaPos);
                }
                else
                {
                    dragPostMovementStartTime = 0;
                    dragLastDeltaPos = Vector3.zero;
                    dragState = DragState.NotDragging;
                    // A touch that begins mid-glide stops the glide and goes straight to
                    // UpdateDragging, which starts a PreDrag in the same frame.
                    if (dragAgain)
                    {
                        UpdateDragging();
                    }
                }
            }

            bool IsApprovedSingleInputUp()
            {
                return InputAuxiliary.IsSingleInputUp() && CheckTutorialInput();
            }

            bool IsApprovedSingleInputDown()
            {
                return InputAuxiliary.IsSingleInputDown() && CheckTutorialInput();
            }

            bool IsApprovedSingleInputHeldDown()
            {
                return InputAuxiliary.IsSingleInputHeldDown() && CheckTutorialInput();
            }

            bool CheckTutorialInput()
            {
                // Validates the first touch's position, even when a different touch triggered the
                // check.
                if (tutorialManager.IsTutorialActive())
                {
                    Vector3 targetScreenPos;
                    bool inputResult = tutorialManager.IsInputValid(InputAuxiliary.GetSingleInputScreenPos(), out targetScreenPos);
                    return inputResult;
                }

                return true;
            }

            Vector3 GetApprovedSingleInputScreenPos()
            {
                Vector3 rawInput = InputAuxiliary.GetSingleInputScreenPos();
                if (tutorialManager.IsTutorialActive())
                {
                    Vector3 targetScreenPos;
                    bool result = tutorialManager.IsInputValid(rawInput, out targetScreenPos);
                    // When the tutorial accepts the input, its target position replaces the raw
                    // one.
                    return result ? targetScreenPos : rawInput;
                }
                return rawInput;
            }

            public bool DraggingBuilding()
            {
                return dragState == DragState.ExternalHandlingOfDragging;
            }

            public RaycastHit[] GetRaycastHits(Vector3 screenPos)
            {
                Ray ray = Camera.main.ScreenPointToRay(screenPos);
                // Returns every hit along the ray up to maxRayDistance, without sorting.
                RaycastHit[] hits = Physics.RaycastAll(ray, maxRayDistance);
                return hits;
            }

            public bool InputDown()
            {
                // Also true while the camera glides with no finger down.
                return (dragState != DragState.NotDragging);
            }

            public float GetInputTime()
            {
                // Seconds since the last ResetDrag.
                return (float)(DateTime.Now - dragStartTime).TotalSeconds;
            }

            public static void EnableMultiTouch(bool enable)
            {
                Input.multiTouchEnabled = enable;
            }
        }
    }
}
