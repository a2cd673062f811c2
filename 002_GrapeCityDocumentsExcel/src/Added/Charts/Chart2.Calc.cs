using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A chart as an item of the calculation's scheduler (IChartHost): its state is its series'
    /// (dirty while the values or categories of a group's series wait for their formulas, as the
    /// series tell it with a/b/c/d), refreshing it reads the series'
    /// values again and tells whoever listens (Changed), and its result is the series' values.
    /// A chart is no formula cell: its position is empty, so the scheduler's cell queue does not
    /// keep it.
    /// </summary>
    internal partial class Chart2
    {
        private Action calcChanged;

        private bool primaryValuesDirty;

        private bool primaryCategoriesDirty;

        private bool secondaryValuesDirty;

        private bool secondaryCategoriesDirty;

        /// <summary>Whether the series plot visible cells only (their default for skipping blanks).</summary>
        internal bool y => this.IsUpdateEnabled;

        /// <summary>The values of the primary group's series wait for their formulas (true) or were read (false: the value axis's scale follows them).</summary>
        internal void a(bool dirty)
        {
            this.primaryValuesDirty = dirty;
            if (!dirty)
            {
                this.primaryValueAxis?.RecalcMinMax();
            }
        }

        /// <summary>The categories of the primary group's series wait (true) or were read (false: a numeric category axis follows them).</summary>
        internal void b(bool dirty)
        {
            this.primaryCategoriesDirty = dirty;
            if (!dirty && this.primaryCategoryAxis != null && this.primaryCategoryAxis.EffectiveCategoryType != CategoryType.CategoryScale)
            {
                this.primaryCategoryAxis.RecalcMinMax();
            }
        }

        /// <summary>The values of the secondary group's series wait (true) or were read (false).</summary>
        internal void c(bool dirty)
        {
            this.secondaryValuesDirty = dirty;
            if (!dirty)
            {
                this.secondaryValueAxis?.RecalcMinMax();
            }
        }

        /// <summary>The categories of the secondary group's series wait (true) or were read (false).</summary>
        internal void d(bool dirty)
        {
            this.secondaryCategoriesDirty = dirty;
            if (!dirty && this.secondaryCategoryAxis != null && this.secondaryCategoryAxis.EffectiveCategoryType != CategoryType.CategoryScale)
            {
                this.secondaryCategoryAxis.RecalcMinMax();
            }
        }

        StackPosition IChartHost.Data => default(StackPosition);

        CalcState2 IChartHost.Layout
        {
            get
            {
                if (this.primaryValuesDirty || this.primaryCategoriesDirty || this.secondaryValuesDirty || this.secondaryCategoriesDirty)
                {
                    return CalcState2.Dirty;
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
