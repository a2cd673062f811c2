using System;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// A block of cells of a template: first row (g, Row), first column (h, Column), row count
    /// (i, RowCount) and column count (j, ColumnCount). o/p are its first column and row and q/r
    /// the column and row after it (ends are exclusive); s is whether it holds no cell.
    /// </summary>
    internal struct CellRegion
    {
        public int g;
        public int h;
        public int i;
        public int j;

        public CellRegion(int row, int column, int rowCount, int columnCount)
        {
            g = row;
            h = column;
            i = rowCount;
            j = columnCount;
        }

        public int Row => g;

        public int Column => h;

        public int RowCount => i;

        public int ColumnCount => j;

        public int o => h;

        public int p => g;

        public int q => h + j;

        public int r => g + i;

        public int EndRow => r;

        public int EndColumn => q;

        public bool s => i <= 0 || j <= 0;

        public bool IsEmpty => s;

        /// <summary>Whether the cell (column, row) lies in the block.</summary>
        public bool ContainsCell(int column, int row)
        {
            return !s && column >= h && column < q && row >= g && row < r;
        }

        public bool b(int column, int row)
        {
            return ContainsCell(column, row);
        }

        /// <summary>Whether the other block lies wholly in this one.</summary>
        public bool c(CellRegion other)
        {
            return !s && !other.s && other.h >= h && other.q <= q && other.g >= g && other.r <= r;
        }

        /// <summary>Whether the two blocks share a cell.</summary>
        public bool f(CellRegion other)
        {
            return !s && !other.s && other.h < q && h < other.q && other.g < r && g < other.r;
        }

        /// <summary>Grows the block to take in the other one too (an empty block becomes the other).</summary>
        public void ExpandTo(CellRegion other)
        {
            if (other.s)
                return;
            if (s)
            {
                this = other;
                return;
            }
            int top = Math.Min(g, other.g);
            int left = Math.Min(h, other.h);
            int bottom = Math.Max(r, other.r);
            int right = Math.Max(q, other.q);
            g = top;
            h = left;
            i = bottom - top;
            j = right - left;
        }

        public void ExpandTo(CellRange5 range)
        {
            ExpandTo(new CellRegion(range.Row, range.Column, range.RowCount, range.ColumnCount));
        }

        /// <summary>The block as a range of the sheet model.</summary>
        /// <summary>The empty region (no cell) that bounds are grown from.</summary>
        public static CellRegion itz => new CellRegion(0, 0, 0, 0);

        /// <summary>A sheet's cell range as a template block of the same cells.</summary>
        public static implicit operator CellRegion(CellRange5 range)
        {
            return new CellRegion(range.Row, range.Column, range.RowCount, range.ColumnCount);
        }

        public static implicit operator CellRange5(CellRegion region)
        {
            return new CellRange5(region.g, region.h, region.i, region.j);
        }

        /// <summary>The block as text (first row and column, from 1, and its size), as a key.</summary>
        public override string ToString()
        {
            return "R" + (g + 1) + "C" + (h + 1) + ":" + i + "x" + j;
        }
    }
}
