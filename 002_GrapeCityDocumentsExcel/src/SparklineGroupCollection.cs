// The sheet's sparkline groups stand under four names in the first commit: Worksheet2.Filters is
// typed ValidationSet and made as a SparklineGroupCollection; SparklineGroup/Sparkline2 take it as
// a CommentStore and read it as a LinkedNameStore (cg_ the sheet, cf_ the workbook's model).
global using ValidationSet = GrapeCity.Documents.Excel.SparklineGroupCollection;
global using CommentStore = GrapeCity.Documents.Excel.SparklineGroupCollection;
global using LinkedNameStore = GrapeCity.Documents.Excel.SparklineGroupCollection;
global using RangeCursorOptions = GrapeCity.Documents.Excel.WorksheetCore;

using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A sheet's sparkline groups (Worksheet2.Filters): the groups, the sheet they sit on and the
    /// workbook model their source formulas are parsed by; the sparklines follow the sheet's row
    /// and column inserts, pastes, merges and clears, and sheet renames reach their source formulas.
    /// A sparkline sits at the cell of its Range (Row, Column).
    /// </summary>
    internal partial class SparklineGroupCollection
    {
        private readonly WorksheetCore book;
        private readonly Worksheet2 sheet;
        private List<SparklineGroup> groups = new List<SparklineGroup>();

        public SparklineGroupCollection(WorksheetCore book, Worksheet2 sheet)
        {
            this.book = book;
            this.sheet = sheet;
        }

        /// <summary>The sheet the sparklines sit on.</summary>
        public Worksheet2 cg_
        {
            get { return this.sheet; }
        }

        /// <summary>The workbook model the source formulas are parsed against.</summary>
        public RangeCursorOptions cf_
        {
            get { return this.book; }
        }

        public List<SparklineGroup> SparklineGroups
        {
            get { return this.groups; }
            set { this.groups = value ?? new List<SparklineGroup>(); }
        }

        public List<SparklineGroup> rd
        {
            get { return this.SparklineGroups; }
        }

        public List<SparklineGroup> Groups
        {
            get { return this.SparklineGroups; }
        }

        /// <summary>The sheet's filter-enabled flag (Worksheet2.FilterEnabled keeps it here).</summary>
        public bool FilterEnabled { get; set; }

        private static int RowOf(Sparkline2 sparkline)
        {
            return sparkline.Range.Row;
        }

        private static int ColumnOf(Sparkline2 sparkline)
        {
            return sparkline.Range.Column;
        }

        private static void MoveTo(Sparkline2 sparkline, int row, int column)
        {
            CellRange moved = sparkline.Range;
            moved.Row = row;
            moved.Column = column;
            sparkline.Range = moved;
        }

        private static bool IsIn(CellRange5 range, int row, int column)
        {
            return range.ContainsCell(column, row);
        }

        /// <summary>
        /// Drops the sparklines whose cells the test picks, and the groups left empty.
        /// </summary>
        private void RemoveWhere(System.Func<int, int, bool> test)
        {
            for (int i = this.groups.Count - 1; i >= 0; i--)
            {
                List<Sparkline2> sparklines = this.groups[i].Sparklines;
                sparklines.RemoveAll(s => test(RowOf(s), ColumnOf(s)));
                if (sparklines.Count == 0)
                {
                    this.groups.RemoveAt(i);
                }
            }
        }

        /// <summary>Drops the sparklines in the ranges (a Sparkline2 whose source is gone).</summary>
        public void DropInRanges(List<CellRange> ranges)
        {
            foreach (CellRange range in ranges)
            {
                int row = range.Row;
                int column = range.Column;
                this.RemoveWhere((r, c) => r == row && c == column);
            }
        }

        /// <summary>Clears the sparklines in the ranges (the sheet's clear of all parts).</summary>
        public void ClearRanges(IEnumerable<CellRange5> ranges)
        {
            foreach (CellRange5 range in ranges)
            {
                this.RemoveWhere((r, c) => IsIn(range, r, c));
            }
        }

        /// <summary>Merged ranges keep only the sparkline at their top-left cell.</summary>
        public void Merge(IEnumerable<CellRange5> ranges)
        {
            foreach (CellRange5 range in ranges)
            {
                this.RemoveWhere((r, c) => IsIn(range, r, c) && (r != range.Row || c != range.Column));
            }
        }

        /// <summary>Columns inserted at <paramref name="column"/>: the sparklines at and after it move right.</summary>
        public void InsertColumns(int column, int count)
        {
            foreach (SparklineGroup group in this.groups)
            {
                foreach (Sparkline2 sparkline in group.Sparklines)
                {
                    if (ColumnOf(sparkline) >= column)
                    {
                        MoveTo(sparkline, RowOf(sparkline), ColumnOf(sparkline) + count);
                    }
                }
            }
        }

        /// <summary>Rows inserted at <paramref name="row"/>: the sparklines at and below it move down.</summary>
        public void InsertRows(int row, int count)
        {
            foreach (SparklineGroup group in this.groups)
            {
                foreach (Sparkline2 sparkline in group.Sparklines)
                {
                    if (RowOf(sparkline) >= row)
                    {
                        MoveTo(sparkline, RowOf(sparkline) + count, ColumnOf(sparkline));
                    }
                }
            }
        }

        /// <summary>
        /// Cells inserted in a block: with <paramref name="shiftRight"/> the sparklines in the
        /// block's rows at and right of it move right by the column count, else those in its
        /// columns at and below it move down by the row count.
        /// </summary>
        public void InsertCells(int row, int column, int rowCount, int columnCount, bool shiftRight)
        {
            foreach (SparklineGroup group in this.groups)
            {
                foreach (Sparkline2 sparkline in group.Sparklines)
                {
                    int r = RowOf(sparkline);
                    int c = ColumnOf(sparkline);
                    if (shiftRight)
                    {
                        if (r >= row && r < row + rowCount && c >= column)
                        {
                            MoveTo(sparkline, r, c + columnCount);
                        }
                    }
                    else if (c >= column && c < column + columnCount && r >= row)
                    {
                        MoveTo(sparkline, r + rowCount, c);
                    }
                }
            }
        }

        /// <summary>Copies the sparklines of the source to the destination's top-left cell on the target.</summary>
        public void Copy(CellRange5 source, CellRange5 destination, SparklineGroupCollection target)
        {
            this.Copy(source, destination.Row, destination.Column, target);
        }

        /// <summary>
        /// Copies the sparklines of the source range to (row, column) on the target: each group
        /// with sparklines there gives the target a group of those, moved by the offset; the
        /// target's sparklines under the pasted cells go first.
        /// </summary>
        public void Copy(CellRange5 source, int row, int column, SparklineGroupCollection target)
        {
            int rowOffset = row - source.Row;
            int columnOffset = column - source.Column;
            List<SparklineGroup> copies = new List<SparklineGroup>();
            foreach (SparklineGroup group in this.groups)
            {
                SparklineGroup copy = null;
                foreach (Sparkline2 sparkline in group.Sparklines)
                {
                    if (!IsIn(source, RowOf(sparkline), ColumnOf(sparkline)))
                    {
                        continue;
                    }
                    if (copy == null)
                    {
                        copy = group.Clone(target);
                        copy.Sparklines.Clear();
                    }
                    Sparkline2 moved = sparkline.Clone(target);
                    MoveTo(moved, RowOf(sparkline) + rowOffset, ColumnOf(sparkline) + columnOffset);
                    copy.Sparklines.Add(moved);
                }
                if (copy != null)
                {
                    copies.Add(copy);
                }
            }
            CellRange5 pasted = new CellRange5(row, column, source.RowCount, source.ColumnCount);
            target.RemoveWhere((r, c) => IsIn(pasted, r, c));
            target.groups.AddRange(copies);
        }

        /// <summary>The paste of a source range's sparklines (Worksheet2.Paste): as Copy.</summary>
        public void CopyTo(CellRange5 source, int row, int column, SparklineGroupCollection target)
        {
            this.Copy(source, row, column, target);
        }

        /// <summary>A sheet renamed: the groups' and sparklines' source formulas name the new one.</summary>
        public void RenameSheetReference(string oldName, string newName)
        {
            foreach (SparklineGroup group in this.groups)
            {
                group.RenameSheetReference(oldName, newName);
                foreach (Sparkline2 sparkline in group.Sparklines)
                {
                    sparkline.ReplaceSheetName(oldName, newName);
                }
            }
        }

        /// <summary>The bounds of the sparkline cells (an empty range when there are none).</summary>
        public CellRange5 UsedRange
        {
            get { return this.GetUsedRange(CellRange5.MaxRange); }
        }

        /// <summary>The bounds of the sparkline cells within the range.</summary>
        public CellRange5 GetUsedRange(CellRange5 within)
        {
            int firstRow = int.MaxValue, firstColumn = int.MaxValue, lastRow = -1, lastColumn = -1;
            foreach (SparklineGroup group in this.groups)
            {
                foreach (Sparkline2 sparkline in group.Sparklines)
                {
                    int r = RowOf(sparkline);
                    int c = ColumnOf(sparkline);
                    if (!IsIn(within, r, c))
                    {
                        continue;
                    }
                    if (r < firstRow) firstRow = r;
                    if (r > lastRow) lastRow = r;
                    if (c < firstColumn) firstColumn = c;
                    if (c > lastColumn) lastColumn = c;
                }
            }
            if (lastRow < 0)
            {
                return CellRange5.Empty;
            }
            return new CellRange5(firstRow, firstColumn, lastRow - firstRow + 1, lastColumn - firstColumn + 1);
        }

        /// <summary>A copy for a copied sheet: each group cloned onto the copy.</summary>
        public SparklineGroupCollection Clone(Worksheet2 sheet)
        {
            SparklineGroupCollection clone = new SparklineGroupCollection(sheet.Book.Protection, sheet);
            clone.FilterEnabled = this.FilterEnabled;
            foreach (SparklineGroup group in this.groups)
            {
                clone.groups.Add(group.Clone(clone));
            }
            return clone;
        }
    }
}
