/*
 * Turns an output position back into a template position by subtracting the label of the span it
 * falls in. For example, 21 within a span labelled 15 gives 6.
 */
using System.Linq;

namespace GrapeCity.Documents.Excel.Template
{
    internal class OffsetMapper
    {
        private LabelList<int> spans;

        public OffsetMapper(LabelList<int> spanList)
        {
            spans = spanList;
        }

        public int ToContentOffset(int position)
        {
            int num = spans.IndexOf(position);
            // When no span is found, the result is 0 for an empty list, and otherwise it is the
            // last span's End.
            if (num < 0)
            {
                if (spans.Count == 0)
                {
                    return 0;
                }

                return spans.Last().End;
            }

            LabelSpan<int> span = spans[num];
            return position - span.Label;
        }
    }
}
