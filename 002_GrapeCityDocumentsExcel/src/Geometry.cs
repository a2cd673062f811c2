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
    /// whole rows (all columns, i = int.MaxValue) or of whole columns (all rows, j = int.MaxValue).
    /// </summary>
    internal struct RenderArea
    {
        public RenderArea(int row, int column, int rowCount, int columnCount)
        {
            this.h = row;
            this.g = column;
            this.j = rowCount;
            this.i = columnCount;
        }

        /// <summary>The first column.</summary>
        public int g;

        /// <summary>The first row.</summary>
        public int h;

        /// <summary>The number of columns.</summary>
        public int i;

        /// <summary>The number of rows.</summary>
        public int j;

        /// <summary>The first row.</summary>
        public int o => this.h;

        /// <summary>The first row (as the comment shapes read it).</summary>
        public int Row => this.h;

        /// <summary>The first column (as the comment shapes read it).</summary>
        public int Column => this.g;

        /// <summary>The first column.</summary>
        public int p => this.g;

        /// <summary>One past the last row.</summary>
        public int q => (int)Math.Min(int.MaxValue, (long)this.h + this.j);

        /// <summary>One past the last column.</summary>
        public int r => (int)Math.Min(int.MaxValue, (long)this.g + this.i);
    }
}
