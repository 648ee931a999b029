/*
 * Holds the battle log list's data and its single selection. BattleLogManager gives Initialize a
 * selection callback and fills the list with AddDataList. Each created BattleLogEntry receives
 * this controller and OnClicked, so clicks come back here, update selectedIndex, report the record
 * and recompute the row heights, which makes the selected row taller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Obbenor.Game.UI
{
    using Data;

    public class BattleLogScrollRect : ScrollRectController<BattleLogRecordForUI>
    {
        public float CellHeight = 85f;
        public float ActivedCellHeight = 106f;

        private Action<BattleLogRecordForUI> onClick;

        private const int MaxCellCount = 50;

        /// <summary>
        /// -1 means no row is selected; IsSelectedIndex compares data indices against it.
        /// </summary>
        private int selectedIndex = -1;

        public void Initialize(Action<BattleLogRecordForUI> onClick)
        {
            this.onClick = onClick;
        }

        protected override float CellHeightAtIndex(int index)
        {
            float defaultHeight = CellHeight;
            // By default the selected row is 106 high and every other row is 85.
            if(IsSelectedIndex(index))
            {
                defaultHeight = ActivedCellHeight;
            }
            
            return defaultHeight;
        }

        protected override void CellCreated(ScrollRectCell<BattleLogRecordForUI> cell)
        {
            BattleLogEntry logEntry = (BattleLogEntry)cell;

            if (logEntry != null)
            {
                logEntry.Initialize(this, OnClicked);
            }
        }

        public void AddDataList(List<BattleLogRecordForUI> dataList, bool updateData = true)
        {
            if (dataList != null)
            {
                // Replaces the existing data instead of appending; a null list keeps the current
                // data but still refreshes when updateData is true.
                scrollRectData.Clear();
                scrollRectData.AddRange(dataList);

                if (scrollRectData.Count > MaxCellCount)
                {
                    // Keeps only the first MaxCellCount items, so with 60 items, 10 are removed
                    // starting at index 50.
                    int itemToDelete = scrollRectData.Count - MaxCellCount;
                    scrollRectData.RemoveRange(scrollRectData.Count - itemToDelete, itemToDelete);
                }
            }

            if (updateData)
            {
                UpdateContents();
            }
        }

        private void OnClicked(BattleLogEntry cell)
        {
            selectedIndex = cell.DataIndex;
            
            onClick?.Invoke(cell.LogRecord);

            UpdateCellsHeight();
        }

        public bool IsSelectedIndex(int index)
        {
            return selectedIndex == index;
        }
        public void SelectCell(int index)
        {
            BattleLogRecordForUI record = null;
            selectedIndex = index;
            // An out-of-range index still becomes the selection but reports a null record, which
            // makes the manager hide its detail pane.
            if(index >= 0 && index < scrollRectData.Count)
            {
                 record = ((BattleLogEntry)GetCellForIndex(index)).LogRecord;
            }
            onClick?.Invoke(record);
            
            UpdateCellsHeight();
        }
    }
}
