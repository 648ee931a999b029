/*
 * Shows or hides a marker above its owner. The marker is created from the prefab as a child on the
 * first Show, and later calls only toggle its active state. When UpdateEveryFrame is on, Update
 * puts it back at Position with identity world rotation every frame, so it stays upright while the
 * owner moves or turns.
 */
using UnityEngine;

namespace Obbenor.Game.Unity
{
    public class UpgradableMark : MonoBehaviour
    {
        public GameObject UpgradableMarkPrefab;
        public Vector3 Position;
        public bool UpdateEveryFrame;

        private GameObject upgradableMarkObject;
        private Transform upgradableMarkTransform;

        /// <summary>
        /// Copies settings only. A marker that already exists keeps its prefab, and it picks up the
        /// new Position only when UpdateEveryFrame is on.
        /// </summary>
        public void ChangeProperty(UpgradableMark newData)
        {
            UpgradableMarkPrefab = newData.UpgradableMarkPrefab;
            Position = newData.Position;
            UpdateEveryFrame = newData.UpdateEveryFrame;
        }

        public void Show()
        {
            if (upgradableMarkObject == null)
            {
                upgradableMarkObject = Instantiate(UpgradableMarkPrefab, transform);
                upgradableMarkTransform = upgradableMarkObject.transform;
                upgradableMarkTransform.localPosition = Position;
                upgradableMarkTransform.rotation = Quaternion.identity;
            }

            if (!upgradableMarkObject.activeSelf)
            {
                upgradableMarkObject.SetActive(true);
            }
        }

        public void Hide()
        {
            if (upgradableMarkObject != null && upgradableMarkObject.activeSelf)
            {
                upgradableMarkObject.SetActive(false);
            }
        }

        public bool IsShowing()
        {
            return upgradableMarkObject != null && upgradableMarkObject.activeSelf;
        }

        private void Update()
        {
            if (UpdateEveryFrame && upgradableMarkTransform != null)
            {
                upgradableMarkTransform.localPosition = Position;
                upgradableMarkTransform.rotation = Quaternion.identity;
            }
        }
    }
}
