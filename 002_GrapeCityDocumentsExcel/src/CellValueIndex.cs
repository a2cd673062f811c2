/*
 * Answers which positions in a half-open range [field, excolumn) of a CellValueStore hold a given
 * text or number, and how many. Text matches use a per-range dictionary from case-insensitive
 * culture sort keys to position sets. Numeric matches join a direct scan of number, formula and
 * spilled cells with a per-range dictionary of text cells that parse to numbers. Both dictionaries
 * are built on first request by GetTextIndex or GetNumericIndex and cached under a RangeKey2 of
 * the range bounds. A null dictionary or result means the range holds a formula in iterative
 * state, or spilled values while the calc chain is being processed, and no answer is given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace GrapeCity.Documents.Excel
{
    internal class CellValueIndex
    {
        public CellValueStore Context;
        /// <summary>
        /// Text index per range maps the sort key of a cell's text to the set of positions holding
        /// it. A stored null marks a range that could not be indexed; it stays cached, so later
        /// lookups for that range return null at once.
        /// </summary>
        public Lazy<Dictionary<RangeKey2, Dictionary<SortKey, CellRefSet>>> SortKeyIndex = new Lazy<Dictionary<RangeKey2, Dictionary<SortKey, CellRefSet>>>();
        /// <summary>
        /// Numeric index per range maps the parsed value of text cells to their positions, with the
        /// same null marking as SortKeyIndex.
        /// </summary>
        public Lazy<Dictionary<RangeKey2, Dictionary<double, CellRefSet>>> NumericIndex = new Lazy<Dictionary<RangeKey2, Dictionary<double, CellRefSet>>>();

        public CellValueIndex(CellValueStore store)
        {
            Context = store;
        }

        /// <summary>
        /// Keys compare text under the workbook culture ignoring case, so "Apple" and "APPLE" share
        /// one entry.
        /// </summary>
        SortKey GetSortKey(string text)
        {
            return Context.Sheet.Workbook.Culture.CompareInfo.GetSortKey(
                text, CompareOptions.IgnoreCase);
        }

        /// <summary>
        /// Gives the Start of the first span in the matching set, -1 if no cell in [firstcol,
        /// lastcol) matches, or null if the range could not be indexed.
        /// </summary>
        public int? FindTextRowValue(string text, int firstcol, int lastcol)
        {
            var dic = GetTextIndex(firstcol, lastcol);
            if (dic == null)
                return null;

            var sortKey = GetSortKey(text);

            CellRefSet rs;
            if (dic.TryGetValue(sortKey, out rs))
                return rs[0].Start;

            return -1;
        }

        /// <summary>
        /// Returns the indexed cells matching text, narrowed to searchRange. The cached set is
        /// cloned first because Intersect changes the set it is called on, and the index entry must
        /// stay whole.
        /// </summary>
        public CellRefSet GetMatchingCellsByText(string text, CellRefSet searchRange,
            int firstcol, int lastcol)
        {
            var dic = GetTextIndex(firstcol, lastcol);
            if (dic == null)
                return null;

            var sortKey = GetSortKey(text);

            CellRefSet rs;
            if (dic.TryGetValue(sortKey, out rs))
            {
                var ret = rs.Clone();
                ret.Intersect(searchRange.Clone());
                return ret;
            }

            return new CellRefSet();
        }

        /// <summary>
        /// Each span of searchRange is passed as the bounds of a direct scan for stored numbers.
        /// Text cells in [firstcol, lastcol) that parse to number are then added after narrowing to
        /// searchRange. A null from any part makes the whole result null.
        /// </summary>
        public CellRefSet GetMatchingCellsByValues(double number, CellRefSet searchRange,
            int firstcol, int lastcol)
        {
            var rs = new CellRefSet();
            foreach (var rowspan in searchRange)
            {
                var tmp = CollectNumberCells(number, rowspan.Start, rowspan.End);
                if (tmp == null)
                    return null;

                rs.Add(tmp);
            }

            var nas = GetParsedTextCells(number, firstcol, lastcol);
            if (nas == null)
                return null;

            if (!nas.IsEmpty)
            {
                nas.Intersect(searchRange.Clone());
                rs.Add(nas);
            }

            return rs;
        }

        /// <summary>
        /// Scans the runs overlapping [field, excolumn) for cells equal to number under
        /// ValueComparer2.Compare: stored numbers, numeric formula results and numeric spilled
        /// values. Returns null, not a partial set, when a formula is in iterative state or the
        /// calc chain is being processed.
        /// </summary>
        CellRefSet CollectNumberCells(double number, int field, int excolumn)
        {
            var rs = new CellRefSet();
            var frs = Context.EffectiveRuns;
            // The segment found may begin after field; if it begins at or past excolumn, no run
            // overlaps the range.
            int field_s = frs.FindSegment(field);
            if (field_s < 0)
                return rs;
            if (frs[field_s].Col >= excolumn)
                return rs;

            for (int index = field_s; index < frs.Count; index++)
            {
                var range = frs[index];
                if (range.Col >= excolumn)
                    break;
                // Clips the run to the requested range. The value slot is RowOffset + row - Col,
                // so a run with Col 10, ColPast 15 and RowOffset 100 keeps row 12 in slot 102.
                int frow = Math.Max(range.Col, field);
                int erow = Math.Min(range.ColPast, excolumn);

                if (range.Item == ValueFlags.Number)
                {
                    for (int row = frow; row < erow; row++)
                    {
                        if (ValueComparer2.Compare(Context.NumberValues[range.RowOffset + row - range.Col], number) == 0)
                            rs.Set(row, 1, true);
                    }
                }
                else if (range.Item == ValueFlags.Formula)
                {
                    // The engine brings its pending calculation up to date once (as GetFormulaCell does with
                    // forceRecalc), so the cells below are read without recalculating each.
                    Context.Sheet.FormulaEngine.fi(true);
                    for (int row = frow; row < erow; row++)
                    {
                        var v = Context.GetFormulaCell(row,
                            range.RowOffset + row - range.Col, false, false, false);
                        // A cell still in iterative calculation has no settled value, so the whole
                        // scan gives up.
                        if (v.State == CalcState.Interative)
                            return null;
                        if (v.ValueKind == CellValueType2.Number
                            && ValueComparer2.Compare(v.GetNumber(), number) == 0)
                            rs.Set(row, 1, true);
                    }
                }
                else if (range.Item == ValueFlags.SpillValue)
                {
                    if (Context.Sheet.Workbook.DynamicArrayHandler.ProcessingCalcChain)
                        return null;
                    // Spilled values come back as (start position, values) pairs, and value i
                    // belongs to position Item1 + i.
                    var svals = Context.GetValueTuples(frow, erow - frow, true);
                    if (svals != null)
                    {
                        foreach (var svrow in svals)
                        {
                            for (int i = 0; i < svrow.Item2.Length; i++)
                            {
                                var item = svrow.Item2[i];
                                if (item.Kind == CellValueType2.Number
                                    && ValueComparer2.Compare(item.Number, number) == 0)
                                {
                                    rs.Set(svrow.Item1 + i, 1, true);
                                }
                            }
                        }
                    }
                }
            }

            return rs;
        }

        /// <summary>
        /// Looks up text cells that parse to number. The key is matched by exact double equality,
        /// unlike the ValueComparer2 test used for stored numbers. The set is cloned so callers can
        /// change it without touching the index.
        /// </summary>
        CellRefSet GetParsedTextCells(double number, int field, int excolumn)
        {
            var dic = GetNumericIndex(field, excolumn);
            if (dic == null)
                return null;

            CellRefSet rs;
            if (dic.TryGetValue(number, out rs))
                return rs.Clone();

            return new CellRefSet();
        }

        /// <summary>
        /// Call this only through GetNumericIndex, because Add throws if the key is already
        /// present. The empty dictionary is registered before the scan, so a range with no
        /// overlapping runs still caches an empty index.
        /// </summary>
        void BuildNumericIndex(int field, int excolumn)
        {
            var pair = new RangeKey2(field, excolumn);
            var dic = new Dictionary<double, CellRefSet>();
            NumericIndex.Value.Add(pair, dic);
            // Holds parse results per text id, so each distinct string is parsed once per build.
            var parsed = new Dictionary<int, double>();

            var frs = Context.EffectiveRuns;
            int field_s = frs.FindSegment(field);
            if (field_s < 0)
                return;
            if (frs[field_s].Col >= excolumn)
                return;

            for (int index = field_s; index < frs.Count; index++)
            {
                var range = frs[index];
                if (range.Col >= excolumn)
                    break;
                int frow = Math.Max(range.Col, field);
                int erow = Math.Min(range.ColPast, excolumn);

                if (range.Item == ValueFlags.Text)
                {
                    for (int row = frow; row < erow; row++)
                    {
                        int textId = Context.TextIds[range.RowOffset + row - range.Col];
                        AddParsedText(textId, row, parsed, dic);
                    }
                }
                else if (range.Item == ValueFlags.Formula)
                {
                    Context.Sheet.FormulaEngine.fi(true);
                    for (int row = frow; row < erow; row++)
                    {
                        var v = Context.GetFormulaCell(row,
                            range.RowOffset + row - range.Col, false, false, false);
                        if (v.State == CalcState.Interative)
                        {
                            // Replaces the partial dictionary with null, marking the range as not
                            // indexable for all later lookups.
                            NumericIndex.Value[pair] = null;
                            return;
                        }
                        if (v.ValueKind == CellValueType2.Text)
                            AddParsedText(v.GetText(), row, parsed, dic);
                    }
                }
                else if (range.Item == ValueFlags.SpillValue)
                {
                    if (Context.Sheet.Workbook.DynamicArrayHandler.ProcessingCalcChain)
                    {
                        NumericIndex.Value[pair] = null;
                        return;
                    }
                    var svals = Context.GetValueTuples(frow, erow - frow, true);
                    if (svals != null)
                    {
                        foreach (var svrow in svals)
                        {
                            for (int i = 0; i < svrow.Item2.Length; i++)
                            {
                                var item = svrow.Item2[i];
                                if (item.Kind == CellValueType2.Text)
                                    AddParsedText(item.TextIndex, svrow.Item1 + i, parsed, dic);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Failed parses are cached as NaN and skipped. For example, text "42" in rows 3 and 7
        /// gives dic[42] = {3, 7}, and the string is parsed only for the first of them.
        /// </summary>
        void AddParsedText(int textId, int row, Dictionary<int, double> parsed, Dictionary<double, CellRefSet> dic)
        {
            double d;
            if (!parsed.TryGetValue(textId, out d))
            {
                if (!ValueConverter.TryParseNumber(Context.Sheet.StringTable.GetString(textId), out d, Context.Sheet.Workbook.cu))
                    d = double.NaN;
                parsed.Add(textId, d);
            }
            if (!double.IsNaN(d))
            {
                CellRefSet rs;
                if (!dic.TryGetValue(d, out rs))
                {
                    rs = new CellRefSet();
                    dic.Add(d, rs);
                }

                rs.Set(row, 1, true);
            }
        }

        /// <summary>
        /// Builds the text index for [field, excolumn) unless an entry, even a null one, already
        /// exists. Text cells, text formula results and text spilled values are keyed by sort key,
        /// and each position is added as a single-cell span.
        /// </summary>
        public void BuildTextIndex(int field, int excolumn)
        {
            var pair = new RangeKey2(field, excolumn);
            if (SortKeyIndex.Value.ContainsKey(pair))
                return;

            // Registered before scanning, so an early return leaves an empty index rather than no
            // entry.
            var dic = SortKeyIndex.Value[pair] = new Dictionary<SortKey, CellRefSet>();

            var frs = Context.EffectiveRuns;
            int field_s = frs.FindSegment(field);
            if (field_s < 0)
                return;
            if (frs[field_s].Col >= excolumn)
                return;

            for (int index = field_s; index < frs.Count; index++)
            {
                var range = frs[index];
                if (range.Col >= excolumn)
                    break;
                int frow = Math.Max(range.Col, field);
                int erow = Math.Min(range.ColPast, excolumn);

                if (range.Item == ValueFlags.Text)
                {
                    for (int row = frow; row < erow; row++)
                    {
                        var text = Context.Sheet.StringTable.GetString(
                            Context.TextIds[range.RowOffset + row - range.Col]);
                        var sortKey = GetSortKey(text);
                        if (!dic.ContainsKey(sortKey))
                            dic.Add(sortKey, new CellRefSet());
                        dic[sortKey].Set(row, 1, true);
                    }
                }
                else if (range.Item == ValueFlags.Formula)
                {
                    Context.Sheet.FormulaEngine.fi(true);
                    for (int row = frow; row < erow; row++)
                    {
                        var v = Context.GetFormulaCell(row,
                            range.RowOffset + row - range.Col, false, false, false);
                        if (v.State == CalcState.Interative)
                        {
                            SortKeyIndex.Value[pair] = null;
                            return;
                        }
                        if (v.ValueKind == CellValueType2.Text)
                        {
                            var text = Context.Sheet.StringTable.GetString(v.GetText());
                            var sortKey = GetSortKey(text);
                            if (!dic.ContainsKey(sortKey))
                                dic.Add(sortKey, new CellRefSet());
                            dic[sortKey].Set(row, 1, true);
                        }
                    }
                }
                else if (range.Item == ValueFlags.SpillValue)
                {
                    if (Context.Sheet.Workbook.DynamicArrayHandler.ProcessingCalcChain)
                    {
                        SortKeyIndex.Value[pair] = null;
                        return;
                    }
                    var svals = Context.GetValueTuples(frow, erow - frow, true);
                    if (svals != null)
                    {
                        foreach (var svrow in svals)
                        {
                            for (int i = 0; i < svrow.Item2.Length; i++)
                            {
                                var item = svrow.Item2[i];
                                if (item.Kind == CellValueType2.Text)
                                {
                                    var text = item.GetText(Context.Sheet.ae);
                                    var sortKey = GetSortKey(text);
                                    if (!dic.ContainsKey(sortKey))
                                        dic.Add(sortKey, new CellRefSet());
                                    dic[sortKey].Set(svrow.Item1 + i, 1, true);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the index on first use and afterwards returns the cached dictionary, which is
        /// null for a range that failed to index.
        /// </summary>
        Dictionary<SortKey, CellRefSet> GetTextIndex(int field, int excolumn)
        {
            var id = new RangeKey2(field, excolumn);
            Dictionary<SortKey, CellRefSet> dic;
            if (!SortKeyIndex.Value.TryGetValue(id, out dic))
            {
                BuildTextIndex(field, excolumn);
                dic = SortKeyIndex.Value[id];
            }
            return dic;
        }

        Dictionary<double, CellRefSet> GetNumericIndex(int field, int excolumn)
        {
            var id = new RangeKey2(field, excolumn);
            Dictionary<double, CellRefSet> dic;
            if (!NumericIndex.Value.TryGetValue(id, out dic))
            {
                BuildNumericIndex(field, excolumn);
                dic = NumericIndex.Value[id];
            }
            return dic;
        }

        /// <summary>
        /// Empty text gives null without building the index. Otherwise returns a copy of the
        /// matching set, or an empty set when nothing matches.
        /// </summary>
        internal CellRefSet FindTextCells(int firstcol, int lastcol, string text)
        {
            if (text == "")
                return null;

            var dic = GetTextIndex(firstcol, lastcol);
            if (dic == null)
                return null;

            var sortKey = GetSortKey(text);

            CellRefSet rs;
            if (dic.TryGetValue(sortKey, out rs))
                return rs.Clone();

            return new CellRefSet();
        }

        /// <summary>
        /// Union of cells holding number and text cells parsing to it; null if either part could
        /// not be computed.
        /// </summary>
        internal CellRefSet FindNumericCells(int firstcol, int lastcol, double number)
        {
            var rs = CollectNumberCells(number, firstcol, lastcol);
            if (rs == null)
                return null;

            var nas = GetParsedTextCells(number, firstcol, lastcol);
            if (nas == null)
                return null;

            rs.Add(nas);

            return rs;
        }

        /// <summary>
        /// Counts by summing the span lengths of the matching set. Gives 0 when none match, and
        /// null for empty text or a range that could not be indexed.
        /// </summary>
        internal int? CountTextCells(int firstcol, int lastcol, string text)
        {
            if (text == "")
                return null;

            var dic = GetTextIndex(firstcol, lastcol);
            if (dic == null)
                return null;

            var sortKey = GetSortKey(text);

            int cnt = 0;

            CellRefSet rs;
            if (dic.TryGetValue(sortKey, out rs))
            {
                foreach (var r in rs)
                    cnt += r.Count;
            }

            return cnt;
        }

        /// <summary>
        /// Adds the count of text cells parsing to number, taken from the numeric index, to the
        /// count of cells holding it. nan holds the latter, and null from either side makes the
        /// result null.
        /// </summary>
        internal int? CountNumericCells(int firstcol, int lastcol, double number)
        {
            var dic = GetNumericIndex(firstcol, lastcol);
            if (dic == null)
                return null;

            int cnt = 0;

            CellRefSet rs;
            if (dic.TryGetValue(number, out rs))
            {
                foreach (var r in rs)
                    cnt += r.Count;
            }

            int? nan = CountNumberCells(number, firstcol, lastcol);
            if (nan == null)
                return null;

            return cnt + nan.Value;
        }

        /// <summary>
        /// Same scan as CollectNumberCells but only counts matches; a range with no overlapping run
        /// counts 0.
        /// </summary>
        int? CountNumberCells(double number, int field, int excolumn)
        {
            var frs = Context.EffectiveRuns;
            int field_s = frs.FindSegment(field);
            if (field_s < 0)
                return 0;
            if (frs[field_s].Col >= excolumn)
                return 0;

            int cnt = 0;
            for (int index = field_s; index < frs.Count; index++)
            {
                var range = frs[index];
                if (range.Col >= excolumn)
                    break;
                int frow = Math.Max(range.Col, field);
                int erow = Math.Min(range.ColPast, excolumn);

                if (range.Item == ValueFlags.Number)
                {
                    for (int row = frow; row < erow; row++)
                    {
                        if (ValueComparer2.Compare(Context.NumberValues[range.RowOffset + row - range.Col], number) == 0)
                            cnt++;
                    }
                }
                else if (range.Item == ValueFlags.Formula)
                {
                    Context.Sheet.FormulaEngine.fi(true);
                    for (int row = frow; row < erow; row++)
                    {
                        var v = Context.GetFormulaCell(row,
                            range.RowOffset + row - range.Col, false, false, false);
                        if (v.State == CalcState.Interative)
                            return null;
                        if (v.ValueKind == CellValueType2.Number
                            && ValueComparer2.Compare(v.GetNumber(), number) == 0)
                            cnt++;
                    }
                }
                else if (range.Item == ValueFlags.SpillValue)
                {
                    if (Context.Sheet.Workbook.DynamicArrayHandler.ProcessingCalcChain)
                        return null;
                    var svals = Context.GetValueTuples(frow, erow - frow, true);
                    if (svals != null)
                    {
                        foreach (var svrow in svals)
                        {
                            for (int i = 0; i < svrow.Item2.Length; i++)
                            {
                                var item = svrow.Item2[i];
                                if (item.Kind == CellValueType2.Number
                                    && ValueComparer2.Compare(item.Number, number) == 0)
                                {
                                    cnt++;
                                }
                            }
                        }
                    }
                }
            }

            return cnt;
        }
    }
}
