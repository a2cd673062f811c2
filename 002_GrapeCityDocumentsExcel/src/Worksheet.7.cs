/*
 * Turns raw values into CellValue records and works out, for a worksheet area, the effective cell
 * styles, number format strings, single-cell display styles, border lines, fill values and pivot
 * cells. Style and format lookups stack layers in a fixed order: entries from Drawings, entries
 * from Hyperlinks, per-cell style ids from Tables, style 0 for the rest, then pivot formats and
 * colors derived from number formats. Where a cell style id overlaps a Drawings or Hyperlinks
 * area, both are combined once and that overlap is handed to m and am before later steps run. The
 * border methods build one map per direction over a range widened by one line. The inner-border
 * methods tile a range by index spans and shift each tile's result to running offsets.
 * MergeStyles, MergeStylesKeepTarget, MaxBorder and PickFirstText decide what wins where two
 * layers meet.
 */
namespace GrapeCity.Documents.Excel
{
    using GrapeCity.Documents.Excel.Core.Table;
    using GrapeCity.Documents.Excel.Drawing;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    internal partial class Worksheet : SheetBase, IWorksheet2, IRangeHost, IWorksheetContext, IDrawingHost, IDrawingHost2, FilterContext
    {

        public CellValue ToCellValue(object value)
        {
            CellValue result = new CellValue();
            if (value is int)
            {
                result.h = (int)value;
            }
            else if (value is double)
            {
                result.h = (double)value;
            }
            else if (value is string)
            {
                result.j = (string)value;
            }
            else if (value is short || value is sbyte || value is long || value is uint || value is ushort || value is byte || value is ulong || value is float || value is decimal)
            {
                result.h = Convert.ToDouble(value);
            }
            else if (value is bool)
            {
                result.i = (bool)value;
            }
            else if (value is CalcError)
            {
                result.k = (CalcError)value;
            }
            else
            {
                // char is not in the numeric list above, so it only reaches this branch. The
                // implicit conversion stores its UTF-16 code, so 'A' becomes 65.
                if (value is char)
                {
                    result.h = (char)value;
                    return result;
                }

                // A null value fails every is test above and ends here. The CellValue allocated at
                // the top is dropped.
                if (value == null)
                {
                    return null;
                }

                // Types not matched above, such as a DateTime, are stored unconverted in m.
                result.m = value;
            }

            return result;
        }

        /// <summary>
        /// Forwards to Pivots.ay with true. SetActiveRange below does the same through Pivots.ba.
        /// </summary>
        public CellRange GetActiveRange()
        {
            return this.Pivots.ay(true);
        }

        public CellRange SetActiveRange(CellRange range)
        {
            return this.Pivots.ba(range, true);
        }

        public CellRange3 GetVisibleArea()
        {
            return this.Pivots.s().av();
        }

        /// <summary>
        /// Calls SetActiveRange first, so that call's effects happen even when the input range is
        /// then returned. If the returned range has s false, it walks i from o up to q-1 on index p
        /// and returns a 1x1 range at the first cell where GetCellValue gives non-null. Example:
        /// o=3 and q=6 tries 3, 4 and 5. If s is true, or every tried cell is null, it returns a
        /// 1x1 range at the input's g, h.
        /// </summary>
        public CellRange ExpandRange(CellRange range)
        {
            CellRange active = this.SetActiveRange(range);
            if (!active.s)
            {
                for (int i = active.o; i < active.q; i++)
                {
                    if (this.GetCellValue(active.p, i, false, true) != null)
                    {
                        return new CellRange(active.p, i, 1, 1);
                    }
                }
            }

            return new CellRange(range.g, range.h, 1, 1);
        }

        public CellRange3 GetSelection()
        {
            return this.Drawings.vg();
        }

        /// <summary>
        /// ToList materialises the sequence so its count and first item can be checked. Exactly one
        /// range with i and j both equal to 1 takes the single-cell path through GetCellStyle with
        /// g and h as row and column. Any other input, including an empty sequence, goes to
        /// Tables.anj with the original enumerable.
        /// </summary>
        public CellStyle GetRangeStyle(IEnumerable<CellRange> ranges)
        {
            List<CellRange> list = System.Linq.Enumerable.ToList<CellRange>(ranges);
            if (list.Count == 1 && list[0].i == 1 && list[0].j == 1)
            {
                return this.GetCellStyle(list[0].g, list[0].h);
            }

            return this.Tables.anj(ranges);
        }

        /// <summary>
        /// Forwards to Tables.ank. Despite the method name, it returns a CellStyle.
        /// </summary>
        public CellStyle GetRangeValues(IEnumerable<CellRange> ranges)
        {
            return this.Tables.ank(ranges);
        }

        /// <summary>
        /// Forwards to Tables.anl, which also returns a CellStyle.
        /// </summary>
        public CellStyle GetRangeFormats(IEnumerable<CellRange> ranges)
        {
            return this.Tables.anl(ranges);
        }

        /// <summary>
        /// Calls Pivots.dc first. It then creates layoutEngine from Book.kr.alv(this) only on the
        /// first call and keeps it in the field for later calls. aog(true) runs on every call
        /// before ahm is asked for the style at row, column.
        /// </summary>
        public CellStyle GetCellStyle(int row, int column)
        {
            this.Pivots.dc();
            if (this.layoutEngine == null)
            {
                this.layoutEngine = this.Book.kr.alv(this);
            }

            this.layoutEngine.aog(true);
            return this.layoutEngine.ahm(row, column);
        }

        /// <summary>
        /// Forwards the block position and size unchanged to Tables.ahn.
        /// </summary>
        public CellStyle[,] GetCellStyleGrid(int row, int column, int rowCount, int columnCount)
        {
            return this.Tables.ahn(row, column, rowCount, columnCount);
        }

        /// <summary>
        /// When Tables is null it returns a newly constructed IntervalSet instead of null, so
        /// GetFillBlocks can test l on the result directly.
        /// </summary>
        private IntervalSet<int> MatchRanges(IList<IndexRange> columnSpans, IList<IndexRange> rowSpans, bool merge = true)
        {
            if (this.Tables != null)
            {
                return this.Tables.anh(columnSpans, rowSpans, merge);
            }

            return new IntervalSet<int>();
        }

        /// <summary>
        /// Explicit interface entry point. defaults and colors keep their true defaults, and the
        /// RangeMap is returned as object.
        /// </summary>
        object IWorksheet2.GetFormattedValue(CellRange3 area, bool drawings, bool links, bool cells, bool formats)
        {
            return this.ComputeStyles(area, drawings, links, cells, formats);
        }

        /// <summary>
        /// Unions all ranges into one CellRange3 with o and computes the full layered style map
        /// with every flag on. The start value is style 0 from Book.agb(0). If the map's c is
        /// false, the start becomes d indexed by the jbt of e[0].e[0]. Each style listed by p()
        /// then gets aqp and is folded into it through aqt. If c is true, style 0 is returned
        /// unchanged.
        /// </summary>
        public CellStyle ResolveStyle(IEnumerable<CellRange> ranges)
        {
            CellRange3 area = new CellRange3();
            foreach (CellRange current in ranges)
            {
                area.o(current);
            }

            // defaults is on here, so cells not covered by any layer still take style 0 before the
            // fold.
            RangeMap<CellStyle> styles = this.ComputeStyles(area, true, true, true, true, true, true);
            CellStyle style = this.Book.agb(0);
            if (!styles.c)
            {
                style = styles.d[styles.e[0].e[0].jbt];
                style.aqp();
                using (IEnumerator<KeyValuePair<CellStyle, CellRange3>> enumerator = styles.p().GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        KeyValuePair<CellStyle, CellRange3> current2 = enumerator.Current;
                        CellStyle key = current2.Key;
                        key.aqp();
                        style.aqt(key);
                        // Once the accumulated nqt equals CellControlFlags.None, the remaining
                        // styles in p() are not visited.
                        if (style.nqt == CellControlFlags.None)
                        {
                            break;
                        }
                    }
                }
            }

            return style;
        }

        /// <summary>
        /// Passes a local map as the ref argument, so the drawing map that ComputeStylesInto writes
        /// into it is discarded.
        /// </summary>
        public RangeMap<CellStyle> ComputeStyles(CellRange3 area, bool drawings = true, bool links = true, bool cells = true, bool formats = true, bool defaults = true, bool colors = true)
        {
            RangeMap<CellStyle> drawingStyles = new RangeMap<CellStyle>();
            return this.ComputeStylesInto(area, ref drawingStyles, drawings, links, cells, formats, defaults, colors);
        }

        /// <summary>
        /// Builds the style map for area in stages that depend on order: drawing entries, link
        /// entries, then per-cell style ids with their overlaps against the first two. The final
        /// map is assembled from the drawing layer, link layer and cell map, then style 0 for the
        /// rest, pivot formats and number-format colors. Each flag switches one stage off. With
        /// drawings off, drawingArea stays null and the cell stage skips its drawing overlap. The
        /// ref parameter changes only when Drawings.agb returns non-null.
        /// </summary>
        public RangeMap<CellStyle> ComputeStylesInto(CellRange3 area, ref RangeMap<CellStyle> drawingStyles, bool drawings = true, bool links = true, bool cells = true, bool formats = true, bool defaults = true, bool colors = true)
        {
            CellStyle baseStyle = this.Book.agb(0);
            RangeMap<CellStyle> drawingMap = new RangeMap<CellStyle>();
            CellRange3 drawingArea = null;
            if (drawings)
            {
                RangeMap<CellStyle> foundDrawings = this.Drawings.agb(area, true);
                if (foundDrawings != null)
                {
                    // drawingStyles receives r() of the found map before k(area) is applied to it,
                    // so the caller's copy is not clipped to area.
                    drawingStyles = foundDrawings.r();
                }

                if (foundDrawings != null && !foundDrawings.c)
                {
                    // c is tested before and after k(area). Only when both tests pass do this map
                    // and its n() area feed the later stages.
                    foundDrawings.k(area);
                    if (!foundDrawings.c)
                    {
                        drawingArea = foundDrawings.n();
                        drawingMap = foundDrawings;
                    }
                }
            }

            RangeMap<CellStyle> linkMap = new RangeMap<CellStyle>();
            CellRange3 linkArea = null;
            if (links)
            {
                // Same handling as the drawing step, using Hyperlinks.agb without the second
                // argument and without writing to any ref parameter.
                RangeMap<CellStyle> foundLinks = this.Hyperlinks.agb(area);
                if (foundLinks != null && !foundLinks.c)
                {
                    foundLinks.k(area);
                    if (!foundLinks.c)
                    {
                        linkArea = foundLinks.n();
                        linkMap = foundLinks;
                    }
                }
            }

            RangeMap<CellStyle> cellMap = new RangeMap<CellStyle>();
            if (cells)
            {
                // The id set is reduced with w and ag(area) and checked with l before each use. If
                // it is null or its l is set, cellMap stays the empty map created above.
                IntervalSet<int> styleIds = this.Tables.ahn();
                if (styleIds != null && !styleIds.l)
                {
                    styleIds.w();
                    styleIds.ag(area);
                    if (!styleIds.l)
                    {
                        // Cells whose style ids fall inside the drawing area are combined here.
                        // For each id, the cell's resolved style from Tables.ant is paired with a
                        // font-only base cloned from style 0.
                        if (drawingArea != null && !drawingArea.j)
                        {
                            IntervalSet<int> drawingOverlap = styleIds.au();
                            drawingOverlap.ag(drawingArea);
                            if (!drawingOverlap.l)
                            {
                                RangeMap<CellStyle> mergedDrawings = new RangeMap<CellStyle>();
                                CellRange3 drawingOverlapArea = drawingOverlap.av();
                                foreach (KeyValuePair<int, CellRange3> current in drawingOverlap.ay())
                                {
                                    CellStyle cellStyle = this.Tables.ant(this.Book.agb(current.Key));
                                    CellStyle fontStyle = baseStyle.Clone();
                                    // A nonzero nrd indexes Book.kr.sy.ul for a StyleRecord. Its
                                    // nux selects the font in uh, which is cloned, given aqp and
                                    // stored together with its index in nrb, and Font is set in
                                    // nqt. With nrd 0, fontStyle stays a plain clone of style 0.
                                    if (cellStyle.nrd != 0)
                                    {
                                        StyleRecord record = this.Book.kr.sy.ul[cellStyle.nrd];
                                        fontStyle.nqu = this.Book.kr.sy.uh[record.nux].Clone();
                                        fontStyle.nqu.aqp();
                                        fontStyle.nrb = record.nux;
                                        fontStyle.nqt |= CellControlFlags.Font;
                                    }

                                    // The drawing part for this id's area is stacked on the font
                                    // base with MergeStyles. The cell style is then placed, and
                                    // that stack is merged onto it with MergeStylesKeepTarget,
                                    // which calls aqr with false and the cell style as target.
                                    RangeMap<CellStyle> drawingPart = drawingMap.r();
                                    drawingPart.k(current.Value);
                                    RangeMap<CellStyle> layered = new RangeMap<CellStyle>();
                                    layered.i(drawingPart.n(), fontStyle);
                                    layered.e(drawingPart, new Func<CellStyle, CellStyle, CellStyle>(this.MergeStyles));
                                    mergedDrawings.i(current.Value, cellStyle);
                                    mergedDrawings.e(layered, new Func<CellStyle, CellStyle, CellStyle>(this.MergeStylesKeepTarget));
                                }

                                // Assignment replaces the empty cellMap. This must stay before the
                                // link step and the id loop, which add to cellMap with d and i
                                // instead of replacing it.
                                cellMap = mergedDrawings;
                                // The overlap area goes to drawingMap.m and styleIds.am before the
                                // link step, which takes its own au() from styleIds as left here.
                                drawingMap.m(drawingOverlapArea);
                                styleIds.am(drawingOverlapArea);
                            }
                        }

                        // Mirrors the drawing overlap step with linkMap and linkArea. Its result
                        // is added to cellMap with d, so drawing overlaps already in cellMap are
                        // kept.
                        if (linkArea != null && !linkArea.j)
                        {
                            IntervalSet<int> linkOverlap = styleIds.au();
                            linkOverlap.ag(linkArea);
                            if (!linkOverlap.l)
                            {
                                RangeMap<CellStyle> mergedLinks = new RangeMap<CellStyle>();
                                CellRange3 linkOverlapArea = linkOverlap.av();
                                foreach (KeyValuePair<int, CellRange3> current2 in linkOverlap.ay())
                                {
                                    CellStyle linkCellStyle = this.Tables.ant(this.Book.agb(current2.Key));
                                    CellStyle linkFontStyle = baseStyle.Clone();
                                    if (linkCellStyle.nrd != 0)
                                    {
                                        StyleRecord linkRecord = this.Book.kr.sy.ul[linkCellStyle.nrd];
                                        linkFontStyle.nqu = this.Book.kr.sy.uh[linkRecord.nux].Clone();
                                        linkFontStyle.nqu.aqp();
                                        linkFontStyle.nrb = linkRecord.nux;
                                        linkFontStyle.nqt |= CellControlFlags.Font;
                                    }

                                    RangeMap<CellStyle> linkPart = linkMap.r();
                                    linkPart.k(current2.Value);
                                    RangeMap<CellStyle> linkLayered = new RangeMap<CellStyle>();
                                    linkLayered.i(linkPart.n(), linkFontStyle);
                                    linkLayered.e(linkPart, new Func<CellStyle, CellStyle, CellStyle>(this.MergeStyles));
                                    mergedLinks.i(current2.Value, linkCellStyle);
                                    mergedLinks.e(linkLayered, new Func<CellStyle, CellStyle, CellStyle>(this.MergeStylesKeepTarget));
                                }

                                cellMap.d(mergedLinks);
                                linkMap.m(linkOverlapArea);
                                styleIds.am(linkOverlapArea);
                            }
                        }

                        // Each id left in styleIds gets its style from Book.agb. Font is set only
                        // when that style's nqu is non-null and not equal to style 0's nqu. A
                        // missing nqx is created as a new AlignmentFormat. Alignment, FormatCode,
                        // Fill, Border and Protection are set on every one of these styles.
                        foreach (KeyValuePair<int, CellRange3> current3 in styleIds.ay())
                        {
                            CellStyle style = this.Book.agb(current3.Key);
                            if (style.nqu != null && !style.nqu.Equals(baseStyle.nqu))
                            {
                                style.nqt |= CellControlFlags.Font;
                            }

                            if (style.nqx == null)
                            {
                                style.nqx = new AlignmentFormat();
                                style.nqx.aqp();
                            }

                            style.nqt |= CellControlFlags.Alignment;
                            style.nqt |= CellControlFlags.FormatCode;
                            style.nqt |= CellControlFlags.Fill;
                            style.nqt |= CellControlFlags.Border;
                            style.nqy.aqp();
                            style.nqt |= CellControlFlags.Protection;
                            cellMap.i(current3.Value, style);
                        }
                    }
                }
            }

            // The order of the d calls below matches the layer order: drawing layer, link layer,
            // then cellMap.
            RangeMap<CellStyle> result = new RangeMap<CellStyle>();
            if (!drawingMap.c)
            {
                RangeMap<CellStyle> drawingLayer = new RangeMap<CellStyle>();
                // Each overlay layer starts from an aqp'd clone of style 0 over the overlay's n()
                // area. The overlay styles are merged on top of it with MergeStyles.
                CellStyle drawingBase = baseStyle.Clone();
                drawingBase.aqp();
                drawingLayer.i(drawingMap.n(), drawingBase);
                drawingLayer.e(drawingMap, new Func<CellStyle, CellStyle, CellStyle>(this.MergeStyles));
                result.d(drawingLayer);
            }

            if (!linkMap.c)
            {
                RangeMap<CellStyle> linkLayer = new RangeMap<CellStyle>();
                CellStyle linkBase = baseStyle.Clone();
                linkBase.aqp();
                linkLayer.i(linkMap.n(), linkBase);
                linkLayer.e(linkMap, new Func<CellStyle, CellStyle, CellStyle>(this.MergeStyles));
                result.d(linkLayer);
            }

            result.d(cellMap);
            if (defaults)
            {
                // rest is area.aa() with v applied using everything already in result. The style 0
                // object itself, not a clone, gets aqp and is placed there.
                CellRange3 rest = area.aa();
                rest.v(result.n());
                baseStyle.aqp();
                result.i(rest, baseStyle);
            }

            // Collects the areas whose pivot-format font still has the Color flag. They are passed
            // to m on the visible copy before number-format colors are worked out.
            CellRange3 coloredArea = new CellRange3();
            if (formats)
            {
                RangeMap<CellStyle> formatMap = new RangeMap<CellStyle>();
                foreach (KeyValuePair<PivotCell, CellRange3> current4 in this.GetFormatsForRegion(area).p())
                {
                    // Each PivotCell's npe is cloned. The ColorMask and InvalidateContext bits are
                    // cleared from its font flags before aqv, and the Color bit is tested only
                    // after that clearing.
                    CellStyle formatStyle = current4.Key.npe.Clone();
                    if (formatStyle.nqu != null)
                    {
                        formatStyle.nqu.nqj &= ~StyleFlags.ColorMask;
                        formatStyle.nqu.nqj &= ~StyleFlags.InvalidateContext;
                    }

                    formatStyle.aqv();
                    formatMap.i(current4.Value, formatStyle);
                    if (formatStyle.nqu != null && (formatStyle.nqu.nqj & StyleFlags.Color) != StyleFlags.None)
                    {
                        coloredArea.n(current4.Value);
                    }
                }

                result.e(formatMap, new Func<CellStyle, CellStyle, CellStyle>(this.MergeStyles));
            }

            IntervalSet<CellAddress> numberColors = new IntervalSet<CellAddress>();
            if (colors)
            {
                // The colors step works on r() of result limited by k to Pivots.s().av(), the same
                // area GetVisibleArea returns, so only that area's values are read.
                RangeMap<CellStyle> visibleStyles = result.r();
                visibleStyles.k(this.Pivots.s().av());
                if (!coloredArea.j)
                {
                    visibleStyles.m(coloredArea);
                }

                foreach (KeyValuePair<CellStyle, CellRange3> current5 in visibleStyles.p())
                {
                    string formatText = current5.Key.nqz;
                    if (!string.IsNullOrEmpty(formatText))
                    {
                        // Only styles with a non-empty nqz string get a NumberFormatter, built by
                        // Tables.ud.alj with Book.Culture. Cell values are read only when the
                        // formatter's sa is true.
                        NumberFormatter formatter = this.Tables.ud.alj(formatText, this.Book.Culture);
                        if (formatter.sa)
                        {
                            foreach (FormattedRange current6 in current5.Value)
                            {
                                foreach (IndexRange current7 in current6.Formatting)
                                {
                                    // current7 supplies the first coordinate and current6 the
                                    // second, in GetValueArray, in values[i, j] and in each 1x1
                                    // CellRange. Example: current7 Start 4 Length 2 and current6
                                    // Start 1 Length 3 visit six cells, from (4,1) to (5,3).
                                    object[,] values = this.GetValueArray(current7.Start, current6.Start, current7.Length, current6.Length, false);
                                    for (int i = 0; i < current7.Length; i++)
                                    {
                                        for (int j = 0; j < current6.Length; j++)
                                        {
                                            object cellValue = values[i, j];
                                            if (cellValue != null)
                                            {
                                                // When akt gives a FormatCode, its int value goes
                                                // with 0.0 to Book.kr.sy.app to produce the
                                                // CellAddress key for this cell.
                                                FormatCode? code = formatter.akt(cellValue);
                                                if (code.HasValue)
                                                {
                                                    CellAddress value = this.Book.kr.sy.app((int)code.Value, 0.0);
                                                    numberColors.ac(new CellRange(current7.Start + i, current6.Start + j, 1, 1), value);
                                                }
                                                else
                                                {
                                                    // Without a code, the key comes from Book.ak on the
                                                    // cell's own font nqk. This happens only when the um
                                                    // entry for the cell's style id has nvi false and
                                                    // the resolved style has no font or font flags equal
                                                    // to None.
                                                    CellStyle ownStyle = this.GetCellStyle(current7.Start + i, current6.Start + j);
                                                    CellStyle resolvedStyle = this.Tables.ant(ownStyle);
                                                    if (!this.Book.kr.sy.um[this.Tables.anu(current7.Start + i, current6.Start + j)].nvi && (resolvedStyle.nqu == null || resolvedStyle.nqu.nqj == StyleFlags.None))
                                                    {
                                                        CellAddress value2 = this.Book.ak(ownStyle.nqu.nqk);
                                                        numberColors.ac(new CellRange(current7.Start + i, current6.Start + j, 1, 1), value2);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // numberColors groups cells by CellAddress key. Each key produces one CellStyle
            // holding only a font whose nqk is an RGB ColorValue taken from the key's fl. These
            // styles are merged last with MergeStyles, after every other layer.
            if (!numberColors.l)
            {
                RangeMap<CellStyle> colorMap = new RangeMap<CellStyle>();
                foreach (KeyValuePair<CellAddress, CellRange3> current8 in numberColors.ay())
                {
                    CellStyle colorStyle = new CellStyle();
                    colorStyle.nqu = new FontFormat();
                    colorStyle.nqu.nqk = new ColorValue
                    {
                        noz = ColorMode.RGB,
                        npa = current8.Key.fl
                    };
                    colorStyle.nqu.nqk.aqp();
                    colorStyle.aqv();
                    colorMap.i(current8.Value, colorStyle);
                }

                result.e(colorMap, new Func<CellStyle, CellStyle, CellStyle>(this.MergeStyles));
            }

            return result;
        }

        /// <summary>
        /// Builds a map of number format strings over range with the same layering as
        /// ComputeStylesInto. Drawing strings come from Drawings.agc and link strings from
        /// Hyperlinks.agc. Cell strings are looked up per style id through GetSharedString, and an
        /// id whose string is null gets "General". GetSharedString(0) fills the rest when it is not
        /// null. Entries from GetNumberFormats2 with a non-null area are added last through z.
        /// </summary>
        public IntervalSet<string> GetNumberFormats(CellRange range)
        {
            string defaultFormat = this.GetSharedString(0);
            IntervalSet<string> drawingFormats = this.Drawings.agc(range);
            CellRange3 drawingArea = drawingFormats.av();
            IntervalSet<string> linkFormats = this.Hyperlinks.agc(range);
            CellRange3 linkArea = linkFormats.av();
            IntervalSet<string> cellFormats = new IntervalSet<string>();
            IntervalSet<int> styleIds = this.Tables.ahn();
            if (styleIds != null && !styleIds.l)
            {
                // This path clips the ids with ah(range), where ComputeStylesInto used w and
                // ag(area).
                styleIds.ah(range);
                if (!styleIds.l)
                {
                    if (!drawingFormats.l)
                    {
                        IntervalSet<int> drawingOverlap = styleIds.au();
                        drawingOverlap.ag(drawingArea);
                        if (!drawingOverlap.l)
                        {
                            IntervalSet<string> mergedDrawings = new IntervalSet<string>();
                            CellRange3 drawingOverlapArea = drawingOverlap.av();
                            foreach (KeyValuePair<int, CellRange3> current in drawingOverlap.ay())
                            {
                                string value = this.GetSharedString(current.Key);
                                IntervalSet<string> drawingPart = drawingFormats.au();
                                drawingPart.ag(current.Value);
                                mergedDrawings.ad(current.Value, value);
                                // The cell's string is placed first, and the drawing part is
                                // merged with PickFirstText, which returns its first non-null
                                // argument.
                                mergedDrawings.ae(drawingPart, new Func<string, string, string>(this.PickFirstText));
                            }

                            cellFormats = mergedDrawings;
                            drawingFormats.am(drawingOverlapArea);
                            styleIds.am(drawingOverlapArea);
                        }
                    }

                    if (linkArea != null && !linkArea.j)
                    {
                        IntervalSet<int> linkOverlap = styleIds.au();
                        linkOverlap.ag(linkArea);
                        if (!linkOverlap.l)
                        {
                            IntervalSet<string> mergedLinks = new IntervalSet<string>();
                            CellRange3 linkOverlapArea = linkOverlap.av();
                            foreach (KeyValuePair<int, CellRange3> current2 in linkOverlap.ay())
                            {
                                string value2 = this.GetSharedString(current2.Key);
                                IntervalSet<string> linkPart = linkFormats.au();
                                linkPart.ag(current2.Value);
                                mergedLinks.ad(current2.Value, value2);
                                mergedLinks.ae(linkPart, new Func<string, string, string>(this.PickFirstText));
                            }

                            // The link overlap result is added to cellFormats with z, so entries
                            // from the drawing overlap stay.
                            cellFormats.z(mergedLinks);
                            linkFormats.am(linkOverlapArea);
                            styleIds.am(linkOverlapArea);
                        }
                    }

                    foreach (KeyValuePair<int, CellRange3> current3 in styleIds.ay())
                    {
                        string text2 = this.GetSharedString(current3.Key);
                        cellFormats.ad(current3.Value, text2 == null ? "General" : text2);
                    }
                }
            }

            IntervalSet<string> result = new IntervalSet<string>();
            if (!drawingFormats.l)
            {
                result.z(drawingFormats);
            }

            if (!linkFormats.l)
            {
                result.z(linkFormats);
            }

            result.z(cellFormats);
            // When GetSharedString(0) is null, cells covered by no layer get no entry from this
            // step.
            if (defaultFormat != null)
            {
                CellRange3 rest = new CellRange3();
                rest.o(range);
                rest.v(result.av());
                result.ad(rest, defaultFormat);
            }

            IntervalSet<string> extraFormats = new IntervalSet<string>();
            // Entries with a null area are skipped before their strings are added on top of
            // result.
            foreach (KeyValuePair<string, CellRange3> current4 in this.GetNumberFormats2(range).ay())
            {
                if (current4.Value != null)
                {
                    extraFormats.ad(current4.Value, current4.Key);
                }
            }

            result.z(extraFormats);
            return result;
        }

        /// <summary>
        /// Returns the display style of one cell as a CellStyle typed object. The overlay is the
        /// drawing style at row, column with the hyperlink style applied through aqr(linkStyle,
        /// true), or the hyperlink style alone when there is no drawing style. The cell's own style
        /// comes from its Tables.anu id. With formats on, the pivot format for the cell is applied
        /// last.
        /// </summary>
        public object GetDisplayValue(int row, int column, bool overlays = true, bool useCellStyle = true, bool formats = true)
        {
            CellStyle baseStyle = this.Book.agb(0);
            CellStyle result = new CellStyle();
            CellStyle overlay = null;
            if (overlays)
            {
                overlay = this.Drawings.agb(row, column);
                CellStyle linkStyle = this.Hyperlinks.agb(row, column);
                if (overlay == null)
                {
                    overlay = linkStyle;
                }
                else if (linkStyle != null)
                {
                    overlay.aqr(linkStyle, true);
                }
            }

            CellStyle ownStyle = null;
            if (useCellStyle)
            {
                int styleId = this.Tables.anu(row, column);
                // Style id 0 is skipped, so a cell on style 0 leaves ownStyle null and falls
                // through to baseStyle below.
                if (styleId > 0)
                {
                    ownStyle = this.Book.agb(styleId);
                    if (overlay != null)
                    {
                        // With both an overlay and an own style, the resolved style takes a font
                        // base built as in ComputeStylesInto, with the overlay applied with true.
                        // That result is folded into the resolved style with false.
                        CellStyle resolved = this.Tables.ant(ownStyle);
                        CellStyle fontStyle = baseStyle.Clone();
                        if (resolved.nrd != 0)
                        {
                            StyleRecord record = this.Book.kr.sy.ul[resolved.nrd];
                            fontStyle.nqu = this.Book.kr.sy.uh[record.nux].Clone();
                            fontStyle.nqu.aqp();
                            fontStyle.nrb = record.nux;
                            fontStyle.nqt |= CellControlFlags.Font;
                        }

                        fontStyle.aqr(overlay, true);
                        resolved.aqr(fontStyle, false);
                        ownStyle = resolved;
                        // overlay is cleared once it is folded into ownStyle, so the block below
                        // does not apply it a second time.
                        overlay = null;
                    }
                    else
                    {
                        ownStyle.aqp();
                    }
                }
            }

            // An overlay alone is stacked on style 0 inside the fresh result.
            if (overlay != null)
            {
                result.aqr(baseStyle, true);
                result.aqr(overlay, true);
            }

            if (ownStyle != null)
            {
                result.aqr(ownStyle, true);
            }

            // With neither layer present, result is the style 0 instance itself, or a copy of it
            // when a pivot format is applied.
            if (overlay == null && ownStyle == null)
            {
                result = formats ? baseStyle.Clone() : baseStyle;
            }

            if (formats)
            {
                // The pivot format from Cache2.dg is cloned and given aqv before aqr, so the npe
                // held by Cache2 is not itself changed by aqr.
                CellStyle formatStyle = this.Cache2.dg(row, column).npe.Clone();
                formatStyle.aqv();
                result.aqr(formatStyle, true);
            }

            return result;
        }

        /// <summary>
        /// Same union and ComputeStyles call as ResolveStyle, but it returns the whole map instead
        /// of folding it into one style.
        /// </summary>
        internal RangeMap<CellStyle> GetStyleAreas(IEnumerable<CellRange> ranges)
        {
            CellRange3 area = new CellRange3();
            foreach (CellRange current in ranges)
            {
                area.o(current);
            }

            return this.ComputeStyles(area, true, true, true, true, true, true);
        }

        /// <summary>
        /// Falls back to a new set when Tables.ahn returns null and clips the ids with ah(range).
        /// The result starts with id 0 over all of range, and z then applies the clipped ids. The
        /// border loops look up the style for every id listed, including 0.
        /// </summary>
        private IntervalSet<int> BuildIndexSet(CellRange range)
        {
            IntervalSet<int> styleIds = this.Tables.ahn();
            if (styleIds == null)
            {
                styleIds = new IntervalSet<int>();
            }

            styleIds.ah(range);
            IntervalSet<int> result = new IntervalSet<int>();
            result.ac(range, 0);
            result.z(styleIds);
            return result;
        }

        /// <summary>
        /// Despite the name, each tile is built from GetHorizontalBorders and AddBorderSegments
        /// with vertical false. The range is split into tiles by column spans from RowSpans.ax over
        /// h, j and row spans from ColumnSpans.ax over g, i. Each tile is shifted by a to the
        /// running offsets and merged with MaxBorder. The result is limited to range.i by range.j +
        /// 1 from origin 0, 0.
        /// </summary>
        private RangeMap<BorderLine> GetInnerVerticalBorders(CellRange range, bool mode, bool ignoreHidden = false)
        {
            RangeMap<BorderLine> result = new RangeMap<BorderLine>();
            IEnumerable<IndexRange> columnSpans = this.RowSpans.ax(range.h, range.j, true);
            IEnumerable<IndexRange> rowSpans = this.ColumnSpans.ax(range.g, range.i, true);
            // Offsets add up span lengths. Column spans of length 3 and 2 give column offsets 0
            // and 3, and rowOffset restarts at 0 for every column span.
            int columnOffset = 0;
            int rowOffset = 0;
            foreach (IndexRange current in columnSpans)
            {
                rowOffset = 0;
                foreach (IndexRange current2 in rowSpans)
                {
                    CellRange block = new CellRange(current2.Start, current.Start, current2.Length, current.Length);
                    RangeMap<BorderLine> borders = this.GetHorizontalBorders(mode, block, ignoreHidden);
                    this.AddBorderSegments(borders, block, mode, false);
                    borders.a(rowOffset - block.p, columnOffset - block.o);
                    result.e(borders, new Func<BorderLine, BorderLine, BorderLine>(this.MaxBorder));
                    rowOffset += current2.Length;
                }

                columnOffset += current.Length;
            }

            result.l(new CellRange(0, 0, range.i, range.j + 1));
            return result;
        }

        /// <summary>
        /// Uses the same tiling as the inner-border methods, but every tile is filled through g
        /// with one grid-line BorderLine. The tile is one longer in the first count when vertical
        /// is true and in the second count otherwise. Example: a 3 by 4 tile becomes 4 by 4 when
        /// vertical, 3 by 5 when not. Tiles are added with d instead of MaxBorder.
        /// </summary>
        private RangeMap<BorderLine> GetGridLineBorders(CellRange range, bool mode, bool vertical, bool alternate = false)
        {
            BorderLine gridLine = this.CreateGridLineBorder(alternate);
            RangeMap<BorderLine> result = new RangeMap<BorderLine>();
            IEnumerable<IndexRange> columnSpans = this.RowSpans.ax(range.h, range.j, true);
            IEnumerable<IndexRange> rowSpans = this.ColumnSpans.ax(range.g, range.i, true);
            int columnOffset = 0;
            int rowOffset = 0;
            foreach (IndexRange current in columnSpans)
            {
                rowOffset = 0;
                foreach (IndexRange current2 in rowSpans)
                {
                    int rowCount = vertical ? (current2.Length + 1) : current2.Length;
                    int columnCount = vertical ? current.Length : (current.Length + 1);
                    CellRange block = new CellRange(current2.Start, current.Start, rowCount, columnCount);
                    RangeMap<BorderLine> borders = new RangeMap<BorderLine>();
                    borders.g(block, gridLine);
                    this.AddBorderSegments(borders, block, mode, vertical);
                    borders.a(rowOffset - block.p, columnOffset - block.o);
                    result.d(borders);
                    rowOffset += current2.Length;
                }

                columnOffset += current.Length;
            }

            result.l(new CellRange(0, 0, range.i, range.j));
            return result;
        }

        /// <summary>
        /// For each entry of Pivots.b(mode) clipped by ah(range), the CellRange at
        /// Pivots.a(mode)[jbt] is read as o, p, q, r. In vertical mode, only when r - p &gt; 1, a
        /// range is passed to borders.e.ak starting at p + 1 (0 when p is negative) and max(o, 0),
        /// ending at r and q. Example: p 2, r 5, o 1, q 3 gives CellRange(3, 1, 2, 2). The other
        /// mode swaps the roles and tests q - o &gt; 1.
        /// </summary>
        private void AddBorderSegments(RangeMap<BorderLine> borders, CellRange range, bool mode, bool vertical)
        {
            IntervalSet<int> spans = this.Pivots.b(mode).au();
            spans.ah(range);
            foreach (ValuedRange<int> current in spans)
            {
                foreach (PositionEntry<int> current2 in current.Content)
                {
                    CellRange merged = this.Pivots.a(mode)[current2.jbt];
                    int left = merged.o;
                    int top = merged.p;
                    int right = merged.q;
                    int bottom = merged.r;
                    if (vertical)
                    {
                        if (bottom - top > 1)
                        {
                            int startColumn = Math.Max(left, 0);
                            int startRow = (top < 0) ? 0 : (top + 1);
                            borders.e.ak(new CellRange(startRow, startColumn, bottom - startRow, right - startColumn));
                        }
                    }
                    else if (right - left > 1)
                    {
                        int firstColumn = (left < 0) ? 0 : (left + 1);
                        int firstRow = Math.Max(top, 0);
                        borders.e.ak(new CellRange(firstRow, firstColumn, bottom - firstRow, right - firstColumn));
                    }
                }
            }
        }

        /// <summary>
        /// Pairs the value from Tables.aod(alternate) with BorderKind.GridLine.
        /// </summary>
        private BorderLine CreateGridLineBorder(bool alternate)
        {
            return new BorderLine(this.Tables.aod(alternate), BorderKind.GridLine);
        }

        /// <summary>
        /// Mirrors GetInnerVerticalBorders, but each tile uses GetVerticalBorders and
        /// AddBorderSegments with vertical true. The final limit adds one to range.i instead of
        /// range.j.
        /// </summary>
        private RangeMap<BorderLine> GetInnerHorizontalBorders(CellRange range, bool mode, bool ignoreHidden = false)
        {
            RangeMap<BorderLine> result = new RangeMap<BorderLine>();
            IEnumerable<IndexRange> columnSpans = this.RowSpans.ax(range.h, range.j, true);
            IEnumerable<IndexRange> rowSpans = this.ColumnSpans.ax(range.g, range.i, true);
            int columnOffset = 0;
            int rowOffset = 0;
            foreach (IndexRange current in columnSpans)
            {
                rowOffset = 0;
                foreach (IndexRange current2 in rowSpans)
                {
                    CellRange block = new CellRange(current2.Start, current.Start, current2.Length, current.Length);
                    RangeMap<BorderLine> borders = this.GetVerticalBorders(mode, block, ignoreHidden);
                    this.AddBorderSegments(borders, block, mode, true);
                    borders.a(rowOffset - block.p, columnOffset - block.o);
                    result.e(borders, new Func<BorderLine, BorderLine, BorderLine>(this.MaxBorder));
                    rowOffset += current2.Length;
                }

                columnOffset += current.Length;
            }

            result.l(new CellRange(0, 0, range.i + 1, range.j));
            return result;
        }

        /// <summary>
        /// extended always gains one on j. When ignoreHidden is false and RowSpans.ai at q is above
        /// 0, trailing and extended each gain one more on j. When ignoreHidden is false, h &gt; 0
        /// and RowSpans.ai at h - 1 is above 0, leading and extended move h back by one and gain
        /// one on j. These three ranges set the areas read from Drawings, Hyperlinks and the
        /// per-cell ids below.
        /// </summary>
        public RangeMap<BorderLine> GetHorizontalBorders(bool mode, CellRange range, bool ignoreHidden = false)
        {
            RangeMap<BorderLine> result = new RangeMap<BorderLine>();
            CellRange extended = range;
            extended.j++;
            CellRange trailing = range;
            if (!ignoreHidden && this.RowSpans.ai(range.q, false) > 0.0)
            {
                trailing.j++;
                extended.j++;
            }

            CellRange leading = range;
            if (!ignoreHidden && leading.h > 0 && this.RowSpans.ai(range.h - 1, false) > 0.0)
            {
                leading.h--;
                leading.j++;
                extended.h--;
                extended.j++;
            }

            RangeMap<BorderLine> drawingBorders = this.Drawings.afz(extended);
            if (!drawingBorders.c)
            {
                // Each TableItem adds two one-wide ranges at b.o and b.q spanning b.p and b.i. The
                // drawing borders on these edges are added to result first and passed to m before
                // the rest of drawingBorders is added.
                CellRange3 tableEdges = new CellRange3();
                foreach (TableItem current in this.Drawings.Tables)
                {
                    CellRange tableRange = current.b;
                    tableEdges.o(new CellRange(tableRange.p, tableRange.o, tableRange.i, 1));
                    tableRange = current.b;
                    tableEdges.o(new CellRange(tableRange.p, tableRange.q, tableRange.i, 1));
                }

                RangeMap<BorderLine> tableBorders = drawingBorders.r();
                tableBorders.k(tableEdges);
                if (!tableBorders.c)
                {
                    result.d(tableBorders);
                    drawingBorders.m(tableEdges);
                }
            }

            // The default border over extended is style 0's noq or nor line. When both sides are
            // set, nor replaces noq only if the > operator ranks it higher.
            BorderInfo defaultBorders = this.Tables.agb(0).nqw;
            if (defaultBorders != null)
            {
                BorderLine line = null;
                if (defaultBorders.noq.nox != BorderLineStyle.None)
                {
                    line = this.Tables.aob(defaultBorders.noq, true);
                }

                if (defaultBorders.nor.nox != BorderLineStyle.None)
                {
                    BorderLine otherLine = this.Tables.aob(defaultBorders.nor, true);
                    if (otherLine > line)
                    {
                        line = otherLine;
                    }
                }

                if (line != null)
                {
                    result.g(extended, line);
                }
            }

            result.d(drawingBorders);
            RangeMap<BorderLine> linkBorders = this.Hyperlinks.afz(extended);
            result.d(linkBorders);
            RangeMap<BorderLine> cellBorders = new RangeMap<BorderLine>();
            // The trailing cells contribute their noq side. The leading cells' nor side is shifted
            // by a(0, 1) and merged with MaxBorder, so where both exist the higher-ranked line is
            // kept.
            IntervalSet<int> trailingIds = this.BuildIndexSet(trailing);
            trailingIds.w();
            foreach (KeyValuePair<int, CellRange3> current2 in trailingIds.ay())
            {
                CellStyle style = this.Tables.agb(current2.Key);
                if (style.nqw != null)
                {
                    BorderPair side = style.nqw.noq;
                    if (side.nox != BorderLineStyle.None)
                    {
                        BorderLine value = this.Tables.aob(side, true);
                        cellBorders.i(current2.Value, value);
                    }
                }
            }

            RangeMap<BorderLine> leadingBorders = new RangeMap<BorderLine>();
            IntervalSet<int> leadingIds = this.BuildIndexSet(leading);
            leadingIds.w();
            foreach (KeyValuePair<int, CellRange3> current3 in leadingIds.ay())
            {
                CellStyle style2 = this.Tables.agb(current3.Key);
                if (style2.nqw != null)
                {
                    BorderPair side2 = style2.nqw.nor;
                    if (side2.nox != BorderLineStyle.None)
                    {
                        BorderLine value2 = this.Tables.aob(side2, true);
                        leadingBorders.i(current3.Value, value2);
                    }
                }
            }

            leadingBorders.a(0, 1);
            cellBorders.e(leadingBorders, new Func<BorderLine, BorderLine, BorderLine>(this.MaxBorder));
            result.d(cellBorders);
            IntervalSet<int> spans = this.Pivots.b(mode).au();
            spans.ah(range);
            // Cache2.dh works from the merge spans clipped to range. Only its a part is used here;
            // GetVerticalBorders uses b.
            BorderEdges edges = this.Cache2.dh(range, spans, this.Pivots.a(mode));
            if (edges.a != null)
            {
                result.d(edges.a);
            }

            result.l(extended);
            return result;
        }

        /// <summary>
        /// Returns first when first &gt; second or both are the same reference. Otherwise it
        /// returns second, so two distinct lines that rank equal resolve to second.
        /// </summary>
        private BorderLine MaxBorder(BorderLine first, BorderLine second)
        {
            if (first > second || ReferenceEquals(first, second))
            {
                return first;
            }

            return second;
        }

        /// <summary>
        /// Mirror of GetHorizontalBorders with the other axis: extended and trailing grow on i, and
        /// the tests use ColumnSpans.ai at r and g - 1. Table edges are one-high ranges at b.p and
        /// b.r, and the sides are nos and nou. The leading shift is a(1, 0), and Cache2.dh
        /// contributes edges.b.
        /// </summary>
        public RangeMap<BorderLine> GetVerticalBorders(bool mode, CellRange range, bool ignoreHidden = false)
        {
            RangeMap<BorderLine> result = new RangeMap<BorderLine>();
            CellRange extended = range;
            extended.i++;
            CellRange trailing = range;
            if (!ignoreHidden && this.ColumnSpans.ai(range.r, false) > 0.0)
            {
                trailing.i++;
                extended.i++;
            }

            CellRange leading = range;
            if (!ignoreHidden && leading.g > 0 && this.ColumnSpans.ai(range.g - 1, false) > 0.0)
            {
                leading.g--;
                leading.i++;
                extended.g--;
                extended.i++;
            }

            RangeMap<BorderLine> drawingBorders = this.Drawings.aga(extended);
            if (!drawingBorders.c)
            {
                CellRange3 tableEdges = new CellRange3();
                foreach (TableItem current in this.Drawings.Tables)
                {
                    CellRange tableRange = current.b;
                    tableEdges.o(new CellRange(tableRange.p, tableRange.o, 1, tableRange.j));
                    tableRange = current.b;
                    tableEdges.o(new CellRange(tableRange.r, tableRange.o, 1, tableRange.j));
                }

                RangeMap<BorderLine> tableBorders = drawingBorders.r();
                tableBorders.k(tableEdges);
                if (!tableBorders.c)
                {
                    result.d(tableBorders);
                    drawingBorders.m(tableEdges);
                }
            }

            BorderInfo defaultBorders = this.Tables.agb(0).nqw;
            if (defaultBorders != null)
            {
                BorderLine line = null;
                if (defaultBorders.nos.nox != BorderLineStyle.None)
                {
                    line = this.Tables.aob(defaultBorders.nos, true);
                }

                if (defaultBorders.nou.nox != BorderLineStyle.None)
                {
                    BorderLine otherLine = this.Tables.aob(defaultBorders.nou, true);
                    if (otherLine > line)
                    {
                        line = otherLine;
                    }
                }

                if (line != null)
                {
                    result.g(extended, line);
                }
            }

            result.d(drawingBorders);
            RangeMap<BorderLine> linkBorders = this.Hyperlinks.aga(extended);
            result.d(linkBorders);
            RangeMap<BorderLine> cellBorders = new RangeMap<BorderLine>();
            IntervalSet<int> trailingIds = this.BuildIndexSet(trailing);
            trailingIds.w();
            foreach (KeyValuePair<int, CellRange3> current2 in trailingIds.ay())
            {
                CellStyle style = this.Tables.agb(current2.Key);
                if (style.nqw != null)
                {
                    BorderPair side = style.nqw.nos;
                    if (side.nox != BorderLineStyle.None)
                    {
                        BorderLine value = this.Tables.aob(side, true);
                        cellBorders.i(current2.Value, value);
                    }
                }
            }

            RangeMap<BorderLine> leadingBorders = new RangeMap<BorderLine>();
            IntervalSet<int> leadingIds = this.BuildIndexSet(leading);
            leadingIds.w();
            foreach (KeyValuePair<int, CellRange3> current3 in leadingIds.ay())
            {
                CellStyle style2 = this.Tables.agb(current3.Key);
                if (style2.nqw != null)
                {
                    BorderPair side2 = style2.nqw.nou;
                    if (side2.nox != BorderLineStyle.None)
                    {
                        BorderLine value2 = this.Tables.aob(side2, true);
                        leadingBorders.i(current3.Value, value2);
                    }
                }
            }

            leadingBorders.a(1, 0);
            cellBorders.e(leadingBorders, new Func<BorderLine, BorderLine, BorderLine>(this.MaxBorder));
            result.d(cellBorders);
            IntervalSet<int> spans = this.Pivots.b(mode).au();
            spans.ah(range);
            BorderEdges edges = this.Cache2.dh(range, spans, this.Pivots.a(mode));
            if (edges.b != null)
            {
                result.d(edges.b);
            }

            result.l(extended);
            return result;
        }

        /// <summary>
        /// Both arguments null gives null, and a null target gives a clone of source. Otherwise
        /// target is cloned and aqr(source, true) runs on the clone, so aqr is never called on
        /// either argument itself.
        /// </summary>
        private CellStyle MergeStyles(CellStyle target, CellStyle source)
        {
            if (target == null)
            {
                if (source == null)
                {
                    return null;
                }

                return source.Clone();
            }
            else
            {
                CellStyle merged = target.Clone();
                merged.aqr(source, true);
                return merged;
            }
        }

        /// <summary>
        /// Same as MergeStyles except that aqr gets false. ComputeStylesInto uses it when an
        /// overlay stack is merged onto a cell's own style.
        /// </summary>
        private CellStyle MergeStylesKeepTarget(CellStyle target, CellStyle source)
        {
            if (target == null)
            {
                if (source == null)
                {
                    return null;
                }

                return source.Clone();
            }
            else
            {
                CellStyle merged = target.Clone();
                merged.aqr(source, false);
                return merged;
            }
        }

        /// <summary>
        /// Returns first unless it is null, then second, which may also be null. The nested check
        /// behaves like first ?? second.
        /// </summary>
        private string PickFirstText(string first, string second)
        {
            if (first == null)
            {
                if (second == null)
                {
                    return null;
                }

                return second;
            }
            else
            {
                return first;
            }
        }

        /// <summary>
        /// Matches the requested block against the style ids through MatchRanges with merge on. It
        /// returns that set at once when its l is set. Otherwise each id's um entry is read, and
        /// every nonzero nvd is recorded over a CellRange built from the span (h, j) and the entry
        /// (g from jbr, i from d). Entries whose nvd is 0 are dropped, and the returned set holds
        /// nvd values, not style ids.
        /// </summary>
        public IntervalSet<int> GetFillBlocks(int row, int column, int rowCount, int columnCount)
        {
            List<IndexRange> columnSpans = System.Linq.Enumerable.ToList<IndexRange>(this.RowSpans.ax(column, columnCount, true));
            List<IndexRange> rowSpans = System.Linq.Enumerable.ToList<IndexRange>(this.ColumnSpans.ax(row, rowCount, true));
            IntervalSet<int> styleIds = this.MatchRanges(columnSpans, rowSpans, true);
            if (styleIds.l)
            {
                return styleIds;
            }

            IntervalSet<int> result = new IntervalSet<int>();
            for (int i = 0; i < styleIds.k; i++)
            {
                ValuedRange<int> span = styleIds[i];
                for (int j = 0; j < span.Content.h; j++)
                {
                    int styleId = span.Content[j].jbt;
                    int fill = this.Book.kr.sy.um[styleId].nvd;
                    if (fill != 0)
                    {
                        CellRange block = new CellRange
                        {
                            h = span.Start,
                            j = span.Length,
                            g = span.Content[j].jbr,
                            i = span.Content[j].d
                        };
                        result.ac(block, fill);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns an empty map when drawingHost is null or when its grid is null or has d set.
        /// Otherwise each segment of each column group reads one value block. Each value, with the
        /// segment's jbw.f() keys, goes to drawingHost.dg, and a returned cell is kept as a 1x1
        /// entry only when its e is nonzero.
        /// </summary>
        public RangeMap<PivotCell> GetPivotCells(int row, int column, int rowCount, int columnCount)
        {
            RangeMap<PivotCell> result = new RangeMap<PivotCell>();
            if (this.drawingHost == null)
            {
                return result;
            }

            List<IndexRange> columnSpans = System.Linq.Enumerable.ToList<IndexRange>(this.RowSpans.ax(column, columnCount, true));
            List<IndexRange> rowSpans = System.Linq.Enumerable.ToList<IndexRange>(this.ColumnSpans.ax(row, rowCount, true));
            PivotGrid<int> grid = this.drawingHost.dg(columnSpans, rowSpans);
            if (grid == null || grid.d)
            {
                return result;
            }

            for (int i = 0; i < grid.jdn.Count; i++)
            {
                ColumnSpanGroup<int> group = grid.jdn[i];
                for (int j = 0; j < group.Segments.Count; j++)
                {
                    int startRow = group.Segments[j].jbu;
                    int segmentLength = group.Segments[j].d;
                    IList<int> keys = group.Segments[j].jbw.f();
                    // values is indexed [l, k], with l the offset from startRow and k the offset
                    // from group.Start. Example: a segment at jbu 10 with d 2 in a group at Start
                    // 3 with Length 2 visits (10,3), (11,3), (10,4), (11,4) in that order.
                    object[,] values = this.GetValueArray(startRow, group.Start, segmentLength, group.Length, false);
                    for (int k = 0; k < group.Length; k++)
                    {
                        int currentColumn = group.Start + k;
                        for (int l = 0; l < segmentLength; l++)
                        {
                            object value = values[l, k];
                            int currentRow = startRow + l;
                            PivotCell cell = this.drawingHost.dg(keys, currentRow, currentColumn, value);
                            if (cell != null && cell.e != 0)
                            {
                                result.g(new CellRange(currentRow, currentColumn, 1, 1), cell);
                            }
                        }
                    }
                }
            }

            return result;
        }
    }
}
