/*
 * Holds the values of one line of cells, addressed by row index, as a sorted list of
 * non-overlapping CellRun runs, each covering consecutive rows of one RunKind, with gaps read back
 * as null. SplitAt and AppendRuns are the two primitives: SplitAt cuts the list at a row and moves
 * everything from there into a new RowRunList, and AppendRuns stitches such a list back on.
 * ClearRange, ExtractRange, CopyRange, ShiftRows and DeleteRows are each a split, an edit of the
 * detached part and a re-append. Runs move between lists by reference, and AppendRuns or Merge may
 * adopt another list's run list outright; only Clone copies runs.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.TemplateSpread
{
    using CellRun = global::CellRun;

    /// <summary>
    /// 行数据集合。
    /// </summary>
    internal class RowRunList
    {
        /// <summary>
        /// When false, null values and Empty runs are left out as gaps; when true they are stored
        /// as Empty runs.
        /// </summary>
        private bool keepEmpty;

        /// <summary>
        /// 是否区分相同数据类型的 null 与非 null（有样式）
        /// </summary>
        public bool KeepEmpty
        {
            get
            {
                return keepEmpty;
            }
            set
            {
                keepEmpty = value;
            }
        }

        /// <summary>
        /// 是否为空
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return runs == null || runs.Count == 0;
            }
        }

        public List<CellRun> Runs { get { return runs; } }

        private List<CellRun> runs = new List<CellRun>();

        /// <summary>
        /// 范围的首行
        /// </summary>
        public int FirstRow
        {
            get
            {
                // Reads runs[0] as the lowest row, which holds while runs stay sorted; gives -1
                // for an empty list, where EndRow gives 0.
                if (runs == null || runs.Count == 0)
                    return -1;
                else
                    return runs[0].StartIndex;
            }
        }

        /// <summary>
        /// 范围外的首行
        /// </summary>
        public int EndRow
        {
            get
            {
                if (runs == null || runs.Count == 0)
                    return 0;
                else
                    return runs[runs.Count - 1].EndIndex;
            }
        }

        /// <summary>
        /// 所有公式所在位置与其引用标识的集合，无公式时返回 null。
        /// </summary>
        public AnchorCollection<int> GetFormulaDependencies()
        {
            // Each formula cell gets its own length-1 entry holding the ReferenceId of its
            // CellValue3; null is returned when nothing was recorded.
            AnchorCollection<int> r = new AnchorCollection<int>(0, false);
            foreach (var item in runs)
            {
                if (item.Kind == RunKind.Formula)
                {
                    for (int i = 0; i < item.Length; i++)
                    {
                        int c = item.StartIndex + i;
                        r.SetValue(c, 1, ((CellValue3)item.GetValueAt(c)).ReferenceId, true);
                    }
                }
            }
            if (r.RunCount > 0)
                return r;
            else
                return null;
        }

        public object GetValue(int row)
        {
            // Returns null for rows in a gap or past the last run, as well as for stored nulls.
            var r = FindRun(row);
            if (r == null) return null;
            return r.GetValueAt(row);
        }

        public void ClearRange(int row, int count)
        {
            // Detaches everything from row on, detaches again at row + count and re-appends only
            // that second part, so rows row to row + count - 1 are lost. Example: one run over
            // rows 0 to 9 and ClearRange(3, 2) keep rows 0 to 2 and 5 to 9.
            var r = SplitAt(row);
            if (r == null) return;
            r = r.SplitAt(row + count);
            if (r == null) return;
            AppendRuns(r);
        }

        public void SetValue(int row, object value)
        {
            // Rows must be written in increasing order: a row below the last run's end throws
            // InvalidOperationException. A value for exactly the next row of the same kind extends
            // the last run, so 1.0 at row 0 then 2.0 at row 1 give one Number run; any other value
            // starts a new run at row, leaving a gap if row skips ahead.
            var t = GetKind(value);
            if (runs == null)
                runs = new List<CellRun>();
            if (runs.Count > 0)
            {
                var last = runs[runs.Count - 1];
                if (row < last.EndIndex)
                    throw new InvalidOperationException();
                if (last.EndIndex == row)
                {
                    if (last.Kind == t)
                    {
                        last.Append(value);
                        return;
                    }
                }
            }
            // Without KeepEmpty, a null that did not extend an Empty run leaves a gap rather than
            // a run.
            if (value == null && !this.KeepEmpty)
                return;
            var r = CreateRun(t);
            r.StartIndex = row;
            r.Append(value);
            runs.Add(r);
        }

        public void AppendRun(CellRun run)
        {
            // A run starting exactly at the last run's end with the same kind is joined to it
            // through TryAppend; otherwise it is added as it is, so callers must append in row
            // order.
            if (run.Kind == RunKind.Empty && !this.KeepEmpty)
                return;

            if (runs.Count > 0)
            {
                var last = runs[runs.Count - 1];
                if (last.EndIndex == run.StartIndex)
                {
                    if (last.Kind == run.Kind)
                    {
                        last.TryAppend(run);
                        return;
                    }
                }
            }
            runs.Add(run);
        }

        /// <summary>
        /// Merges other's runs in row order; where runs of the two lists overlap, other's run
        /// replaces that part. Example: a Number run over rows 0 to 9 merged with a Text run over
        /// rows 3 to 4 gives Number 0 to 2, Text 3 to 4 and Number 5 to 9. An empty list adopts
        /// other's run list itself.
        /// </summary>
        public void Merge(RowRunList other)
        {
            if (other == null || other.IsEmpty)
                return;
            if (this.IsEmpty)
            {
                runs = other.runs;
                return;
            }

            int a_index = 0;
            int b_index = 0;
            RowRunList r = new RowRunList();
            while (a_index < runs.Count && b_index < other.runs.Count)
            {
                var a_item = runs[a_index];
                var b_item = other.runs[b_index];
                if (a_item.EndIndex <= b_item.StartIndex)
                {
                    r.AppendRun(a_item);
                    a_index++;
                }
                else if (b_item.EndIndex <= a_item.StartIndex)
                {
                    r.AppendRun(b_item);
                    b_index++;
                }
                else
                {
                    // As in SplitAt below, a run cut at an index keeps the part before it and
                    // returns the part from it on, so the head goes to the result and the tail is
                    // compared again.
                    if (a_item.StartIndex < b_item.StartIndex)
                    {
                        runs[a_index] = a_item.SplitAt(b_item.StartIndex);
                        r.AppendRun(a_item);
                    }
                    else if (a_item.EndIndex > b_item.EndIndex)
                    {
                        // The head already covered by b is discarded; the remaining tail now
                        // starts at b's end and is appended after b.
                        runs[a_index] = a_item.SplitAt(b_item.EndIndex);
                    }
                    else
                        a_index++;
                }
            }
            // Whichever list still has runs contributes them unchanged.
            for (int i = a_index; i < runs.Count; i++)
                r.AppendRun(runs[i]);
            for (int i = b_index; i < other.runs.Count; i++)
                r.AppendRun(other.runs[i]);
            runs = r.runs;
        }

        RunKind GetKind(object value)
        {
            if (value == null)
                return RunKind.Empty;
            if (value is double)
                return RunKind.Number;
            if (value is int) //str id
                return RunKind.Text;
            if (value is bool)
                return RunKind.Boolean;
            if (value is CalcError)
                return RunKind.Error;
            if (value is CellValue3)
                return RunKind.Formula;
            // Anything unlisted, such as a string, is stored as Object.
            return RunKind.Object;
        }

        CellRun CreateRun(RunKind kind)
        {
            switch (kind)
            {
                case RunKind.Empty: return new EmptyRun();
                case RunKind.Number: return new ValueRun<double>() { Kind = kind };
                case RunKind.Text: return new ValueRun<int>() { Kind = kind };
                case RunKind.Boolean: return new ValueRun<bool>() { Kind = kind };
                case RunKind.Error: return new ValueRun<CalcError>() { Kind = kind };
                case RunKind.Formula: return new ValueRun<CellValue3>() { Kind = kind };
                case RunKind.Object: return new ValueRun<object>() { Kind = kind };
                default:
                    // Only the seven listed kinds have run types; any other RunKind value throws
                    // NotSupportedException.
                    throw new NotSupportedException();
            }
        }

        public RowRunList Clone()
        {
            RowRunList r = new RowRunList();
            // Each run is cloned, so the copy can be shifted without touching this list.
            foreach (var item in runs)
                r.runs.Add(item.Clone());
            return r;
        }

        public RowRunList ExtractRange(int row, int count)
        {
            // Cuts at row and at row + count, clones the middle part, then re-appends both parts
            // so this list keeps its data; returns null when no run ends after row.
            var r1 = SplitAt(row);
            if (r1 == null) return null;
            RowRunList r2 = r1.SplitAt(row + count);
            RowRunList r3 = r1.Clone();
            AppendRuns(r1);
            AppendRuns(r2);
            return r3;
        }

        /// <summary>
        /// 将本区域中给定各区段的数据复制到 dest 的相同位置，不区分数据类型（如 null 和有样式的空数据算相同）。
        /// </summary>
        public void PasteSpans(CellRefSet spans, RowRunList dest)
        {
            // Each span's iux and c are passed as both the source and destination arguments, so
            // data is copied to the same rows in dest.
            foreach (IndexSpan item in (IEnumerable<IndexSpan>)spans)
                CopyRange(item.iux, item.c, dest, item.iux, item.c);
        }

        /// <summary>
        /// 将本区域从 srcR 起的 srcRC 行数据重复复制到 dest 的目标区域，不区分数据类型（如 null 和有样式的空数据算相同）。
        /// </summary>
        public void CopyRange(int srcR, int srcRC, RowRunList dest, int destR, int destRC)
        {
            // For distinct lists the source window is cut out, tiled into dest and re-appended
            // afterwards. When this list is dest, ExtractRange takes a copy of the window first,
            // since cutting the destination window would otherwise remove the source data.
            if ((object)this != (object)dest)
            {
                var srcSegments = SplitAt(srcR);
                if (srcSegments == null)
                {
                    // With no run ending after srcR, the destination window is just cleared.
                    dest.ClearRange(destR, destRC);
                    return;
                }
                var srcMore = srcSegments.SplitAt(srcR + srcRC);
                // dest is cut after the window first and then at destR; runs inside the window are
                // discarded, so rows the tiling does not reach stay empty.
                var destMore = dest.SplitAt(destR + destRC);
                var destFirst = dest.SplitAt(destR);
                // Integer division drops a partial copy. Example: srcR 2, srcRC 3, destR 10,
                // destRC 7 give 2 copies shifted by 8 and 11, filling rows 10 to 15 while row 16
                // is left empty.
                int rowCount = destRC / srcRC;
                for (int i = 0; i < rowCount; i++)
                {
                    var x = srcSegments.Clone();
                    x.ShiftAndTruncate((destR - srcR) + srcRC * i);
                    dest.AppendRuns(x);
                }
                dest.AppendRuns(destMore);
                // Re-attaching the window and the rest restores the source list.
                AppendRuns(srcSegments);
                AppendRuns(srcMore);
            }
            else
            {
                var srcSegments = ExtractRange(srcR, srcRC);
                if (srcSegments == null)
                {
                    dest.ClearRange(destR, destRC);
                    return;
                }
                var destMore = dest.SplitAt(destR + destRC);
                var destFirst = dest.SplitAt(destR);
                int rowCount = destRC / srcRC;
                for (int i = 0; i < rowCount; i++)
                {
                    var x = srcSegments.Clone();
                    x.ShiftAndTruncate((destR - srcR) + srcRC * i);
                    dest.AppendRuns(x);
                }
                dest.AppendRuns(destMore);
            }
        }

        CellRun FindRun(int row)
        {
            int index = FindRunIndex(row);
            if (index < 0)
                return null;
            var r = runs[index];
            // row lies in the gap before the run that was found.
            if (row < r.StartIndex)
                return null;
            return r;
        }

        /// <summary>
        /// 获取指定行所在片段索引。如果未找到则返回 -1。
        /// </summary>
        /// <param name="row">给定行号。</param>
        /// <returns>索引。</returns>
        int FindRunIndex(int row)
        {
            // Linear scan for the first run ending after row, which with sorted runs is the run
            // holding row or the next one after a gap; -1 when row is at or past the last run's
            // end.
            if (runs == null)
                return -1;
            for (int i = 0; i < runs.Count; i++)
            {
                var s = runs[i];
                if (row < s.StartIndex + s.Length)
                    return i;
            }
            return -1;
        }

        public void ShiftRows(int row, int count)
        {
            int index = FindRunIndex(row);
            if (index < 0)
                return;
            // When row is not inside a run, that run and all later ones shift by count without
            // trimming at the bound; otherwise the list is cut at row and only the part from row
            // on is shifted and trimmed. Example: one run over rows 0 to 9 and ShiftRows(4, 3)
            // leave rows 0 to 3 and move rows 4 to 9 to 7 to 12.
            if (row <= runs[index].StartIndex)
            {
                for (int i = index; i < runs.Count; i++)
                    runs[i].Shift(count);
            }
            else
            {
                var s = this.SplitAt(row);
                s.ShiftAndTruncate(count);
                AppendRuns(s);
            }
        }

        public void DeleteRows(int row, int count)
        {
            // Drops rows row to row + count - 1 and moves the remainder up by count; if nothing
            // lies past the deleted block, everything from row on is removed. Example: rows 0 to 9
            // with DeleteRows(2, 3) leave rows 0 to 1 and move rows 5 to 9 to 2 to 6.
            var s = this.SplitAt(row);
            if (s != null)
            {
                var s2 = s.SplitAt(row + count);
                if (s2 != null)
                {
                    s2.ShiftAndTruncate(-count);
                    AppendRuns(s2);
                }
            }
        }

        /// <summary>
        /// Shifts runs by offset and trims at row 1048576: the first run starting at or past it and
        /// all later runs are removed, and a run crossing it is cut there with the cut-off part
        /// discarded. Runs after the break are removed without being shifted.
        /// </summary>
        public void ShiftAndTruncate(int offset)
        {
            if (runs == null)
                return;
            int removeStartIndex = -1;
            for (int i = 0; i < runs.Count; i++)
            {
                var item = runs[i];
                item.Shift(offset);
                if (item.StartIndex >= 1048576)
                {
                    removeStartIndex = i;
                    break;
                }
                else if (item.EndIndex > 1048576)
                {
                    item.SplitAt(1048576);
                    removeStartIndex = i + 1;
                    break;
                }
            }
            if (removeStartIndex >= 0)
            {
                for (int i = runs.Count - 1; i >= removeStartIndex; i--)
                    runs.RemoveAt(i);
            }
        }

        /// <summary>
        /// Moves every run from row on into a new list and returns it, cutting the run that
        /// contains row; returns null when no run ends after row. Example: runs over rows 0 to 4
        /// and 8 to 11: SplitAt(3) keeps 0 to 2 here and returns 3 to 4 and 8 to 11, while
        /// SplitAt(6) keeps 0 to 4 and returns 8 to 11 whole.
        /// </summary>
        public RowRunList SplitAt(int row)
        {
            int index = FindRunIndex(row);
            if (index < 0)
                return null;
            RowRunList r = new RowRunList();
            if (row <= runs[index].StartIndex)
            {
                for (int i = index; i < runs.Count; i++)
                    r.runs.Add(runs[i]);
                runs.RemoveRange(index, runs.Count - index);
            }
            else
            {
                r.runs.Add(runs[index].SplitAt(row));
                for (int i = index + 1; i < runs.Count; i++)
                    r.runs.Add(runs[i]);
                runs.RemoveRange(index + 1, runs.Count - index - 1);
            }
            return r;
        }

        /// <summary>
        /// other must start at or after this list's end. An empty list adopts other's run list;
        /// otherwise other's first run is offered to this list's last run through TryAppend and, if
        /// absorbed, removed from other, so the call changes other.
        /// </summary>
        public void AppendRuns(RowRunList other)
        {
            if (other == null || other.IsEmpty)
                return;
            if (this.IsEmpty)
            {
                runs = other.runs;
                return;
            }
            if (runs[runs.Count - 1].TryAppend(other.runs[0]))
                other.runs.RemoveAt(0);
            runs.AddRange(other.runs);
        }
    }
}
