using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The pane of a split or frozen sheet view (ST_Pane), parsed by name from the pane and
    /// activePane attributes.
    /// </summary>
    internal enum PaneCorner
    {
        BottomRight,
        TopRight,
        BottomLeft,
        TopLeft,
    }

    /// <summary>
    /// A cell address: row (Row) and column (Column), both from 0.
    /// </summary>
    internal class CellAddress3
    {
        public int Row;
        public int Column;

        public CellAddress3()
        {
        }

        /// <summary>The cell at row (Row) and column (Column).</summary>
        public CellAddress3(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public override bool Equals(object obj)
        {
            CellAddress3 other = obj as CellAddress3;
            return other != null && other.Row == Row && other.Column == Column;
        }

        public override int GetHashCode()
        {
            return Row * 16384 + Column;
        }
    }

    /// <summary>
    /// The selection of one pane of a sheet view (selection): the pane (Pane), the active cell
    /// (ActiveCell), the index of the selected range that holds it (ActiveCellId) and the selected ranges (Ranges). A
    /// selection read without a pane attribute belongs to the top left pane.
    /// </summary>
    internal class SelectionItem
    {
        public PaneCorner Pane = PaneCorner.TopLeft;
        public CellAddress3 ActiveCell;
        public int ActiveCellId;
        public List<CellRange> Ranges;

        /// <summary>
        /// A copy that shares nothing with this one: its own active cell and range list.
        /// </summary>
        public SelectionItem Clone()
        {
            return new SelectionItem
            {
                Pane = Pane,
                ActiveCell = ActiveCell == null ? null : new CellAddress3 { Row = ActiveCell.Row, Column = ActiveCell.Column },
                ActiveCellId = ActiveCellId,
                Ranges = Ranges == null ? null : new List<CellRange>(Ranges),
            };
        }
    }
}
