using UnityEngine;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// Fits a background's height to the active rows of its content; the width is left as set.
    /// </summary>
    public class BackgroundResizer : MonoBehaviour
    {
        public RectTransform ImageRectTransform;
        public RectTransform ContentTransform;
        public float Padding;

        /// <summary>
        /// The height is Padding plus the height of every active direct child of ContentTransform.
        /// </summary>
        public void SetSize()
        {
            float height = Padding;

            for (int i = 0; i < ContentTransform.childCount; i++)
            {
                RectTransform row = ContentTransform.GetChild(i) as RectTransform;

                if (row != null && row.gameObject.activeSelf)
                {
                    height += row.sizeDelta.y;
                }
            }

            Vector2 size = ImageRectTransform.sizeDelta;
            size.y = height;
            ImageRectTransform.sizeDelta = size;
        }
    }
}
