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
    /// A cell address: row (a) and column (b), both from 0.
    /// </summary>
    internal class CellAddress3
    {
        public int a;
        public int b;

        public CellAddress3()
        {
        }

        /// <summary>The cell at row (a) and column (b).</summary>
        public CellAddress3(int row, int column)
        {
            a = row;
            b = column;
        }

        public override bool Equals(object obj)
        {
            CellAddress3 other = obj as CellAddress3;
            return other != null && other.a == a && other.b == b;
        }

        public override int GetHashCode()
        {
            return a * 16384 + b;
        }
    }

    /// <summary>
    /// The selection of one pane of a sheet view (selection): the pane (oac), the active cell
    /// (b), the index of the selected range that holds it (c) and the selected ranges (d). A
    /// selection read without a pane attribute belongs to the top left pane.
    /// </summary>
    internal class SelectionItem
    {
        public PaneCorner oac = PaneCorner.TopLeft;
        public CellAddress3 b;
        public int c;
        public List<CellRange> d;

        /// <summary>
        /// A copy that shares nothing with this one: its own active cell and range list.
        /// </summary>
        public SelectionItem a()
        {
            return new SelectionItem
            {
                oac = oac,
                b = b == null ? null : new CellAddress3 { a = b.a, b = b.b },
                c = c,
                d = d == null ? null : new List<CellRange>(d),
            };
        }
    }
}
