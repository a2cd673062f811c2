namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// What a chart's series tell it about their data (ChartSeries.cs calls these by its version's
    /// letters): the values (a, c) or categories (b, d) of the primary or secondary group's series
    /// were read again, so the axes of that group work their automatic scales out again; and
    /// whether the series plot visible cells only (y).
    /// </summary>
    internal partial class Chart2
    {
        /// <summary>Whether the series plot visible cells only (their default for skipping blanks).</summary>
        internal bool y => this.IsUpdateEnabled;

        /// <summary>The values of the primary group's series wait for their formulas (true) or were read (false: the value axis's scale follows them).</summary>
        internal void a(bool dirty)
        {
            if (!dirty)
            {
                this.primaryValueAxis?.RecalcMinMax();
            }
        }

        /// <summary>The categories of the primary group's series wait (true) or were read (false: a numeric category axis follows them).</summary>
        internal void b(bool dirty)
        {
            if (!dirty && this.primaryCategoryAxis != null && this.primaryCategoryAxis.EffectiveCategoryType != CategoryType.CategoryScale)
            {
                this.primaryCategoryAxis.RecalcMinMax();
            }
        }

        /// <summary>The values of the secondary group's series wait (true) or were read (false).</summary>
        internal void c(bool dirty)
        {
            if (!dirty)
            {
                this.secondaryValueAxis?.RecalcMinMax();
            }
        }

        /// <summary>The categories of the secondary group's series wait (true) or were read (false).</summary>
        internal void d(bool dirty)
        {
            if (!dirty && this.secondaryCategoryAxis != null && this.secondaryCategoryAxis.EffectiveCategoryType != CategoryType.CategoryScale)
            {
                this.secondaryCategoryAxis.RecalcMinMax();
            }
        }
    }
}
