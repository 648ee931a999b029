/*
 * Points an on-screen indicator at a target, either once or every frame through a coroutine. The
 * coroutine hides the indicator when the target is destroyed or deactivated. UI targets sit just
 * above their rect and flip below it near the top of the screen. World targets are raised by an
 * amount taken from their BoxCollider, then projected through the main camera.
 */
using System.Collections;
using UnityEngine;

namespace Obbenor.Game.UI {
    public class TargetIndicator : MonoBehaviour {
        public GameObject indicatorObject;
        public RectTransform indicatorTransform;
        
        private Coroutine trackCoroutine;

        public TargetIndicator() : base() {
        }

        public void SetTarget(Transform target, bool canvasObject, bool keepTrackTarget = true) {
            StopIndicating();

            indicatorObject.SetActive(true);

            Vector3 offsetPosition = GetObjectOffset(target, canvasObject);
            
            if (keepTrackTarget) {
                trackCoroutine = StartCoroutine(TrackTarget(target, offsetPosition, canvasObject));
            } else {
                // One-shot placement adds the offset to the raw world position, with no camera
                // projection.
                indicatorTransform.position = target.position + offsetPosition;
            }
        }

        /// <summary>
        /// Hides the indicator only if a tracking coroutine has been started at some point.
        /// </summary>
        public void StopIndicating() {
            if (trackCoroutine != null) {
                StopCoroutine(trackCoroutine);

                indicatorObject.SetActive(false);
            }
        }

        private IEnumerator TrackTarget(Transform target, Vector3 offsetPosition, bool canvasObject) {
            Camera mainCamera = Camera.main;

            GameObject targetObject = target.gameObject;
            
            while (targetObject != null && targetObject.activeInHierarchy) {
                if (canvasObject) {
                    // An overlay canvas already gives screen pixels. The first parent canvas in
                    // camera space replaces this with a projection through that canvas's camera.
                    Vector3 screenPosition = target.position;

                    Canvas[] canvasArray = target.gameObject.GetComponentsInParent<Canvas>();

                    for (int i = 0; i < canvasArray.Length; ++i) {
                        if (canvasArray[i].renderMode == RenderMode.ScreenSpaceCamera) {
                            screenPosition = canvasArray[i].worldCamera.WorldToScreenPoint(target.position);
                            
                            break;
                        }
                    }

                    // Each frame, the indicator's own height replaces the offset from
                    // GetObjectOffset.
                    offsetPosition.y = indicatorTransform.sizeDelta.y;

                    indicatorTransform.localScale = Vector3.one;
                    indicatorTransform.position = screenPosition + offsetPosition;

                    // A viewport y above 1 means the indicator would go past the top edge, so it
                    // moves below the target and is mirrored vertically.
                    if (mainCamera.ScreenToViewportPoint(indicatorTransform.position).y > 1.0f) {
                        indicatorTransform.position = screenPosition - offsetPosition;
                        indicatorTransform.localScale = new Vector3(1.0f, -1.0f, 1.0f);
                    }
                } else {
                    indicatorTransform.position = mainCamera.WorldToScreenPoint(target.position + offsetPosition);
                }

                yield return null;
            }

            indicatorObject.SetActive(false);
        }

        private Vector3 GetObjectOffset(Transform target, bool canvasObject) {
            Vector3 offsetPosition = Vector3.zero;

            if (canvasObject) {
                RectTransform rectTransform = (RectTransform)target;

                offsetPosition.y += rectTransform.sizeDelta.y * rectTransform.pivot.y;
            } else {
                BoxCollider boxCollider = target.GetComponent<BoxCollider>();

                if (boxCollider != null) {
                    // The offset is the collider height squared times 0.75, boosted for small
                    // colliders. A size.y of 1 gives 0.75, which is under 1, so it becomes 7.5. A
                    // size.y of 1.5 gives 1.6875, doubled to 3.375. A size.y of 4 gives 12.
                    offsetPosition.y = boxCollider.size.y * boxCollider.size.y * 0.75f;
                    
                    if (offsetPosition.y < 1.0f) {
                        offsetPosition.y *= 10.0f;
                    }else if(boxCollider.size.y <= 2) {
                        offsetPosition.y *= 2f;
                    }
                } else {
                    offsetPosition.y = 3.0f;
                }
            }

            return offsetPosition;
        }
    }
}
