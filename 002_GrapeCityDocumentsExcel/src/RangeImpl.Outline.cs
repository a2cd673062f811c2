using System;
using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The range's outline: the outline levels of its rows (or of its columns for a range of whole
    /// columns) in the sheet's row and column models (ISheet: SetOutlineLevels,
    /// GetOutlineLevelIndex, the groups RowOutline), showing and hiding a group's detail, and
    /// subtotals (a SUBTOTAL row after or before each run of equal values, grouped under it).
    /// </summary>
    internal partial class RangeImpl
    {
        private const int MaxOutlineLevel = 7;

        /// <summary>Whether the range stands for columns (a columns range, or whole columns only).</summary>
        private bool OutlinesColumns
        {
            get
            {
                CellRange5 first = this.First;
                return this.scope == SelectionScope.Column || first.IsEntireColumn && !first.IsEntireRow;
            }
        }

        /// <summary>The axis (rows or columns) the range's outline is kept on, with the first area's span on it.</summary>
        private ISheet OutlineAxis(out int start, out int count)
        {
            CellRange5 first = this.First;
            if (this.OutlinesColumns)
            {
                start = first.Column;
                count = this.ColumnCount;
                return this.Core.Columns;
            }
            start = first.Row;
            count = this.RowCount;
            return this.Core.Rows;
        }

        /// <summary>The outline level of the first row (column); set: every row (column) of the first area, 0..7.</summary>
        public int OutlineLevel
        {
            get
            {
                ISheet axis = this.OutlineAxis(out int start, out int count);
                return axis.GetOutlineLevelIndex(start);
            }
            set
            {
                if (value < 0 || value > MaxOutlineLevel)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }
                ISheet axis = this.OutlineAxis(out int start, out int count);
                axis.SetOutlineLevels(start, count, value);
                this.j();
            }
        }

        /// <summary>Changes each row's (column's) level of the first area by the step, within 0..7.</summary>
        private void ShiftOutline(int step)
        {
            ISheet axis = this.OutlineAxis(out int start, out int count);
            for (int i = start; i < start + count; i++)
            {
                int level = axis.GetOutlineLevelIndex(i) + step;
                axis.SetOutlineLevels(i, 1, Math.Max(0, Math.Min(MaxOutlineLevel, level)));
            }
            this.j();
        }

        /// <summary>Puts the rows (columns) of the first area one outline level deeper.</summary>
        public void Group()
        {
            this.ShiftOutline(1);
        }

        /// <summary>Takes the rows (columns) of the first area one outline level up.</summary>
        public void Ungroup()
        {
            this.ShiftOutline(-1);
        }

        /// <summary>Removes the outline of the first area's rows (columns).</summary>
        public void ClearOutline()
        {
            ISheet axis = this.OutlineAxis(out int start, out int count);
            axis.SetOutlineLevels(start, count, 0);
            this.j();
        }

        /// <summary>The group the first row (column) is the summary of, else the one it is in.</summary>
        private RowOutline FirstGroup(out ISheet axis)
        {
            axis = this.OutlineAxis(out int start, out int count);
            return axis.FindGroupBeforeRow(start) ?? axis.FindGroupAt(start);
        }

        /// <summary>Whether the detail of the first row's (column's) group shows; set: expands or collapses the group.</summary>
        public bool ShowDetail
        {
            get
            {
                RowOutline group = this.FirstGroup(out ISheet axis);
                return group == null || !group.IsCollapsed;
            }
            set
            {
                RowOutline group = this.FirstGroup(out ISheet axis);
                if (group == null)
                {
                    return;
                }
                if (value)
                {
                    group.Expand(true);
                }
                else
                {
                    group.Collapse();
                }
                axis.InvalidateCaches();
                this.j();
            }
        }

        /// <summary>Whether the first row (column) is the summary row of an outline group.</summary>
        public bool Summary
        {
            get
            {
                ISheet axis = this.OutlineAxis(out int start, out int count);
                return axis.IsRowInGroupSummary(start);
            }
        }

        // ---- subtotals ----

        /// <summary>The SUBTOTAL function number of a consolidation function (101.. ignore hidden rows, as Excel writes them).</summary>
        private static int SubtotalNumber(ConsolidationFunction function)
        {
            switch (function)
            {
                case ConsolidationFunction.Average:
                    return 1;
                case ConsolidationFunction.CountNums:
                    return 2;
                case ConsolidationFunction.Count:
                    return 3;
                case ConsolidationFunction.Max:
                    return 4;
                case ConsolidationFunction.Min:
                    return 5;
                case ConsolidationFunction.Product:
                    return 6;
                case ConsolidationFunction.StdDev:
                    return 7;
                case ConsolidationFunction.StdDevp:
                    return 8;
                case ConsolidationFunction.Var:
                    return 10;
                case ConsolidationFunction.Varp:
                    return 11;
                case ConsolidationFunction.Sum:
                    return 9;
                default:
                    throw new ArgumentException(function.ToString(), nameof(function));
            }
        }

        private static string ColumnName(int column)
        {
            string name = string.Empty;
            for (int n = column + 1; n > 0; n = (n - 1) / 26)
            {
                name = (char)('A' + (n - 1) % 26) + name;
            }
            return name;
        }

        /// <summary>
        /// Adds subtotal rows to the first area (its first row is the header): after (or before)
        /// each run of rows with the same value in the groupBy column, a row with "value Total" and
        /// SUBTOTAL formulas over the run for the total columns, and a grand total row at the end
        /// (or start); each run is grouped one outline level under its total. Offsets are within
        /// the area. With replace, the area's earlier subtotals go first. pageBreaks: the sheet
        /// model keeps no manual row breaks a range can set (IHPageBreaks has no members), so
        /// pages break where the print layout puts them.
        /// </summary>
        public void Subtotal(int groupBy, ConsolidationFunction subtotalFunction, IEnumerable<int> totalList, bool replace = true, bool pageBreaks = false, SummaryRow summaryRowLocation = SummaryRow.Below)
        {
            if (replace)
            {
                this.RemoveSubtotal();
            }
            CellRange5 area = this.First;
            if (area.RowCount < 2 || groupBy < 0 || groupBy >= area.ColumnCount)
            {
                throw new ArgumentException(nameof(groupBy));
            }
            int function = SubtotalNumber(subtotalFunction);
            List<int> totals = new List<int>(totalList ?? new int[0]);
            bool below = summaryRowLocation == SummaryRow.Below;
            ((ISheet)this.Core.Rows).an = below;
            int groupColumn = area.Column + groupBy;
            int firstData = area.Row + 1;
            int lastData = area.Row + area.RowCount - 1;

            // The runs of equal group values, top to bottom.
            List<Tuple<int, int, object>> runs = new List<Tuple<int, int, object>>();
            int runStart = firstData;
            for (int r = firstData + 1; r <= lastData + 1; r++)
            {
                object previous = this.Core.GetCellValue(r - 1, groupColumn, false, false);
                object current = r <= lastData ? this.Core.GetCellValue(r, groupColumn, false, false) : null;
                if (r > lastData || !object.Equals(previous, current))
                {
                    runs.Add(Tuple.Create(runStart, r - runStart, previous));
                    runStart = r;
                }
            }

            // Rows are inserted from the bottom up, so the rows above keep their places.
            int inserted = 0;
            for (int i = runs.Count - 1; i >= 0; i--)
            {
                int start = runs[i].Item1;
                int count = runs[i].Item2;
                int totalRow = below ? start + count : start;
                this.Core.Insert(new[] { new CellRange5(totalRow, 0, 1, int.MaxValue) }, InsertShiftDirection.Down);
                int detailStart = below ? start : start + 1;
                string label = Convert.ToString(runs[i].Item3, CultureInfo.InvariantCulture) + " Total";
                this.Core.SetCellValue(totalRow, groupColumn, label);
                foreach (int offset in totals)
                {
                    string letters = ColumnName(area.Column + offset);
                    string formula = "SUBTOTAL(" + function.ToString(CultureInfo.InvariantCulture) + "," + letters + (detailStart + 1).ToString(CultureInfo.InvariantCulture) + ":" + letters + (detailStart + count).ToString(CultureInfo.InvariantCulture) + ")";
                    this.sheet.SetCellFormula(totalRow, area.Column + offset, formula, false, false);
                }
                this.Core.Rows.SetOutlineLevels(detailStart, count, 2);
                this.Core.Rows.SetOutlineLevels(totalRow, 1, 1);
                inserted++;
            }

            // The grand total over all the detail rows (SUBTOTAL leaves the other totals out).
            int dataRows = area.RowCount - 1 + inserted;
            int grandRow = below ? firstData + dataRows : firstData;
            this.Core.Insert(new[] { new CellRange5(grandRow, 0, 1, int.MaxValue) }, InsertShiftDirection.Down);
            int grandStart = below ? firstData : firstData + 1;
            this.Core.SetCellValue(grandRow, groupColumn, "Grand Total");
            foreach (int offset in totals)
            {
                string letters = ColumnName(area.Column + offset);
                string formula = "SUBTOTAL(" + function.ToString(CultureInfo.InvariantCulture) + "," + letters + (grandStart + 1).ToString(CultureInfo.InvariantCulture) + ":" + letters + (grandStart + dataRows).ToString(CultureInfo.InvariantCulture) + ")";
                this.sheet.SetCellFormula(grandRow, area.Column + offset, formula, false, false);
            }
            this.Core.Rows.SetOutlineLevels(grandRow, 1, 0);
            this.Core.Rows.InvalidateCaches();
            this.j();
        }

        /// <summary>
        /// Removes the subtotal rows of the first area (rows whose cells hold SUBTOTAL formulas)
        /// and its rows' outline.
        /// </summary>
        public void RemoveSubtotal()
        {
            CellRange5 area = this.First;
            for (int r = area.Row + area.RowCount - 1; r > area.Row; r--)
            {
                for (int c = area.Column; c < area.Column + this.ColumnCount; c++)
                {
                    string formula = this.sheet.GetFormula(r, c, false);
                    if (formula != null && formula.StartsWith("=SUBTOTAL(", StringComparison.OrdinalIgnoreCase))
                    {
                        this.Core.Delete(new[] { new CellRange5(r, 0, 1, int.MaxValue) }, DeleteShiftDirection.Up);
                        break;
                    }
                }
            }
            this.Core.Rows.SetOutlineLevels(area.Row, this.RowCount, 0);
            this.j();
        }
    }
}
