using System.IO;
using Obbenor.Game.Data;
using UnityEngine;

namespace Obbenor.Game.Util
{
    /// <summary>This is an util class for some behaviours we must need use recursively</summary>
    public static class MonobehaviourUtil
    {
        /// <summary>
        /// The Default layer refers physics, this is a well-known UnityLayer
        /// </summary>
        public const string DefaultLayer = "Default";

        /// <summary>
        /// This layer, is very importantly , it helps to detect touch events from player
        /// </summary>
        public const string EnableUILayer = "UI_EnableModel";

        /// <summary>
        /// This layer, is Disabled touch events
        /// </summary>
        public const string DisabledUILayer = "UI_DisableModel";
        /// <summary>
        /// Layer names must exist in the project's layer settings; NameToLayer returns -1
        /// otherwise.
        /// </summary>
        public const string PeopleInfoUILayer = "UI_PeopleInfo";

        /// <summary>
        /// Objects with this tag keep their layer, and their children are not visited either.
        /// </summary>
        private const string LockedLayerTag = "LockedLayer";

        /// <summary>
        /// Recursion is on by default.
        /// </summary>
        public static void TranslateLayer(this Transform objectTransform, string layerName, bool recursibly = true)
        {
            var layerIndex = LayerMask.NameToLayer(layerName);
            TranslateLayer(objectTransform, layerIndex, recursibly);
        }

        public static void TranslateLayer(this Transform objectTransform, int layerIndex, bool recursibly = true)
        {
            if (recursibly)
            {
                TranslateLayerRecursivly(objectTransform, layerIndex);
            }
            else
            {
                ChangeLayer(objectTransform, layerIndex);
            }
        }

        /// <summary>
        /// Basically, this method will traverse gameObject recursivly, from root parnent to all of its childrens
        /// It will cut the layer of current gameObject if it's not independent one for its parent and all of its childrens
        /// </summary>
        private static void TranslateLayerRecursivly(Transform objectTransform, int layerIndex)
        {
            bool isIndependentObject = ChangeLayer(objectTransform, layerIndex);

            if (isIndependentObject)
            {
                var childCount = objectTransform.childCount;
                for (var i = 0; i < childCount; i++)
                {
                    var childTransform = objectTransform.GetChild(i);
                    TranslateLayerRecursivly(childTransform, layerIndex);
                }
            }
        }

        /// <summary>
        /// Method to set layer for gameobject
        /// </summary>
        /// <returns>true if the layer was changed and the children may be handled too; otherwise, false</returns>
        private static bool ChangeLayer(Transform objectTransform, int layerIndex)
        {
            if (!objectTransform.gameObject.CompareTag(LockedLayerTag))
            {
                objectTransform.gameObject.layer = layerIndex;
                return true;
            }
            return false;
        }

        /// <summary>
        /// A helper method to build a path for file, which is downloaded from server, this is a fully path on Android and iOS
        /// </summary>
        public static string GetPersistentNewsPath(string filePath)
        {
            // Only the file name is kept, so files with the same name from different server paths
            // end up at the same local file.
            string completePath = Application.persistentDataPath + "/img/" + Path.GetFileName(filePath);
            return completePath;
        }

        /// <summary>
        /// Checks direct children first, then searches depth first; returns the first match or
        /// null.
        /// </summary>
        public static Transform FindDeepChild(this Transform parent, string childName)
        {
            Transform resultChild = parent.Find(childName);

            if (resultChild != null)
            {
                return resultChild;
            }

            for (int i = 0, m = parent.childCount; i < m; i++)
            {
                resultChild = FindDeepChild(parent.GetChild(i), childName);

                if (resultChild != null)
                {
                    return resultChild;
                }
            }

            return null;
        }
    }
}
