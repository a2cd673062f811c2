using System;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// A block of cells of a template: first Row, first Column, RowCount and ColumnCount; EndColumn
    /// and EndRow are the column and row after it (ends are exclusive); IsEmpty is whether it holds
    /// no cell.
    /// </summary>
    internal struct CellRegion
    {
        public int Row;
        public int Column;
        public int RowCount;
        public int ColumnCount;

        public CellRegion(int row, int column, int rowCount, int columnCount)
        {
            Row = row;
            Column = column;
            RowCount = rowCount;
            ColumnCount = columnCount;
        }

        public int EndColumn => Column + ColumnCount;

        public int EndRow => Row + RowCount;

        public bool IsEmpty => RowCount <= 0 || ColumnCount <= 0;

        /// <summary>Whether the cell (column, row) lies in the block.</summary>
        public bool ContainsCell(int column, int row)
        {
            return !IsEmpty && column >= Column && column < EndColumn && row >= Row && row < EndRow;
        }

        /// <summary>Whether the other block lies wholly in this one.</summary>
        public bool Contains(CellRegion other)
        {
            return !IsEmpty && !other.IsEmpty && other.Column >= Column && other.EndColumn <= EndColumn && other.Row >= Row && other.EndRow <= EndRow;
        }

        /// <summary>Whether the two blocks share a cell.</summary>
        public bool Intersects(CellRegion other)
        {
            return !IsEmpty && !other.IsEmpty && other.Column < EndColumn && Column < other.EndColumn && other.Row < EndRow && Row < other.EndRow;
        }

        /// <summary>Grows the block to take in the other one too (an empty block becomes the other).</summary>
        public void ExpandTo(CellRegion other)
        {
            if (other.IsEmpty)
                return;
            if (IsEmpty)
            {
                this = other;
                return;
            }
            int top = Math.Min(Row, other.Row);
            int left = Math.Min(Column, other.Column);
            int bottom = Math.Max(EndRow, other.EndRow);
            int right = Math.Max(EndColumn, other.EndColumn);
            Row = top;
            Column = left;
            RowCount = bottom - top;
            ColumnCount = right - left;
        }

        public void ExpandTo(CellRange5 range)
        {
            ExpandTo(new CellRegion(range.Row, range.Column, range.RowCount, range.ColumnCount));
        }

        /// <summary>The block as a range of the sheet model.</summary>
        /// <summary>The empty region (no cell) that bounds are grown from.</summary>
        public static CellRegion Empty => new CellRegion(0, 0, 0, 0);

        /// <summary>A sheet's cell range as a template block of the same cells.</summary>
        public static implicit operator CellRegion(CellRange5 range)
        {
            return new CellRegion(range.Row, range.Column, range.RowCount, range.ColumnCount);
        }

        public static implicit operator CellRange5(CellRegion region)
        {
            return new CellRange5(region.Row, region.Column, region.RowCount, region.ColumnCount);
        }

        /// <summary>The block as text (first row and column, from 1, and its size), as a key.</summary>
        public override string ToString()
        {
            return "R" + (Row + 1) + "C" + (Column + 1) + ":" + RowCount + "x" + ColumnCount;
        }
    }
}
