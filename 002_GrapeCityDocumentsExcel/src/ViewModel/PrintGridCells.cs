using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// A row or column of a print grid: its sheet index and its size (height or width) in points.
    /// </summary>
    internal class ColumnCell
    {
        public ColumnCell(int index, double size)
        {
            Index = index;
            Size = size;
        }

        /// <summary>The sheet row or column index.</summary>
        public int Index { get; }

        /// <summary>The height of the row or width of the column.</summary>
        public double Size { get; set; }

        /// <summary>The size (width), as the column layout names it.</summary>
        public double b
        {
            get { return Size; }
            set { Size = value; }
        }
    }

    /// <summary>
    /// The rows or columns of a print grid in sheet order, with the sizes pagination works with.
    /// Positions are places in this list; indexes are sheet row or column indexes (a list may
    /// leave out rows or columns it does not print).
    /// </summary>
    internal class ColumnCellList
    {
        private readonly List<ColumnCell> cells;

        public ColumnCellList(IEnumerable<ColumnCell> cells)
        {
            this.cells = new List<ColumnCell>(cells);
            this.cells.Sort((x, y) => x.Index.CompareTo(y.Index));
        }

        public int Count => cells.Count;

        public ColumnCell this[int position] => cells[position];

        /// <summary>
        /// The position of the first cell whose index is <paramref name="index"/> or more; Count
        /// when there is none, so IndexOf(last + 1) - 1 is the position of the last cell up to
        /// last.
        /// </summary>
        public int IndexOf(int index)
        {
            int low = 0;
            int high = cells.Count;
            while (low < high)
            {
                int middle = (low + high) / 2;
                if (cells[middle].Index < index)
                    low = middle + 1;
                else
                    high = middle;
            }
            return low;
        }

        /// <summary>The position of a sheet index, as the column layout names it.</summary>
        public int m(int index)
        {
            return IndexOf(index);
        }

        /// <summary>
        /// The cells at the positions from <paramref name="startPosition"/> to
        /// <paramref name="endPosition"/>, both included (none when the end comes first).
        /// </summary>
        public ColumnCell[] GetRange(int startPosition, int endPosition)
        {
            int first = Math.Max(0, startPosition);
            int last = Math.Min(cells.Count - 1, endPosition);
            if (last < first)
                return new ColumnCell[0];
            return cells.GetRange(first, last - first + 1).ToArray();
        }

        /// <summary>The cells of a range of positions, as the column layout names it.</summary>
        public ColumnCell[] g(int startPosition, int endPosition)
        {
            return GetRange(startPosition, endPosition);
        }

        /// <summary>The size of the cell at a position, 0 outside the list.</summary>
        public double GetSizeAt(int position)
        {
            return position >= 0 && position < cells.Count ? cells[position].Size : 0;
        }

        /// <summary>
        /// The total size of the cells whose index lies from <paramref name="start"/> to
        /// <paramref name="end"/>, both included.
        /// </summary>
        public double GetSize(int start, int end)
        {
            double total = 0;
            for (int position = IndexOf(start); position < cells.Count && cells[position].Index <= end; position++)
                total += cells[position].Size;
            return total;
        }

        /// <summary>
        /// The total size of the cells before the given index (where a cell of that index starts).
        /// </summary>
        public double GetOffset(int index)
        {
            double total = 0;
            for (int position = 0; position < cells.Count && cells[position].Index < index; position++)
                total += cells[position].Size;
            return total;
        }

        /// <summary>
        /// Fits cells into <paramref name="size"/>, starting from the first cell whose index is
        /// <paramref name="start"/> or more. Returns the index of that first cell and of the last
        /// cell that still fits; (-1, -1) when no cell is left. The first cell is always taken even
        /// when it alone is larger than the size, so every page gets at least one cell, unless
        /// <paramref name="strict"/> is set: then a first cell too large gives (first, first - 1).
        /// </summary>
        public Tuple<int, int> FindFit(int start, double size, bool strict)
        {
            int position = IndexOf(start);
            if (position >= cells.Count)
                return Tuple.Create(-1, -1);
            int first = cells[position].Index;
            int last = first - 1;
            double used = 0;
            for (; position < cells.Count; position++)
            {
                double next = used + cells[position].Size;
                if (next > size && (strict || last >= first))
                    break;
                used = next;
                last = cells[position].Index;
            }
            return Tuple.Create(first, last);
        }
    }

    /// <summary>
    /// The rows or columns that a page setup repeats on each page (print titles) or at the end of
    /// each page (print tails): their first and last index (-1 when there are none) and their total
    /// size in the grid being paginated.
    /// </summary>
    internal class TitleRange
    {
        public int Start { get; private set; } = -1;

        public int End { get; private set; } = -1;

        public double Size { get; private set; }

        /// <summary>
        /// Reads a title address such as "$1:$6" (rows) or "$A:$B" (columns), with or without a
        /// sheet name before "!" and with or without "$"; a cell range ("$A$1:$B$6") gives its rows
        /// or its columns. An empty or unreadable address leaves no titles. The size is taken from
        /// <paramref name="cells"/> when given.
        /// </summary>
        public void Parse(string address, bool isRow, ColumnCellList cells)
        {
            Start = -1;
            End = -1;
            Size = 0;
            if (string.IsNullOrWhiteSpace(address))
                return;
            string text = address.Trim();
            int bang = text.LastIndexOf('!');
            if (bang >= 0)
                text = text.Substring(bang + 1);
            // Several areas (comma separated) are not supported by titles: the first one is read.
            int comma = text.IndexOf(',');
            if (comma >= 0)
                text = text.Substring(0, comma);
            string[] parts = text.Replace("$", string.Empty).Split(':');
            int first = ReadIndex(parts[0], isRow);
            int last = parts.Length > 1 ? ReadIndex(parts[1], isRow) : first;
            if (first < 0 || last < 0)
                return;
            Start = Math.Min(first, last);
            End = Math.Max(first, last);
            if (cells != null)
                Size = cells.GetSize(Start, End);
        }

        /// <summary>
        /// The 0-based row (digits) or column (letters) index of one end of an address; -1 when it
        /// has none.
        /// </summary>
        private static int ReadIndex(string part, bool isRow)
        {
            part = part.Trim();
            int letters = 0;
            while (letters < part.Length && char.IsLetter(part[letters]))
                letters++;
            if (isRow)
            {
                int row;
                string digits = part.Substring(letters);
                return int.TryParse(digits, out row) && row >= 1 ? row - 1 : -1;
            }
            if (letters == 0)
                return -1;
            int column = 0;
            for (int i = 0; i < letters; i++)
                column = column * 26 + (char.ToUpperInvariant(part[i]) - 'A' + 1);
            return column - 1;
        }
    }
}
