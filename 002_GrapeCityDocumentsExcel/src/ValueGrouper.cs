using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A list of values seen as one column of cells, so that the filter criteria of an auto
    /// filter (<see cref="FilterCriteria.GetMatchingRanges"/>) can be applied to them: the pivot
    /// table's value filters to the aggregates of the items on an axis, and its label and date
    /// filters to the captions of a field's items. Row r is the r-th value, whatever the column;
    /// what belongs to the workbook (its culture, formulas) comes from the pivot table's sheet.
    /// </summary>
    internal class ValueGrouper : ICalcHost
    {
        private readonly ICalcHost sheet;

        private readonly IList<object> values;

        public ValueGrouper(PivotTableModel model, IList<double> values)
            : this(model, values.Select(value => (object)value).ToList())
        {
        }

        public ValueGrouper(PivotTableModel model, IList<object> values)
        {
            this.sheet = model.Host as ICalcHost;
            this.values = values;
        }

        public int Count
        {
            get { return this.values.Count; }
        }

        public IWorkbook2 Workbook
        {
            get { return this.sheet.Workbook; }
        }

        public object Charts
        {
            get { return this.sheet.Charts; }
        }

        public IFormulaService Formulas
        {
            get { return this.sheet.Formulas; }
        }

        private object ValueAt(int row)
        {
            if (row < 0 || row >= this.values.Count)
            {
                return null;
            }
            return this.values[row];
        }

        public object GetValueOrBlank(int row, int column, bool option1 = true, bool option2 = true, bool option3 = true)
        {
            return this.ValueAt(row);
        }

        public object GetCellValue(int row, int column, bool option1 = false, bool option2 = true)
        {
            return this.ValueAt(row);
        }

        public object GetDisplayValue(int row, int column)
        {
            object value = this.ValueAt(row);
            return value == null ? null : CellTextFormatter.Format(value, this.Workbook.Culture);
        }

        /// <summary>The value's text stands for its cell where a filter keys cells by address.</summary>
        public string GetAddress(int row, int column)
        {
            object value = this.GetDisplayValue(row, column);
            return value == null ? string.Empty : value.ToString();
        }

        public int ToIndex(object value, bool option = true)
        {
            return this.sheet.ToIndex(value, option);
        }

        public object Calculate(object formula, int row, int column, bool option1 = false, bool option2 = false)
        {
            return this.sheet.Calculate(formula, row, column, option1, option2);
        }

        /// <summary>
        /// The numbers among the values of the given rows; all of them when no ranges are given
        /// (the sum-accumulating top filter ranks the whole list).
        /// </summary>
        public IEnumerable<double> GetNumericValues(IEnumerable<CellRange5> ranges)
        {
            foreach (object value in this.GetValues(ranges))
            {
                if (value is double || value is int || value is float || value is long || value is decimal)
                {
                    yield return Convert.ToDouble(value);
                }
                else if (value is DateTime)
                {
                    yield return ((DateTime)value).ToOADate();
                }
            }
        }

        public IEnumerable<object> GetValues(IEnumerable<CellRange5> ranges, bool option = false)
        {
            if (ranges == null)
            {
                foreach (object value in this.values)
                {
                    yield return value;
                }
                yield break;
            }
            foreach (CellRange5 range in ranges)
            {
                int end = Math.Min(range.Row + range.RowCount, this.values.Count);
                for (int row = Math.Max(range.Row, 0); row < end; row++)
                {
                    yield return this.values[row];
                }
            }
        }

        /// <summary>A number as the kind of value the row holds: a date or a duration stays one.</summary>
        public object SetNumber(int row, int column, double value)
        {
            object current = this.ValueAt(row);
            if (current is DateTime && value < 2958466d && value > -657435d)
            {
                return DateTime.FromOADate(value);
            }
            if (current is TimeSpan)
            {
                return TimeSpan.FromDays(value);
            }
            return value;
        }
    }
}
