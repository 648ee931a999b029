/*
 * Stretches the left and right background pieces so that, together with the fixed middle piece,
 * they span the description text's preferred width. This runs once in Start and again whenever
 * SetSize is called.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class SimpleDescriptionUI : MonoBehaviour
    {
        public RectTransform MiddleBackground;
        public RectTransform LeftBackground;
        public RectTransform RightBackground;

        public Vector3 OffsetSizeOfBothSide;

        public Text DescriptionText;

        private void Start()
        {
            SetSize();
        }

        public void SetSize()
        {
            // The width beyond the middle piece is split evenly between the two sides. For
            // example, a text width of 300 and a middle of 100 leave 200, so each side gets 100
            // plus OffsetSizeOfBothSide.x. Only the x sizes change.
            var totalSizeX = DescriptionText.preferredWidth;
            totalSizeX -= MiddleBackground.sizeDelta.x;

            var size = LeftBackground.sizeDelta;
            size.x = totalSizeX/2 + OffsetSizeOfBothSide.x;
            LeftBackground.sizeDelta = size;

            size = RightBackground.sizeDelta;
            size.x = totalSizeX/2 + OffsetSizeOfBothSide.x;
            RightBackground.sizeDelta = size;
        }
    }
}
