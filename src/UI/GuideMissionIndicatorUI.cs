using System;
using Obbenor.Game.Unity;
using UnityEngine;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// The guide mission bubble over a survivor or the headquarters. Clicking it opens the guide
    /// mission popup with the survivor it was initialized with.
    /// </summary>
    public class GuideMissionIndicatorUI : MonoBehaviour
    {
        public GameObject GuideMissionUIPrefab;
        public GameObject DefaultDirectionButton;
        public GameObject ChangedDirectionButton;

        /// <summary>
        /// Called when the bubble is destroyed, for example together with the object it sits on.
        /// </summary>
        public Action OnDestroyed;

        private PhysicalObject displayingRefugee;

        /// <summary>
        /// The bubble keeps its prefab offset from the new parent.
        /// </summary>
        public void SetParent(Transform parent)
        {
            transform.SetParent(parent, false);
        }

        public void Initialize(PhysicalObject displayingRefugee)
        {
            this.displayingRefugee = displayingRefugee;
        }

        public void ChangeButtonDirection(bool changed)
        {
            DefaultDirectionButton.SetActive(!changed);
            ChangedDirectionButton.SetActive(changed);
        }

        public void OnClick()
        {
            GameObject uiObject = Instantiate(GuideMissionUIPrefab);
            uiObject.GetComponent<GuideMissionUI>().DisplayUI(displayingRefugee);
        }

        private void OnDestroy()
        {
            if (OnDestroyed != null)
            {
                OnDestroyed();
            }
        }
    }
}
