/*
 * Maps names to sprites through an inspector-set list; GetSprite returns the first entry whose
 * name matches exactly.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class UISpriteWithNameList : MonoBehaviour
    {
        [System.Serializable]
        public class SpriteImage
        {
            public string Name;
            public Sprite Sprite;
        }

        public List<SpriteImage> SpriteList;

        /// <summary>
        /// The comparison is ordinal and case-sensitive, so "Icon" and "icon" are different names.
        /// </summary>
        public Sprite GetSprite(string name)
        {
            SpriteImage spriteImage = this.SpriteList.Find(delegate (SpriteImage item)
            {
                return item.Name == name;
            });

            // Find returns null for an unknown name, so no sprite is returned then.
            return spriteImage != null ? spriteImage.Sprite : null;
        }
    }
}
