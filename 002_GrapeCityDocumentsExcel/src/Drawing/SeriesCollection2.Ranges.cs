using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// What the chart asks of its series together: new data (values by rows or columns, shared
    /// categories and their names) and the scales of the axes worked out again from the series'
    /// values, stacked where the chart stacks them.
    /// </summary>
    internal partial class SeriesCollection2
    {
        /// <summary>Whether the primary value axis scales itself from the data (no fixed minimum or maximum).</summary>
        public bool HasAutoScaling
        {
            get
            {
                Axis2 axis = this.chart.Axes?.GetAxis(AxisType.Value, AxisGroup.Primary);
                return axis == null || (axis.MaximumScaleIsAuto && axis.MinimumScaleIsAuto);
            }
        }

        /// <summary>
        /// The series take their values from the data ranges: by columns each column of the ranges
        /// is a series, by rows each row; the first series take them in order.
        /// </summary>
        public void UpdateValues(string formula, List<CellReference> ranges, RowCol rowCol)
        {
            if (ranges == null || ranges.Count == 0)
            {
                return;
            }
            if (this.items.Count == 1 && ranges.Count == 1)
            {
                this.items[0].SetValuesFormula(formula);
                return;
            }
            List<CellReference> lines = new List<CellReference>();
            foreach (CellReference range in ranges)
            {
                int count = rowCol == RowCol.Columns ? range.ColumnCount : range.RowCount;
                for (int i = 0; i < count; i++)
                {
                    CellReference line = range;
                    if (rowCol == RowCol.Columns)
                    {
                        line.StartColumn = range.StartColumn + i;
                        line.EndColumn = range.StartColumn + i;
                    }
                    else
                    {
                        line.StartRow = range.StartRow + i;
                        line.EndRow = range.StartRow + i;
                    }
                    lines.Add(line);
                }
            }
            for (int i = 0; i < this.items.Count && i < lines.Count; i++)
            {
                this.items[i].SetValuesFormula("=" + lines[i].ToA1String(0, 0, lines[i].SheetName));
            }
            this.PlotBy = rowCol;
        }

        /// <summary>Every series takes the categories' formula.</summary>
        public void UpdateCategories(string formula, List<CellReference> ranges)
        {
            foreach (ChartSeries series in this.items)
            {
                series.SetXValuesFormula(formula);
            }
        }

        /// <summary>Every series of the axis group takes the category names.</summary>
        public void SetCategoryNames(AxisGroup axisGroup, object[] names)
        {
            foreach (ChartSeries series in this.GetSeriesByGroup(axisGroup))
            {
                if (!ReferenceEquals(series.XValues, names))
                {
                    series.SetXValues(names);
                }
            }
        }

        /// <summary>The other series of a series' axis group share its categories' formula.</summary>
        public void SetXValuesFormula(ChartSeries source, string formula)
        {
            foreach (ChartSeries series in this.GetSeriesByGroup(source.AxisGroup))
            {
                if (series != source && !string.Equals(series.GetXValuesFormula(false, false), formula, StringComparison.Ordinal))
                {
                    series.SetXValuesFormula(formula);
                }
            }
        }

        /// <summary>The value axis of the group scales itself again from its series' values.</summary>
        public void RecalcValueRange(AxisGroup axisGroup)
        {
            this.chart.Axes?.GetAxis(AxisType.Value, axisGroup)?.RecalcMinMax();
        }

        /// <summary>A category axis of numbers or dates of the group scales itself again from its series' categories.</summary>
        public void RecalcXValueRange(AxisGroup axisGroup)
        {
            Axis2 axis = this.chart.Axes?.GetAxis(AxisType.Category, axisGroup);
            if (axis != null && axis.EffectiveCategoryType != CategoryType.CategoryScale)
            {
                axis.RecalcMinMax();
            }
        }

        /// <summary>The scale of a percent-stacked chart (and of any stacked one) from its stacks.</summary>
        public void RecalculateScale()
        {
            this.RecalcStackRange();
        }

        /// <summary>
        /// The value axes of a stacked chart scale themselves from the stacks: for each category
        /// the sum of the positive values and of the negative ones of the group's series; a
        /// percent-stacked chart shows shares, from -1 (with negatives) or 0 to 1.
        /// </summary>
        public void RecalcStackRange()
        {
            foreach (AxisGroup axisGroup in new[] { AxisGroup.Primary, AxisGroup.Secondary })
            {
                Axis2 axis = this.chart.Axes?.GetAxis(AxisType.Value, axisGroup);
                if (axis == null)
                {
                    continue;
                }
                List<double> positive = new List<double>();
                List<double> negative = new List<double>();
                foreach (ChartSeries series in this.GetSeriesByGroup(axisGroup))
                {
                    double?[] values = series.Values;
                    if (values == null)
                    {
                        continue;
                    }
                    for (int i = 0; i < values.Length; i++)
                    {
                        while (positive.Count <= i)
                        {
                            positive.Add(0);
                            negative.Add(0);
                        }
                        double value = values[i] ?? 0;
                        if (value >= 0)
                        {
                            positive[i] += value;
                        }
                        else
                        {
                            negative[i] += value;
                        }
                    }
                }
                double minimum = 0;
                double maximum = 0;
                for (int i = 0; i < positive.Count; i++)
                {
                    maximum = Math.Max(maximum, positive[i]);
                    minimum = Math.Min(minimum, negative[i]);
                }
                if (ChartConverter.IsPercentStacked(this.chart.ChartType))
                {
                    minimum = minimum < 0 ? -1 : 0;
                    maximum = 1;
                }
                axis.SetDataRange(minimum, maximum);
            }
        }
    }
}
