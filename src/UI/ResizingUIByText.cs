/*
 * Sizes a RectTransform to fit a Text's preferred size plus fixed padding. This happens on
 * SetText, or every frame when UpdateEveryFrame is set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class ResizingUIByText : MonoBehaviour
    {
        public RectTransform TargetTranform;
        public Text Text;

        public bool UpdateWidth = true;
        public bool UpdateHeight = true;
        public bool UpdateEveryFrame = false;

        public Vector2 Space;

        public void SetText(string text)
        {
            Text.text = text;
            UpdateImage();
        }

        public void UpdateImage()
        {
            // Only enabled axes change. A preferred width of 120 with Space.x 20 gives width 140,
            // and the height keeps its old value if UpdateHeight is off.
            Vector2 sizeDelta = TargetTranform.sizeDelta;
            if (UpdateWidth) { sizeDelta.x = Text.preferredWidth + Space.x; }
            if (UpdateHeight) { sizeDelta.y = Text.preferredHeight + Space.y; }
            TargetTranform.sizeDelta = sizeDelta;
        }

        private void Update()
        {
            if (UpdateEveryFrame)
            {
                UpdateImage();
            }
        }
    }
}
