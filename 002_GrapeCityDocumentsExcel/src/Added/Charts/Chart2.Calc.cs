using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A chart as an item of the calculation's scheduler (IChartHost): its state is its series'
    /// (dirty while a series' values wait for their formulas), refreshing it reads the series'
    /// values again and tells whoever listens (Changed), and its result is the series' values.
    /// A chart is no formula cell: its position is empty, so the scheduler's cell queue does not
    /// keep it.
    /// </summary>
    internal partial class Chart2
    {
        private Action calcChanged;

        StackPosition IChartHost.Data => default(StackPosition);

        CalcState2 IChartHost.Layout
        {
            get
            {
                foreach (ChartSeries series in this.SeriesCollection.Items)
                {
                    if (series.ValuesDirty)
                    {
                        return CalcState2.Dirty;
                    }
                }
                return CalcState2.Valid;
            }
        }

        Action IChartHost.Changed
        {
            get { return this.calcChanged; }
            set { this.calcChanged = value; }
        }

        void IChartHost.Refresh()
        {
            foreach (ChartSeries series in this.SeriesCollection.Items)
            {
                series.LoadValues();
            }
            this.calcChanged?.Invoke();
        }

        object IChartHost.GetState()
        {
            List<double?[]> values = new List<double?[]>();
            foreach (ChartSeries series in this.SeriesCollection.Items)
            {
                values.Add(series.Values);
            }
            return values;
        }
    }
}
