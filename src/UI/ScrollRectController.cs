using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    /// <summary>
    /// A vertical list in a scroll view with one cell per data entry. Cells are made from
    /// CellPrefab as needed, stacked from the top of the content, and hidden, not destroyed, when
    /// the data shrinks.
    /// </summary>
    public abstract class ScrollRectController<T> : MonoBehaviour
    {
        public ScrollRect ScrollRectUI;
        public ScrollRectCell<T> CellPrefab;

        protected List<T> scrollRectData = new List<T>();

        private List<ScrollRectCell<T>> cells = new List<ScrollRectCell<T>>();

        protected abstract float CellHeightAtIndex(int index);

        /// <summary>
        /// Runs once for each new cell, before its first UpdateContent.
        /// </summary>
        protected virtual void CellCreated(ScrollRectCell<T> cell)
        {
        }

        protected void UpdateContents()
        {
            for (int i = 0; i < scrollRectData.Count; i++)
            {
                ScrollRectCell<T> cell;

                if (i < cells.Count)
                {
                    cell = cells[i];
                }
                else
                {
                    cell = Instantiate(CellPrefab, ScrollRectUI.content);
                    cells.Add(cell);
                    CellCreated(cell);
                }

                cell.gameObject.SetActive(true);
                cell.DataIndex = i;
                cell.UpdateContent(scrollRectData[i]);
            }

            for (int i = scrollRectData.Count; i < cells.Count; i++)
            {
                cells[i].gameObject.SetActive(false);
            }

            UpdateCellsHeight();
        }

        /// <summary>
        /// Gives each shown cell its height and places it below the previous one; the content
        /// becomes as tall as the cells together.
        /// </summary>
        protected void UpdateCellsHeight()
        {
            Vector2 top = Vector2.zero;

            for (int i = 0; i < scrollRectData.Count && i < cells.Count; i++)
            {
                ScrollRectCell<T> cell = cells[i];
                cell.SetHeight(CellHeightAtIndex(i));
                cell.SetTop(top);
                top = cell.GetBottom();
            }

            Vector2 contentSize = ScrollRectUI.content.sizeDelta;
            contentSize.y = -top.y;
            ScrollRectUI.content.sizeDelta = contentSize;
        }

        /// <summary>
        /// Null when no cell shows that index.
        /// </summary>
        public ScrollRectCell<T> GetCellForIndex(int index)
        {
            if (index < 0 || index >= scrollRectData.Count || index >= cells.Count)
            {
                return null;
            }

            return cells[index];
        }
    }
}
