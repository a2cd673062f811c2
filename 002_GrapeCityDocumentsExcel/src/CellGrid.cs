/*
 * Holds a fixed-size two-dimensional grid of cell values, together with per-row and per-column
 * arrays sized when the grid is constructed. It also has a dictionary and a second matrix of the
 * same shape, each created only when first read. FillRange writes one value into a rectangular
 * block of the grid.
 */
namespace GrapeCity.Documents.Excel
{
    using System;
    using System.Collections.Generic;

    internal class CellGrid
    {
        private object[,] cells;
        private object[] rowValues;
        private object[] columnValues;
        /// <summary>
        /// The default Lazy constructor creates an empty dictionary on the first read of Index, so
        /// a grid whose Index is never read allocates no dictionary.
        /// </summary>
        private Lazy<Dictionary<CellKey, object>> index = new Lazy<Dictionary<CellKey, object>>();
        private int rowCount;
        private int columnCount;
        /// <summary>
        /// This is separate from cells; it stays null until Matrix is first read and then has
        /// rowCount by columnCount entries.
        /// </summary>
        private object[,] matrix;

        internal CellGrid(int rows, int columns)
        {
            this.cells = new object[rows, columns];
            this.rowValues = new object[rows];
            this.columnValues = new object[columns];
            this.rowCount = rows;
            this.columnCount = columns;
        }

        internal object GetCell(int row, int column)
        {
            return this.cells[row, column];
        }

        internal void FillRange(CellRange5 range, object value)
        {
            // EndRow and EndColumn are exclusive bounds, so a range with Row == EndRow writes
            // nothing; indexes outside the grid throw IndexOutOfRangeException.
            for (int i = range.Row; i < range.EndRow; i++)
                for (int j = range.Column; j < range.EndColumn; j++)
                    this.cells[i, j] = value;
        }

        internal object[] RowValues
        {
            get { return this.rowValues; }
        }

        internal object[] ColumnValues { get { return this.columnValues; } }

        internal Dictionary<CellKey, object> Index
        {
            get { return this.index.Value; }
        }

        internal object[,] Matrix
        {
            get
            {
                if (this.matrix == null)
                {
                    this.matrix = new object[this.rowCount, this.columnCount];
                }
                return this.matrix;
            }
        }
    }
}
