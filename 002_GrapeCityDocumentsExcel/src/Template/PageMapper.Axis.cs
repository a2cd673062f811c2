using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Template
{
    internal partial class PageMapper
    {
        /// <summary>
        /// An axis's mapping under the names the template grid reads it by: a / Map a template
        /// index's output index (MapIndex), b the output span of a template span (MapSpan), l the
        /// template indexes whose output spans more than one index (SplitOffsets), e a collection
        /// of runs carried over to the output indexes (cut where the axis's segments cut them, as
        /// MapLabels does for label runs).
        /// </summary>
        internal partial class AxisMap
        {
            public int a(int index)
            {
                return this.MapIndex(index);
            }

            public int Map(int index)
            {
                return this.MapIndex(index);
            }

            public (int, int) b(int start, int end)
            {
                return this.MapSpan(start, end);
            }

            public Dictionary<int, (int, int)> l => this.SplitOffsets;

            public AnchorCollection<T> e<T>(AnchorCollection<T> runs) where T : IEquatable<T>
            {
                LabelList<T> labels = new LabelList<T>(runs.DefaultValue, false);
                foreach (RangeEntry<T> run in runs)
                {
                    labels.i(new LabelSpan<T> { iuz = run.iuz, iva = run.iva, ivb = run.ivb }, false);
                }
                LabelList<T> mapped = this.MapLabels<T>(labels);
                AnchorCollection<T> result = new AnchorCollection<T>(runs.DefaultValue, runs.IsSizeZeroMeansHidden);
                foreach (LabelSpan<T> span in mapped)
                {
                    result.SetRun(new RangeEntry<T> { iuz = span.iuz, iva = span.iva, ivb = span.ivb }, false);
                }
                return result;
            }
        }
    }
}
