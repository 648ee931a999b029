/*
 * Shows the sprite mapped to a refugee ability on one Image. ChangeImage looks the ability up in
 * the inspector-set list, enables and optionally resizes the Image when a sprite is found, and
 * disables it when none is.
 */
using Obbenor.Game.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class UIAbilitySpriteList : MonoBehaviour
    {
        [System.Serializable]
        public struct AbilitySprite
        {
            public RefugeeAbilityType Ability;
            public Sprite Sprite;
        }

        public Image Image;
        public AbilitySprite[] SpriteList;
        public bool SetNativeSize = false;
        public float ScaleValue = 1f;

        public void ChangeImage(RefugeeAbilityType ability)
        {
            if (Image != null)
            {
                // The sprite is assigned before the check, so an unmapped ability leaves the Image
                // with a null sprite as well as disabled.
                Image.sprite = GetSprite(ability);
                if (Image.sprite != null)
                {
                    if (!Image.enabled)
                    {
                        Image.enabled = true;
                    }

                    if (SetNativeSize)
                    {
                        // Sets native size first and then scales both axes: a 64x32 sprite with
                        // ScaleValue 1.5 ends at 96x48.
                        Image.SetNativeSize();
                        Vector2 imageSize = Image.rectTransform.sizeDelta;
                        imageSize.x = imageSize.x * ScaleValue;
                        imageSize.y = imageSize.y * ScaleValue;
                        Image.rectTransform.sizeDelta = imageSize;
                    }
                }
                else
                {
                    if (Image.enabled)
                    {
                        Image.enabled = false;
                    }
                    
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

        /// <summary>
        /// Linear search; if an ability is listed twice the first entry wins, and null means there
        /// is no mapping.
        /// </summary>
        private Sprite GetSprite(RefugeeAbilityType ability)
        {
            Sprite sprite = null;
            for (int i = 0; i < SpriteList.Length; i++)
            {
                if (SpriteList[i].Ability == ability)
                {
                    sprite = SpriteList[i].Sprite;
                    break;
                }
            }

            return sprite;
        }
    }
}
