using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The row or column axis of a sheet under the letters RowModel implements it by and the view
    /// and export code reads: whether summaries sit below their details (an), the hidden ranges
    /// (ao), the outline levels (at), the collapsed rows (au), the size overrides (ap), the
    /// messages (aq), the range sets by pattern, border, format, wrap, lock and secondary flag
    /// (aw, ax, ay, az, ba, bc) and the sheet (bp).
    /// </summary>
    internal partial interface ISheet
    {
        /// <summary>The hidden rows (columns) as a set of spans, which the sheet readers mark (the same set as ao).</summary>
        CellRefSet HiddenRanges { get; }

        /// <summary>The same hidden spans, as the public sheet's paste reads them.</summary>
        CellRefSet HiddenIndexes => HiddenRanges;

        /// <summary>Sets the size of count rows (columns) from index, in pixels, as the sheet readers give a row's height.</summary>
        void ApplyHeight(int index, int count, double size);

        /// <summary>Hides (or shows) the rows (columns) of the spans, as the sheet readers settle the rows they read.</summary>
        void SetRangesVisibility(IEnumerable<IndexSpan> spans, bool hidden);

        bool an { get; set; }

        CellRefSet ao { get; }

        AnchorCollection<int> at { get; }

        HashSet<int> au { get; }

        Worksheet3 bp { get; }

        AnchorCollection<double> ap { get; }

        AnchorCollection<string> aq { get; }

        CellRefSet aw { get; }

        CellRefSet ax { get; }

        CellRefSet ay { get; }

        CellRefSet az { get; }

        CellRefSet ba { get; }

        CellRefSet bc { get; }
    }
}
