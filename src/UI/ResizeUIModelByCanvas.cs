/*
 * Keeps a model's scale proportional to a reference canvas. The model's Awake-time scale is
 * multiplied component-wise by the canvas scale during the first two Update frames after each
 * enable, and on any UpdateSize call. OnUpdated then fires.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Obbenor.Game.UI
{
    public class ResizeUIModelByCanvas : MonoBehaviour
    {
        public Transform ReferenceCanvas;
        public Transform ObjectModel;

        private Vector3 originalObjectScale;

        private const int MaxUpdateCount = 2;
        private int currentUpdateCount = 0;

        public UnityEvent OnUpdated;

        private void Awake()
        {
            originalObjectScale = ObjectModel.localScale;
        }

        private void OnEnable()
        {
            currentUpdateCount = 0;
        }

        private void Update()
        {
            // UpdateSize also increments the count, so an outside call uses up one of the two
            // per-frame passes.
            if (currentUpdateCount < MaxUpdateCount)
            {
                UpdateSize();
            }
        }

        public void UpdateSize()
        {
            // Starts from the cached original every time so scaling never compounds. An original
            // of (2,2,2) with canvas scale 0.5 gives (1,1,1) on every call.
            Vector3 newScale = originalObjectScale;
            newScale.x *= ReferenceCanvas.localScale.x;
            newScale.y *= ReferenceCanvas.localScale.y;
            newScale.z *= ReferenceCanvas.localScale.z;

            ObjectModel.localScale = newScale;

            currentUpdateCount++;
            if (OnUpdated != null)
            {
                OnUpdated.Invoke();
            }
        }
    }
}
