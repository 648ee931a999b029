/*
 * Generic base for a scroll list cell: subclasses fill in UpdateContent, and the layout helpers
 * read and set the cell's height and the anchored position of its top or bottom edge.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
	/// <summary>
	/// Represents one cell in a scroll rect
	/// </summary>
	public class ScrollRectCell<T> : MonoBehaviour
	{
		public RectTransform CellRectTransform;

		public int DataIndex { get; set; }

		/// <summary>
		/// The method that updates UI elements from cell data
		/// Override this method!
		/// </summary>
		/// <param name="cellData">Cell data.</param>
		public virtual void UpdateContent(T cellData)
		{
		}

		public float GetHeight()
		{
			return CellRectTransform.sizeDelta.y;
		}

		public void SetHeight(float value)
		{
			var sizeDelta = CellRectTransform.sizeDelta;
			sizeDelta.y = value;
			CellRectTransform.sizeDelta = sizeDelta;
		}

		/// <summary>
		/// GetLocalCorners returns bottom-left, top-left, top-right and bottom-right, so
		/// corners[1].y is the top edge relative to the pivot. Example: height 100 with pivot y 0.5
		/// gives 50, so anchoredPosition (0,-200) has its top at (0,-150); SetTop reverses this.
		/// </summary>
		public Vector2 GetTop()
		{
			var corners = new Vector3[4];
			CellRectTransform.GetLocalCorners(corners);
			return CellRectTransform.anchoredPosition + new Vector2(0, corners[1].y);
		}

		public void SetTop(Vector2 value)
		{
			var corners = new Vector3[4];
			CellRectTransform.GetLocalCorners(corners);
			CellRectTransform.anchoredPosition = value - new Vector2(0, corners[1].y);
		}

		/// <summary>
		/// corners[3].y is the bottom edge relative to the pivot, for example -50 for the same
		/// cell.
		/// </summary>
		public Vector2 GetBottom()
		{
			var corners = new Vector3[4];
			CellRectTransform.GetLocalCorners(corners);
			return CellRectTransform.anchoredPosition + new Vector2(0, corners[3].y);
		}

		public void SetBottom(Vector2 value)
		{
			var corners = new Vector3[4];
			CellRectTransform.GetLocalCorners(corners);
			CellRectTransform.anchoredPosition = value - new Vector2(0, corners[3].y);
		}
	}
}
