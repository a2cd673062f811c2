/*
 * Moves checkbox cell styles out of a workbook's cell formats into control styles and back.
 * CreateStyleMap runs ExtractSheet on each worksheet. Row, column and cell format entries that
 * IsCheckBoxStyle accepts become Checkbox control styles in the sheet's control map, their styles
 * are cloned into one StyleMap shared by all sheets, and those entries are then filtered out of
 * the formats. ApplyStyleMap runs RestoreSheet, which finds Checkbox control styles, writes a
 * style from the map back into the matching format collection and re-points the range to a
 * None-type control style.
 */
using GrapeCity.Documents.Excel.AutoIo;
using System;
using System.Collections.Generic;
using AutoIoCellStyle = GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle;

namespace GrapeCity.Documents.Excel
{
    internal static class CheckBoxStyles
    {
        /// <summary>
        /// Holds the checkbox styles taken from every sheet, keyed by the control style index that
        /// GetControlStyleIndex returned for them. One dictionary serves all sheets of a workbook.
        /// </summary>
        internal sealed class StyleMap
        {
            internal Dictionary<int, AutoIoCellStyle> Styles => styles;

            private readonly Dictionary<int, AutoIoCellStyle> styles = new Dictionary<int, AutoIoCellStyle>();
        }

        private const string CheckBoxTypeId = "5";

        private const string CheckBoxTypeName = "CheckBox";

        /// <summary>
        /// Returns null for a null workbook and also when no sheet reported a checkbox style, so a
        /// non-null map means at least one sheet's extraction found a match. Worksheets whose
        /// Tables is not a CellStyleTable add nothing.
        /// </summary>
        internal static StyleMap CreateStyleMap(Workbook2 workbook)
        {
            if (workbook == null)
            {
                return null;
            }

            StyleMap map = new StyleMap();
            bool found = false;
            foreach (Worksheet item in workbook.k())
            {
                // The compound OR keeps every sheet processed even after a match, since each
                // ExtractSheet call also rewrites its own sheet.
                found |= ExtractSheet(item, map.Styles);
            }

            if (!found)
            {
                return null;
            }

            return map;
        }

        /// <summary>
        /// Does nothing when either argument is null, which is what CreateStyleMap returns for a
        /// workbook without checkbox styles.
        /// </summary>
        internal static void ApplyStyleMap(Workbook2 workbook, StyleMap map)
        {
            if (workbook != null && map != null)
            {
                foreach (Worksheet item in workbook.k())
                {
                    RestoreSheet(item, map.Styles);
                }
            }
        }

        private static bool ExtractSheet(Worksheet sheet, Dictionary<int, AutoIoCellStyle> styles)
        {
            bool found = false;
            // A sheet whose Tables is not a CellStyleTable yields null here and is skipped.
            CellStyleTable table = sheet?.Tables as CellStyleTable;
            if (sheet == null || table == null)
            {
                return false;
            }

            // A sheet without a control map starts from a new RangeMap<int>(0, false). The map is
            // only written back through table.z when a pass below reports a match.
            RangeMap<int> controls = table.ahn() ?? new RangeMap<int>(0, false);
            controls = controls.au();
            // There is one index cache per sheet. Every pass in this sheet asks for Checkbox
            // control styles, so GetControlStyleIndex can key the cache by base index alone. For
            // example, the index created for base 7 by the row pass is reused when the cell pass
            // meets base 7 again.
            Dictionary<int, int> indexMap = new Dictionary<int, int>();
            // The non-short-circuit | runs all three passes even when an earlier one matched. With
            // || the column and cell checkbox styles would stay unconverted whenever rows matched.
            if (!(found | ExtractRowStyles(sheet, table, controls, indexMap, styles) | ExtractColumnStyles(sheet, table, controls, indexMap, styles) | ExtractCellStyles(sheet, table, controls, indexMap, styles)))
            {
                return false;
            }

            // The formats are only rewritten after the control map has been written. FilterStyles
            // keeps only what IsOtherStyle accepts, which is a non-null style that is not a
            // checkbox style, and applies this to the row (f), column (g) and cell (e)
            // collections.
            table.z(controls);
            FilterStyles(sheet.CellFormats.f, IsOtherStyle);
            FilterStyles(sheet.CellFormats.g, IsOtherStyle);
            FilterStyles(sheet.CellFormats.e, IsOtherStyle);
            return true;
        }

        /// <summary>
        /// This is the inverse of ExtractSheet. Nothing happens when the sheet has no
        /// CellStyleTable, or when its control map is null or reports l. For each row, column and
        /// cell entry whose control style IsCheckBoxControl accepts, the style remembered under
        /// that index (or a default checkbox style) is added to the matching format collection. The
        /// range is then re-pointed to a None-type control style whose base is the checkbox index.
        /// </summary>
        private static void RestoreSheet(Worksheet sheet, Dictionary<int, AutoIoCellStyle> styles)
        {
            CellStyleTable table = sheet?.Tables as CellStyleTable;
            if (sheet != null && table != null)
            {
                RangeMap<int> controls = table.ahn();
                if (controls != null && !controls.l)
                {
                    controls = controls.au();
                    Dictionary<int, int> indexMap = new Dictionary<int, int>();
                    bool changed = false;
                    AnchorCollection<int> rowEntries = table.ane();
                    if (rowEntries != null)
                    {
                        foreach (PositionEntry<int> item in rowEntries)
                        {
                            if (IsCheckBoxControl(table, item.jbt))
                            {
                                // The format entry is added with CellRange(item.jbr, 0, item.d,
                                // 1). The control map is re-pointed with int.MaxValue in the last
                                // position, the same span ExtractRowStyles wrote.
                                sheet.CellFormats.f.Add(new CellRange(item.jbr, 0, item.d, 1), GetStyle(item.jbt, styles));
                                // indexMap caches by base index, and every request in this method
                                // is for CellControlType.None. So two checkbox entries sharing
                                // index 12 both map to the same None-type style.
                                controls.ac(new CellRange(item.jbr, 0, item.d, int.MaxValue), GetControlStyleIndex(table, indexMap, item.jbt, CellControlType.None));
                                changed = true;
                            }
                        }
                    }

                    AnchorCollection<int> columnEntries = table.and();
                    if (columnEntries != null)
                    {
                        foreach (PositionEntry<int> item2 in columnEntries)
                        {
                            if (IsCheckBoxControl(table, item2.jbt))
                            {
                                sheet.CellFormats.g.Add(new CellRange(0, item2.jbr, 1, item2.d), GetStyle(item2.jbt, styles));
                                controls.ac(new CellRange(0, item2.jbr, int.MaxValue, item2.d), GetControlStyleIndex(table, indexMap, item2.jbt, CellControlType.None));
                                changed = true;
                            }
                        }
                    }

                    RangeMap<int> cellRanges = table.anc();
                    if (cellRanges != null && !cellRanges.l)
                    {
                        foreach (ValuedRange<int> item3 in cellRanges)
                        {
                            foreach (PositionEntry<int> item4 in item3.Content)
                            {
                                if (IsCheckBoxControl(table, item4.jbt))
                                {
                                    // Format and control map get the same range, with item3
                                    // supplying Start and Length and item4 supplying jbr and d.
                                    // This mirrors the way CollectMatching and
                                    // ApplyCheckBoxToRange build cell ranges.
                                    CellRange range = new CellRange(item4.jbr, item3.Start, item4.d, item3.Length);
                                    sheet.CellFormats.e.Add(range, GetStyle(item4.jbt, styles));
                                    controls.ac(range, GetControlStyleIndex(table, indexMap, item4.jbt, CellControlType.None));
                                    changed = true;
                                }
                            }
                        }
                    }

                    // table.z is skipped when no checkbox control was found, leaving the sheet's
                    // control map untouched.
                    if (changed)
                    {
                        table.z(controls);
                    }
                }
            }
        }

        /// <summary>
        /// Only the entries of the first element of the row format map (rowFormats[0]) are
        /// examined. Each matching row entry gets a Checkbox control style derived from
        /// table.ank(item.jbr), and its style is remembered under that index. The control map is
        /// set over the entry with int.MaxValue in the last position.
        /// </summary>
        private static bool ExtractRowStyles(Worksheet sheet, CellStyleTable table, RangeMap<int> controls, Dictionary<int, int> indexMap, Dictionary<int, AutoIoCellStyle> styles)
        {
            RangeMap<int> rowFormats = sheet.CellFormats.f.c;
            if (rowFormats == null || rowFormats.l)
            {
                return false;
            }

            bool found = false;
            // Row styles are resolved through sheet.Book.ad, while the cell pass looks styles up
            // through sheet.CellFormats.e.
            foreach (PositionEntry<int> item in FilterEntries(sheet.Book.ad, rowFormats[0].Content, IsCheckBoxStyle))
            {
                AutoIoCellStyle style = sheet.Book.ad.a(item.jbt);
                int num = GetControlStyleIndex(table, indexMap, table.ank(item.jbr), CellControlType.Checkbox);
                RememberStyle(styles, num, style);
                controls.ac(new CellRange(item.jbr, 0, item.d, int.MaxValue), num);
                found = true;
            }

            return found;
        }

        /// <summary>
        /// This is the column counterpart of ExtractRowStyles. FilterFirstRow picks the checkbox
        /// entries and the base index comes from table.anl. int.MaxValue goes in the third position
        /// of the control range instead of the last.
        /// </summary>
        private static bool ExtractColumnStyles(Worksheet sheet, CellStyleTable table, RangeMap<int> controls, Dictionary<int, int> indexMap, Dictionary<int, AutoIoCellStyle> styles)
        {
            AnchorCollection<int> entries = FilterFirstRow(sheet.Book.ad, sheet.CellFormats.g.c, IsCheckBoxStyle);
            // FilterFirstRow never returns null, so the h == 0 check is what ends the pass when
            // nothing matched.
            if (entries == null || entries.h == 0)
            {
                return false;
            }

            bool found = false;
            foreach (PositionEntry<int> item in entries)
            {
                AutoIoCellStyle style = sheet.Book.ad.a(item.jbt);
                int num = GetControlStyleIndex(table, indexMap, table.anl(item.jbr), CellControlType.Checkbox);
                RememberStyle(styles, num, style);
                controls.ac(new CellRange(0, item.jbr, int.MaxValue, item.d), num);
                found = true;
            }

            return found;
        }

        /// <summary>
        /// Returns true as soon as CollectMatching found any checkbox cell range. Each entry's
        /// style is read from the cell formats and passed with its range to ApplyCheckBoxToRange.
        /// </summary>
        private static bool ExtractCellStyles(Worksheet sheet, CellStyleTable table, RangeMap<int> controls, Dictionary<int, int> indexMap, Dictionary<int, AutoIoCellStyle> styles)
        {
            RangeMap<int> matches = CollectMatching(sheet.CellFormats.e, IsCheckBoxStyle);
            if (matches.l)
            {
                return false;
            }

            foreach (ValuedRange<int> item in matches)
            {
                foreach (PositionEntry<int> item2 in item.Content)
                {
                    AutoIoCellStyle style = sheet.CellFormats.e.a(item2.jbt);
                    ApplyCheckBoxToRange(controls, new CellRange(item2.jbr, item.Start, item2.d, item.Length), table, indexMap, styles, style);
                }
            }

            return true;
        }

        /// <summary>
        /// Calls controls.au() and then ah(range) on the result. When that result reports l, the
        /// whole range gets a Checkbox style built from base index 0. Otherwise each sub-range gets
        /// a Checkbox style derived from the index it already carries, so a sub-range with base 3
        /// ends up with the checkbox variant of 3.
        /// </summary>
        private static void ApplyCheckBoxToRange(RangeMap<int> controls, CellRange range, CellStyleTable table, Dictionary<int, int> indexMap, Dictionary<int, AutoIoCellStyle> styles, AutoIoCellStyle style)
        {
            RangeMap<int> existing = controls.au();
            existing.ah(range);
            if (existing.l)
            {
                int num = GetControlStyleIndex(table, indexMap, 0, CellControlType.Checkbox);
                RememberStyle(styles, num, style);
                controls.ac(range, num);
                return;
            }

            foreach (ValuedRange<int> item in existing)
            {
                foreach (PositionEntry<int> item2 in item.Content)
                {
                    int num2 = GetControlStyleIndex(table, indexMap, item2.jbt, CellControlType.Checkbox);
                    RememberStyle(styles, num2, style);
                    controls.ac(new CellRange(item2.jbr, item.Start, item2.d, item.Length), num2);
                }
            }
        }

        /// <summary>
        /// The matching entries are gathered before formats.c.u() runs, so the predicate is
        /// evaluated against the collection as it was. z(kept) is only called when kept.l is false.
        /// </summary>
        private static void FilterStyles(CommentIndex<AutoIoCellStyle> formats, Func<AutoIoCellStyle, bool> predicate)
        {
            RangeMap<int> kept = CollectMatching(formats, predicate);
            formats.c.u();
            if (!kept.l)
            {
                formats.c.z(kept);
            }
        }

        /// <summary>
        /// Never returns null: null formats, a map reporting l, or a null predicate all give the
        /// fresh RangeMap&lt;int&gt;(-1, true). Matching entries keep their original style index,
        /// so callers can look the style up again with formats.a.
        /// </summary>
        private static RangeMap<int> CollectMatching(CommentIndex<AutoIoCellStyle> formats, Func<AutoIoCellStyle, bool> predicate)
        {
            RangeMap<int> result = new RangeMap<int>(-1, true);
            if (formats?.c != null && !formats.c.l && predicate != null)
            {
                foreach (ValuedRange<int> item in formats.c)
                {
                    foreach (PositionEntry<int> item2 in item.Content)
                    {
                        AutoIoCellStyle arg = formats.a(item2.jbt);
                        if (predicate(arg))
                        {
                            result.ac(new CellRange(item2.jbr, item.Start, item2.d, item.Length), item2.jbt);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Has the same contract as CollectMatching, but for anchor collections: it never returns
        /// null, and each kept entry is added with its own jbr, d and jbt.
        /// </summary>
        private static AnchorCollection<int> FilterEntries(StyleLookup2<AutoIoCellStyle> lookup, AnchorCollection<int> entries, Func<AutoIoCellStyle, bool> predicate)
        {
            AnchorCollection<int> result = new AnchorCollection<int>(-1, true);
            if (lookup != null && entries != null && predicate != null)
            {
                foreach (PositionEntry<int> item in entries)
                {
                    AutoIoCellStyle arg = lookup.a(item.jbt);
                    if (predicate(arg))
                    {
                        result.k(item.jbr, item.d, item.jbt, true);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Works on formats.au() after a() has run on it, and filters only the entries of its first
        /// element. The result is empty rather than null whenever there is nothing to filter.
        /// </summary>
        private static AnchorCollection<int> FilterFirstRow(StyleLookup2<AutoIoCellStyle> lookup, RangeMap<int> formats, Func<AutoIoCellStyle, bool> predicate)
        {
            AnchorCollection<int> result = new AnchorCollection<int>(-1, true);
            if (lookup == null || formats == null || formats.l || predicate == null)
            {
                return result;
            }

            RangeMap<int> copy = formats.au();
            copy.a();
            if (copy.l)
            {
                return result;
            }

            return FilterEntries(lookup, copy[0].Content, predicate);
        }

        /// <summary>
        /// Memoizes per base index. The first request creates a CellStyle with the given control
        /// type and the CellControl flag and registers it via table.ug.v with baseIndex. Later
        /// requests return the cached index and ignore controlType; for example, asking for base 5
        /// twice gives one new style and the same index both times.
        /// </summary>
        private static int GetControlStyleIndex(CellStyleTable table, Dictionary<int, int> indexMap, int baseIndex, CellControlType controlType)
        {
            if (indexMap.TryGetValue(baseIndex, out var value))
            {
                return value;
            }

            CellStyle style = new CellStyle
            {
                l = controlType,
                nqt = CellControlFlags.CellControl
            };
            value = table.ug.v(baseIndex, style, true, false);
            indexMap[baseIndex] = value;
            return value;
        }

        /// <summary>
        /// Requires ag to equal "modern" and bh to equal "5" or "CheckBox", all compared
        /// case-insensitively. A style with ag "Modern" and bh "checkbox" passes, and a null style
        /// fails.
        /// </summary>
        private static bool IsCheckBoxStyle(AutoIoCellStyle style)
        {
            if (style != null && string.Equals(style.ag, "modern", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.Equals(style.bh, "5", StringComparison.OrdinalIgnoreCase))
                {
                    return string.Equals(style.bh, "CheckBox", StringComparison.OrdinalIgnoreCase);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Null maps to false, so a null style counts as neither a checkbox style nor an other
        /// style, and FilterStyles does not keep it.
        /// </summary>
        private static bool IsOtherStyle(AutoIoCellStyle style)
        {
            if (style != null)
            {
                return !IsCheckBoxStyle(style);
            }

            return false;
        }

        /// <summary>
        /// Both the CellControl flag and the Checkbox control type must be present, so a None-type
        /// control written by RestoreSheet fails this test.
        /// </summary>
        private static bool IsCheckBoxControl(CellStyleTable table, int index)
        {
            CellStyle style = table.agb(index);
            if (style != null && (style.nqt & CellControlFlags.CellControl) == CellControlFlags.CellControl && style.l == CellControlType.Checkbox)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The first style stored under an index wins. Because one dictionary serves all sheets, a
        /// later sheet producing the same index does not replace it. A clone is stored rather than
        /// the passed style object.
        /// </summary>
        private static void RememberStyle(Dictionary<int, AutoIoCellStyle> styles, int index, AutoIoCellStyle style)
        {
            if (styles != null && style != null && !styles.ContainsKey(index))
            {
                styles[index] = CloneStyle(style);
            }
        }

        /// <summary>
        /// Returns a fresh clone on every call, so each restored range gets its own style object.
        /// An index with no remembered style falls back to the style of a new CheckBoxCellType.
        /// </summary>
        private static AutoIoCellStyle GetStyle(int index, Dictionary<int, AutoIoCellStyle> styles)
        {
            if (styles != null && styles.TryGetValue(index, out var value) && value != null)
            {
                return CloneStyle(value);
            }

            return new CheckBoxCellType().b;
        }

        /// <summary>
        /// ab goes through its own Clone(), and ay is rebuilt as a new CellStyleExtension carrying
        /// c and d. The remaining listed fields are assigned as they are. A null input yields the
        /// default checkbox style instead of null.
        /// </summary>
        private static AutoIoCellStyle CloneStyle(AutoIoCellStyle style)
        {
            if (style == null)
            {
                return new CheckBoxCellType().b;
            }

            AutoIoCellStyle clone = new AutoIoCellStyle
            {
                bh = style.bh,
                ab = style.ab?.Clone(),
                ac = style.ac,
                ae = style.ae,
                ad = style.ad,
                af = style.af,
                ag = style.ag,
                ah = style.ah,
                ai = style.ai,
                ay = ((style.ay != null) ? new CellStyleExtension
                {
                    c = style.ay.c,
                    d = style.ay.d
                } : null),
                bg = style.bg,
                bi = style.bi
            };
            return clone;
        }
    }
}
