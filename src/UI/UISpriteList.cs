/*
 * Shows one sprite from an inspector-set list on an Image, chosen by index, optionally at native
 * size times ScaleValue.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class UISpriteList : MonoBehaviour
    {
        public Image Image;
        public Sprite[] SpriteList;
        public bool SetNativeSize = false;
        public float ScaleValue = 1f;

        public void ChangeImage(int index)
        {
            // An index outside 0 to Length - 1, such as -1, clears the sprite and disables the
            // Image instead; with no Image nothing changes.
            if (Image != null && index > -1 && index < SpriteList.Length)
            {
                if (!Image.enabled)
                {
                    Image.enabled = true;
                }

                Image.sprite = SpriteList[index];
                if (SetNativeSize)
                {
                    // Example: a 40x40 sprite with ScaleValue 0.5 ends at 20x20.
                    Image.SetNativeSize();
                    Vector2 imageSize = Image.rectTransform.sizeDelta;
                    imageSize.x = imageSize.x * ScaleValue;
                    imageSize.y = imageSize.y * ScaleValue;
                    Image.rectTransform.sizeDelta = imageSize;
                }
            }
            else if (Image != null)
            {
                Image.sprite = null;
                if (Image.enabled)
                {
                    Image.enabled = false;
                }
            }
        }
    }
}
