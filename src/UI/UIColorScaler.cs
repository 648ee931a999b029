/*
 * Tints a set of Images and Texts by multiplying their colors by ColorScale when turned on, and by
 * its reciprocal when turned off. IsTurnedOn makes each direction apply once, so repeated calls
 * with the same value do not compound.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class UIColorScaler : MonoBehaviour 
    {
        public bool IncludeAlpha = false;
        /// <summary>
        /// Must be nonzero, since turning off divides by it. With 0.5, white becomes (0.5, 0.5,
        /// 0.5), and turning off multiplies by 2 to get white back.
        /// </summary>
        public float ColorScale;
        public Image[] ImageArray;
        public Text[] TextArray;

        public bool IsTurnedOn { get; private set; }

        public void ChangeColor(bool turnOn)
        {
            if (turnOn)
            {
                if (!IsTurnedOn)
                {
                    // Image.
                    for (int i = 0; i < ImageArray.Length; i++)
                    {
                        this.ChangeImageColor(this.ColorScale, this.IncludeAlpha, this.ImageArray[i]);
                    }

                    // Text.
                    for (int i = 0; i < TextArray.Length; i++)
                    {
                        this.ChangeTextColor(this.ColorScale, this.IncludeAlpha, this.TextArray[i]);
                    }

                    IsTurnedOn = true;
                }
            }
            else
            {
                // Only undoes a scale that was applied; a color changed elsewhere while on is
                // still divided by ColorScale here.
                if (IsTurnedOn)
                {
                    // Image.
                    for (int i = 0; i < ImageArray.Length; ++i)
                    {
                        this.ChangeImageColor((1.0f / this.ColorScale), this.IncludeAlpha, this.ImageArray[i]);
                    }

                    // Text.
                    for (int i = 0; i < TextArray.Length; ++i)
                    {
                        this.ChangeTextColor((1.0f / this.ColorScale), this.IncludeAlpha, this.TextArray[i]);
                    }

                    IsTurnedOn = false;
                }
            }
        }

        /// <summary>
        /// Multiplies every channel; when alpha is excluded the original alpha is written back, so
        /// only RGB changes.
        /// </summary>
        private void ChangeImageColor(float scale, bool includeAlpha, Image image)
        {
            Color resultColor = image.color * scale;
            if (!includeAlpha)
            {
                resultColor.a = image.color.a;
            }

            image.color = resultColor;
        }

        private void ChangeTextColor(float scale, bool includeAlpha, Text text)
        {            
            Color resultColor = text.color * scale;
            if (!includeAlpha)
            {
                resultColor.a = text.color.a;
            }

            text.color = resultColor;
        }
    }
}
