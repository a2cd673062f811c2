using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A value read for a row that a spilled array covers: it goes into the spilling cell's result
    /// array (the column store keeps no slot for spilled rows).
    /// </summary>
    internal partial class CellValueStore
    {
        private void SetSpillValue(int row, CalcValue value)
        {
            Sheet.SpillStore.SetSpillValue(row, StoreIndex, value);
        }
    }

    internal partial class SpillManager
    {
        /// <summary>
        /// Sets the value at (row, column) inside the result array of the formula that spills over
        /// it; a cell no shown spill covers keeps nothing.
        /// </summary>
        public void SetSpillValue(int row, int column, CalcValue value)
        {
            Refresh();
            int num = resultMap == null ? -1 : resultMap.c(row, column);
            if (num >= 0)
            {
                CellInfo3 cell = spillCells[num];
                if (cell.IsSingleCell && cell.CellMatrix != null)
                {
                    cell.CellMatrix[row - cell.row, column - cell.column] = value;
                }
            }
        }
    }

    /// <summary>
    /// The index of a text without adding it (a spilled text written as a string id only when the
    /// table holds it).
    /// </summary>
    internal partial class StringTable
    {
        public int IndexOf(string text)
        {
            int index;
            return text != null && lookup.TryGetValue(text, out index) ? index : -1;
        }
    }

    /// <summary>
    /// The texts a save numbers after the shared strings (array values written as text), by text:
    /// the workbook's name index map, made on first use.
    /// </summary>
    internal partial class WorksheetCore
    {
        public Dictionary<string, int> s
        {
            get
            {
                SpreadsheetDocument document = (SpreadsheetDocument)workbook;
                if (document.NameIndexMap == null)
                {
                    document.NameIndexMap = new Dictionary<string, int>();
                }
                return document.NameIndexMap;
            }
        }
    }
}
