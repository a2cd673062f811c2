using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The range's data operations: sorting and filtering through the sheet (WorksheetImpl.SortCore,
    /// FilterData), finding and replacing cell texts, the special cells of the range, importing
    /// data (DataImportHelper), JSON through a sheet of a workbook of its own, images through the
    /// sheet's exporter, pasting with options, cutting, and GETPIVOTDATA formulas of pivot cells.
    /// </summary>
    internal partial class RangeImpl
    {
        // ---- sorting ----

        /// <summary>
        /// Sorts the first area by the fields (the sheet's sort: the sort fields give their sort
        /// conditions; matchCase compares texts by case; the last flag is a table's sort).
        /// </summary>
        internal void ad(SortOrientation orientation, bool matchCase, bool tableSort, SortFieldBase[] fields)
        {
            this.sheet.SortCore(this.Row, this.Column, this.RowCount, this.ColumnCount, orientation, matchCase, fields, tableSort);
            this.j();
        }

        public void Sort(SortOrientation orientation = SortOrientation.Columns, bool caseSensitive = false, params IValueSortField[] keys)
        {
            List<SortFieldBase> fields = new List<SortFieldBase>();
            if (keys != null)
            {
                foreach (IValueSortField key in keys)
                {
                    fields.Add((SortFieldBase)(ISortField)key);
                }
            }
            this.ad(orientation, caseSensitive, false, fields.ToArray());
        }

        /// <summary>Sorts the first area by the values of the key's first row (or column for a sort by rows).</summary>
        public void Sort(IRange key, SortOrder order = SortOrder.Ascending, SortOrientation orientation = SortOrientation.Columns, bool caseSensitive = false)
        {
            CellRange5 first = this.First;
            RangeImpl keyRange = (RangeImpl)key;
            CellRange5 keyArea = orientation == SortOrientation.Columns
                ? new CellRange5(first.Row, keyRange.Column, first.RowCount, 1)
                : new CellRange5(keyRange.Row, first.Column, 1, first.ColumnCount);
            SortState condition = new SortState();
            condition.Range = keyArea;
            condition.SortOn = SortOnType.Values;
            condition.Condition = new SortFieldData { Range = keyArea, Type = SortOnType.Values, IsDescending = order == SortOrder.Descending };
            this.Core.ApplyValidation(first.Row, first.Column, first.RowCount, first.ColumnCount, orientation, caseSensitive, new[] { condition }, false);
            this.j();
        }

        // ---- filtering ----

        public void AutoFilter(int field = 0, object criteria1 = null, AutoFilterOperator op = AutoFilterOperator.And, object criteria2 = null, bool visibleDropDown = true)
        {
            this.Filter(this.First, field, criteria1, op, criteria2, visibleDropDown);
        }

        /// <summary>
        /// Filters the first area by a column; with isFirstRowData the area has no header of its
        /// own, so the row above it serves as the filter's header row.
        /// </summary>
        public void AutoFilter(bool isFirstRowData, int field = 0, object criteria1 = null, AutoFilterOperator op = AutoFilterOperator.And, object criteria2 = null, bool visibleDropDown = true)
        {
            CellRange5 area = this.First;
            if (isFirstRowData && area.Row > 0)
            {
                area.Row -= 1;
                area.RowCount += 1;
            }
            this.Filter(area, field, criteria1, op, criteria2, visibleDropDown);
        }

        /// <summary>
        /// Turns the sheet's filter on for the area and filters the field's column by the criteria
        /// (no criteria: shows all of that column's rows again); the drop-down button of the
        /// column shows as visibleDropDown says.
        /// </summary>
        private void Filter(CellRange5 area, int field, object criteria1, AutoFilterOperator op, object criteria2, bool visibleDropDown)
        {
            if (criteria1 == null && criteria2 == null)
            {
                this.sheet.ShowAllData(area, field);
            }
            else
            {
                FilterCriteria criteria = this.sheet.BuildAutoFilterCriteria(criteria1, op, criteria2);
                this.sheet.FilterData(area, field, criteria, true, false);
            }
            AutoFilterColumn model = this.Core.Hyperlinks.AutoFilter;
            if (model != null)
            {
                foreach (FilterColumn item in model.Items)
                {
                    if (item.ColumnIndex == field)
                    {
                        item.ShowButton = visibleDropDown;
                    }
                }
            }
            this.j();
        }

        // ---- find and replace ----

        /// <summary>The cells of the range in search order (by rows or by columns), over the used part of each area.</summary>
        private IEnumerable<CellRange5> SearchCells(SearchOrder order)
        {
            foreach (CellRange5 area in this.areas)
            {
                CellRange5 used = this.Core.GetUsedRange(UsedRangeType.Data | UsedRangeType.Comment, area);
                if (used.IsEmpty)
                {
                    continue;
                }
                if (order == SearchOrder.ByRows)
                {
                    for (int r = used.Row; r < used.Row + used.RowCount; r++)
                    {
                        for (int c = used.Column; c < used.Column + used.ColumnCount; c++)
                        {
                            yield return new CellRange5(r, c, 1, 1);
                        }
                    }
                }
                else
                {
                    for (int c = used.Column; c < used.Column + used.ColumnCount; c++)
                    {
                        for (int r = used.Row; r < used.Row + used.RowCount; r++)
                        {
                            yield return new CellRange5(r, c, 1, 1);
                        }
                    }
                }
            }
        }

        /// <summary>The text of a cell the search looks in: its formula (or value), its shown value, or its note.</summary>
        private string SearchText(int row, int column, FindLookIn lookIn)
        {
            switch (lookIn)
            {
                case FindLookIn.Formulas:
                    string formula = this.sheet.GetFormula(row, column, false);
                    if (!string.IsNullOrEmpty(formula))
                    {
                        return formula;
                    }
                    object value = this.Core.GetCellValue(row, column, false, false);
                    return value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                case FindLookIn.Comments:
                    IComment note = this.Notes.FindComment(new CellRange5(row, column, 1, 1));
                    return note?.Text;
                default:
                    return this.Core.GetRangeText(row, column, 1, 1);
            }
        }

        private static bool Matches(string text, string what, LookAt lookAt, bool matchCase)
        {
            if (text == null)
            {
                return false;
            }
            if (WildcardHelper.HasWildcard(what))
            {
                return TextMatcher.IsMatch(text, what, matchCase, lookAt == LookAt.Whole, false, null);
            }
            StringComparison comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            return lookAt == LookAt.Whole ? string.Equals(text, what, comparison) : text.IndexOf(what, comparison) >= 0;
        }

        /// <summary>
        /// The next cell (or the previous, for SearchDirection.Previous) after the after cell whose
        /// text matches; the search wraps round to the start of the range; null when none matches.
        /// </summary>
        public IRange Find(object what, IRange after = null, FindOptions options = null)
        {
            if (what == null)
            {
                throw new ArgumentNullException(nameof(what));
            }
            options = options ?? new FindOptions();
            string pattern = Convert.ToString(what, System.Globalization.CultureInfo.InvariantCulture);
            List<CellRange5> cells = this.SearchCells(options.SearchOrder).ToList();
            if (options.SearchDirection == SearchDirection.Previous)
            {
                cells.Reverse();
            }
            int start = 0;
            if (after != null)
            {
                int index = cells.FindIndex(c => c.Row == after.Row && c.Column == after.Column);
                start = index + 1;
            }
            for (int i = 0; i < cells.Count; i++)
            {
                CellRange5 cell = cells[(start + i) % cells.Count];
                if (Matches(this.SearchText(cell.Row, cell.Column, options.LookIn), pattern, options.LookAt, options.MatchCase))
                {
                    return new RangeImpl(this.sheet, cell, SelectionScope.Cell);
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces what in the formulas and values of the range's cells (the whole text or each
        /// occurrence, as LookAt says); the number of cells changed.
        /// </summary>
        public int Replace(object what, object replacement, ReplaceOptions options = null)
        {
            if (what == null)
            {
                throw new ArgumentNullException(nameof(what));
            }
            options = options ?? new ReplaceOptions();
            string pattern = Convert.ToString(what, System.Globalization.CultureInfo.InvariantCulture);
            string with = replacement == null ? string.Empty : Convert.ToString(replacement, System.Globalization.CultureInfo.InvariantCulture);
            int count = 0;
            foreach (CellRange5 cell in this.SearchCells(options.SearchOrder).ToList())
            {
                string text = this.SearchText(cell.Row, cell.Column, FindLookIn.Formulas);
                if (!Matches(text, pattern, options.LookAt, options.MatchCase))
                {
                    continue;
                }
                string changed;
                if (options.LookAt == LookAt.Whole)
                {
                    changed = with;
                }
                else if (WildcardHelper.HasWildcard(pattern))
                {
                    changed = System.Text.RegularExpressions.Regex.Replace(text, WildcardPattern(pattern), with.Replace("$", "$$"),
                        options.MatchCase ? System.Text.RegularExpressions.RegexOptions.None : System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                }
                else
                {
                    changed = ReplaceText(text, pattern, with, options.MatchCase);
                }
                RangeImpl target = new RangeImpl(this.sheet, cell, SelectionScope.Cell);
                if (changed.StartsWith("=", StringComparison.Ordinal))
                {
                    target.Formula = changed;
                }
                else
                {
                    this.Core.SetCellValue(cell.Row, cell.Column, ParseEntry(changed));
                }
                count++;
            }
            if (count > 0)
            {
                this.j();
            }
            return count;
        }

        /// <summary>A wildcard pattern ('*', '?', '~' escapes) as a regular expression.</summary>
        private static string WildcardPattern(string pattern)
        {
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                if (c == '~' && i + 1 < pattern.Length)
                {
                    result.Append(System.Text.RegularExpressions.Regex.Escape(pattern[++i].ToString()));
                }
                else if (c == '*')
                {
                    result.Append(".*?");
                }
                else if (c == '?')
                {
                    result.Append('.');
                }
                else
                {
                    result.Append(System.Text.RegularExpressions.Regex.Escape(c.ToString()));
                }
            }
            return result.ToString();
        }

        private static string ReplaceText(string text, string what, string with, bool matchCase)
        {
            StringComparison comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            int start = 0;
            while (true)
            {
                int index = text.IndexOf(what, start, comparison);
                if (index < 0 || what.Length == 0)
                {
                    result.Append(text, start, text.Length - start);
                    return result.ToString();
                }
                result.Append(text, start, index - start).Append(with);
                start = index + what.Length;
            }
        }

        /// <summary>A replaced text as the cell takes it: a number or logical when it reads as one, else the text.</summary>
        private static object ParseEntry(string text)
        {
            if (double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double number))
            {
                return number;
            }
            if (bool.TryParse(text, out bool logical))
            {
                return logical;
            }
            return text;
        }

        // ---- special cells ----

        /// <summary>
        /// The cells of the range of one kind (blanks, constants, formulas of the given value kinds,
        /// notes, validations, conditional formats, merged cells, tags, pictures, visible cells,
        /// the last used cell); null when there are none.
        /// </summary>
        public IRange SpecialCells(SpecialCellType type, SpecialCellsValue? value = default)
        {
            SpecialCellsValue kinds = value ?? (SpecialCellsValue.Errors | SpecialCellsValue.Logical | SpecialCellsValue.Numbers | SpecialCellsValue.TextValues);
            List<CellRange5> found = new List<CellRange5>();
            if (type == SpecialCellType.LastCell)
            {
                CellRange5 used = this.Core.GetUsedRange(UsedRangeType.All, null);
                if (!used.IsEmpty)
                {
                    found.Add(new CellRange5(used.Row + used.RowCount - 1, used.Column + used.ColumnCount - 1, 1, 1));
                }
                return found.Count == 0 ? null : new RangeImpl(this.sheet, found, SelectionScope.Cell);
            }
            DataValidationRule firstRule = type == SpecialCellType.SameValidation ? this.sheet.GetDataValidationForSingle(new[] { new CellRange5(this.Row, this.Column, 1, 1) }) : null;
            foreach (CellRange5 area in this.areas)
            {
                CellRange5 used = this.Core.GetUsedRange(UsedRangeType.All, area);
                if (used.IsEmpty)
                {
                    continue;
                }
                for (int r = used.Row; r < used.Row + used.RowCount; r++)
                {
                    for (int c = used.Column; c < used.Column + used.ColumnCount; c++)
                    {
                        if (this.IsSpecial(type, kinds, r, c, firstRule))
                        {
                            found.Add(new CellRange5(r, c, 1, 1));
                        }
                    }
                }
            }
            return found.Count == 0 ? null : new RangeImpl(this.sheet, found, SelectionScope.Cell);
        }

        private bool IsSpecial(SpecialCellType type, SpecialCellsValue kinds, int row, int column, DataValidationRule firstRule)
        {
            CellRange5 cell = new CellRange5(row, column, 1, 1);
            ValueFlags data = this.Core.GetCellData(row, column);
            switch (type)
            {
                case SpecialCellType.Blanks:
                    return this.Core.GetCellValue(row, column, false, false) == null && data != ValueFlags.Formula;
                case SpecialCellType.Constants:
                    return data != ValueFlags.Formula && MatchesKinds(this.Core.GetCellValue(row, column, false, false), kinds);
                case SpecialCellType.Formulas:
                    return data == ValueFlags.Formula && MatchesKinds(this.Core.GetCellValue(row, column, false, false), kinds);
                case SpecialCellType.Comments:
                    return this.Notes.FindComment(cell) != null;
                case SpecialCellType.AllValidation:
                    return this.sheet.GetDataValidationForSingle(new[] { cell }) != null;
                case SpecialCellType.SameValidation:
                    return firstRule != null && ReferenceEquals(this.sheet.GetDataValidationForSingle(new[] { cell }), firstRule);
                case SpecialCellType.AllFormatConditions:
                case SpecialCellType.SameFormatConditions:
                    return new ConditionKind(new RangeImpl(this.sheet, cell, SelectionScope.Cell)).Count > 0;
                case SpecialCellType.MergedCells:
                    return this.Core.IsMerged(new[] { cell });
                case SpecialCellType.Tags:
                    return ((Worksheet2)this.Core).RowOptions.a(row, column, false) != null;
                case SpecialCellType.CellPicture:
                    return this.Core.GetCellValue(row, column, false, false) is CellPicture;
                case SpecialCellType.Visible:
                    return !this.Core.IsRowHidden(row) && !this.Core.IsColumnHidden(column);
                default:
                    return false;
            }
        }

        private static bool MatchesKinds(object value, SpecialCellsValue kinds)
        {
            if (value == null)
            {
                return false;
            }
            if (value is double || value is int || value is DateTime)
            {
                return (kinds & SpecialCellsValue.Numbers) != 0;
            }
            if (value is bool)
            {
                return (kinds & SpecialCellsValue.Logical) != 0;
            }
            if (value is CalcError)
            {
                return (kinds & SpecialCellsValue.Errors) != 0;
            }
            return (kinds & SpecialCellsValue.TextValues) != 0;
        }

        // ---- importing data ----

        public DataImportResult ImportData(IEnumerable items, DataImportOptions options = null)
        {
            DataImportResult result = DataImportHelper.ImportEnumerable(this, items, options);
            this.j();
            return result;
        }

        public DataImportResult ImportData<T>(IEnumerable<T> items, DataImportOptions options = null)
        {
            DataImportResult result = DataImportHelper.ImportObjects(this, items, options);
            this.j();
            return result;
        }

        public DataImportResult ImportData(DataTable table, DataImportOptions options = null)
        {
            DataImportResult result = DataImportHelper.ImportDataTable(this, table, options);
            this.j();
            return result;
        }

        // ---- JSON ----

        /// <summary>The first area as the JSON of a sheet that holds its cells from A1 (values, formulas, styles, spans).</summary>
        public string ToJson()
        {
            Workbook temp = new Workbook();
            WorksheetImpl target = (WorksheetImpl)temp.Worksheets[0];
            CellRange5 first = this.First;
            this.Core.Copy(first, 0, 0, (Worksheet2)target.SheetDataAccess, PasteType.Default);
            return target.ToJson();
        }

        /// <summary>Reads a sheet's JSON (as ToJson writes it) and puts its cells from the range's first cell on.</summary>
        public void FromJson(string json)
        {
            Workbook temp = new Workbook();
            WorksheetImpl source = (WorksheetImpl)temp.Worksheets[0];
            source.FromJson(json);
            CellRange5 used = source.SheetDataAccess.GetUsedRange(UsedRangeType.All, null);
            if (used.IsEmpty)
            {
                return;
            }
            CellRange5 block = new CellRange5(0, 0, used.Row + used.RowCount, used.Column + used.ColumnCount);
            source.SheetDataAccess.Copy(block, this.Row, this.Column, (Worksheet2)this.Core, PasteType.Default);
            this.j();
        }

        // ---- images ----

        public void ToImage(string imageFile)
        {
            this.sheet.ToImageRange(imageFile, this, null);
        }

        public void ToImage(string imageFile, ImageSaveOptions options)
        {
            this.sheet.ToImageRange(imageFile, this, options);
        }

        public void ToImage(Stream stream, Drawing.ImageType imageType)
        {
            this.sheet.ToImageRange(stream, imageType, this, null);
        }

        public void ToImage(Stream stream, Drawing.ImageType imageType, ImageSaveOptions options)
        {
            this.sheet.ToImageRange(stream, imageType, this, options);
        }

        // ---- paste and cut ----

        /// <summary>
        /// Copies the first area to the destination's top-left cell with the option's parts; hidden
        /// source rows and columns are left out unless the option allows pasting them.
        /// </summary>
        public void Copy(IRange destination, PasteOption pasteOption)
        {
            if (pasteOption == null)
            {
                this.Copy(destination, PasteType.Default);
                return;
            }
            this.sheet.Paste(this.First, destination, pasteOption.AllowPasteHiddenRange, pasteOption.PasteType);
            ((RangeImpl)destination).j();
        }

        /// <summary>Moves the first area's cells to the destination's top-left cell (the source cells are left empty).</summary>
        public void Cut(IRange destination)
        {
            RangeImpl target = (RangeImpl)destination;
            CellRange5 first = this.First;
            target.sheet.CopyFrom(new CellRange5(target.Row, target.Column, first.RowCount, first.ColumnCount), this);
            this.j();
            target.j();
        }

        // ---- pivot tables ----

        /// <summary>
        /// The GETPIVOTDATA formula that reads the value of the pivot table cell the range starts
        /// at (its sheet name left out when the formula goes to a cell of the same sheet): the
        /// pivot model's GetCellText(row, column, omitSheetName), which stands where the other
        /// version's model has GetCellAddress (its layout engine's BuildGetPivotDataFormula).
        /// </summary>
        public string GenerateGetPivotDataFunction(IRange destination = null)
        {
            bool sameSheet = destination == null || ReferenceEquals(destination.Worksheet, this.sheet);
            foreach (PivotTableModel pivot in this.Core.Conditions.Tables)
            {
                CellRange5 area = pivot.DataRange;
                if (area.ContainsCell(this.Column, this.Row) || pivot.RowLabelBounds.ContainsCell(this.Column, this.Row) || pivot.ColLabelBounds.ContainsCell(this.Column, this.Row))
                {
                    return pivot.GetCellText(this.Row, this.Column, sameSheet);
                }
            }
            return null;
        }
    }
}
