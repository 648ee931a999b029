/*
 * Keeps a Text inside a size limit by fixing one axis of its RectTransform and letting the
 * ContentSizeFitter size the other axis from the text. It runs only when UpdateTextSize is called.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class UITextResizer : MonoBehaviour
    {
        public bool IsHorizontal;
        public Text Text;

        public RectTransform TextTransform;
        public ContentSizeFitter ContentSizeFitter;

        public float MaxWidthSize;
        public float MaxHeightSize;

        public void UpdateTextSize()
        {
            if (IsHorizontal)
            {
                // Example in horizontal mode with MaxWidthSize 200: text wanting 250 wide gets its
                // width fixed at 200 and grows in height as it wraps; text wanting 120 is fitted
                // to 120 wide, with its height set to MaxHeightSize.
                if (Text.preferredWidth >= MaxWidthSize)
                {
                    SetTextSize(true, MaxWidthSize);
                    ContentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                    ContentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                }
                else
                {
                    SetTextSize(false, MaxHeightSize);
                    ContentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                    ContentSizeFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
                }
            }
            else
            {
                // Vertical mode mirrors this: once the preferred height reaches MaxHeightSize, the
                // height is fixed and the width follows the text.
                if (Text.preferredHeight >= MaxHeightSize)
                {
                    SetTextSize(false, MaxHeightSize);
                    ContentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                    ContentSizeFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
                }
                else
                {
                    SetTextSize(true, MaxWidthSize);
                    ContentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                    ContentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                }
            }
        }

        /// <summary>
        /// Writes one axis of sizeDelta and keeps the other as it was.
        /// </summary>
        private void SetTextSize(bool width, float sizeValue)
        {
            Vector2 textSize = TextTransform.sizeDelta;
            if (width)
            {
                textSize.x = sizeValue;
            }
            else
            {
                textSize.y = sizeValue;
            }

            TextTransform.sizeDelta = textSize;
        }
    }
}
