/*
 * Finds a target by predicate, by name or by transform and hands it to the shared TargetIndicator,
 * which tracks it every frame. A lookup that finds nothing leaves the indicator as it was.
 */
using System;
using UnityEngine;
using Obbenor.Game.IOC;

namespace Obbenor.Game.UI {
    public class TargetIndicatorManager : UnitySingleton {
        public TargetIndicator targetIndicator;

        public TargetIndicatorManager() : base() {
        }

        public void Indicate<T>(Func<T, bool> match, bool canvasObject) where T : MonoBehaviour {
            if (match == null) {
                return;
            }

            // Only active objects are returned, in no guaranteed order, so when several match,
            // which one is picked is not fixed.
            T[] objectArray = FindObjectsOfType<T>();

            for (int i = 0; i < objectArray.Length; ++i) {
                if (match(objectArray[i]) == true) {
                    Indicate(objectArray[i].transform, canvasObject);
                    
                    break;
                }
            }
        }

        public void Indicate(string objectName, bool canvasObject) {
            GameObject gameObject = GameObject.Find(objectName);

            if (gameObject != null) {
                targetIndicator.SetTarget(gameObject.transform, canvasObject);
            }
        }

        public void Indicate(Transform target, bool canvasObject) {
            if (target != null) {
                targetIndicator.SetTarget(target, canvasObject);
            }
        }

        public void StopIndicating() {
            if (targetIndicator != null) {
                targetIndicator.StopIndicating();
            }
        }

        /// <summary>
        /// This empty override means the base class's Awake logic does not run for this component.
        /// </summary>
        protected override void Awake() {
        }
    }
}
