using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal partial class Worksheet4
    {
        /// <summary>
        /// A cell's content as the JSON sheet writers take it (Worksheet2.GetCellTarget): its value
        /// (the runs of a rich text cell, else the value GetValue gives) with the formula id of a
        /// formula cell as its index (-1 for any other cell); null for a cell with neither.
        /// </summary>
        public IndexedValue GetCellValueInfo(int row, int column)
        {
            int formulaId = GetFormulaIdAt(row, column);
            object value = GetValue(row, column, false);
            if (value == null && formulaId < 0)
            {
                return null;
            }
            int stringId = GetStringIdAt(row, column);
            if (stringId >= 0 && Book.y.HasRuns(stringId))
            {
                List<RichTextRun> runs = Book.y.GetRuns(stringId);
                if (runs != null)
                {
                    value = runs;
                }
            }
            return new IndexedValue(value, formulaId);
        }
            /// <summary>
        /// Writes a formula to the cells of the ranges (Worksheet2's formula setters): the formula
        /// text is registered with the sheet's formula context for each range (at the range's first
        /// cell, or at <paramref name="anchor"/> for an array formula, which the block then keeps
        /// among its array formula ranges) and its cells hold the formula, to be calculated. The map
        /// gives the cells written with their formula ids; functionName is the formula's leading
        /// function (as HYPERLINK gives its cells the hyperlink style), formatCode the number format
        /// the formula implies, null since the context gives none.
        /// </summary>
        public RangeMap<int> SetArrayFormulaText(IEnumerable<CellRange5> ranges, string formula, bool r1c1, bool local, bool? dynamicArray, out string formatCode, out string functionName, CellRange5 anchor)
        {
            bool isArray = !anchor.IsEmpty;
            RangeMap<int> written = new RangeMap<int>(-1, true);
            formatCode = null;
            functionName = LeadingFunctionName(formula);
            foreach (CellRange5 range in ranges)
            {
                CellRange5 origin = isArray ? anchor : range;
                CalcOperand cells = new CalcOperand();
                cells.Add(range);
                string fileText, displayText;
                RangeMap<int> ids = Calculator.Compute(formula, new IntPoint(origin.Row, origin.Column), cells, r1c1, isArray, true, true, dynamicArray, out fileText, out displayText);
                int formulaId = ids.c(range.Row, range.Column);
                if (formulaId < 0)
                {
                    continue;
                }
                CellValueEntry entry = default(CellValueEntry);
                entry.Flags = ValueFlags.Formula;
                entry.Formula.ReferenceId = formulaId;
                entry.Formula.ValueKind = CellValueType2.Number;
                for (int column = range.Column; column < range.EndColumn; column++)
                {
                    GetColumn(column, true).SetValue(entry, range.Row, range.RowCount);
                }
                if (isArray)
                {
                    AddArrayRange(formulaId, range);
                }
                written.ac(range, formulaId);
            }
            Calculator.Commit();
            SpillStore.Invalidate();
            return written;
        }

        /// <summary>One formula over one range (not an array formula), as SetArrayFormulaText writes it.</summary>
        public void SetFormulaFromRange(CellRange5 range, string formula, bool r1c1, bool local, out string formatCode)
        {
            string functionName;
            SetArrayFormulaText(new CellRange5[] { range }, formula, r1c1, local, null, out formatCode, out functionName, default(CellRange5));
        }

        /// <summary>One cell's formula from its text (the CSV reader's "=..." fields).</summary>
        public void SetFormulaFromText(int row, int column, string formula, bool r1c1, bool local)
        {
            string formatCode;
            SetFormulaFromRange(new CellRange5(row, column, 1, 1), formula, r1c1, local, out formatCode);
        }

        /// <summary>The name of the function a formula starts with ("HYPERLINK" of "=HYPERLINK(...)"), upper case; null when it starts otherwise.</summary>
        private static string LeadingFunctionName(string formula)
        {
            if (formula == null)
            {
                return null;
            }
            string text = formula.TrimStart();
            if (text.StartsWith("=", System.StringComparison.Ordinal))
            {
                text = text.Substring(1).TrimStart();
            }
            int open = text.IndexOf('(');
            if (open <= 0)
            {
                return null;
            }
            string name = text.Substring(0, open).Trim();
            foreach (char ch in name)
            {
                if (!char.IsLetterOrDigit(ch) && ch != '.' && ch != '_')
                {
                    return null;
                }
            }
            return name.ToUpperInvariant();
        }
            /// <summary>
        /// The formula cells that read the ranges' cells, on every sheet of the workbook (with
        /// recursive, the cells that read those too), as blocks named by their sheet: the engine's
        /// dependents (Worksheet2.GetRangeRows).
        /// </summary>
        public IList<CellRange2> GetLinkedRanges(CalcOperand ranges, bool recursive)
        {
            return ToNamedBlocks(book.Names.GetDependents(this, ranges, recursive));
        }

        /// <summary>
        /// The cells the formulas in the ranges read, by sheet (with recursive, the cells those
        /// read as well; with workbookOnly, only references into this workbook's sheets), as blocks
        /// named by their sheet: the engine's precedents (Worksheet2.GetRangeColumns).
        /// </summary>
        public IList<CellRange2> GetLinkedRangesEx(CalcOperand ranges, bool recursive, bool workbookOnly)
        {
            return ToNamedBlocks(book.Names.GetPrecedents(this, ranges, recursive, workbookOnly));
        }

        /// <summary>Each sheet's cells as blocks carrying the sheet's name and their first and last row and column.</summary>
        private static IList<CellRange2> ToNamedBlocks(IDictionary<IWorksheet3, CalcOperand> cells)
        {
            List<CellRange2> blocks = new List<CellRange2>();
            if (cells == null)
            {
                return blocks;
            }
            foreach (KeyValuePair<IWorksheet3, CalcOperand> pair in cells)
            {
                if (pair.Key == null || pair.Value == null)
                {
                    continue;
                }
                foreach (CellRange5 range in pair.Value.ToRanges())
                {
                    CellRange2 block = new CellRange2();
                    block.Name = pair.Key.Name;
                    block.FirstRow = range.Row;
                    block.FirstColumn = range.Column;
                    block.LastRow = range.EndRow - 1;
                    block.LastColumn = range.EndColumn - 1;
                    blocks.Add(block);
                }
            }
            return blocks;
        }
            /// <summary>
        /// The shared formula ids the file's shared indexes name (the map a reader fills while it
        /// reads the sheet) replaced by ids; null leaves none (the workbook's end-of-load step:
        /// SpreadsheetDocument.SetAutoCalc).
        /// </summary>
        public void UpdateFormulaIds(Dictionary<int, int> ids)
        {
            sharedFormulas.Clear();
            if (ids == null)
            {
                return;
            }
            foreach (KeyValuePair<int, int> pair in ids)
            {
                sharedFormulas[pair.Key] = pair.Value;
            }
        }
            /// <summary>
        /// Whether no cell of the sheet holds one of the shared strings of the indexes (the template
        /// processor's strings that hold an expression): true when none does.
        /// </summary>
        public bool IsUnreferenced(HashSet<int> stringIndexes)
        {
            if (stringIndexes == null || stringIndexes.Count == 0)
            {
                return true;
            }
            foreach (var (_, _, column, row, _) in StoredSlots(CellRange5.MaxRange, r => r.iml == ValueFlags.Text))
            {
                if (stringIndexes.Contains(GetStringIdAt(row, column)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The cells that hold a text, each a 1x1 range (a template region's cells whose text may
        /// run over its neighbours); with includeFormulas the formula cells whose result is a text
        /// too.
        /// </summary>
        public CalcOperand GetTextRanges(bool includeFormulas)
        {
            CalcOperand cells = new CalcOperand();
            foreach (var (_, run, column, row, _) in StoredSlots(CellRange5.MaxRange, r => r.iml == ValueFlags.Text || (includeFormulas && r.iml == ValueFlags.Formula)))
            {
                if (run.iml == ValueFlags.Text || GetValue(row, column, false) is string)
                {
                    cells.o(new CellRange5(row, column, 1, 1));
                }
            }
            return cells;
        }
    }
}
