using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The public range (IRange) of a WorksheetImpl: one or more areas of the sheet's cells
    /// (CellRange5, zero-based) and whether they stand for cells, whole rows or whole columns.
    /// Values, texts, formulas, merges, inserts, deletes and copies go to the sheet's model
    /// (WorksheetImpl.SheetDataAccess); a change raises the sheet's Changed event.
    /// The first commit's files read the areas under several names (CellRanges, BlockArea,
    /// CellAreas, bn_, bo_) and the sheet as br_ / OwnerSheet.
    /// </summary>
    internal partial class RangeImpl : IRange
    {
        private static readonly Regex A1Area = new Regex(
            @"^\$?[A-Za-z]{1,3}\$?[0-9]+(:\$?[A-Za-z]{1,3}\$?[0-9]+)?$|^\$?[A-Za-z]{1,3}:\$?[A-Za-z]{1,3}$|^\$?[0-9]+:\$?[0-9]+$",
            RegexOptions.CultureInvariant);

        private const int MaxRows = 1048576;
        private const int MaxColumns = 16384;

        private readonly WorksheetImpl sheet;
        private readonly List<CellRange5> areas;
        private readonly SelectionScope scope;
        private readonly bool referToDisplayText;

        public RangeImpl(WorksheetImpl worksheet, int row, int column, int rowCount, int columnCount, bool referToDisplayText)
        {
            this.sheet = worksheet;
            this.areas = new List<CellRange5> { new CellRange5(row, column, rowCount, columnCount) };
            this.scope = SelectionScope.Cell;
            this.referToDisplayText = referToDisplayText;
        }

        public RangeImpl(WorksheetImpl worksheet, IEnumerable<CellRange5> ranges, SelectionScope type)
        {
            this.sheet = worksheet;
            this.areas = new List<CellRange5>(ranges);
            this.scope = type;
        }

        public RangeImpl(WorksheetImpl worksheet, CellRange5 range, SelectionScope type)
            : this(worksheet, new List<CellRange5> { range }, type)
        {
        }

        /// <summary>
        /// A range from its text: A1 areas separated by commas ("A1:B2", "C:C", "3:4", a sheet
        /// name before '!' dropped), else a defined name or a table reference the sheet resolves.
        /// </summary>
        public RangeImpl(WorksheetImpl worksheet, string reference)
        {
            this.sheet = worksheet;
            this.scope = SelectionScope.Cell;
            this.areas = ParseReference(worksheet, reference);
        }

        private static List<CellRange5> ParseReference(WorksheetImpl worksheet, string reference)
        {
            List<CellRange5> result = new List<CellRange5>();
            if (string.IsNullOrWhiteSpace(reference))
            {
                return result;
            }
            bool allA1 = true;
            foreach (string part in reference.Split(','))
            {
                string text = part.Trim();
                int sheetEnd = text.LastIndexOf('!');
                if (sheetEnd >= 0)
                {
                    text = text.Substring(sheetEnd + 1);
                }
                if (!A1Area.IsMatch(text))
                {
                    allA1 = false;
                    break;
                }
                result.Add(CellRange5.Parse(text));
            }
            if (allA1)
            {
                return result;
            }
            CalcError error = CalcError.None;
            CellReference origin = new CellReference { SheetName = worksheet.Name };
            List<CellRange5> resolved = ((Worksheet2)worksheet.SheetDataAccess).ResolveReferences(reference, origin, new Dictionary<string, string>(), ref error);
            if (error != CalcError.None || resolved == null)
            {
                throw new ArgumentException(reference);
            }
            return resolved;
        }

        // ---- the sheet and the areas under the names the files read ----

        public WorksheetImpl br_ => this.sheet;

        public WorksheetImpl OwnerSheet => this.sheet;

        private IWorksheet2 Core => this.sheet.SheetDataAccess;

        public IList<CellRange5> CellRanges => this.areas;

        public IList<CellRange5> BlockArea => this.areas;

        public IList<CellRange5> CellAreas => this.areas;

        public IList<CellRange5> bn_ => this.areas;

        public IList<CellRange5> bo_ => this.areas;

        /// <summary>The areas as one cell region.</summary>
        public CalcOperand RangeSet
        {
            get
            {
                CalcOperand region = new CalcOperand();
                foreach (CellRange5 area in this.areas)
                {
                    region.o(area);
                }
                return region;
            }
        }

        /// <summary>Tells the sheet the range changed (its Changed event).</summary>
        public void j()
        {
            this.sheet.RaiseChanged(new RangeEventArgs(this));
        }

        private CellRange5 First => this.areas.Count > 0 ? this.areas[0] : CellRange5.Empty;

        // ---- position and size ----

        public int Row => this.First.Row;

        public int Column => this.First.Column;

        public int RowCount => Math.Min(this.First.RowCount, MaxRows - this.First.Row);

        public int ColumnCount => Math.Min(this.First.ColumnCount, MaxColumns - this.First.Column);

        public int LastRow => this.Row + this.RowCount - 1;

        public int LastColumn => this.Column + this.ColumnCount - 1;

        /// <summary>The number of cells (of rows for a rows range, of columns for a columns range) over all areas.</summary>
        public int Count
        {
            get
            {
                long count = 0;
                foreach (CellRange5 area in this.areas)
                {
                    long rows = Math.Min(area.RowCount, MaxRows - area.Row);
                    long columns = Math.Min(area.ColumnCount, MaxColumns - area.Column);
                    if (this.scope == SelectionScope.Row)
                    {
                        count += rows;
                    }
                    else if (this.scope == SelectionScope.Column)
                    {
                        count += columns;
                    }
                    else
                    {
                        count += rows * columns;
                    }
                }
                return (int)Math.Min(int.MaxValue, count);
            }
        }

        public IWorksheet Worksheet => this.sheet;

        public IRange Rows => new RangeImpl(this.sheet, this.areas, SelectionScope.Row);

        public IRange Columns => new RangeImpl(this.sheet, this.areas, SelectionScope.Column);

        public IRange Cells => new RangeImpl(this.sheet, this.areas, SelectionScope.Cell);

        public IRange EntireRow
        {
            get
            {
                List<CellRange5> rows = new List<CellRange5>();
                foreach (CellRange5 area in this.areas)
                {
                    rows.Add(new CellRange5(area.Row, 0, area.RowCount, int.MaxValue));
                }
                return new RangeImpl(this.sheet, rows, SelectionScope.Row);
            }
        }

        public IRange EntireColumn
        {
            get
            {
                List<CellRange5> columns = new List<CellRange5>();
                foreach (CellRange5 area in this.areas)
                {
                    columns.Add(new CellRange5(0, area.Column, int.MaxValue, area.ColumnCount));
                }
                return new RangeImpl(this.sheet, columns, SelectionScope.Column);
            }
        }

        /// <summary>
        /// The cell at the offsets from the first area's top-left cell (a whole row or column of
        /// the range for a rows or columns range).
        /// </summary>
        public IRange this[int rowOffset, int columnOffset]
        {
            get
            {
                CellRange5 first = this.First;
                if (this.scope == SelectionScope.Row)
                {
                    return new RangeImpl(this.sheet, new CellRange5(first.Row + rowOffset, 0, 1, int.MaxValue), SelectionScope.Row);
                }
                if (this.scope == SelectionScope.Column)
                {
                    return new RangeImpl(this.sheet, new CellRange5(0, first.Column + columnOffset, int.MaxValue, 1), SelectionScope.Column);
                }
                return new RangeImpl(this.sheet, new CellRange5(first.Row + rowOffset, first.Column + columnOffset, 1, 1), SelectionScope.Cell);
            }
        }

        /// <summary>
        /// The block of rowCount x columnCount cells at the offsets from the first area's top-left
        /// cell (the data import fills and clears its target through such blocks).
        /// </summary>
        public RangeImpl this[int rowOffset, int columnOffset, int rowCount, int columnCount]
        {
            get
            {
                CellRange5 first = this.First;
                return new RangeImpl(this.sheet, new CellRange5(first.Row + rowOffset, first.Column + columnOffset, rowCount, columnCount), SelectionScope.Cell);
            }
        }

        /// <summary>
        /// The index-th cell of the first area, row by row (the index-th row or column for a rows
        /// or columns range).
        /// </summary>
        public IRange this[int index]
        {
            get
            {
                if (this.scope == SelectionScope.Row)
                {
                    return this[index, 0];
                }
                if (this.scope == SelectionScope.Column)
                {
                    return this[0, index];
                }
                int columns = Math.Max(1, this.ColumnCount);
                return this[index / columns, index % columns];
            }
        }

        public IRange Offset(int rowOffset, int columnOffset)
        {
            List<CellRange5> moved = new List<CellRange5>();
            foreach (CellRange5 area in this.areas)
            {
                CellRange5 copy = area;
                copy.Row = area.Row + rowOffset;
                copy.Column = area.Column + columnOffset;
                moved.Add(copy);
            }
            return new RangeImpl(this.sheet, moved, this.scope);
        }

        /// <summary>The cells the ranges have in common; null when they share none.</summary>
        public IRange Intersect(params IRange[] ranges)
        {
            List<CellRange5> current = new List<CellRange5>(this.areas);
            foreach (IRange other in ranges)
            {
                List<CellRange5> next = new List<CellRange5>();
                foreach (CellRange5 a in current)
                {
                    foreach (CellRange5 b in ((RangeImpl)other).areas)
                    {
                        if (a.Intersects(b))
                        {
                            CellRange5 common = a;
                            common.Intersect(b);
                            next.Add(common);
                        }
                    }
                }
                current = next;
            }
            return current.Count == 0 ? null : new RangeImpl(this.sheet, current, SelectionScope.Cell);
        }

        public IRange Intersect(IRange range2)
        {
            return this.Intersect(new IRange[] { range2 });
        }

        /// <summary>The areas of all the ranges together.</summary>
        public IRange Union(params IRange[] ranges)
        {
            List<CellRange5> all = new List<CellRange5>(this.areas);
            foreach (IRange other in ranges)
            {
                all.AddRange(((RangeImpl)other).areas);
            }
            return new RangeImpl(this.sheet, all, SelectionScope.Cell);
        }

        public IRange Union(IRange range2)
        {
            return this.Union(new IRange[] { range2 });
        }

        // ---- addresses ----

        public string Address => this.GetAddress(true, true, ReferenceStyle.A1, null);

        /// <summary>
        /// The areas' reference, separated by commas: A1 ("$A$1:$B$2") or R1C1 ("R1C1:R2C2",
        /// relative parts in brackets from the relativeTo cell, the sheet's A1 by default).
        /// </summary>
        public string GetAddress(bool rowAbsolute = true, bool columnAbsolute = true, ReferenceStyle referenceStyle = ReferenceStyle.A1, IRange relativeTo = null)
        {
            StringBuilder text = new StringBuilder();
            int baseRow = relativeTo != null ? relativeTo.Row : 0;
            int baseColumn = relativeTo != null ? relativeTo.Column : 0;
            foreach (CellRange5 area in this.areas)
            {
                if (text.Length > 0)
                {
                    text.Append(',');
                }
                text.Append(referenceStyle == ReferenceStyle.R1C1
                    ? FormatR1C1(area, rowAbsolute, columnAbsolute, baseRow, baseColumn)
                    : FormatA1(area, rowAbsolute, columnAbsolute));
            }
            return text.ToString();
        }

        private static string FormatA1(CellRange5 area, bool rowAbsolute, bool columnAbsolute)
        {
            string text = area.Format(false);
            if (!rowAbsolute && !columnAbsolute)
            {
                return text;
            }
            // Marks the row and column parts of each end absolute.
            StringBuilder result = new StringBuilder();
            foreach (string end in text.Split(':'))
            {
                if (result.Length > 0)
                {
                    result.Append(':');
                }
                int digit = 0;
                while (digit < end.Length && !char.IsDigit(end[digit]))
                {
                    digit++;
                }
                string columnPart = end.Substring(0, digit);
                string rowPart = end.Substring(digit);
                if (columnPart.Length > 0)
                {
                    result.Append(columnAbsolute ? "$" : string.Empty).Append(columnPart);
                }
                if (rowPart.Length > 0)
                {
                    result.Append(rowAbsolute ? "$" : string.Empty).Append(rowPart);
                }
            }
            return result.ToString();
        }

        private static string FormatR1C1(CellRange5 area, bool rowAbsolute, bool columnAbsolute, int baseRow, int baseColumn)
        {
            bool entireRows = area.IsEntireRow;
            bool entireColumns = area.IsEntireColumn;
            string RowPart(int row) => rowAbsolute ? "R" + (row + 1) : (row == baseRow ? "R" : "R[" + (row - baseRow) + "]");
            string ColumnPart(int column) => columnAbsolute ? "C" + (column + 1) : (column == baseColumn ? "C" : "C[" + (column - baseColumn) + "]");
            int lastRow = (int)Math.Min(MaxRows, (long)area.Row + area.RowCount) - 1;
            int lastColumn = (int)Math.Min(MaxColumns, (long)area.Column + area.ColumnCount) - 1;
            if (entireRows && !entireColumns)
            {
                return area.RowCount == 1 ? RowPart(area.Row) : RowPart(area.Row) + ":" + RowPart(lastRow);
            }
            if (entireColumns && !entireRows)
            {
                return area.ColumnCount == 1 ? ColumnPart(area.Column) : ColumnPart(area.Column) + ":" + ColumnPart(lastColumn);
            }
            string start = RowPart(area.Row) + ColumnPart(area.Column);
            if (area.RowCount == 1 && area.ColumnCount == 1)
            {
                return start;
            }
            return start + ":" + RowPart(lastRow) + ColumnPart(lastColumn);
        }

        // ---- values, texts and formulas ----

        /// <summary>
        /// The value of a single cell; an object[rows, columns] of the first area's values for
        /// more cells. Set: the value goes to every cell of the areas (an array fills the cells
        /// from the first area's top-left cell).
        /// </summary>
        public object Value
        {
            get
            {
                CellRange5 first = this.First;
                if (this.RowCount == 1 && this.ColumnCount == 1)
                {
                    return this.Core.GetCellValue(first.Row, first.Column, true, true);
                }
                return this.Core.GetValuesArray(first.Row, first.Column, this.RowCount, this.ColumnCount, true);
            }
            set
            {
                object[,] array = value as object[,];
                if (array != null)
                {
                    CellRange5 first = this.First;
                    for (int r = 0; r < array.GetLength(0); r++)
                    {
                        for (int c = 0; c < array.GetLength(1); c++)
                        {
                            this.Core.SetCellValue(first.Row + r, first.Column + c, array[r, c]);
                        }
                    }
                }
                else
                {
                    this.Core.SetRangesValueObject(this.areas, value);
                }
                this.j();
            }
        }

        /// <summary>The text the first cell shows (its value formatted by its number format).</summary>
        public string Text
        {
            get
            {
                CellRange5 first = this.First;
                return this.Core.GetRangeText(first.Row, first.Column, 1, 1);
            }
        }

        public bool HasFormula
        {
            get
            {
                CellRange5 first = this.First;
                return this.Core.ChartObjects.GetShapeAt(first.Row, first.Column) == ValueFlags.Formula;
            }
        }

        /// <summary>
        /// The first cell's formula ("=" and its text), or its value as text when it holds none.
        /// Set: a text starting with "=" is a formula for every cell of the areas, any other text
        /// is entered as a value.
        /// </summary>
        public string Formula
        {
            get
            {
                CellRange5 first = this.First;
                if (this.HasFormula)
                {
                    CellValueStore column = this.Core.ChartObjects.GetColumn(first.Column, false);
                    string text = column != null ? column.GetFormulaText(first.Row) : null;
                    if (text != null)
                    {
                        return text.StartsWith("=", StringComparison.Ordinal) ? text : "=" + text;
                    }
                }
                object value = this.Core.GetCellValue(first.Row, first.Column, false, false);
                return value == null ? string.Empty : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            set { this.WriteFormula(value, false, false, false); }
        }

        // ---- merges ----

        /// <summary>Whether the range's first cell lies in a merged area (the sheet's merge view).</summary>
        public bool MergeCells
        {
            get
            {
                CellRange5 area = this.Core.GetMergeArea(new CellRange5(this.First.Row, this.First.Column, 1, 1), false);
                return area.RowCount > 1 || area.ColumnCount > 1;
            }
            set
            {
                if (value)
                {
                    this.Merge(false);
                }
                else
                {
                    this.UnMerge();
                }
            }
        }

        /// <summary>Merges each area into one cell (each row of it with isAcross).</summary>
        public void Merge(bool isAcross = false)
        {
            this.Core.Merge(this.areas, isAcross);
            this.j();
        }

        public void UnMerge()
        {
            this.Core.Unmerge(this.areas);
            this.j();
        }

        /// <summary>The merged area that holds the first cell (the cell itself when it is in none).</summary>
        public IRange MergeArea
        {
            get
            {
                CellRange5 first = this.First;
                CellRange5 area = this.Core.GetMergeArea(new CellRange5(first.Row, first.Column, 1, 1), false);
                return new RangeImpl(this.sheet, area.IsEmpty ? new CellRange5(first.Row, first.Column, 1, 1) : area, SelectionScope.Cell);
            }
        }

        /// <summary>The areas, each grown until no merged area it touches is cut (the sheet's merge view).</summary>
        public IRange EntireMergeArea
        {
            get
            {
                List<CellRange5> grown = new List<CellRange5>(this.areas.Count);
                foreach (CellRange5 area in this.areas)
                {
                    CellRange5 whole = this.Core.GetMergeArea(area, false);
                    grown.Add(whole.IsEmpty ? area : whole);
                }
                return new RangeImpl(this.sheet, grown, this.scope);
            }
        }

        /// <summary>Makes the range the sheet's selection (grown over merged areas; its first cell active).</summary>
        public void Select()
        {
            this.sheet.SetSelection(this);
        }

        /// <summary>
        /// Makes the range's first cell the active cell: inside the selection only the active cell
        /// moves, else the range becomes the selection.
        /// </summary>
        public void Activate()
        {
            this.sheet.SetActiveSelection(this);
        }

        /// <summary>
        /// The first cell's tag (its own, else its row's, else its column's: the sheet's tag layers,
        /// Worksheet2.RowOptions); set: the areas' cells, or their rows or columns for a range of
        /// whole rows or columns.
        /// </summary>
        public object Tag
        {
            get { return ((Worksheet2)this.Core).RowOptions.a(this.Row, this.Column, false); }
            set
            {
                SheetShiftBase<object> tags = ((Worksheet2)this.Core).RowOptions;
                foreach (CellRange5 area in this.areas)
                {
                    if (this.scope == SelectionScope.Row)
                    {
                        tags.f.Add(new CellRange5(area.Row, 0, area.RowCount, 1), value);
                    }
                    else if (this.scope == SelectionScope.Column)
                    {
                        tags.g.Add(new CellRange5(0, area.Column, 1, area.ColumnCount), value);
                    }
                    else
                    {
                        tags.e.Add(area, value);
                    }
                }
                this.j();
            }
        }

        // ---- clearing, inserting, deleting, copying ----

        public void Clear()
        {
            this.Core.SetRangesValue(this.areas, PartKinds.All);
            this.j();
        }

        public void ClearContents()
        {
            this.Core.SetRangesValue(this.areas, PartKinds.Content);
            this.j();
        }

        public void ClearFormats()
        {
            this.Core.SetRangesValue(this.areas, PartKinds.Format);
            this.j();
        }

        public void Insert(InsertShiftDirection shiftDirection = InsertShiftDirection.Auto)
        {
            this.Core.Insert(this.areas, shiftDirection);
            this.j();
        }

        public void Delete(DeleteShiftDirection shiftDirection = DeleteShiftDirection.Auto)
        {
            this.Core.Delete(this.areas, shiftDirection);
            this.j();
        }

        /// <summary>Copies the first area to the destination's top-left cell (on its sheet), the parts pasteType names.</summary>
        public void Copy(IRange destination, PasteType pasteType = PasteType.Default)
        {
            RangeImpl target = (RangeImpl)destination;
            CellRange5 to = target.First;
            this.Core.Copy(this.First, to.Row, to.Column, (Worksheet2)target.Core, pasteType);
            target.j();
        }

        public void Copy(IRange destination)
        {
            this.Copy(destination, PasteType.Default);
        }

        // ---- used part, recalculation marks, height ----

        /// <summary>The part of the first area the sheet uses (values, styles and the other parts the type names); null when none.</summary>
        public IRange GetUsedRange(UsedRangeType type = UsedRangeType.All)
        {
            CellRange5 used = this.Core.GetUsedRange(type, this.First);
            return used.IsEmpty ? null : new RangeImpl(this.sheet, used, SelectionScope.Cell);
        }

        public IRange UsedRange => this.GetUsedRange(UsedRangeType.All);

        /// <summary>Calculates the formula cells of the areas again now, through the sheet's formula context.</summary>
        public void Calculate()
        {
            WorkbookContext3 context = this.Core.Formulas as WorkbookContext3;
            if (context == null)
            {
                return;
            }
            CalcOperand cells = new CalcOperand();
            foreach (CellRange5 area in this.areas)
            {
                cells.o(area);
            }
            context.r(cells, true, false);
        }

        /// <summary>Marks the formulas of the areas to be calculated again.</summary>
        public void Dirty()
        {
            this.Core.Dirty(this.areas);
        }

        /// <summary>The height of the first area's rows, as the sheet sums its row heights.</summary>
        public double Height => this.sheet.GetRowHeightRange(this.Row, this.RowCount);
    }
}
