/*
 * Draws a strike-through line over this UI element. The first EnableUI builds a child Image
 * stretched horizontally across the parent, and later calls only show or hide it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// 체크하는 ui의 뒤에 붙어서 줄긋기 기능을 담당합니다.
    /// </summary>
    public class StrikeThrough : MonoBehaviour
    {
        /// <summary>
        /// Goes into offsetMin.x, so it moves the line's left end relative to the parent's left
        /// edge; a negative value extends the line past the left edge.
        /// </summary>
        public float AdditionalLLeftength;
        /// <summary>
        /// Goes into offsetMax.x; a positive value extends the line past the parent's right edge.
        /// </summary>
        public float AdditionalLRightLength;

        /// <summary>
        /// Becomes sizeDelta.y, the line's height.
        /// </summary>
        public float Thickness;
        public Color Color;

        public bool TurnOnAwake;
        #region private

        RectTransform strikeThroughTransform;
        Image strikeThroughImage;
        GameObject strikeThroughObject;

        #endregion

        protected void Awake()
        {
            if (TurnOnAwake)
            {
                EnableUI();
            }
        }

        /// <summary>
        /// 취소선을 표시합니다.
        /// </summary>
        public void EnableUI()
        {
            // The child is built only once. Later changes to Thickness, Color or the lengths are
            // not applied to an existing line.
            if (strikeThroughObject == null)
            {
                strikeThroughObject = new GameObject("StrikeThrough", typeof(RectTransform), typeof(Image));
                strikeThroughTransform = strikeThroughObject.GetComponent<RectTransform>();
                strikeThroughTransform.SetParent(transform);
                strikeThroughTransform.localPosition = Vector3.zero;
                strikeThroughTransform.localScale = Vector3.one;

                // Horizontal anchors 0 to 1 make the width follow the parent. The vertical anchors
                // keep their new-RectTransform default of 0.5, which centres the line vertically.
                var finalAnchorMin = strikeThroughTransform.anchorMin;
                finalAnchorMin.x = 0;
                strikeThroughTransform.anchorMin = finalAnchorMin;

                var finalAnchorMax = strikeThroughTransform.anchorMax;
                finalAnchorMax.x = 1;
                strikeThroughTransform.anchorMax = finalAnchorMax;

                var finalShiftVec = strikeThroughTransform.sizeDelta;
                finalShiftVec.y = Thickness;
                strikeThroughTransform.sizeDelta = finalShiftVec;

                finalShiftVec = strikeThroughTransform.offsetMax;
                finalShiftVec.x = AdditionalLRightLength;
                strikeThroughTransform.offsetMax = finalShiftVec;

                finalShiftVec = strikeThroughTransform.offsetMin;
                finalShiftVec.x = AdditionalLLeftength;
                strikeThroughTransform.offsetMin = finalShiftVec;

                strikeThroughImage = strikeThroughObject.GetComponent<Image>();
                strikeThroughImage.color = Color;
            }
            strikeThroughObject.SetActive(true);
        }

        /// <summary>
        /// 취소선을 비표시합니다.
        /// </summary>
        public void DisableUI()
        {
            // Calling this before any EnableUI does nothing.
            if (strikeThroughObject != null)
            {
                strikeThroughObject.SetActive(false);
            }
        }
    }
}
