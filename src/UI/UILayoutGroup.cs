/*
 * Places a list of RectTransforms in a grid of anchored positions, skipping inactive ones, and
 * repeats this every frame while EnableUpdate is set. Alignment picks the pivot that offsets the
 * grid from OffsetPosition. Active objects fill lines of at most MaxColumnNumber cells in list
 * order, stepping right or left according to ColumnDirection, and each later line sits lower.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Obbenor.Game.UI
{
    public class UILayoutGroup : MonoBehaviour
    {
        public enum UIPivot
        {
            MiddleTop = 0,
            MiddleCenter,
            MiddleBottom,
            LeftTop,
            LeftCenter,
            LeftBottom,
            RightTop,
            RightCenter,
            RightBottom
        }

        public enum Direction
        {
            Left = 0,
            Right,
        }

        public UIPivot Alignment;
        public Vector2 CellSize;
        public Vector3 Space;
        public Vector3 OffsetPosition;
        public List<RectTransform> ObjectArray;
        public RectTransform ParentTransform;
        /// <summary>
        /// Cells per line; it is a divisor in UpdateObjectPosition and GetRowCount, so it must be
        /// positive.
        /// </summary>
        public int MaxColumnNumber;

        public Direction ColumnDirection = Direction.Right;

        public bool EnableUpdate = true;

        private Vector2 pivot;

		// Use this for initialization
		void Start () 
        {
            this.pivot = this.GetPivotPosition();
            UpdateObjectPosition();
		}

        void Update()
        {
            if (EnableUpdate)
            {
                this.pivot = this.GetPivotPosition();
                UpdateObjectPosition();
            }
        }

        private Vector2 GetPivotPosition()
        {
            Vector2 pivot = new Vector2();

            switch (this.Alignment)
            {
                case UIPivot.MiddleTop:
                    pivot = new Vector2(0.5f, 1f);
                    break;

                case UIPivot.MiddleCenter:
                    pivot = new Vector2(0.5f, 0.5f);
                    break;

                case UIPivot.MiddleBottom:
                    pivot = new Vector2(0.5f, 0f);
                    break;

                case UIPivot.LeftTop:
                    pivot = new Vector2(0, 1f);
                    break;

                case UIPivot.LeftCenter:
                    pivot = new Vector2(0f, 0.5f);
                    break;

                case UIPivot.LeftBottom:
                    pivot = new Vector2(0f, 0f);
                    break;

                case UIPivot.RightTop:
                    pivot = new Vector2(1f, 1f);
                    break;

                case UIPivot.RightCenter:
                    pivot = new Vector2(1f, 0.5f);
                    break;

                case UIPivot.RightBottom:
                    pivot = new Vector2(1f, 0f);
                    break;
            }

            return pivot;
        }

        private int GetActiveObject()
        {
            int count = 0;
            for (int i = 0, length = this.ObjectArray.Count; i < length; ++i)
            {
                // Counts activeSelf, so an object hidden only through an inactive parent still
                // takes a cell.
                if (this.ObjectArray[i].gameObject.activeSelf)
                {
                    count += 1;
                }
            }

            return count;
        }

        public void UpdateObjectPosition()
        {
            int length = this.ObjectArray.Count;
            int activeCount = GetActiveObject();

            if (activeCount == 0)
            {
                return;
            }

            Vector2 startPosition = this.OffsetPosition;

            // Number of lines, rounded up: 5 active objects with MaxColumnNumber 3 give (5 - 1) /
            // 3 + 1 = 2.
            int columnCount = (activeCount - 1) / this.MaxColumnNumber + 1;

            Vector2 targetPosition = startPosition;
            float pivotValue = this.ColumnDirection == Direction.Right ? 1 : -1;

			int rest = activeCount;
			int index = 0;
            for (int i = 0; i < columnCount; ++i)
            {
                int rowCount = rest - this.MaxColumnNumber >= 0 ? this.MaxColumnNumber : rest;
                rest -= this.MaxColumnNumber;

                targetPosition.x = startPosition.x - (this.CellSize.x * rowCount * this.pivot.x);
                targetPosition.y = startPosition.y + (this.CellSize.y * columnCount * this.pivot.y) - (i * this.CellSize.y) - (i * this.Space.y);
                
                for (int j = 0; j < rowCount; ++j)
                {
					// Skips inactive entries; index carries over between lines, so each active
					// object is placed once, in list order.
					for(; index < length; index++)
					{
						if (this.ObjectArray[index].gameObject.activeSelf)
						{
							break;
						}
					}

                    Vector2 pivotValue2 = this.CellSize;
                    pivotValue2.x *= this.pivot.x;
                    pivotValue2.y *= -this.pivot.y;
                    this.ObjectArray[index].anchoredPosition = targetPosition + pivotValue2;
                    // Steps by the cell width plus spacing, to the right, or to the left for
                    // Direction.Left.
                    targetPosition.x += (this.CellSize.x + this.Space.x) * pivotValue;

					index++;
                }
            }
        }

        public int GetRowCount()
        {
            // Uses the same line count as the layout; with no active objects, integer division
            // gives -1 / n = 0, so it returns 1.
            return ((GetActiveObject() - 1) / MaxColumnNumber) + 1;
        }

        public void AddObject<T>(T newObject) where T : MonoBehaviour
        {
            RectTransform newObjectTrnasform = newObject.GetComponent<RectTransform>();
            AddObject(newObjectTrnasform);
        }

        /// <summary>
        /// Only appends; the new object is positioned on the next Update while EnableUpdate is on,
        /// or on an explicit UpdateObjectPosition call.
        /// </summary>
        public void AddObject(RectTransform newObjectTrnasform)
        {
            this.ObjectArray.Add(newObjectTrnasform);
        }
    }
}
