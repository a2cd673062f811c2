using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The style indexes a sheet's readers find while a sheet part is read, kept until the sheet
    /// is complete: each cell's (SetCellStyle), each row's (SetRowStyle) and each run of columns' (SetColumnStyle) style index,
    /// the sheet's column count from its dimension (SetColumnCount), and the default, row header, column
    /// header and hidden row/column style indexes the loader hands to the sheet's style builder.
    /// A negative index is a style id complemented by the reader (~id); -1 in the four sheet-wide
    /// indexes means none was given.
    /// </summary>
    internal abstract class SheetViewState
    {
        private readonly Dictionary<long, int> cellStyles = new Dictionary<long, int>();
        private readonly AnchorCollection<int> rowStyles = new AnchorCollection<int>(int.MinValue, false);
        private readonly AnchorCollection<int> columnStyles = new AnchorCollection<int>(int.MinValue, false);

        protected SheetViewState()
        {
            this.DefaultStyleIndex = -1;
            this.RowHeaderStyleIndex = -1;
            this.ColumnHeaderStyleIndex = -1;
            this.HiddenRowColumnStyleIndex = -1;
        }

        public int DefaultStyleIndex { get; set; }

        public int RowHeaderStyleIndex { get; set; }

        public int ColumnHeaderStyleIndex { get; set; }

        public int HiddenRowColumnStyleIndex { get; set; }

        /// <summary>The sheet's column count as its dimension gives it (0 before the dimension is read).</summary>
        public int ColumnCount { get; private set; }

        /// <summary>The number of cells given a style of their own.</summary>
        public int CellStyleCount
        {
            get { return this.cellStyles.Count; }
        }

        private static long Key(int row, int column)
        {
            return ((long)row << 32) | (uint)column;
        }

        /// <summary>The sheet's dimension has been read: its column count.</summary>
        public virtual void SetColumnCount(int columnCount)
        {
            this.ColumnCount = columnCount;
        }

        /// <summary>A cell's style index.</summary>
        public virtual void SetCellStyle(int row, int column, int styleIndex)
        {
            this.cellStyles[Key(row, column)] = styleIndex;
        }

        /// <summary>A row's style index (the row's customFormat style).</summary>
        public virtual void SetRowStyle(int row, int styleIndex)
        {
            this.rowStyles.SetValue(row, 1, styleIndex);
        }

        /// <summary>The style index of count columns from column.</summary>
        public virtual void SetColumnStyle(int column, int styleIndex, int count)
        {
            this.columnStyles.SetValue(column, count, styleIndex);
        }

        public bool TryGetCellStyle(int row, int column, out int styleIndex)
        {
            return this.cellStyles.TryGetValue(Key(row, column), out styleIndex);
        }

        public bool TryGetRowStyle(int row, out int styleIndex)
        {
            bool isDefault;
            styleIndex = this.rowStyles.GetValue(row, out isDefault);
            return !isDefault;
        }

        public bool TryGetColumnStyle(int column, out int styleIndex)
        {
            bool isDefault;
            styleIndex = this.columnStyles.GetValue(column, out isDefault);
            return !isDefault;
        }

        /// <summary>
        /// The style index a cell shows: its own, else its row's, else its column's, else the
        /// sheet's default index (as a spreadsheet resolves a cell with no xf of its own).
        /// </summary>
        public int GetEffectiveStyle(int row, int column)
        {
            int styleIndex;
            if (this.TryGetCellStyle(row, column, out styleIndex)
                || this.TryGetRowStyle(row, out styleIndex)
                || this.TryGetColumnStyle(column, out styleIndex))
            {
                return styleIndex;
            }
            return this.DefaultStyleIndex;
        }

        /// <summary>The cells with a style of their own and their index.</summary>
        public IEnumerable<KeyValuePair<IntPair, int>> CellStyles()
        {
            foreach (KeyValuePair<long, int> entry in this.cellStyles)
            {
                yield return new KeyValuePair<IntPair, int>(new IntPair((int)(entry.Key >> 32), (int)(uint)entry.Key), entry.Value);
            }
        }

        /// <summary>The runs of rows with a style, and the runs of columns with one.</summary>
        public AnchorCollection<int> RowStyles
        {
            get { return this.rowStyles; }
        }

        public AnchorCollection<int> ColumnStyles
        {
            get { return this.columnStyles; }
        }

        /// <summary>A row and a column.</summary>
        internal struct IntPair
        {
            public readonly int Row;
            public readonly int Column;

            public IntPair(int row, int column)
            {
                this.Row = row;
                this.Column = column;
            }
        }
    }

    /// <summary>The sheet loader's view state: no sheet-wide style index until the part gives one.</summary>
    internal sealed class DefaultSheetViewState : SheetViewState
    {
    }
}
