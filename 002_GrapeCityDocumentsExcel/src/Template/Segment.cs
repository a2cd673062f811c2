using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// A stretch of a layout line: a run of lines with their own position mappers (ContentSegment)
    /// or a gap of lines laid out together (GapSegment). Indexes passed to ResolveOffset and
    /// ResolvePosition are relative to FirstIndex.
    /// </summary>
    internal interface Segment
    {
        int Start { get; }

        int End { get; }

        int Size { get; }

        int FirstIndex { get; set; }

        int Count { get; }

        int EndIndex { get; }

        IEnumerable<PageMapper.AxisSegment> EnumerateRanges(bool rebase);

        void Layout(ref int position);

        int ResolveOffset(int index, int offset);

        int ResolvePosition(int index, int start, int end);
    }
}
