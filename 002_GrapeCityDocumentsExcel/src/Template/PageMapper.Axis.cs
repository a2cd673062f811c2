using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Template
{
    internal partial class PageMapper
    {
        /// <summary>
        /// An axis's mapping as the template grid reads it: Map a template index's output index
        /// (MapIndex), MapRuns a collection of runs carried over to the output indexes (cut where the
        /// axis's segments cut them, as MapLabels does for label runs).
        /// </summary>
        internal partial class AxisMap
        {
            public int Map(int index)
            {
                return this.MapIndex(index);
            }

            public AnchorCollection<T> MapRuns<T>(AnchorCollection<T> runs) where T : IEquatable<T>
            {
                LabelList<T> labels = new LabelList<T>(runs.DefaultValue, false);
                foreach (RangeEntry<T> run in runs)
                {
                    labels.Add(new LabelSpan<T> { Start = run.iuz, End = run.iva, Label = run.ivb }, false);
                }
                LabelList<T> mapped = this.MapLabels<T>(labels);
                AnchorCollection<T> result = new AnchorCollection<T>(runs.DefaultValue, runs.IsSizeZeroMeansHidden);
                foreach (LabelSpan<T> span in mapped)
                {
                    result.SetRun(new RangeEntry<T> { iuz = span.Start, iva = span.End, ivb = span.Label }, false);
                }
                return result;
            }
        }
    }
}
