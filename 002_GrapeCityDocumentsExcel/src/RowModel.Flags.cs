namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The per-row flag of the axis as ISheet names it: a row (column) is flagged when it is the
    /// summary row of a collapsed outline group (the collapsed markers, au).
    /// </summary>
    internal partial class RowModel
    {
        /// <summary>Whether the axis's headers show (row numbers or column letters).</summary>
        public bool ShowHeaders { get; set; } = true;

        /// <summary>Whether the sheet's gridlines show; the rows' axis keeps it for the sheet (Worksheet2.ShowGridlines).</summary>
        public bool GridlinesVisible { get; set; } = true;

        public bool GetRowFlag(int index)
        {
            return this.IsCollapsedRow(index);
        }

        public void SetRowFlag(int index, bool value)
        {
            this.SetCollapsedRow(index, value);
        }

        /// <summary>Sets the size of a span in the axis's unit (0 or less hides it), as HiddenRanges does.</summary>
        public void ApplySize(int index, int count, double size)
        {
            this.HiddenRanges(index, count, size);
        }

        /// <summary>Drops every collapsed marker; the groups stay as their outline levels give them.</summary>
        public void ClearRowFlags()
        {
            this.CollapsedRows.Clear();
        }

        /// <summary>
        /// Whether the rows (columns) index..index+count-1 have explicit sizes: true when all do,
        /// false when none does, null when some do (the explicit size runs counted over the span).
        /// </summary>
        public bool? GetCustomHeight(int index, int count)
        {
            if (count <= 0)
            {
                return false;
            }
            long covered = 0;
            int end = index + count;
            foreach (RangeEntry<double> entry in this.HeightOverrideValue)
            {
                if (entry.ivb < 0d)
                {
                    continue;
                }
                int start = System.Math.Max(entry.iuz, index);
                int stop = System.Math.Min(entry.iuz + entry.d, end);
                if (stop > start)
                {
                    covered += stop - start;
                }
            }
            if (covered == 0)
            {
                return false;
            }
            return covered >= count ? true : (bool?)null;
        }

        /// <summary>
        /// Drops the outline levels of the rows (columns) index..index+count-1: they read as level 0,
        /// outside any group (the outline column's groups are built again from level 0).
        /// </summary>
        public void ClearOutlineLevels(int index, int count)
        {
            this.outlineLevels.ClearRange(index, count);
            this.InvalidateCaches();
        }
    }
}
