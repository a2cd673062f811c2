using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The sheet's cell store as the calculation engine sees it (IWorksheet3; the workbook model
    /// WorksheetCore hands its Worksheet4 stores to the engine as IWorksheet3). Cell values, the
    /// formula cells' result slots and the cells a function leaves out are read from the store; what
    /// only the sheet view knows (active cell, protection, a cell's format and lock for CELL(),
    /// names and references resolved on the sheet) is asked of the view the store serves
    /// (Views, the Worksheet2 as IWorksheet4).
    /// </summary>
    internal partial class Worksheet4 : IWorksheet3
    {
        private IFormulaContext calculator;

        /// <summary>The workbook's calculation engine (the model's Names).</summary>
        public ICalcEngine FormulaEngine
        {
            get { return book.Names; }
        }

        /// <summary>The engine's formula context of this sheet (made by the engine on first use).</summary>
        public IFormulaContext Calculator
        {
            get
            {
                if (calculator == null)
                {
                    calculator = book.Names.GetFormulaContext(this);
                }
                return calculator;
            }
        }

        public IFormulaContext Formulas
        {
            get { return Calculator; }
        }

        /// <summary>The sheet's position in the workbook (the view's; a store without one: its place in the book's list).</summary>
        public int Index
        {
            get { return Views != null ? ((IWorksheet4)Views).Index : book.Worksheets.IndexOf(this); }
        }

        public IntPoint ActiveCell
        {
            get { return Views != null ? ((IWorksheet4)Views).ActiveCell : default(IntPoint); }
        }

        /// <summary>
        /// The engine's handle of a cell: this store, the row, the column and the index of the cell's
        /// slot among its column's stored values (-1 when no run holds the row).
        /// </summary>
        public StackPosition GetCell(int row, int column)
        {
            StackPosition position = new StackPosition
            {
                Source = this,
                Line = row,
                Column = column,
                Offset = -1
            };
            CellValueStore store = GetColumn(column, false);
            if (store != null)
            {
                int index = store.FindRunIndex(row);
                if (index >= 0)
                {
                    SegmentInfo run = store.Runs[index];
                    if (row >= run.c && row < run.e)
                    {
                        position.Offset = row - run.c + run.b;
                    }
                }
            }
            return position;
        }

        /// <summary>The formula cell at a slot of a column (a StackPosition's Column and Offset).</summary>
        public CellValue3 GetStyle(int column, int offset)
        {
            return columns[column].FormulaValues[offset];
        }

        /// <summary>Writes the formula cell at a slot of a column.</summary>
        public void SetStyle(int column, int offset, CellValue3 value)
        {
            columns[column].FormulaValues[offset] = value;
        }

        /// <summary>
        /// Writes an array result into the formula cell at (row, column), slot offset, through the
        /// spill store, which lays the result over the cells it spills into.
        /// </summary>
        public void ApplyStyle(int row, int column, int offset, CellValue3 value, CellGrid3 grid)
        {
            SpillStore.SetCellValue(row, column, offset, value, grid);
        }

        /// <summary>A cell's value as the engine's value (a spilled cell reads the spilled value).</summary>
        public CalcValue GetCellInfo(int row, int column)
        {
            if (SpillStore.IsSpillCell(row, column))
            {
                return SpillStore.GetCell(row, column);
            }
            return CellValueStore.ToCalcValue(GetValue(row, column, false));
        }

        /// <summary>The sheet the reference names (this one when it names none); null for a sheet the book lacks.</summary>
        public IWorksheet3 GetSheetFor(CellReference reference)
        {
            if (reference == null || string.IsNullOrEmpty(reference.SheetName))
            {
                return this;
            }
            return book.FindSheet2(reference.SheetName, true);
        }

        /// <summary>The rows the view hides (filtered or hidden), which SUBTOTAL and AGGREGATE can leave out.</summary>
        public CellRefSet GetPageSetup()
        {
            return Views != null ? ((IWorksheet4)Views).GetDataArea() : null;
        }

        public bool IsProtected()
        {
            return Views != null && Views.IsProtected;
        }

        /// <summary>CELL("protect"): whether the cell is locked.</summary>
        public bool IsCellHidden(int row, int column)
        {
            return Views != null && Views.IsCellLocked(row, column);
        }

        /// <summary>CELL("color").</summary>
        public bool HasComment(int row, int column)
        {
            return Views != null && Views.HasComment(row, column);
        }

        /// <summary>CELL("parentheses").</summary>
        public bool HasFormula(int row, int column)
        {
            return Views != null && Views.HasFormula(row, column);
        }

        /// <summary>CELL("format").</summary>
        public string GetFormulaText(int row, int column)
        {
            return Views != null ? Views.GetFormulaText(row, column) : string.Empty;
        }

        /// <summary>CELL("prefix"), as the view gives it.</summary>
        public string GetDisplayText(int row, int column)
        {
            return Views != null ? ((IWorksheet4)Views).GetDisplayText(row, column) : string.Empty;
        }

        /// <summary>CELL("width"): the column's width and whether the cell shows.</summary>
        public Tuple<double, bool> GetValueWithStatus(int row, int column)
        {
            return Views != null ? Views.GetRowHeightAndWrap(row, column) : new Tuple<double, bool>(0d, false);
        }

        /// <summary>A value written as text straight away (no number format needed), as the view writes it.</summary>
        public bool TryParseInput(string text, object value, out string result)
        {
            if (Views == null)
            {
                result = null;
                return false;
            }
            return ((IWorksheet4)Views).TryGetCellText(text, value, out result);
        }

        /// <summary>
        /// A text read as a typed value: a number (with the format it was written in, e.g. "12%"
        /// gives 0.12 and "0%") when it reads as one in the book's culture, else the text itself.
        /// </summary>
        public object TryLookupValue(string text, out string format)
        {
            format = null;
            if (string.IsNullOrEmpty(text) || Views == null)
            {
                return text;
            }
            char[] chars = text.ToCharArray();
            double number;
            if (Views.Workbook2.b(chars, 0, chars.Length - 1, out number, out format, book.Styles))
            {
                return number;
            }
            format = null;
            return text;
        }

        public List<CellRange5> ResolveReferences(string formula, CellReference reference, Dictionary<string, string> names, ref CalcError error)
        {
            if (Views == null)
            {
                error = CalcError.Ref;
                return null;
            }
            return Views.ResolveReferences(formula, reference, names, ref error);
        }

        /// <summary>The cells of the range whose formula calls SUBTOTAL (left out of an outer SUBTOTAL or AGGREGATE).</summary>
        public CalcOperand GetUnionRange(CellRange5 range)
        {
            return FormulaCellsCalling(range, "SUBTOTAL(");
        }

        /// <summary>The cells of the range whose formula calls AGGREGATE (left out of an outer AGGREGATE).</summary>
        public CalcOperand GetIntersectRange(CellRange5 range)
        {
            return FormulaCellsCalling(range, "AGGREGATE(");
        }

        /// <summary>The cells of the range that hold an error value (stored or a formula's result).</summary>
        public CalcOperand GetEntireRange(CellRange5 range)
        {
            CalcOperand result = new CalcOperand();
            int end = Math.Min(range.EndColumn, columns.Count);
            for (int c = Math.Max(range.Column, 0); c < end; c++)
            {
                CellValueStore store = columns[c];
                if (store == null)
                {
                    continue;
                }
                for (int i = 0; i < store.RunCount; i++)
                {
                    SegmentInfo run = store.Runs[i];
                    if (run.iml != ValueFlags.Error && run.iml != ValueFlags.Formula)
                    {
                        continue;
                    }
                    int start = Math.Max(run.c, range.Row);
                    int stop = Math.Min(run.e, range.EndRow);
                    for (int r = start; r < stop; r++)
                    {
                        if (run.iml == ValueFlags.Error || store.GetValueObject(r, true) is CalcError)
                        {
                            result.o(new CellRange5(r, c, 1, 1));
                        }
                    }
                }
            }
            return result;
        }

        private CalcOperand FormulaCellsCalling(CellRange5 range, string call)
        {
            CalcOperand result = new CalcOperand();
            int end = Math.Min(range.EndColumn, columns.Count);
            for (int c = Math.Max(range.Column, 0); c < end; c++)
            {
                CellValueStore store = columns[c];
                if (store == null)
                {
                    continue;
                }
                for (int i = 0; i < store.RunCount; i++)
                {
                    SegmentInfo run = store.Runs[i];
                    if (run.iml != ValueFlags.Formula)
                    {
                        continue;
                    }
                    int start = Math.Max(run.c, range.Row);
                    int stop = Math.Min(run.e, range.EndRow);
                    for (int r = start; r < stop; r++)
                    {
                        string text = store.GetFormulaText(r);
                        if (text != null && text.IndexOf(call, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            result.o(new CellRange5(r, c, 1, 1));
                        }
                    }
                }
            }
            return result;
        }
    }
}
