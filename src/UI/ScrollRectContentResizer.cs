/*
 * Sizes a scroll view's content rect to fit a number of grid cells, and computes the offset of a
 * cell index along the same axes. Both methods use the grid's cell size and spacing plus
 * OffsetSpace.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class ScrollRectContentResizer : MonoBehaviour
    {
        public RectTransform ContentRectTransform;
        public GridLayoutGroup ListLayoutGroup;

        public bool Horizontal = false;
        public bool Vertical = false;

        public Vector2 OffsetSpace;

        /// <summary>
        /// A negative count, the default -1, means the current number of children under
        /// ContentRectTransform. Only the axes flagged by Horizontal and Vertical are resized.
        /// </summary>
        public void UpdateSize(int count = -1)
        {
            var size = GetContentSize(count);

            if (Horizontal) {
                ContentRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
            }
            if (Vertical) {
                ContentRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
            }
        }

        /// <summary>
        /// Both axes are always computed, whatever the Horizontal and Vertical flags say. For
        /// example, a cell width of 100, spacing 10 and offset 20 at index 2 give 200 + 10 + 20 =
        /// 230.
        /// </summary>
        public Vector2 GetPosition(float index)
        {
            var cellSize = ListLayoutGroup.cellSize;
            var space = ListLayoutGroup.spacing;

            var point = Vector2.zero;
            point.x = cellSize.x * index + space.x * (index-1) + OffsetSpace.x;
            point.y = cellSize.y * index + space.y * (index-1) + OffsetSpace.y;
            return point;
        }

        public Vector2 GetContentSize(int count)
        {
            var cellSize = ListLayoutGroup.cellSize;
            var space = ListLayoutGroup.spacing;

            // Starting from the current rect size is what keeps the return type a Vector2.
            var size = ContentRectTransform.rect.size;
            if (count < 0) {
                count = ContentRectTransform.childCount;
            }
            // n cells have n-1 gaps between them. For example, three cells 100 wide with spacing
            // 10 and offset 20 give 300 + 20 + 20 = 340.
            size.x = cellSize.x * count + space.x * (count-1) + OffsetSpace.x;
            size.y = cellSize.y * count + space.y * (count-1) + OffsetSpace.y; 
            return size;
        }
    }
}
