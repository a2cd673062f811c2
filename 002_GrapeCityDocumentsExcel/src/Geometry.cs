using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A shape's box on the sheet in points: its left-top corner and its size (jbd, jbe, jbf, jbg),
    /// with its four edges (e left, g top, f right, h bottom).
    /// </summary>
    internal struct Box
    {
        public Box(double left, double top, double width, double height)
        {
            this.jbd = left;
            this.jbe = top;
            this.jbf = width;
            this.jbg = height;
        }

        /// <summary>The left edge.</summary>
        public double jbd;

        /// <summary>The top edge.</summary>
        public double jbe;

        /// <summary>The width.</summary>
        public double jbf;

        /// <summary>The height.</summary>
        public double jbg;

        public double Left => this.jbd;

        public double Top => this.jbe;

        public double Width => this.jbf;

        public double Height => this.jbg;

        /// <summary>The left edge.</summary>
        public double e => this.jbd;

        /// <summary>The right edge.</summary>
        public double f => this.jbd + this.jbf;

        /// <summary>The top edge.</summary>
        public double g => this.jbe;

        /// <summary>The bottom edge.</summary>
        public double h => this.jbe + this.jbg;
    }

    /// <summary>
    /// Rows or columns inserted into or deleted from a sheet, as the shapes on it follow them: a band of
    /// whole rows (all columns, ColumnCount = int.MaxValue) or of whole columns (all rows, RowCount = int.MaxValue).
    /// </summary>
    internal struct RenderArea
    {
        public RenderArea(int row, int column, int rowCount, int columnCount)
        {
            this.FirstRow = row;
            this.FirstColumn = column;
            this.RowCount = rowCount;
            this.ColumnCount = columnCount;
        }

        /// <summary>The first column.</summary>
        public int FirstColumn;

        /// <summary>The first row.</summary>
        public int FirstRow;

        /// <summary>The number of columns.</summary>
        public int ColumnCount;

        /// <summary>The number of rows.</summary>
        public int RowCount;

        /// <summary>The first row.</summary>
        public int o => this.FirstRow;

        /// <summary>The first row (as the comment shapes read it).</summary>
        public int Row => this.FirstRow;

        /// <summary>The first column (as the comment shapes read it).</summary>
        public int Column => this.FirstColumn;

        /// <summary>The first column.</summary>
        public int p => this.FirstColumn;

        /// <summary>One past the last row.</summary>
        public int q => (int)Math.Min(int.MaxValue, (long)this.FirstRow + this.RowCount);

        /// <summary>One past the last column.</summary>
        public int r => (int)Math.Min(int.MaxValue, (long)this.FirstColumn + this.ColumnCount);
    }
}
