/*
 * Stretches a line's glyph runs so their content width comes close to a target width, by widening
 * glyph advances and keeping each run's Length and the ref content width in step. JustifyGlyphRuns
 * first scans backward to find the range to justify. That range starts after the last plain tab
 * and drops trailing runs that have no advance. It then tries kashida expansion. Otherwise it
 * applies the extension strategy: Normal and None stretch whitespace, then spread what is left
 * between clusters, then stretch whitespace again; Excel widens the space before each word;
 * EastAsianExcel also adds gaps around wide characters. After advances change, SetPlacementLeft
 * restores the line start. The two internal wrappers pass a TextLine's Height or a LineSection's
 * ContentLength as the width, call JustifyRuns, and write the result back.
 */
using System;
using System.Linq;

namespace GrapeCity.Documents.Text
{
    public partial class TextLayout
    {
        /// <summary>
        /// 调整行中各GlyphRun的字符间距，使内容宽度接近<paramref name="targetWidth"/>
        /// </summary>
        /// <param name="runs">行中的GlyphRun。</param>
        /// <param name="contentWidth">当前内容宽度，返回调整后的宽度</param>
        /// <param name="targetWidth">目标宽度</param>
        /// <param name="applyLeftPlacement">如果为true，两端也分配间距</param>
        private void JustifyGlyphRuns(GlyphRun[] runs, ref float contentWidth, float targetWidth, bool applyLeftPlacement)
        {
            // diff is the width still to fill. zeroPoint is read from MaxHeight and is used
            // throughout as the threshold below which a width or a pool counts as empty. A line
            // already within that threshold of the target, or wider than it, is left untouched.
            float diff = targetWidth - contentWidth;
            float zeroPoint = MaxHeight;

            if (diff < zeroPoint)
                return;

            // Flags and formats are indexed by a glyph's CodePointIndex. rtl is the paragraph
            // direction, and each run's RightToLeft is compared against it.
            var codePointFlags = CodePointFlagValues;
            var formats = CodePointFormats;
            var count = runs.Length;
            bool rtl = isRightToLeft;
            // firstIndex and index bound the inclusive range of runs that every later pass works
            // on. The backward scan below can raise firstIndex (after a tab) and lower index
            // (trailing runs with no advance).
            int firstIndex = 0;
            int index = count - 1;
            // hasAdvance records that some glyph with positive advance was seen, whitespace
            // included. hasRunContainsAdvance records visible non-whitespace content. Once that is
            // true, the scan only keeps looking for a tab further back.
            bool hasAdvance = false;
            bool hasRunContainsAdvance = false;

            // 从后向前，查找Tab以及可见字符
            for (int i = index; i >= 0; i--)
            {
                var run = runs[i];

                // Inline objects and ellipsis runs have no glyphs to inspect here, so a Length
                // above zeroPoint is taken as visible content. Earlier runs are then no longer
                // trimmed from the range.
                if (run.InlineObject != null || run.IsEllipsis)
                {
                    if (run.Length > zeroPoint)
                    {
                        hasAdvance = true;// 行中有内容
                        hasRunContainsAdvance = true;
                    }

                    continue;
                }

                if (run.IsTab)
                {
                    // A tab that aligns content, or a tab that is the last run still in range,
                    // ends justification with nothing changed. Any other tab makes the range start
                    // at the run after it, so text before the tab keeps its positions.
                    if (run.TabWithAlignment || i == index)
                        return; // 对齐Tab或行尾的Tab不处理

                    firstIndex = i + 1; // run.IsTab的下一个run
                    break;
                }

                // Until visible content is found, each run is searched glyph by glyph. A
                // whitespace glyph with advance sets hasAdvance but the search continues for a
                // non-whitespace one.
                if (!hasRunContainsAdvance)
                {
                    var gi = run.FirstGlyph;

                    for (int j = 0; j < run.GlyphCount; j++)
                    {
                        if (gi.GlyphAdvance > 0)
                        {
                            hasAdvance = true;

                            if ((codePointFlags[gi.CodePointIndex] & GrapeCity.Documents.Text.CodePointFlags.Whitespace) == 0)
                            {
                                hasRunContainsAdvance = true;
                                break;
                            }
                        }

                        gi = gi.NextGlyph;
                    }

                    // A run checked while no positive-advance glyph has yet been seen from the
                    // line end is dropped from the range. For example, with runs [text,
                    // zero-width], index moves from 1 to 0. Once hasAdvance is set, no further run
                    // is trimmed.
                    if (!hasAdvance)
                        index = i - 1; // 忽略不可见文字
                }
            }

            // A line holding only whitespace or zero-advance glyphs is not justified.
            if (!hasRunContainsAdvance)
                return; // "   ", 忽略对齐

            // The first run's Offset is saved so that SetPlacementLeft can reposition the runs
            // from the same start after advances grow. When that run's direction differs from the
            // paragraph's, subtracting its Length gives the logical line start.
            var firstRun = runs[firstIndex];
            // 保存行头的PlacementLeft
            float placementLeft = firstRun.Offset;

            if (firstRun.RightToLeft != isRightToLeft)
                placementLeft -= firstRun.Length; // 为了转换rtl处理，计算逻辑行头部

            // Kashida expansion is tried first, with diff and contentWidth passed by ref. When
            // TryExpandWithKashidas returns true, only the start position is restored and no
            // strategy below runs.
            if (TryExpandWithKashidas(runs, firstIndex, ref diff, ref contentWidth))
            {
                SetPlacementLeft(runs, firstIndex, placementLeft);
                return;
            }

            // Normal and None share the three-stage pass below. Excel and EastAsianExcel
            // distribute the difference over gaps instead. Any other strategy value goes straight
            // to the final SetPlacementLeft.
            var strategy = extensionStrategy;

            if (strategy == TextExtensionStrategy.None || strategy == TextExtensionStrategy.Normal)
            {
                // 去掉空白字符的宽度
                float diffNaSpace = 0;

                // Stage one measures whitespace. It sums the width (NaSpace times advance) of
                // every visible whitespace cluster and subtracts it from its run's Length, so the
                // runs temporarily hold their width without spaces. Only the first
                // positive-advance glyph of each grapheme counts: codePointAvincent is set at each
                // GraphemeStart and cleared once that glyph has been used.
                for (int i = firstIndex; i <= index; i++)
                {
                    var run = runs[i];
                    if (run.InlineObject != null || run.IsEllipsis)
                        continue;

                    var gi = run.FirstGlyph;
                    var count2 = run.GlyphCount;
                    float sp = 0;
                    bool codePointAvincent = false;

                    for (int j = 0; j < count2; j++)
                    {
                        var flags = codePointFlags[gi.CodePointIndex];

                        if ((flags & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart) != 0)
                            codePointAvincent = true;

                        if (gi.GlyphAdvance > 0 && codePointAvincent)
                        {
                            if ((flags & GrapeCity.Documents.Text.CodePointFlags.Whitespace) != 0)
                            {
                                sp += formats[gi.CodePointIndex].NaSpace * gi.GlyphAdvance;
                            }

                            codePointAvincent = false;
                        }

                        gi = gi.NextGlyph;
                    }

                    // Run lengths and the pool shrink together here, and the matching loop below
                    // adds the new widths back to the same runs.
                    run.Length -= sp;
                    diffNaSpace += sp;
                }

                // 拉伸空白字符
                float adjust2 = 0;
                bool isStretchPattern2 = true;

                // If any whitespace was measured, it is given back stretched. The new total is
                // diff plus the removed width, capped at (maxExpansionRatio + 1) times that width.
                // Example: removed 10, diff 20 and maxExpansionRatio 1 give min(30, 20) = 20, so
                // the spaces at most double.
                if (diffNaSpace > 0)
                {
                    // isStretchPattern2 set to false marks that the line has spaces, which enables
                    // the final uncapped stretch stage.
                    isStretchPattern2 = false;
                    contentWidth -= diffNaSpace;
                    diff = Math.Min(diff + diffNaSpace, (maxExpansionRatio + 1) * diffNaSpace);
                    for (int i = firstIndex; i <= index; i++)
                    {
                        var run = runs[i];
                        if (run.InlineObject != null || run.IsEllipsis)
                            continue;

                        var gi = run.FirstGlyph;
                        var count2 = run.GlyphCount;
                        float sp = 0;
                        bool codePointAvincent = false;

                        for (int j = 0; j < count2; j++)
                        {
                            if ((codePointFlags[gi.CodePointIndex] & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart) != 0)
                                codePointAvincent = true;

                            if (gi.GlyphAdvance > 0 && codePointAvincent)
                            {
                                if ((codePointFlags[gi.CodePointIndex] & GrapeCity.Documents.Text.CodePointFlags.Whitespace) != 0)
                                {
                                    // 按原宽度比例分配
                                    float naSpace = formats[gi.CodePointIndex].NaSpace;
                                    int glyphAdvance = gi.GlyphAdvance;

                                    // Each whitespace advance is scaled by diff / diffNaSpace.
                                    // Both values shrink as glyphs are processed, so rounding
                                    // error carries to the next space. Example: two spaces of
                                    // advance 500 with NaSpace 0.01 (width 5 each, pool 10) and
                                    // diff 20: the first becomes 1000, leaving diff 10 and pool 5,
                                    // and the second also becomes 1000. The guard keeps an almost
                                    // empty pool from being divided by; the advance then stays
                                    // unchanged.
                                    if (diffNaSpace >= zeroPoint)
                                        gi.GlyphAdvance = (int)(diff * glyphAdvance / diffNaSpace + 0.5f);

                                    diffNaSpace -= naSpace * glyphAdvance;
                                    // naSpace now holds the glyph's new width, which is taken from
                                    // diff and added back to the run's Length.
                                    naSpace *= gi.GlyphAdvance;

                                    diff -= naSpace;
                                    sp += naSpace;
                                }

                                codePointAvincent = false;
                            }

                            gi = gi.NextGlyph;
                        }

                        run.Length += sp;
                        adjust2 += sp;
                    }

                    contentWidth += adjust2;
                }

                // diff is recomputed from the real widths, because rounding or the expansion cap
                // may have left part of the target unfilled.
                diff = targetWidth - contentWidth;
                if (diff < zeroPoint)
                {
                    SetPlacementLeft(runs, firstIndex, placementLeft);
                    return;
                }

                // 在字符簇之间分配剩余宽度，窄字符与宽字符分开计算
                diffNaSpace = 0;
                float wideSpace = 0;

                for (int i = firstIndex; i <= index; i++)
                {
                    var run = runs[i];

                    if (run.InlineObject != null)
                        continue;

                    var gi = run.FirstGlyph;
                    // AvgCharWidth comes from the run's own font, so each run's gaps are sized in
                    // that font's glyph units.
                    int avgCharWidth = run.Format.Font.AvgCharWidth;
                    var count2 = run.GlyphCount;
                    int narrowUnits = 0;
                    int wideUnits = 0;
                    int narrowPending = 0;
                    int widePending = 0;
                    bool codePointAvincent = false;

                    for (int j = 0; j < count2; j++)
                    {
                        var flags = codePointFlags[gi.CodePointIndex];
                        // Glyphs flagged Arabic never open a gap, so Arabic text receives no
                        // letter spacing in this stage.
                        bool hasAdvanceNotArabic = gi.GlyphAdvance > 0 && (flags & GrapeCity.Documents.Text.CodePointFlags.Arabic) == 0;

                        if ((flags & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart) != 0)
                            codePointAvincent = true;

                        if (hasAdvanceNotArabic && codePointAvincent)
                        {
                            narrowUnits += narrowPending;
                            wideUnits += widePending;

                            // Masking with NeutralWidth and comparing to Wide sorts every other
                            // width class, including ambiguous or neutral ones, into the narrow
                            // pool.
                            if ((flags & GrapeCity.Documents.Text.CodePointFlags.NeutralWidth) == GrapeCity.Documents.Text.CodePointFlags.Wide)
                            {
                                widePending = avgCharWidth;
                                narrowPending = 0;
                            }
                            else
                            {
                                narrowPending = avgCharWidth;
                                widePending = 0;
                            }

                            codePointAvincent = false;
                        }

                        gi = gi.NextGlyph;
                    }

                    // The pending gap after a run's last cluster is dropped when the range is a
                    // single run, halved for the first and last run of the range, and kept whole
                    // for inner runs. Example: avgCharWidth 500 in the first of three runs gives a
                    // trailing 250.
                    if (firstIndex == index)
                    {
                        narrowPending = 0;
                        widePending = 0;
                    }
                    else if (i == firstIndex || i == index)
                    {
                        narrowPending /= 2;
                        widePending /= 2;
                    }

                    // Units become widths through the run format's NaSpace, the same scale the
                    // whitespace stages multiply advances by.
                    float scale = run.Format.NaSpace;
                    diffNaSpace += (narrowUnits + narrowPending) * scale;
                    wideSpace += (wideUnits + widePending) * scale;
                }

                float totalSpace = diffNaSpace + wideSpace;

                // diff is split between the pools in proportion to their size. The narrow share is
                // capped at maxCompressionRatio times the narrow pool, and wideDiff receives the
                // rest. Example: diff 30, narrow 10, wide 20, maxCompressionRatio 0.5: narrow gets
                // min(10, 5) = 5 and wide gets 25.
                if (totalSpace >= zeroPoint)
                {
                    float wideDiff = diff;
                    diff = Math.Min(diff * diffNaSpace / totalSpace, diffNaSpace * maxCompressionRatio);
                    wideDiff -= diff;
                    adjust2 = 0;

                    // This distribution pass walks glyphs exactly like the counting pass, so each
                    // counted unit receives an allocation and both pools run down to about zero.
                    for (int i = firstIndex; i <= index; i++)
                    {
                        var run = runs[i];

                        if (run.InlineObject != null)
                            continue;

                        var gi = run.FirstGlyph;
                        GlyphInfo prevGlyph = null;
                        int avgCharWidth = run.Format.Font.AvgCharWidth;
                        var count2 = run.GlyphCount;
                        float scale = run.Format.NaSpace;
                        float space, remaining;
                        bool prevNarrow = false;
                        bool prevWide = false;
                        bool codePointAvincent = false;

                        for (int j = 0; j < count2; j++)
                        {
                            var flags = codePointFlags[gi.CodePointIndex];
                            bool hasAdvanceNotArabic = gi.GlyphAdvance > 0 && (flags & GrapeCity.Documents.Text.CodePointFlags.Arabic) == 0;

                            // prevGlyph is the glyph just before the new grapheme, which is the
                            // last glyph of the previous cluster. The gap that belongs to that
                            // cluster is added to its advance.
                            if ((flags & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart) != 0)
                            {
                                prevGlyph = gi.PrevGlyph;
                                codePointAvincent = true;
                            }

                            if (hasAdvanceNotArabic && codePointAvincent)
                            {
                                // The gap takes its share from the pool of the previous cluster's
                                // class. It gets remaining * avgCharWidth / space glyph units. The
                                // pool then loses one unit, and remaining loses what was given.
                                // Example: remaining 5, space 10, avgCharWidth 500, scale 0.01
                                // gives 250 units and width 2.5, leaving space 5 and remaining
                                // 2.5.
                                if (prevNarrow || prevWide)
                                {
                                    if (prevNarrow)
                                    {
                                        space = diffNaSpace;
                                        remaining = diff;
                                    }
                                    else
                                    {
                                        space = wideSpace;
                                        remaining = wideDiff;
                                    }

                                    if (space >= zeroPoint)
                                    {
                                        float sp = scale;
                                        // 按比例分配
                                        int glyphAdvance = (int)(remaining * avgCharWidth / space + 0.5f);

                                        space -= sp * avgCharWidth;
                                        sp *= glyphAdvance;

                                        remaining -= sp;
                                        prevGlyph.GlyphAdvance += glyphAdvance;
                                        run.Length += sp;
                                        adjust2 += sp;
                                    }

                                    // space and remaining are local copies, so the reduced values
                                    // are written back to the variables of the class they came
                                    // from.
                                    if (prevNarrow)
                                    {
                                        diffNaSpace = space;
                                        diff = remaining;
                                    }
                                    else
                                    {
                                        wideSpace = space;
                                        wideDiff = remaining;
                                    }
                                }

                                // The current cluster's class decides which pool pays for the gap
                                // that follows it.
                                prevWide = (flags & GrapeCity.Documents.Text.CodePointFlags.NeutralWidth) == GrapeCity.Documents.Text.CodePointFlags.Wide;
                                prevNarrow = !prevWide;

                                codePointAvincent = false;
                            }

                            gi = gi.NextGlyph;
                        }

                        // This is the trailing gap after the run's last cluster, matching the
                        // pending unit from the counting pass. It is skipped for a single-run
                        // range because it was not counted there.
                        if ((firstIndex != index) && (prevNarrow || prevWide))
                        {
                            if (prevNarrow)
                            {
                                space = diffNaSpace;
                                remaining = diff;
                            }
                            else
                            {
                                space = wideSpace;
                                remaining = wideDiff;
                            }

                            if (space >= zeroPoint)
                            {
                                float sp = scale;

                                // First and last runs get a half unit on their last glyph. In the
                                // direction pairs tested below, every glyph of the run is also
                                // shifted by that amount. Because the advance and the placement
                                // grow together, the new space lands at the run's other end.
                                if (i == firstIndex || i == index)
                                {
                                    avgCharWidth /= 2;
                                    int glyphAdvance = (int)(remaining * avgCharWidth / space + 0.5f);

                                    space -= sp * avgCharWidth;
                                    sp *= glyphAdvance;

                                    remaining -= sp;
                                    run.LastGlyph.GlyphAdvance += glyphAdvance;

                                    if ((!run.RightToLeft && ((i == firstIndex && rtl) || (i == index && !rtl)))
                                        || (run.RightToLeft && ((i == firstIndex && !rtl) || (i == index && rtl))))
                                    {
                                        gi = run.FirstGlyph;

                                        for (int j = 0; j < count2; j++)
                                        {
                                            gi.XPlacement += glyphAdvance;
                                            gi = gi.NextGlyph;
                                        }
                                    }
                                }
                                else
                                {
                                    // Inner runs get a whole unit on the last glyph, and all their
                                    // glyphs shift by half of it. The added space is thus split
                                    // between the two ends of the run.
                                    int glyphAdvance = (int)(remaining * avgCharWidth / space + 0.5f);

                                    space -= sp * avgCharWidth;
                                    sp *= glyphAdvance;

                                    remaining -= sp;
                                    run.LastGlyph.GlyphAdvance += glyphAdvance;

                                    glyphAdvance /= 2;

                                    gi = run.FirstGlyph;

                                    for (int j = 0; j < count2; j++)
                                    {
                                        gi.XPlacement += glyphAdvance;
                                        gi = gi.NextGlyph;
                                    }
                                }

                                run.Length += sp;
                                adjust2 += sp;
                            }

                            if (prevNarrow)
                            {
                                diffNaSpace = space;
                                diff = remaining;
                            }
                            else
                            {
                                wideSpace = space;
                                wideDiff = remaining;
                            }
                        }
                    }

                    // If the line is filled after the cluster pass, positions are restored and the
                    // method ends.
                    contentWidth += adjust2;
                    diff = targetWidth - contentWidth;

                    if (diff < zeroPoint)
                    {
                        SetPlacementLeft(runs, firstIndex, placementLeft);
                        return;
                    }
                }

                // 仍有剩余宽度时，再次拉伸空白字符
                if (!isStretchPattern2)
                {
                    // Stage three runs only when the line has whitespace. It measures and removes
                    // the whitespace width again, then stretches the spaces to take everything
                    // still missing, this time without the maxExpansionRatio cap.
                    diffNaSpace = 0;

                    for (int i = firstIndex; i <= index; i++)
                    {
                        var run = runs[i];
                        if (run.InlineObject != null)
                            continue;

                        var gi = run.FirstGlyph;
                        var count2 = run.GlyphCount;
                        float sp = 0;
                        bool codePointAvincent = false;

                        for (int j = 0; j < count2; j++)
                        {
                            var flags = codePointFlags[gi.CodePointIndex];

                            if ((flags & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart) != 0)
                                codePointAvincent = true;

                            if (gi.GlyphAdvance > 0 && codePointAvincent)
                            {
                                if ((flags & GrapeCity.Documents.Text.CodePointFlags.Whitespace) != 0)
                                {
                                    sp += formats[gi.CodePointIndex].NaSpace * gi.GlyphAdvance;
                                }

                                codePointAvincent = false;
                            }

                            gi = gi.NextGlyph;
                        }

                        run.Length -= sp;
                        diffNaSpace += sp;
                    }

                    contentWidth -= diffNaSpace;
                    // diff grows by the removed width, so the rescaled spaces absorb both their
                    // old width and the shortfall.
                    diff += diffNaSpace;
                    adjust2 = 0;

                    for (int i = firstIndex; i <= index; i++)
                    {
                        var run = runs[i];
                        if (run.InlineObject != null)
                            continue;

                        var gi = run.FirstGlyph;
                        var count2 = run.GlyphCount;
                        float sp = 0;
                        bool codePointAvincent = false;

                        for (int j = 0; j < count2; j++)
                        {
                            var flags = codePointFlags[gi.CodePointIndex];

                            if ((flags & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart) != 0)
                                codePointAvincent = true;

                            if (gi.GlyphAdvance > 0 && codePointAvincent)
                            {
                                if ((flags & GrapeCity.Documents.Text.CodePointFlags.Whitespace) != 0)
                                {
                                    // 按原宽度比例分配
                                    float naSpace = formats[gi.CodePointIndex].NaSpace;
                                    int glyphAdvance = gi.GlyphAdvance;

                                    if (diffNaSpace >= zeroPoint)
                                        gi.GlyphAdvance = (int)(diff * glyphAdvance / diffNaSpace + 0.5f);

                                    diffNaSpace -= naSpace * glyphAdvance;
                                    naSpace *= gi.GlyphAdvance;

                                    diff -= naSpace;
                                    sp += naSpace;
                                }

                                codePointAvincent = false;
                            }

                            gi = gi.NextGlyph;
                        }

                        run.Length += sp;
                        adjust2 += sp;
                    }

                    contentWidth += adjust2;
                }
            }
            else if (strategy == TextExtensionStrategy.Excel)
            {
                // For Excel, gapCount counts word gaps: places where a whitespace cluster is
                // followed by a non-whitespace cluster or by an inline object with width. A run
                // whose direction differs from rtl is read from its last glyph backward.
                int gapCount = 0;
                bool afterSpace = false;

                for (int i = firstIndex; i <= index; i++)
                {
                    var run = runs[i];

                    if (run.InlineObject != null)
                    {
                        if (run.Length > zeroPoint && afterSpace)
                        {
                            afterSpace = false;
                            gapCount++;
                        }

                        continue;
                    }

                    bool forward = run.RightToLeft == rtl;
                    var gi = forward ? run.FirstGlyph : run.LastGlyph;
                    var count2 = run.GlyphCount;

                    for (int j = 0; j < count2; j++)
                    {
                        var flags = codePointFlags[gi.CodePointIndex];

                        if (gi.GlyphAdvance > 0 && (flags & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart) != 0)
                        {
                            if ((flags & GrapeCity.Documents.Text.CodePointFlags.Whitespace) != 0)
                            {
                                afterSpace = true;
                            }
                            else if (afterSpace)
                            {
                                afterSpace = false;
                                gapCount++;
                            }
                        }

                        gi = forward ? gi.NextGlyph : gi.PrevGlyph;
                    }
                }

                // Without word gaps nothing has been changed, so the method returns without
                // repositioning.
                if (gapCount == 0)
                    return;

                // With applyLeftPlacement, the divisor counts two more shares than there are gaps,
                // so the real gaps together take less than all of diff. Example: diff 90, one gap,
                // scale 1: three shares, the gap gets 30 and 60 remains.
                if (applyLeftPlacement)
                    gapCount += 2;

                GlyphRun spaceRun = null;
                GlyphInfo spaceGlyph = null;
                afterSpace = false;

                // The last whitespace glyph before each gap is widened by an equal share of what
                // is left, diff / gapCount in width, converted to glyph units through its run's
                // NaSpace. gapCount drops after each gap, so rounding carries to the next.
                // Example: diff 30, NaSpace 0.01, three gaps: 1000 units (width 10), leaving 20
                // for two gaps.
                for (int i = firstIndex; i <= index; i++)
                {
                    var run = runs[i];

                    // An inline object with width closes a gap just as a visible glyph does.
                    // spaceRun and spaceGlyph still point at the last whitespace seen, which may
                    // lie in an earlier run.
                    if (run.InlineObject != null)
                    {
                        if (run.Length > zeroPoint && afterSpace)
                        {
                            float sp = spaceRun.Format.NaSpace;
                            int glyphAdvance = (int)(diff / (sp * gapCount) + 0.5f);
                            spaceGlyph.GlyphAdvance += glyphAdvance;
                            sp *= glyphAdvance;
                            spaceRun.Length += sp;
                            contentWidth += sp;
                            diff -= sp;
                            afterSpace = false;
                            gapCount--;
                        }

                        continue;
                    }

                    run.SetupGlyphs();
                    bool forward = run.RightToLeft == rtl;
                    var gi = forward ? run.FirstGlyph : run.LastGlyph;
                    var count2 = run.GlyphCount;

                    for (int j = 0; j < count2; j++)
                    {
                        var flags = codePointFlags[gi.CodePointIndex];

                        if (gi.GlyphAdvance > 0 && (flags & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart) != 0)
                        {
                            if ((flags & GrapeCity.Documents.Text.CodePointFlags.Whitespace) != 0)
                            {
                                // Only the latest whitespace glyph is remembered, so in a sequence
                                // of spaces only the last one is widened.
                                spaceRun = run;
                                spaceGlyph = gi;
                                afterSpace = true;
                            }
                            else if (afterSpace)
                            {
                                float sp = spaceRun.Format.NaSpace;
                                int glyphAdvance = (int)(diff / (sp * gapCount) + 0.5f);
                                spaceGlyph.GlyphAdvance += glyphAdvance;
                                sp *= glyphAdvance;
                                spaceRun.Length += sp;
                                contentWidth += sp;
                                diff -= sp;
                                afterSpace = false;
                                gapCount--;
                            }
                        }

                        gi = forward ? gi.NextGlyph : gi.PrevGlyph;
                    }
                }
            }
            else if (strategy == TextExtensionStrategy.EastAsianExcel)
            {
                // EastAsianExcel counts a gap after whitespace, after every wide cluster followed
                // by content, and between a narrow cluster and a following wide one. Consecutive
                // narrow clusters get no gap. Inline objects with width count as narrow content.
                int gapCount = 0;
                bool afterSpace = false;
                bool afterNarrow = false;
                bool afterWide = false;

                for (int i = firstIndex; i <= index; i++)
                {
                    var run = runs[i];

                    if (run.InlineObject != null)
                    {
                        if (run.Length > zeroPoint)
                        {
                            if (afterSpace || afterWide)
                                gapCount++;

                            afterSpace = false;
                            afterNarrow = true;
                            afterWide = false;
                        }

                        continue;
                    }

                    bool forward = run.RightToLeft == rtl;
                    var gi = forward ? run.FirstGlyph : run.LastGlyph;
                    var count2 = run.GlyphCount;

                    for (int j = 0; j < count2; j++)
                    {
                        var flags = codePointFlags[gi.CodePointIndex];

                        if (gi.GlyphAdvance > 0 && (flags & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart) != 0)
                        {
                            if ((flags & GrapeCity.Documents.Text.CodePointFlags.Whitespace) != 0)
                            {
                                afterSpace = true;
                                afterNarrow = false;
                                afterWide = false;
                            }
                            else if ((flags & GrapeCity.Documents.Text.CodePointFlags.NeutralWidth) == GrapeCity.Documents.Text.CodePointFlags.Wide)
                            {
                                if (afterSpace || afterWide || afterNarrow)
                                    gapCount++;

                                afterSpace = false;
                                afterNarrow = false;
                                afterWide = true;
                            }
                            else
                            {
                                if (afterSpace || afterWide)
                                    gapCount++;

                                afterSpace = false;
                                afterNarrow = true;
                                afterWide = false;
                            }
                        }

                        gi = forward ? gi.NextGlyph : gi.PrevGlyph;
                    }
                }

                // As with Excel, a line without any gap is left unchanged, and applyLeftPlacement
                // adds two unused shares to the divisor.
                if (gapCount == 0)
                    return;

                if (applyLeftPlacement)
                    gapCount += 2;

                // The distribution pass remembers the last space, wide and narrow cluster together
                // with their runs. At each gap, the cluster that precedes it receives diff /
                // gapCount, converted through that run's NaSpace.
                GlyphRun spaceRun = null;
                GlyphInfo spaceGlyph = null;
                GlyphRun wideRun = null;
                GlyphInfo wideGlyph = null;
                GlyphRun narrowRun = null;
                GlyphInfo narrowGlyph = null;
                afterSpace = false;
                afterNarrow = false;
                afterWide = false;

                for (int i = firstIndex; i <= index; i++)
                {
                    var run = runs[i];

                    if (run.InlineObject != null)
                    {
                        // An inline object closes a pending space or wide gap. It then becomes the
                        // narrow predecessor with no glyph (narrowGlyph null), so a later
                        // narrow-to-wide gap lengthens its run directly.
                        if (run.Length > zeroPoint)
                        {
                            if (afterSpace)
                            {
                                float sp = spaceRun.Format.NaSpace;
                                int glyphAdvance = (int)(diff / (sp * gapCount) + 0.5f);
                                spaceGlyph.GlyphAdvance += glyphAdvance;
                                sp *= glyphAdvance;
                                spaceRun.Length += sp;
                                contentWidth += sp;
                                diff -= sp;
                                afterSpace = false;
                                gapCount--;
                            }
                            else if (afterWide)
                            {
                                float sp = wideRun.Format.NaSpace;
                                int glyphAdvance = (int)(diff / (sp * gapCount) + 0.5f);
                                wideGlyph.GlyphAdvance += glyphAdvance;
                                // For a run whose direction differs from rtl, the glyph's
                                // XPlacement moves by the same amount as its advance, which puts
                                // the added space on the glyph's other side.
                                if (wideRun.RightToLeft != rtl)
                                    wideGlyph.XPlacement += glyphAdvance;
                                sp *= glyphAdvance;
                                wideRun.Length += sp;
                                contentWidth += sp;
                                diff -= sp;
                                afterWide = false;
                                gapCount--;
                            }

                            // Under AlignTtb, the object's run gets the per-code-point orientation
                            // setup that narrow clusters also receive. Wide clusters get the
                            // upright setup instead.
                            if (run.Format.AlignTtb)
                                run.SetupGlyphs_TextOrientationFlagsPerCodePoint();

                            narrowRun = run;
                            narrowGlyph = null;
                            afterNarrow = true;
                        }

                        continue;
                    }

                    run.SetupGlyphs();
                    bool forward = run.RightToLeft == rtl;
                    var gi = forward ? run.FirstGlyph : run.LastGlyph;
                    var count2 = run.GlyphCount;

                    for (int j = 0; j < count2; j++)
                    {
                        var flags = codePointFlags[gi.CodePointIndex];

                        if (gi.GlyphAdvance > 0 && (flags & GrapeCity.Documents.Text.CodePointFlags.GraphemeStart) != 0)
                        {
                            if ((flags & GrapeCity.Documents.Text.CodePointFlags.Whitespace) != 0)
                            {
                                spaceRun = run;
                                spaceGlyph = gi;
                                afterSpace = true;
                                afterNarrow = false;
                                afterWide = false;
                            }
                            else if ((flags & GrapeCity.Documents.Text.CodePointFlags.NeutralWidth) == GrapeCity.Documents.Text.CodePointFlags.Wide)
                            {
                                // A wide cluster closes whichever gap is open: one after a space,
                                // after a wide cluster, or after a narrow one.
                                if (afterSpace)
                                {
                                    float sp = spaceRun.Format.NaSpace;
                                    int glyphAdvance = (int)(diff / (sp * gapCount) + 0.5f);
                                    spaceGlyph.GlyphAdvance += glyphAdvance;
                                    sp *= glyphAdvance;
                                    spaceRun.Length += sp;
                                    contentWidth += sp;
                                    diff -= sp;
                                    afterSpace = false;
                                    gapCount--;
                                }
                                else if (afterWide)
                                {
                                    float sp = wideRun.Format.NaSpace;
                                    int glyphAdvance = (int)(diff / (sp * gapCount) + 0.5f);
                                    wideGlyph.GlyphAdvance += glyphAdvance;
                                    if (wideRun.RightToLeft != rtl)
                                        wideGlyph.XPlacement += glyphAdvance;
                                    sp *= glyphAdvance;
                                    wideRun.Length += sp;
                                    contentWidth += sp;
                                    diff -= sp;
                                    gapCount--;
                                }
                                else if (afterNarrow)
                                {
                                    float sp = narrowRun.Format.NaSpace;
                                    // When the narrow predecessor is an inline object there is no
                                    // glyph to widen. The share diff / gapCount is then added to
                                    // that run's Length as a width.
                                    if (narrowGlyph == null)
                                    {
                                        sp = diff / gapCount;
                                    }
                                    else
                                    {
                                        int glyphAdvance = (int)(diff / (sp * gapCount) + 0.5f);
                                        narrowGlyph.GlyphAdvance += glyphAdvance;
                                        if (narrowRun.RightToLeft != rtl)
                                            narrowGlyph.XPlacement += glyphAdvance;
                                        sp *= glyphAdvance;
                                    }
                                    narrowRun.Length += sp;
                                    contentWidth += sp;
                                    diff -= sp;
                                    afterNarrow = false;
                                    gapCount--;
                                }

                                if (run.Format.AlignTtb)
                                    run.SetupGlyphs_UprightOrientation();

                                wideRun = run;
                                wideGlyph = gi;
                                afterWide = true;
                            }
                            else
                            {
                                // A narrow cluster closes only space and wide gaps, so narrow text
                                // stays packed.
                                if (afterSpace)
                                {
                                    float sp = spaceRun.Format.NaSpace;
                                    int glyphAdvance = (int)(diff / (sp * gapCount) + 0.5f);
                                    spaceGlyph.GlyphAdvance += glyphAdvance;
                                    sp *= glyphAdvance;
                                    spaceRun.Length += sp;
                                    contentWidth += sp;
                                    diff -= sp;
                                    afterSpace = false;
                                    gapCount--;
                                }
                                else if (afterWide)
                                {
                                    float sp = wideRun.Format.NaSpace;
                                    int glyphAdvance = (int)(diff / (sp * gapCount) + 0.5f);
                                    wideGlyph.GlyphAdvance += glyphAdvance;
                                    if (wideRun.RightToLeft != rtl)
                                        wideGlyph.XPlacement += glyphAdvance;
                                    sp *= glyphAdvance;
                                    wideRun.Length += sp;
                                    contentWidth += sp;
                                    diff -= sp;
                                    afterWide = false;
                                    gapCount--;
                                }

                                if (run.Format.AlignTtb)
                                    run.SetupGlyphs_TextOrientationFlagsPerCodePoint();

                                narrowRun = run;
                                narrowGlyph = gi;
                                afterNarrow = true;
                            }
                        }

                        gi = forward ? gi.NextGlyph : gi.PrevGlyph;
                    }
                }
            }

            // Every strategy ends here, repositioning the runs from the saved line start after
            // their advances changed.
            SetPlacementLeft(runs, firstIndex, placementLeft);
        }

        internal void JustifyTextLine(TextLine line, float targetWidth, bool applyLeftPlacement)
        {
            // The line's Height is passed in as the content width and receives the adjusted width
            // back.
            float contentWidth = line.Height;
            JustifyRuns(line.GlyphRuns, ref contentWidth, targetWidth, applyLeftPlacement);
            line.Height = contentWidth;
        }

        internal void JustifyLineSection(LineSection section, float targetWidth, bool applyLeftPlacement)
        {
            // Same pattern for a section, with ContentLength as the width in and out.
            float contentWidth = section.ContentLength;
            JustifyRuns(section.GlyphRuns, ref contentWidth, targetWidth, applyLeftPlacement);
            section.ContentLength = contentWidth;
        }
    }
}
