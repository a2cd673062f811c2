/*
 * Answers row-based lookups over a sheet's indices. These are integer values stored as row spans,
 * each holding ranges along the other axis, plus an integer range list and a double-valued origin
 * list. The constructor prunes non-positive values from the span map, then Initialize derives the
 * EndIndex and StartIndex extents. FindRangeValue walks spans and ranges with cursors kept between
 * calls, so ascending lookups resume where the last one stopped while backward ones restart from
 * the start. GetSize and GetOutlineLevel read the two lists directly and give -1 for missing
 * values.
 */
#nullable enable

namespace GrapeCity.Documents.Excel
{
    internal class SpanIndexLookup
    {
        readonly RangeMap<int> m_rowInfoOutline;
        /// <summary>
        /// One remembered range position per span, indexed by the span's position, so returning to
        /// a span resumes inside it.
        /// </summary>
        readonly int[] m_rowInfoOutlinePositions;
        /// <summary>
        /// Position of the current span in the pruned map; GetCurrentEntry moves it and
        /// FindRangeValue uses it to pick the remembered range position.
        /// </summary>
        int m_posRowInfoOutline;
        RowSpan<int> m_currentEntryOutline;
        RangeEntry<int> m_currentOutlineData;
        readonly AnchorCollection<int> m_rowInfo;
        readonly AnchorCollection<double> m_rowInfoOrigin;

        public int EndIndex { get; set; }

        public int StartIndex { get; set; }

        public SpanIndexLookup(IWorksheetOperations sheet, AnchorCollection<double> rowInfoOrigin, bool onlyFirst)
        {
            RangeMap<int> outline = sheet.GetIndices();
            // With no indices the span cursor stays null, so every FindRangeValue call returns -1.
            if (outline != null)
            {
                // Simple edits the map returned by GetIndices in place and hands back the same
                // object.
                m_rowInfoOutline = Simple(outline);
                // Left null for an empty map.
                if (m_rowInfoOutline.Count > 0)
                    m_rowInfoOutlinePositions = new int[m_rowInfoOutline.Count];
                m_posRowInfoOutline = 0;
                m_currentEntryOutline = new RowSpan<int>(0, false);
                m_currentOutlineData = default;
            }
            m_rowInfo = sheet.GetIndexRangeList();
            m_rowInfoOrigin = rowInfoOrigin;

            Initialize(sheet, onlyFirst);
        }

        /// <summary>
        /// EndIndex, the row count, becomes the largest end over the last span (a band of rows),
        /// the range list (unless onlyFirst) and the origin list; StartIndex, the column count, the
        /// largest end of the spans' column items. Both start at 0 and only grow.
        /// </summary>
        void Initialize(IWorksheetOperations sheet, bool onlyFirst)
        {
            RangeMap<int> outline = sheet.GetIndices();
            if (outline != null && outline.Count > 0)
            {
                RowSpan<int> last = outline[outline.Count - 1];
                if (EndIndex < last.End)
                    EndIndex = last.End;
            }
            if (outline != null)
            {
                foreach (RowSpan<int> entry in outline)
                {
                    RangeEntry<int> data = entry[entry.Count - 1];
                    if (StartIndex < data.End)
                        StartIndex = data.End;
                }
            }
            if (m_rowInfo != null && m_rowInfo.Count > 0 && !onlyFirst)
            {
                RangeEntry<int> last = m_rowInfo[m_rowInfo.Count - 1];
                if (EndIndex < last.End)
                    EndIndex = last.End;
            }
            if (m_rowInfoOrigin?.Count > 0)
            {
                RangeEntry<double> last = m_rowInfoOrigin[m_rowInfoOrigin.Count - 1];
                if (EndIndex < last.End)
                    EndIndex = last.End;
            }
        }

        /// <summary>
        /// 指定位置の行の高さを返す。値が省略されたら -1
        /// </summary>
        public double GetSize(int index)
        {
            // The value is read first and then discarded when HasRow reports a negative result,
            // giving -1.
            double height = m_rowInfoOrigin.Get(index, out _);
            if (m_rowInfoOrigin.HasRow(index) < 0)
                return -1;
            return height;
        }
        /// <summary>
        /// 指定位置の値を返す。値がなければ -1
        /// </summary>
        public int GetOutlineLevel(int index)
        {
            if (m_rowInfo == null)
                return -1;
            // Without a range list every index gives -1; otherwise -1 is the fallback passed in
            // for an index the list does not cover.
            return m_rowInfo.Get(index, -1);
        }

        /// <summary>
        /// 値が 0 以下のデータと、空になった Entry を取り除く。
        /// </summary>
        RangeMap<int> Simple(RangeMap<int> entries)
        {
            // Walking both levels from the end lets RemoveAt run without skipping the element that
            // slides into the removed slot. Example: values 2, 0 and -1 in one span leave just 2,
            // and a span left with nothing is removed as well.
            for (int iEntry = entries.Count - 1; iEntry >= 0; iEntry--)
            {
                for (int iEntryData = entries[iEntry].Count - 1; iEntryData >= 0; iEntryData--)
                {
                    if (entries[iEntry][iEntryData].Value <= 0)
                        entries[iEntry].RemoveAt(iEntryData);
                }
                if (entries[iEntry].Count == 0)
                    entries.RemoveAt(iEntry);
            }
            return entries;
        }

        public int FindRangeValue(int index, int entryKey)
        {
            RowSpan<int> entry = GetCurrentEntry(entryKey);
            if (entry == null)
                return -1;

            // A target before the remembered range restarts this span's scan at 0.
            if (index < entry[m_rowInfoOutlinePositions[m_posRowInfoOutline]].Begin)
                m_rowInfoOutlinePositions[m_posRowInfoOutline] = 0;
            // Trace: with ranges [2,5) holding 3 and [7,9) holding 1, index 6 stops at the second
            // range with -1 and remembers position 1. Index 8 then starts there and returns 1.
            // Index 3 lies before 7, so the scan restarts and returns 3.
            for (int i = m_rowInfoOutlinePositions[m_posRowInfoOutline]; i < entry.Count; i++)
            {
                m_rowInfoOutlinePositions[m_posRowInfoOutline] = i;
                m_currentOutlineData = entry[i];
                if (index >= m_currentOutlineData.Begin && index < m_currentOutlineData.End)
                    return m_currentOutlineData.Value;
                if (index < m_currentOutlineData.Begin)
                    return -1;
            }

            return -1;
        }

        /// <summary>
        /// 現在の位置から row を含む Entry を探す。row が現在の Entry より前なら先頭から探す。
        /// </summary>
        RowSpan<int> GetCurrentEntry(int row)
        {
            if (m_currentEntryOutline == null)
                return m_currentEntryOutline;
            // Same span as the last call, so no search is needed.
            if (row >= m_currentEntryOutline.Begin && row < m_currentEntryOutline.End)
                return m_currentEntryOutline;
            // A row before the current span restarts from the first span; otherwise the search
            // continues forward from the current one.
            if (row < m_currentEntryOutline.Begin)
                m_posRowInfoOutline = 0;
            for (int i = m_posRowInfoOutline; i < m_rowInfoOutline.Count; i++)
            {
                m_posRowInfoOutline = i;
                m_currentEntryOutline = m_rowInfoOutline[i];
                if (row >= m_currentEntryOutline.Begin && row < m_currentEntryOutline.End)
                    return m_currentEntryOutline;
                // The early stop relies on spans being in ascending order; a row that falls in a
                // gap between spans gives null.
                if (row < m_currentEntryOutline.Begin)
                    return null;
            }
            return null;
        }
    }
}
