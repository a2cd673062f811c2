using System;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// The template writer reads the runs of row and column offsets (AnchorCollection: each run
    /// a start, an end and the shift from the template's position to the output's) by the names of
    /// its own version: a copy (Clone), a run added (AddEntry, AddSpan), neighbouring equal runs
    /// joined (Normalize), the runs of another collection taken in (Append), and the values of a
    /// block of indexes copied to another place of a collection (CopyRange). An axis's gaps
    /// (GetGaps) are its laid-out spans as such runs.
    /// </summary>
    internal static class TemplateRunExtensions
    {
        extension<T>(AnchorCollection<T> runs)
        {
            public AnchorCollection<T> Clone()
            {
                return runs.Copy();
            }

            public void AddEntry(RangeEntry<T> entry, bool merge)
            {
                runs.SetRun(entry, merge);
            }

            public void AddSpan(int start, int count, T value, bool merge)
            {
                runs.SetValue(start, count, value, merge);
            }

            public void Normalize()
            {
                runs.JoinEqualRuns();
            }

            /// <summary>Takes in every run of other (over the runs this collection has at those indexes).</summary>
            public void Append(AnchorCollection<T> other)
            {
                if (other == null)
                {
                    return;
                }
                foreach (RangeEntry<T> entry in other)
                {
                    runs.SetRun(entry, true);
                }
            }

            /// <summary>
            /// Gives target's indexes from targetStart (targetCount of them) the values this
            /// collection holds from sourceStart on; indexes of the source block without a run are
            /// cleared in target.
            /// </summary>
            public void CopyRange(int sourceStart, int sourceCount, int targetStart, int targetCount, AnchorCollection<T> target)
            {
                GrapeCity.Documents.Excel.TemplateSpread.TemplateGridExtensions.CopyRunsTo(runs, sourceStart, sourceCount, targetStart, targetCount, target);
            }
        }

        extension(AxisLayout axis)
        {
            /// <summary>The axis's laid-out spans as runs: each span's start, length and shift.</summary>
            public AnchorCollection<int> GetGaps()
            {
                LabelList<int> spans = axis.BuildSpans();
                AnchorCollection<int> gaps = new AnchorCollection<int>(spans.DefaultLabel, spans.KeepEmpty);
                foreach (LabelSpan<int> span in spans)
                {
                    gaps.SetValue(span.Start, span.Length, span.Label, false);
                }
                return gaps;
            }
        }
    }
}
