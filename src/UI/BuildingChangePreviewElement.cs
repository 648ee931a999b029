/*
 * Wraps one row of a building change preview: a text, an optional icon and a sub-icon object, each
 * shown or hidden through its own GameObject.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Obbenor.Game.Data;

namespace Obbenor.Game.UI
{
    public class BuildingChangePreviewElement : MonoBehaviour
    {
        public GameObject ElementObject;

        public Image IconImage;
        public GameObject SubIconExpression;

        public Text Text;

        /// <summary>
        /// The icon is replaced and resized to the sprite's native size only when both the Image
        /// and the sprite exist; otherwise the previous sprite stays.
        /// </summary>
        public void SetText(String valueText, Sprite spriteImage)
        {
            Text.text = valueText;

            if(IconImage != null && spriteImage != null)
            {
                IconImage.sprite = spriteImage;
                IconImage.SetNativeSize();
            }
        }

        public void SetActive(bool active)
        {
            ElementObject.SetActive(active);
        }

        public void SetSubExpression(bool active)
        {
            SubIconExpression.SetActive(active);
        }

        /// <summary>
        /// Reads the element's own active flag, which can be true while a parent is inactive.
        /// </summary>
        public bool IsActive()
        {
            return ElementObject.activeSelf;
        }
    }
}
