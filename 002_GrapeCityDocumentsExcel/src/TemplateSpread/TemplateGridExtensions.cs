using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel.TemplateSpread
{
    /// <summary>
    /// The template grid's edits of the sheet's run and region maps: CopyRunsTo copies the values
    /// of a block of indexes of a run collection to another place of a collection; Transpose swaps
    /// a region map's rows and columns (the grid keeps row settings as a column of cells and reads
    /// them transposed); Repeat repeats a region map's cells count times, step rows (or columns)
    /// apart, as a repeated template region does.
    /// </summary>
    internal static class TemplateGridExtensions
    {
        extension<T>(AnchorCollection<T> runs)
        {
            /// <summary>
            /// Gives target's indexes from targetStart (targetCount of them, at most sourceCount)
            /// the values this collection holds from sourceStart on; the block's indexes without a
            /// run are cleared in target.
            /// </summary>
            public void CopyRunsTo(int sourceStart, int sourceCount, int targetStart, int targetCount, AnchorCollection<T> target)
            {
                int count = Math.Min(sourceCount, targetCount);
                if (count <= 0 || target == null)
                {
                    return;
                }
                target.ClearRange(targetStart, count);
                int sourceEnd = sourceStart + count;
                foreach (RangeEntry<T> entry in runs.ToList())
                {
                    int start = Math.Max(entry.Start, sourceStart);
                    int end = Math.Min(entry.End, sourceEnd);
                    if (start < end)
                    {
                        target.SetValue(targetStart + start - sourceStart, end - start, entry.Value, true);
                    }
                }
            }
        }

        extension<T>(RangeMap<T> map)
        {
            public void Transpose()
            {
                List<KeyValuePair<T, List<CellRange5>>> cells = new List<KeyValuePair<T, List<CellRange5>>>();
                foreach (KeyValuePair<T, CalcOperand> entry in map.GroupByValue().ToList())
                {
                    cells.Add(new KeyValuePair<T, List<CellRange5>>(entry.Key, entry.Value.ToRanges().ToList()));
                }
                foreach (KeyValuePair<T, List<CellRange5>> entry in cells)
                {
                    foreach (CellRange5 range in entry.Value)
                    {
                        map.ak(range);
                    }
                }
                foreach (KeyValuePair<T, List<CellRange5>> entry in cells)
                {
                    foreach (CellRange5 range in entry.Value)
                    {
                        map.Set(new CellRange5(range.Column, range.Row, range.ColumnCount, range.RowCount), entry.Key);
                    }
                }
            }

            /// <summary>The map's cells repeated count more times, each step rows further down (or, not byRows, step columns further right).</summary>
            public void Repeat(int step, int count, bool byRows)
            {
                List<KeyValuePair<T, CalcOperand>> entries = map.GroupByValue().ToList();
                for (int k = 1; k <= count; k++)
                {
                    int rowOffset = byRows ? step * k : 0;
                    int columnOffset = byRows ? 0 : step * k;
                    foreach (KeyValuePair<T, CalcOperand> entry in entries)
                    {
                        foreach (CellRange5 range in entry.Value.ToRanges())
                        {
                            map.Set(new CellRange5(range.Row + rowOffset, range.Column + columnOffset, range.RowCount, range.ColumnCount), entry.Key);
                        }
                    }
                }
            }
        }
    }
}
