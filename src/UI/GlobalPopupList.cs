using Obbenor.Game.IOC;
using UnityEngine;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// The container of the global popups; PopupPrefabs is indexed by GlobalPopupType and each
    /// popup is made as a child of this object.
    /// </summary>
    public class GlobalPopupList : MonoBehaviour
    {
        public GameObject[] PopupPrefabs;

        /// <summary>
        /// Null, with an error logged, when the type has no prefab.
        /// </summary>
        public GameObject CreatePopup(GlobalPopupType type)
        {
            int index = (int)type;

            if (PopupPrefabs == null || index >= PopupPrefabs.Length || PopupPrefabs[index] == null)
            {
                Context.DefaultLogger.LogError("There is no popup prefab for " + type);
                return null;
            }

            return Instantiate(PopupPrefabs[index], transform);
        }

        public T CreatePopup<T>(GlobalPopupType type) where T : MonoBehaviour
        {
            GameObject popupObject = CreatePopup(type);

            return popupObject != null ? popupObject.GetComponent<T>() : null;
        }
    }
}
