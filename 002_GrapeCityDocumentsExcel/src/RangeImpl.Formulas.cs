using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The range's formulas in their other forms (R1C1, local, dynamic array, legacy array), the
    /// array a cell belongs to, goal seek, and the cells a formula reads or is read by. Formulas
    /// are written through the sheet's formula setters (WorksheetImpl.SetRangesFormula and
    /// SetRangesArrayFormula: R1C1 and local flags, and the array kind: false for an implicitly
    /// intersecting formula, null for a dynamic array formula).
    /// </summary>
    internal partial class RangeImpl
    {
        private static readonly Regex A1Reference = new Regex(
            @"(?<![A-Za-z0-9_.!\]])(\$?)([A-Za-z]{1,3})(\$?)([0-9]{1,7})(?![A-Za-z0-9_(])",
            RegexOptions.CultureInvariant);

        /// <summary>The first cell's formula ("=" and its text; empty when it holds none).</summary>
        private string ReadFormula(bool r1c1)
        {
            string formula = this.sheet.GetFormula(this.Row, this.Column, false);
            if (string.IsNullOrEmpty(formula))
            {
                return this.Formula;
            }
            return r1c1 ? ToR1C1(formula, this.Row, this.Column) : formula;
        }

        /// <summary>A formula for every cell of the areas; any other text (no leading "=") goes in as a value.</summary>
        private void WriteFormula(string value, bool r1c1, bool local, bool? arrayKind)
        {
            if (value != null && value.StartsWith("=", StringComparison.Ordinal))
            {
                this.sheet.SetRangesFormula(this.areas, value, r1c1, local, arrayKind ?? false);
            }
            else
            {
                this.Core.SetRangesValueObject(this.areas, value);
            }
            this.j();
        }

        public string FormulaLocal
        {
            get { return this.ReadFormula(false); }
            set { this.WriteFormula(value, false, true, false); }
        }

        public string FormulaR1C1
        {
            get { return this.ReadFormula(true); }
            set { this.WriteFormula(value, true, false, false); }
        }

        public string FormulaR1C1Local
        {
            get { return this.ReadFormula(true); }
            set { this.WriteFormula(value, true, true, false); }
        }

        /// <summary>The first cell's formula as a dynamic array formula (spilling into the cells beside).</summary>
        public string Formula2
        {
            get { return this.ReadFormula(false); }
            set { this.WriteFormula(value, false, false, null); }
        }

        public string Formula2Local
        {
            get { return this.ReadFormula(false); }
            set { this.WriteFormula(value, false, true, null); }
        }

        public string Formula2R1C1
        {
            get { return this.ReadFormula(true); }
            set { this.WriteFormula(value, true, false, null); }
        }

        public string Formula2R1C1Local
        {
            get { return this.ReadFormula(true); }
            set { this.WriteFormula(value, true, true, null); }
        }

        /// <summary>
        /// The array formula of the first cell ("=" and its text; empty when the cell is in no
        /// array); set: one array formula over each area.
        /// </summary>
        public string FormulaArray
        {
            get { return this.HasArray ? this.sheet.GetFormula(this.Row, this.Column, true) : string.Empty; }
            set
            {
                this.sheet.SetRangesArrayFormula(this.areas, value, false, false, true);
                this.j();
            }
        }

        public string FormulaArrayR1C1
        {
            get
            {
                string formula = this.FormulaArray;
                return string.IsNullOrEmpty(formula) ? formula : ToR1C1(formula, this.CurrentArray.Row, this.CurrentArray.Column);
            }
            set
            {
                this.sheet.SetRangesArrayFormula(this.areas, value, true, false, true);
                this.j();
            }
        }

        /// <summary>The array (a legacy array formula's cells) the first cell is in; null when it is in none.</summary>
        public IRange CurrentArray
        {
            get
            {
                CellRange5 array = this.Core.GetCellRange(this.Row, this.Column);
                return array.IsEmpty ? null : new RangeImpl(this.sheet, array, SelectionScope.Cell);
            }
        }

        public bool HasArray => !this.Core.GetCellRange(this.Row, this.Column).IsEmpty;

        /// <summary>
        /// A1 references of a formula as R1C1 references relative to the cell at (row, column):
        /// absolute parts as R5/C3, relative ones as R[n]/C[n] (R, C for the cell's own row and
        /// column); texts in quotes stay as they are.
        /// </summary>
        internal static string ToR1C1(string formula, int row, int column)
        {
            StringBuilder result = new StringBuilder(formula.Length + 8);
            int start = 0;
            while (start < formula.Length)
            {
                int quote = formula.IndexOfAny(new[] { '"', '\'' }, start);
                string part = quote < 0 ? formula.Substring(start) : formula.Substring(start, quote - start);
                result.Append(A1Reference.Replace(part, m => ReferenceToR1C1(m, row, column)));
                if (quote < 0)
                {
                    break;
                }
                char mark = formula[quote];
                int end = quote + 1;
                while (end < formula.Length)
                {
                    if (formula[end] == mark)
                    {
                        if (end + 1 < formula.Length && formula[end + 1] == mark)
                        {
                            end += 2;
                            continue;
                        }
                        break;
                    }
                    end++;
                }
                end = Math.Min(end, formula.Length - 1);
                result.Append(formula, quote, end - quote + 1);
                start = end + 1;
            }
            return result.ToString();
        }

        private static string ReferenceToR1C1(Match match, int row, int column)
        {
            int referenceColumn = 0;
            foreach (char letter in match.Groups[2].Value.ToUpperInvariant())
            {
                referenceColumn = referenceColumn * 26 + (letter - 'A' + 1);
            }
            int referenceRow = int.Parse(match.Groups[4].Value, CultureInfo.InvariantCulture);
            if (referenceColumn > MaxColumns || referenceRow < 1 || referenceRow > MaxRows)
            {
                return match.Value;
            }
            string rowPart = match.Groups[3].Value.Length > 0
                ? "R" + referenceRow.ToString(CultureInfo.InvariantCulture)
                : (referenceRow - 1 == row ? "R" : "R[" + (referenceRow - 1 - row).ToString(CultureInfo.InvariantCulture) + "]");
            string columnPart = match.Groups[1].Value.Length > 0
                ? "C" + referenceColumn.ToString(CultureInfo.InvariantCulture)
                : (referenceColumn - 1 == column ? "C" : "C[" + (referenceColumn - 1 - column).ToString(CultureInfo.InvariantCulture) + "]");
            return rowPart + columnPart;
        }

        /// <summary>
        /// Finds the value of the changing cell that makes the first cell's formula give the goal
        /// (secant steps from the cell's value, bisection once the goal is bracketed); the cell
        /// keeps the value found. False (and the cell's value restored) when no value is found
        /// within the steps.
        /// </summary>
        public bool GoalSeek(double goal, IRange changingCell)
        {
            if (changingCell == null)
            {
                throw new ArgumentNullException(nameof(changingCell));
            }
            if (!this.HasFormula || changingCell.HasFormula)
            {
                throw new InvalidOperationException("The range must hold a formula and the changing cell a value.");
            }
            object original = changingCell.Value;
            double x0 = original is double d ? d : 0d;
            Func<double, double?> error = x =>
            {
                changingCell.Value = x;
                this.Calculate();
                object result = this.Value;
                if (result is double value)
                {
                    return value - goal;
                }
                return null;
            };
            const double tolerance = 0.001;
            double? f0 = error(x0);
            if (f0 == null)
            {
                changingCell.Value = original;
                this.Calculate();
                return false;
            }
            if (Math.Abs(f0.Value) <= tolerance)
            {
                return true;
            }
            double x1 = x0 == 0d ? 0.01 : x0 * 1.01;
            double? f1 = error(x1);
            double low = double.NaN, high = double.NaN, fLow = 0d;
            for (int step = 0; step < 100 && f1 != null; step++)
            {
                if (Math.Abs(f1.Value) <= tolerance)
                {
                    return true;
                }
                if (Math.Sign(f0.Value) != Math.Sign(f1.Value))
                {
                    low = x0;
                    high = x1;
                    fLow = f0.Value;
                    break;
                }
                double slope = (f1.Value - f0.Value) / (x1 - x0);
                if (slope == 0d || double.IsNaN(slope) || double.IsInfinity(slope))
                {
                    break;
                }
                double x2 = x1 - f1.Value / slope;
                x0 = x1;
                f0 = f1;
                x1 = x2;
                f1 = error(x1);
            }
            if (!double.IsNaN(low))
            {
                for (int step = 0; step < 200; step++)
                {
                    double middle = (low + high) / 2d;
                    double? fMiddle = error(middle);
                    if (fMiddle == null)
                    {
                        break;
                    }
                    if (Math.Abs(fMiddle.Value) <= tolerance)
                    {
                        return true;
                    }
                    if (Math.Sign(fMiddle.Value) == Math.Sign(fLow))
                    {
                        low = middle;
                        fLow = fMiddle.Value;
                    }
                    else
                    {
                        high = middle;
                    }
                }
            }
            changingCell.Value = original;
            this.Calculate();
            return false;
        }

        // ---- precedents and dependents ----

        public IReadOnlyList<IRange> GetPrecedents()
        {
            return this.GetPrecedents(false);
        }

        /// <summary>
        /// The cells the formulas of the areas read (and, with includeIndirect, the cells those
        /// read in turn), one range per referenced area, on the sheets they are on.
        /// </summary>
        public IReadOnlyList<IRange> GetPrecedents(bool includeIndirect)
        {
            ICalcEngine engine = ((Worksheet2)this.Core).Book.CellMap;
            return this.ToRanges(engine.GetPrecedents(this.Core.ChartObjects, this.RangeSet, includeIndirect, false));
        }

        public IReadOnlyList<IRange> GetDependents()
        {
            return this.GetDependents(false);
        }

        /// <summary>The formula cells that read the areas (and, with includeIndirect, the ones that read those).</summary>
        public IReadOnlyList<IRange> GetDependents(bool includeIndirect)
        {
            ICalcEngine engine = ((Worksheet2)this.Core).Book.CellMap;
            return this.ToRanges(engine.GetDependents(this.Core.ChartObjects, this.RangeSet, includeIndirect));
        }

        /// <summary>The cells the engine found, by sheet, as ranges of the workbook's sheets.</summary>
        private IReadOnlyList<IRange> ToRanges(IDictionary<IWorksheet3, CalcOperand> found)
        {
            List<IRange> result = new List<IRange>();
            if (found == null)
            {
                return result;
            }
            foreach (KeyValuePair<IWorksheet3, CalcOperand> item in found)
            {
                WorksheetImpl target = null;
                foreach (IWorksheet candidate in this.sheet.ParentWorkbook.Worksheets)
                {
                    WorksheetImpl impl = candidate as WorksheetImpl;
                    if (impl != null && ReferenceEquals(impl.SheetDataAccess.ChartObjects, item.Key))
                    {
                        target = impl;
                        break;
                    }
                }
                if (target == null)
                {
                    continue;
                }
                foreach (CellRange5 area in item.Value.GetRanges())
                {
                    result.Add(new RangeImpl(target, area, SelectionScope.Cell));
                }
            }
            return result;
        }
    }
}
