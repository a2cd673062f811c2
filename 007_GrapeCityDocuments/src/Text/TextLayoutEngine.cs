using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Text
{
    public partial class TextLayout
    {
        /// <summary>A format with its font resolved and its metrics in layout units.</summary>
        sealed class ResolvedFormat
        {
            internal TextFormat Format;
            internal Font Font;
            internal FontTables Tables;
            internal KernTable Kern;
            internal GposTable Gpos;
            internal float EmSize;
            internal float UnitsToSize;
            internal float Ascent;
            internal float Descent;
            internal float LineGap;
            internal float Rise;
        }

        /// <summary>One code point laid out: its glyph and advance.</summary>
        sealed class Item
        {
            internal int CodePoint;
            internal int CodePointIndex;
            internal ResolvedFormat Format;
            internal ushort Glyph;
            internal int AdvanceUnits;
            internal float Advance;
            internal bool IsSpace;
            internal bool IsTab;
            internal bool BreakAfter;
            internal InlineObject Object;
            /// <summary>The bidirectional embedding level (odd: right to left).</summary>
            internal byte Level;
            /// <summary>The count of the code points after this one that its glyph (a ligature) shows too.</summary>
            internal int ExtraCodePoints;
            /// <summary>The code point is shown by the glyph of the one before it (a ligature): it has no glyph.</summary>
            internal bool Merged;
        }

        bool _hasBidi;

        /// <summary>
        /// Lays the text out in lines: fonts are resolved (with fallback fonts for characters a
        /// font lacks), glyphs mapped and kerned, lines broken at the width (between words, or
        /// between characters for <see cref="WrapMode.CharWrap"/> and for words longer than the
        /// line), aligned, and placed from the top margin; lines keep out of <see cref="ObjectRects"/>.
        /// Then each anchored object is placed as its positions say (see <see cref="PlaceAnchoredObjects"/>).
        /// With <paramref name="hasObjectRects"/> true, the lines are laid out again to flow around
        /// the objects that wrap with text; with it false the objects are placed only (the caller
        /// gives their rectangles back through <see cref="ObjectRects"/>). Returns false when no line fits.
        /// </summary>
        public bool PerformLayout(bool hasObjectRects = true)
        {
            _useObjectRects = hasObjectRects;
            if (AnchoredObjects.Count == 0)
                return LayoutLines();
            // The objects are placed from the lines laid out without them; the lines then flow around them.
            _anchorsPlaced = false;
            bool fits = LayoutLines();
            PlaceAnchoredObjects();
            _anchorsPlaced = true;
            if (hasObjectRects && AnchoredObjects.Exists(a => a.WrapWithText))
                fits = LayoutLines();
            return fits;
        }

        /// <summary>True once the anchored objects have their rectangles, which the lines then keep out of.</summary>
        bool _anchorsPlaced = true;

        bool LayoutLines()
        {
            _lines.Clear();
            Formats.Clear();
            HasMissingGlyphs = false;
            var items = BuildItems();
            _hasBidi = ResolveBidiLevels(items);
            SetCodePointFormats(items);
            ComputeCodePointFlags(items);
            float y = MarginTop;
            int start = 0;
            bool firstInParagraph = FirstLineIsStartOfParagraph;
            while (start < items.Count || (start == 0 && items.Count == 0))
            {
                if (items.Count == 0)
                    break;
                // The paragraph or forced line ends at a line break code point.
                int end = start;
                while (end < items.Count && !IsLineBreak(items[end].CodePoint))
                    end++;
                bool hardBreak = end < items.Count;
                bool paragraphEnd = hardBreak ? items[end].CodePoint != 0x2028 : LastLineIsEndOfParagraph;
                LayoutParagraph(items, start, end, ref y, firstInParagraph, paragraphEnd);
                // An empty paragraph still takes a line of its format.
                if (start == end)
                    AddEmptyLine(items, end < items.Count ? items[end] : items[end - 1], ref y, paragraphEnd);
                firstInParagraph = paragraphEnd;
                start = hardBreak ? end + 1 : end;
            }
            LinkGlyphs();
            ApplyParagraphAlignment();
            ComputeContent();
            if ((HonorLastLineSpacing || AddSpacingAfterLastLine) && _lines.Count > 0)
                ContentHeight += _lines[_lines.Count - 1].Spacing;
            return _lines.Count > 0 || items.Count == 0;
        }

        CodePointFlags[] _cpFlags = new CodePointFlags[0];
        bool _useObjectRects = true;

        /// <summary>The properties of each code point of the text, set by <see cref="PerformLayout"/>.</summary>
        public CodePointFlags[] CodePointFlags => _cpFlags;

        internal CodePointFlags[] CodePointFlagValues => _cpFlags;

        void ComputeCodePointFlags(List<Item> items)
        {
            var flags = new CodePointFlags[items.Count == 0 ? 0 : items[items.Count - 1].CodePointIndex + 1];
            bool prevSpace = true, prevBreak = true;
            for (int i = 0; i < items.Count; i++)
            {
                var it = items[i];
                int cp = it.CodePoint;
                var f = GrapeCity.Documents.Text.CodePointFlags.None;
                var cat = cp <= 0xFFFF ? System.Globalization.CharUnicodeInfo.GetUnicodeCategory((char)cp)
                    : System.Globalization.CharUnicodeInfo.GetUnicodeCategory(Str(cp), 0);
                bool mark = cat == System.Globalization.UnicodeCategory.NonSpacingMark || cat == System.Globalization.UnicodeCategory.SpacingCombiningMark
                    || cat == System.Globalization.UnicodeCategory.EnclosingMark || cp == 0x200D || (cp >= 0xFE00 && cp <= 0xFE0F);
                if (!mark)
                    f |= GrapeCity.Documents.Text.CodePointFlags.GraphemeStart;
                if (it.IsSpace)
                    f |= GrapeCity.Documents.Text.CodePointFlags.Whitespace;
                if (it.IsTab)
                    f |= GrapeCity.Documents.Text.CodePointFlags.Tabulation;
                if (it.Object != null)
                    f |= GrapeCity.Documents.Text.CodePointFlags.InlineObject;
                if (cp == 0x2028)
                    f |= GrapeCity.Documents.Text.CodePointFlags.LineSeparator;
                if (IsLineBreak(cp))
                    f |= GrapeCity.Documents.Text.CodePointFlags.HiddenWhitespace;
                if (i > 0 && IsLineBreak(items[i - 1].CodePoint))
                    f |= GrapeCity.Documents.Text.CodePointFlags.MustBreak;
                else if (prevBreak && i > 0 && !mark)
                    f |= GrapeCity.Documents.Text.CodePointFlags.CanBreak;
                if (!it.IsSpace && prevSpace && !mark && char.IsLetterOrDigit(Str(cp), 0))
                    f |= GrapeCity.Documents.Text.CodePointFlags.WordStart;
                if (IsIdeographic(cp))
                    f |= GrapeCity.Documents.Text.CodePointFlags.EastAsian | GrapeCity.Documents.Text.CodePointFlags.Wide;
                else if (cp >= 0xFF61 && cp <= 0xFFDC)
                    f |= GrapeCity.Documents.Text.CodePointFlags.EastAsian | GrapeCity.Documents.Text.CodePointFlags.Narrow;
                else
                    f |= GrapeCity.Documents.Text.CodePointFlags.NeutralWidth;
                if (cp >= 0x0600 && cp <= 0x06FF || cp >= 0x0750 && cp <= 0x077F)
                    f |= GrapeCity.Documents.Text.CodePointFlags.Arabic;
                if (cp >= 0x1F300 && cp <= 0x1FAFF || cp >= 0x2600 && cp <= 0x27BF)
                    f |= GrapeCity.Documents.Text.CodePointFlags.ExtendedPictographic;
                flags[it.CodePointIndex] = f;
                prevSpace = it.IsSpace || IsLineBreak(cp) || (WordBoundaryRules == WordBoundaryRules.Unicode && char.IsPunctuation(Str(cp), 0));
                prevBreak = it.BreakAfter;
            }
            _cpFlags = flags;
        }

        static string Str(int cp) => (cp >= 0xD800 && cp <= 0xDFFF) || cp < 0 || cp > 0x10FFFF ? "\uFFFD" : char.ConvertFromUtf32(cp);

        static bool IsLineBreak(int cp) => cp == '\n' || cp == 0x2029 || cp == 0x2028 || cp == 0x0B || cp == 0x0C;

        List<Item> BuildItems()
        {
            // The inlines may have been changed through Inlines: their positions are set again.
            int at = 0;
            foreach (var inline in _inlines)
            {
                inline.CodePointIndex = at;
                if (inline is TextRun run)
                    inline.CodePointCount = CountCodePoints(run.Text);
                at += inline.CodePointCount;
            }
            var items = new List<Item>();
            var resolved = new Dictionary<(TextFormat, Font), ResolvedFormat>();
            int index = 0;
            foreach (var inline in _inlines)
            {
                var format = (inline as FormattableInline)?.Format ?? DefaultFormat;
                if (inline is InlineObject io)
                {
                    var rf = Resolve(resolved, format, null);
                    // An object may allow or forbid breaks around it.
                    if (io.MayNotBreakBefore && items.Count > 0)
                        items[items.Count - 1].BreakAfter = false;
                    else if (items.Count > 0)
                        items[items.Count - 1].BreakAfter = true;
                    items.Add(new Item { CodePoint = 0xFFFC, CodePointIndex = index++, Format = rf, Object = io, Advance = io.Width, BreakAfter = !io.MayNotBreakAfter });
                    continue;
                }
                var text = ((TextRun)inline).Text;
                for (int i = 0; i < text.Length; i++)
                {
                    int cp = text[i];
                    if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                        cp = char.ConvertToUtf32(text[i], text[++i]);
                    if (cp == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        // The CR of a CRLF takes its code point index but makes no item.
                        index++;
                        continue;
                    }
                    if (cp == '\r')
                        cp = '\n';
                    var rf = Resolve(resolved, format, null);
                    if (!IsLineBreak(cp) && cp != '\t' && !IsDefaultIgnorable(cp) && !rf.Font.ContainsCodePoint(cp) && !char.IsControl((char)Math.Min(cp, 0xFFFF)))
                    {
                        var fallback = FindFallback(cp, rf);
                        if (fallback != null)
                            rf = Resolve(resolved, format, fallback);
                        else
                            HasMissingGlyphs = true;
                    }
                    items.Add(MakeItem(cp, index++, rf));
                }
            }
            ApplyJoiningForms(items);
            ApplyKerning(items);
            ApplyBreakRules(items);
            return items;
        }

        const string ClosingPunctuation = ")]}.,;:!?%\u00BB\u2019\u201D\u3001\u3002\uFF0C\uFF0E\uFF09\u300D\u300F\u3011\u3015\u3009\u300B\uFF01\uFF1F\u30FC\u3005";
        const string OpeningPunctuation = "([{\u00AB\u2018\u201C\uFF08\u300C\u300E\u3010\u3014\u3008\u300A";

        /// <summary>
        /// Adjusts the break opportunities: a line may break before an ideograph, but never before
        /// closing punctuation nor after opening punctuation.
        /// </summary>
        static void ApplyBreakRules(List<Item> items)
        {
            for (int i = 0; i < items.Count; i++)
            {
                var it = items[i];
                bool closing = it.CodePoint <= 0xFFFF && ClosingPunctuation.IndexOf((char)it.CodePoint) >= 0;
                bool opening = it.CodePoint <= 0xFFFF && OpeningPunctuation.IndexOf((char)it.CodePoint) >= 0;
                if (opening)
                    it.BreakAfter = false;
                if (i == 0)
                    continue;
                var prev = items[i - 1];
                if (closing && !prev.IsSpace)
                    prev.BreakAfter = false;
                else if (IsIdeographic(it.CodePoint) && !closing && !prev.IsSpace && prev.Object == null
                    && !(prev.CodePoint <= 0xFFFF && OpeningPunctuation.IndexOf((char)prev.CodePoint) >= 0))
                    prev.BreakAfter = true;
            }
        }

        Item MakeItem(int cp, int index, ResolvedFormat rf)
        {
            var it = new Item { CodePoint = cp, CodePointIndex = index, Format = rf };
            it.IsTab = cp == '\t';
            it.IsSpace = cp == ' ' || cp == 0x3000 || cp == '\t' || (cp >= 0x2000 && cp <= 0x200A);
            if (IsLineBreak(cp))
                return it;
            ushort glyph = rf.Tables.MapChar(it.IsTab ? ' ' : (cp == 0xA0 ? (rf.Font.ContainsCodePoint(0xA0) ? 0xA0 : ' ') : cp));
            var f = rf.Format;
            if (IsDefaultIgnorable(cp) && cp != 0xAD)
            {
                // Format characters (zero width space and joiners, direction marks, word
                // joiner, byte order mark) show nothing and take no room; a zero width space
                // is a place to break.
                it.Glyph = rf.Tables.MapChar(' ');
                it.BreakAfter = cp == 0x200B;
                return it;
            }
            if (cp == 0xAD)
            {
                // A soft hyphen shows nothing unless a line breaks after it (see ShowSoftHyphen).
                it.Glyph = rf.Tables.MapChar(' ');
                it.BreakAfter = true;
                return it;
            }
            it.Glyph = glyph;
            it.AdvanceUnits = rf.Tables.GetGlyphWidth(glyph);
            it.Advance = it.AdvanceUnits * rf.UnitsToSize * (f.HasCharWidthFactor ? f.CharWidthFactor : 1f) * f.GlyphAdvanceFactor + f.GlyphAdvanceOffset * Resolution / 72f;
            // Lines may break after spaces and hyphens, and around ideographs.
            it.BreakAfter = it.IsSpace || cp == '-' || cp == 0x2010 || cp == 0xAD || IsIdeographic(cp);
            return it;
        }

        /// <summary>The invisible format characters a layout shows as nothing (U+00AD, U+200B-U+200F, U+202A-U+202E, U+2060-U+2064, U+FEFF).</summary>
        static bool IsDefaultIgnorable(int cp) =>
            cp == 0xAD || (cp >= 0x200B && cp <= 0x200F) || (cp >= 0x202A && cp <= 0x202E) || (cp >= 0x2060 && cp <= 0x2064) || cp == 0xFEFF;

        static bool IsIdeographic(int cp) =>
            (cp >= 0x2E80 && cp <= 0x9FFF) || (cp >= 0xAC00 && cp <= 0xD7AF) || (cp >= 0xF900 && cp <= 0xFAFF)
            || (cp >= 0xFF00 && cp <= 0xFFEF) || (cp >= 0x20000 && cp <= 0x3FFFF);

        void ApplyKerning(List<Item> items)
        {
            for (int i = 1; i < items.Count; i++)
            {
                var a = items[i - 1];
                var b = items[i];
                if (a.Format != b.Format || (a.Format.Kern == null && a.Format.Gpos == null) || a.Object != null || b.Object != null)
                    continue;
                // GPOS pair kerning comes first; the 'kern' table serves fonts without it.
                short k = a.Format.Gpos != null ? a.Format.Gpos.GetKerning(a.Glyph, b.Glyph) : a.Format.Kern.GetKerning(a.Glyph, b.Glyph);
                if (k != 0)
                {
                    a.AdvanceUnits += k;
                    a.Advance += k * a.Format.UnitsToSize;
                }
            }
        }

        ResolvedFormat Resolve(Dictionary<(TextFormat, Font), ResolvedFormat> cache, TextFormat format, Font fallback)
        {
            if (cache.TryGetValue((format, fallback), out var rf))
                return rf;
            var font = fallback ?? format.Font ?? ResolveFontByName(format);
            if (font == null)
                throw new InvalidOperationException("The text format has no font, and no font was found for it.");
            var tables = font.CreateFontTables(TableTag.cmap, TableTag.hmtx, TableTag.kern, TableTag.GPOS, TableTag.GSUB);
            float emSize = (format.FontSizeInGraphicUnits ? format.FontSize : format.FontSize * Resolution / 72f) * FontScaleFactor;
            if (format.Subscript || format.Superscript)
                emSize *= 0.58f;
            float k = emSize / font.UnitsPerEm;
            bool kerning = true;
            if (format.FontFeatures != null)
                foreach (var ff in format.FontFeatures)
                    if (ff.Tag == FeatureTag.kern)
                        kerning = ff.Enabled;
            // Under the Excel strategies a line's extent is the ascent and descent they pick, with no line gap.
            bool extended = font.GetExtensionMetrics(TextExtensionStrategy, out int ascent, out int descent);
            rf = new ResolvedFormat
            {
                Font = font,
                Tables = tables,
                Kern = kerning ? tables.KerningTable : null,
                Gpos = kerning && tables.GlyphPositioning != null && tables.GlyphPositioning.HasKerning ? tables.GlyphPositioning : null,
                EmSize = emSize,
                UnitsToSize = k,
                Ascent = extended ? ascent * k : font.HorizontalAscender * k,
                Descent = extended ? descent * k : font.HorizontalDescender * k,
                LineGap = format.LineGap.HasValue ? format.LineGap.Value * Resolution / 72f : extended ? 0f : font.HorizontalLineGap * k,
                Rise = format.TransverseOffset * Resolution / 72f
                    + (format.Superscript ? font.SuperscriptYOffset * k / 0.58f : format.Subscript ? -font.SubscriptYOffset * k / 0.58f : 0f),
            };
            // The layout's own copy of the format carries the resolved font and its scale.
            rf.Format = new TextFormat(format) { Font = font };
            rf.Format.FontUnitScale = k;
            Formats.Add(rf.Format);
            cache[(format, fallback)] = rf;
            return rf;
        }

        Font ResolveFontByName(TextFormat format)
        {
            var name = format.FontName;
            Font result = null;
            if (!string.IsNullOrEmpty(name))
            {
                result = FontCollection?.FindFamilyName(name, format.FontBold, format.FontItalic);
                if (result == null && (FontCollection == null || !DisableSystemFonts))
                    result = FontCollection.SystemFonts.FindFamilyName(name, format.FontBold, format.FontItalic);
            }
            return result ?? FontCollection?.DefaultFont ?? FontCollection.SystemFonts.DefaultFont;
        }

        Font FindFallback(int cp, ResolvedFormat rf)
        {
            if (FontFallbackScope == FontFallbackScope.None)
                return null;
            bool bold = rf.Format.FontBold, italic = rf.Format.FontItalic;
            var f = rf.Font.ChooseLinkedFont(cp, false)?.Font ?? FontCollection?.ChooseFallbackFont(cp, rf.Font, bold, italic);
            if (f == null && (FontCollection == null || FontFallbackScope == FontFallbackScope.Default))
                f = FontCollection.SystemFonts.ChooseFallbackFont(cp, rf.Font, bold, italic);
            return f;
        }

        /// <summary>Lays out the items from <paramref name="start"/> to <paramref name="end"/> (excluded) as lines.</summary>
        void LayoutParagraph(List<Item> items, int start, int end, ref float y, bool firstInParagraph, bool paragraphEnd)
        {
            int pos = start;
            bool first = firstInParagraph;
            while (pos < end)
            {
                float indent = first ? FirstLineIndent : 0f;
                float lineHeightGuess = items[pos].Format.Ascent + items[pos].Format.Descent;
                GetLineSpan(y, lineHeightGuess, indent, out float left, out float width);
                if (first && indent != 0f && CanSkipFirstLineWithIndentation && !RightToLeft)
                {
                    // Below each rectangle that keeps the line from its indent, until it starts there.
                    while (left != MarginLeft + indent && NextFreeY(y, lineHeightGuess) is float below)
                    {
                        y = below;
                        GetLineSpan(y, lineHeightGuess, indent, out left, out width);
                    }
                }
                int lineEnd = FitLine(items, pos, end, left, width);
                AddLine(items, pos, lineEnd, left, width, ref y, paragraphEnd && lineEnd >= end);
                pos = lineEnd;
                first = false;
            }
        }

        /// <summary>The lowest bottom of the object rectangles that overlap a line at <paramref name="y"/>, or null.</summary>
        float? NextFreeY(float y, float height)
        {
            float? bottom = null;
            foreach (var rc in KeepOutRects())
                if (rc.Bottom > y && rc.Top < y + height && rc.Bottom > (bottom ?? y))
                    bottom = rc.Bottom;
            return bottom;
        }

        /// <summary>
        /// The rectangles lines keep out of: <see cref="ObjectRects"/>, and, when the layout flows
        /// around its anchored objects, the wrap rectangles of those placed that wrap with text.
        /// </summary>
        List<ObjectRect> KeepOutRects()
        {
            var rects = new List<ObjectRect>(ObjectRects);
            if (_useObjectRects && _anchorsPlaced)
                foreach (var ao in AnchoredObjects)
                    if (ao.WrapWithText && ao.ObjectRect != null)
                        rects.Add(ao.GetWrapRect());
            return rects;
        }

        /// <summary>
        /// The start and width of the room for a line at <paramref name="y"/>: the width between
        /// the margins, less the rectangles that overlap the line (the widest free part is used).
        /// </summary>
        void GetLineSpan(float y, float height, float indent, out float left, out float width)
        {
            float l = MarginLeft + (RightToLeft ? 0f : indent);
            float r = MaxWidth.HasValue ? MaxWidth.Value - MarginRight - (RightToLeft ? indent : 0f) : float.PositiveInfinity;
            var free = new List<(float l, float r)> { (l, r) };
            foreach (var rc in KeepOutRects())
            {
                if (rc.Bottom <= y || rc.Top >= y + height)
                    continue;
                var next = new List<(float l, float r)>();
                foreach (var seg in free)
                {
                    if (rc.Right <= seg.l || rc.Left >= seg.r)
                    {
                        next.Add(seg);
                        continue;
                    }
                    if (rc.Left > seg.l)
                        next.Add((seg.l, rc.Left));
                    if (rc.Right < seg.r)
                        next.Add((rc.Right, seg.r));
                }
                free = next;
            }
            if (free.Count == 0)
            {
                left = l;
                width = 0f;
                return;
            }
            var best = free[0];
            foreach (var seg in free)
                if (seg.r - seg.l > best.r - best.l)
                    best = seg;
            left = best.l;
            width = best.r - best.l;
        }

        /// <summary>The end (excluded) of the items that fit in the width, broken as the wrap mode allows.</summary>
        int FitLine(List<Item> items, int start, int end, float left, float width)
        {
            if (WrapMode == WrapMode.NoWrap || float.IsPositiveInfinity(width))
            {
                for (int i = start; i < end; i++)
                {
                    var o = items[i].Object;
                    if (o != null && o.MustBreakBefore && i > start)
                        return i;
                    if (o != null && o.MustBreakAfter && i + 1 < end)
                        return i + 1;
                }
                return end;
            }
            float x = 0f;
            int lastBreak = -1;
            for (int i = start; i < end; i++)
            {
                var it = items[i];
                // An object that must start or end a line breaks it.
                if (i > start && it.Object != null && it.Object.MustBreakBefore)
                    return i;
                if (it.Object != null && it.Object.MustBreakAfter && i + 1 < end)
                    return i + 1;
                float adv = it.IsTab ? TabAdvance(left + x, left, items, i, end, out _) : it.Advance;
                // Spaces at the end of a line may hang past the width.
                if (!it.IsSpace && x + adv > width && i > start)
                {
                    if (WrapMode == WrapMode.WordWrap && lastBreak >= start)
                        return lastBreak + 1;
                    if (AllowOverhangingWords && WrapMode == WrapMode.WordWrap)
                    {
                        // The word runs past the end of the line, to its next break.
                        int e = i;
                        while (e < end && !items[e].BreakAfter)
                            e++;
                        return Math.Min(e + 1, end);
                    }
                    return i;
                }
                x += adv;
                if (it.BreakAfter || WrapMode == WrapMode.CharWrap)
                    lastBreak = i;
            }
            return end;
        }

        /// <summary>
        /// The advance of the tab at <paramref name="index"/>, whose line starts at
        /// <paramref name="lineLeft"/> and which is at <paramref name="x"/>: up to the next tab stop
        /// after x (positions from the left margin), placing the text that follows it (up to the
        /// next tab) as the stop aligns it; past the last stop, up to the next multiple of
        /// <see cref="DefaultTabStops"/>.
        /// </summary>
        float TabAdvance(float x, float lineLeft, List<Item> items, int index, int end, out TabStop stop)
        {
            stop = null;
            float rel = x - MarginLeft;
            if (TabStops != null)
            {
                foreach (var ts in TabStops)
                    if (ts.Position > rel + 0.01f && (stop == null || ts.Position < stop.Position))
                        stop = ts;
            }
            if (stop == null)
            {
                float step = DefaultTabStops > 0 ? DefaultTabStops : 36f;
                float r = x - lineLeft;
                return ((int)Math.Floor(r / step + 0.0001f) + 1) * step - r;
            }
            float room = stop.Position - rel;
            if (stop.Alignment == TabStopAlignment.Leading)
                return room;
            // The width of the text after the tab, up to the next tab (or, for a separator stop,
            // up to the separator character).
            float seg = 0f;
            for (int i = index + 1; i < end && !items[i].IsTab; i++)
            {
                if (stop.Alignment == TabStopAlignment.Separator && items[i].CodePoint == stop.Separator)
                    break;
                seg += items[i].Advance;
            }
            float adv = stop.Alignment == TabStopAlignment.Center ? room - seg / 2f : room - seg;
            return Math.Max(0f, adv);
        }

        void AddEmptyLine(List<Item> items, Item breakItem, ref float y, bool paragraphEnd)
        {
            var rf = breakItem.Format;
            float natural = (rf.Ascent + rf.Descent) * LineSpacingScaleFactor;
            float gapSpacing = rf.LineGap * LineSpacingScaleFactor;
            float height = natural;
            if (UniformLineSpacing > 0f)
            {
                height = UniformLineSpacing;
                gapSpacing = 0f;
            }
            else if (MinimalLineSpacing > natural + gapSpacing)
            {
                height = MinimalLineSpacing;
                gapSpacing = 0f;
            }
            if (LineGapBeforeFirstLine && _lines.Count == 0)
                y += gapSpacing;
            var line = new TextLine
            {
                Position = y,
                X = MarginLeft,
                Height = height,
                Baseline = rf.Ascent * LineSpacingScaleFactor + (height - natural),
                Spacing = gapSpacing + (paragraphEnd ? ParagraphSpacing : 0f),
                CodePointIndex = breakItem.CodePointIndex,
                LastLineInParagraph = paragraphEnd,
            };
            _lines.Add(line);
            y += height + line.Spacing;
        }

        /// <summary>
        /// A line that breaks after a soft hyphen shows it as <see cref="HyphenCodePoint"/> (a
        /// hyphen-minus where the font lacks that).
        /// </summary>
        void ShowSoftHyphen(Item it)
        {
            var rf = it.Format;
            if (HyphenCodePoint <= 0 || rf?.Tables == null)
                return;
            ushort glyph = rf.Tables.MapChar(HyphenCodePoint);
            if (glyph == 0)
                glyph = rf.Tables.MapChar('-');
            it.Glyph = glyph;
            it.AdvanceUnits = rf.Tables.GetGlyphWidth(glyph);
            var f = rf.Format;
            it.Advance = it.AdvanceUnits * rf.UnitsToSize * (f.HasCharWidthFactor ? f.CharWidthFactor : 1f) * f.GlyphAdvanceFactor + f.GlyphAdvanceOffset * Resolution / 72f;
        }

        void AddLine(List<Item> items, int start, int end, float left, float width, ref float y, bool lastInParagraph)
        {
            if (end > start && !lastInParagraph && items[end - 1].CodePoint == 0xAD)
                ShowSoftHyphen(items[end - 1]);
            float ascent = 0f, descent = 0f, gap = 0f;
            for (int i = start; i < end; i++)
            {
                var it = items[i];
                if (it.Object != null)
                {
                    ascent = Math.Max(ascent, it.Object.Height);
                    continue;
                }
                ascent = Math.Max(ascent, it.Format.Ascent + Math.Max(0f, it.Format.Rise));
                descent = Math.Max(descent, it.Format.Descent - Math.Min(0f, it.Format.Rise));
                gap = Math.Max(gap, it.Format.LineGap);
            }
            float natural = (ascent + descent) * LineSpacingScaleFactor;
            float gapSpacing = gap * LineSpacingScaleFactor;
            float lineHeight = natural;
            // A uniform spacing is the whole distance from line to line, gap included; so is a
            // minimal spacing when it is more than the line with its gap.
            if (UniformLineSpacing > 0f)
            {
                lineHeight = UniformLineSpacing;
                gapSpacing = 0f;
            }
            else if (MinimalLineSpacing > natural + gapSpacing)
            {
                lineHeight = MinimalLineSpacing;
                gapSpacing = 0f;
            }
            if (LineGapBeforeFirstLine && _lines.Count == 0)
                y += gapSpacing;
            var line = new TextLine
            {
                Position = y,
                Height = lineHeight,
                // Extra height from the line spacing rules goes above the text.
                Baseline = ascent * LineSpacingScaleFactor + (lineHeight - natural),
                // The paragraph spacing goes after the last line of each paragraph.
                Spacing = gapSpacing + (lastInParagraph ? ParagraphSpacing : 0f),
                CodePointIndex = items[start].CodePointIndex,
                CodePointCount = end - start,
                LastLineInParagraph = lastInParagraph,
            };

            // A line wider than its room is trimmed to end with an ellipsis.
            Item ellipsis = TrimmingGranularity != TrimmingGranularity.None ? TrimLine(items, start, ref end, width) : null;

            // Glyph runs: one per format, with tabs and objects on their own.
            float x = 0f;
            GlyphRun run = null;
            GlyphInfo prev = null;
            // Right-to-left text is put in visual order; a run holds one level.
            int[] order = _hasBidi ? VisualOrder(items, start, end) : null;
            byte runLevel = 0;
            for (int v = start; v < end; v++)
            {
                int i = order != null ? order[v - start] : v;
                var it = items[i];
                // A code point shown by the ligature before it has no glyph of its own.
                if (it.Merged)
                    continue;
                byte level = order != null ? DisplayLevel(items, i, end) : (byte)0;
                bool own = it.IsTab || it.Object != null;
                if (run == null || own || run.IsTab || run.InlineObject != null || !ReferenceEquals(run.Format, it.Format.Format) || run.FontUnitsToSize != it.Format.UnitsToSize || level != runLevel)
                {
                    runLevel = level;
                    run = new GlyphRun
                    {
                        Format = FormatWithFont(it.Format),
                        Offset = x,
                        FontUnitsToSize = it.Format.UnitsToSize,
                        BaselineOffset = it.Format.Rise,
                        CodePointIndex = it.CodePointIndex,
                        IsTab = it.IsTab,
                        InlineObject = it.Object,
                        RightToLeft = (level & 1) != 0,
                    };
                    line.GlyphRuns.Add(run);
                    prev = null;
                }
                TabStop stop = null;
                float adv = it.IsTab ? TabAdvance(left + x, left, items, i, end, out stop) : it.Advance;
                if (it.IsTab)
                    run.TabStop = stop;
                var g = new GlyphInfo
                {
                    GlyphIndex = it.Glyph,
                    GlyphAdvance = it.IsTab && it.Format.UnitsToSize > 0 ? (int)Math.Round(adv / it.Format.UnitsToSize) : AdvanceWithOffset(it),
                    CodePointIndex = it.CodePointIndex,
                    ExtraCodePointCount = it.ExtraCodePoints,
                    Flags = GlyphFlags.ClusterStart | (it.IsTab ? GlyphFlags.IsTab : 0) | (it.Object != null ? GlyphFlags.IsInlineObject : 0),
                    BidiLevel = level,
                    PrevGlyph = prev,
                };
                if (it.CodePointIndex < run.CodePointIndex)
                    run.CodePointIndex = it.CodePointIndex;
                if (prev != null)
                    prev.NextGlyph = g;
                else
                    run.FirstGlyph = g;
                run.LastGlyph = g;
                run.GlyphCount++;
                run.CodePointCount += 1 + it.ExtraCodePoints;
                run.Length += adv;
                prev = g;
                if (it.Object != null)
                    it.Object.ObjectRect = new ObjectRect(left + x, y + line.Baseline - it.Object.Height, it.Object.Width, it.Object.Height) { Tag = it.Object };
                x += adv;
            }

            if (ellipsis != null)
            {
                var er = new GlyphRun
                {
                    Format = FormatWithFont(ellipsis.Format),
                    Offset = x,
                    FontUnitsToSize = ellipsis.Format.UnitsToSize,
                    BaselineOffset = ellipsis.Format.Rise,
                    CodePointIndex = ellipsis.CodePointIndex,
                    IsEllipsis = true,
                };
                var eg = new GlyphInfo { GlyphIndex = ellipsis.Glyph, GlyphAdvance = ellipsis.AdvanceUnits, CodePointIndex = ellipsis.CodePointIndex, Flags = GlyphFlags.ClusterStart, IsEllipsis = true };
                er.FirstGlyph = er.LastGlyph = eg;
                er.GlyphCount = 1;
                er.Length = ellipsis.Advance;
                line.GlyphRuns.Add(er);
                x += ellipsis.Advance;
            }

            // Trailing spaces do not count in the line's width.
            float trailing = 0f;
            for (int i = end - 1; i >= start && items[i].IsSpace; i--)
                trailing += items[i].Advance;
            float lineWidth = Math.Max(0f, x - trailing);
            line.Width = lineWidth;
            var section = new LineSection { ContentLength = lineWidth };
            section.GlyphRuns.AddRange(line.GlyphRuns);
            line.Sections.Add(section);
            foreach (var r in line.GlyphRuns)
            {
                r.LineSection = section;
                r.TrimDecorations = r.Offset >= lineWidth - 0.001f && r.InlineObject == null;
            }

            float room = float.IsPositiveInfinity(width) ? lineWidth : width;
            var align = TextAlignment;
            if (align == TextAlignment.Justified && lastInParagraph && !JustifyLastLine)
                align = TextAlignment.Leading;
            float shift = 0f;
            switch (align)
            {
                case TextAlignment.Leading: shift = RightToLeft ? room - lineWidth : 0f; break;
                case TextAlignment.Trailing: shift = RightToLeft ? 0f : room - lineWidth; break;
                case TextAlignment.Center: shift = (room - lineWidth) / 2f; break;
                case TextAlignment.Justified:
                case TextAlignment.Distributed:
                    Justify(line, items, start, end, room - lineWidth, align == TextAlignment.Distributed, JustifiedSpaceExtension);
                    line.Width = lineWidth = room;
                    break;
            }
            // In a right-to-left line the trailing spaces are at the visual start: they hang
            // out before the line's start edge.
            float hang = order != null && RightToLeft ? trailing : 0f;
            if (order != null)
                foreach (var r in line.GlyphRuns)
                    if (r.RightToLeft)
                        MakeRightToLeft(r);
            if (hang > 0f)
                foreach (var r in line.GlyphRuns)
                    r.TrimDecorations = r.Offset + r.Length <= hang + 0.001f && r.InlineObject == null;
            line.X = left + Math.Max(0f, shift) - hang;
            line.LeadingHang = hang;
            _lines.Add(line);
            y += line.Height + line.Spacing;
        }

        /// <summary>
        /// When the items from <paramref name="start"/> to <paramref name="end"/> are wider than
        /// <paramref name="width"/>, moves <paramref name="end"/> back (a character, or with
        /// <see cref="TrimmingGranularity.Word"/> to the end of a word where one fits) until the kept items and
        /// the ellipsis fit, and returns the ellipsis item in the format of the last item kept; else null.
        /// </summary>
        Item TrimLine(List<Item> items, int start, ref int end, float width)
        {
            if (float.IsPositiveInfinity(width) || end <= start)
                return null;
            float total = 0f;
            for (int i = start; i < end; i++)
                total += items[i].Advance;
            for (int i = end - 1; i >= start && items[i].IsSpace; i--)
                total -= items[i].Advance;
            if (total <= width + 0.001f)
                return null;
            var rf = items[start].Format;
            for (int i = end - 1; i >= start; i--)
                if (items[i].Object == null && items[i].Format?.Tables != null) { rf = items[i].Format; break; }
            if (rf?.Tables == null)
                return null;
            var ell = new Item { CodePoint = EllipsisCharCode, Format = rf, Glyph = rf.Tables.MapChar(EllipsisCharCode) };
            ell.AdvanceUnits = rf.Tables.GetGlyphWidth(ell.Glyph);
            var f = rf.Format;
            ell.Advance = ell.AdvanceUnits * rf.UnitsToSize * (f.HasCharWidthFactor ? f.CharWidthFactor : 1f) * f.GlyphAdvanceFactor + f.GlyphAdvanceOffset * Resolution / 72f;
            int fit = start;
            float x = 0f;
            while (fit < end && x + items[fit].Advance + ell.Advance <= width + 0.001f)
                x += items[fit++].Advance;
            if (TrimmingGranularity == TrimmingGranularity.Word)
            {
                int w = fit;
                while (w > start && !items[w - 1].BreakAfter)
                    w--;
                if (w > start)
                    fit = w;
            }
            // Spaces before the ellipsis are dropped.
            while (fit > start && items[fit - 1].IsSpace)
                fit--;
            end = fit;
            ell.CodePointIndex = items[Math.Max(start, fit - 1)].CodePointIndex;
            return ell;
        }

        /// <summary>
        /// Turns a run built in visual order into a right-to-left run: its glyphs go in logical
        /// order (the first one is the rightmost) and its <see cref="GlyphRun.Offset"/> is its
        /// right end, from where the glyphs advance leftward.
        /// </summary>
        static void MakeRightToLeft(GlyphRun run)
        {
            GlyphInfo first = null, g = run.FirstGlyph;
            for (int k = 0; k < run.GlyphCount && g != null; k++)
            {
                var next = g.NextGlyph;
                g.NextGlyph = first;
                if (first != null)
                    first.PrevGlyph = g;
                g.PrevGlyph = null;
                first = g;
                g = next;
            }
            run.LastGlyph = run.FirstGlyph;
            if (run.LastGlyph != null)
                run.LastGlyph.NextGlyph = null;
            run.FirstGlyph = first;
            run.Offset += run.Length;
        }

        /// <summary>Spreads the extra width over the spaces of the line (over every glyph when distributed or when it has no space).</summary>
        static void Justify(TextLine line, List<Item> items, int start, int end, float extra, bool distributed, float spaceExtension)
        {
            if (extra <= 0f)
                return;
            int last = end - 1;
            while (last >= start && items[last].IsSpace)
                last--;
            int spaces = 0;
            for (int i = start; i < last; i++)
                if (items[i].IsSpace)
                    spaces++;
            // With a space extension limit, spaces that would widen more than that part of
            // their width leave the room to be spread between all the glyphs.
            float spaceWidth = 0f;
            for (int i = start; i < last; i++)
                if (items[i].IsSpace)
                    spaceWidth = Math.Max(spaceWidth, items[i].Advance);
            bool perGlyph = distributed || spaces == 0 || (spaceExtension > 0f && extra / spaces > spaceWidth * spaceExtension);
            int slots = perGlyph ? last - start : spaces;
            if (slots <= 0)
                return;
            float each = extra / slots;
            float shift = 0f;
            foreach (var run in line.GlyphRuns)
            {
                run.Offset += shift;
                var g = run.FirstGlyph;
                for (int k = 0; k < run.GlyphCount && g != null; k++, g = g.NextGlyph)
                {
                    var it = items[start + (g.CodePointIndex - items[start].CodePointIndex)];
                    bool gets = g.CodePointIndex < items[last].CodePointIndex && (perGlyph || it.IsSpace);
                    if (!gets)
                        continue;
                    if (run.FontUnitsToSize > 0)
                        g.GlyphAdvance += (int)Math.Round(each / run.FontUnitsToSize);
                    run.Length += each;
                    shift += each;
                }
            }
        }

        /// <summary>
        /// The glyph's advance in font units with the format's <see cref="TextFormat.GlyphAdvanceFactor"/>
        /// and <see cref="TextFormat.GlyphAdvanceOffset"/> (letter spacing) in it, so that renderers placing glyphs by their advances (times the
        /// format's CharWidthFactor) put them where the layout measured them.
        /// </summary>
        int AdvanceWithOffset(Item it)
        {
            var f = it.Format.Format;
            if ((f.GlyphAdvanceOffset == 0f && f.GlyphAdvanceFactor == 1f) || it.Format.UnitsToSize <= 0f || it.Object != null)
                return it.AdvanceUnits;
            float cwf = f.HasCharWidthFactor ? f.CharWidthFactor : 1f;
            return (int)Math.Round(it.AdvanceUnits * f.GlyphAdvanceFactor + f.GlyphAdvanceOffset * Resolution / 72f / (it.Format.UnitsToSize * cwf));
        }

        static TextFormat FormatWithFont(ResolvedFormat rf)
        {
            if (ReferenceEquals(rf.Format.Font, rf.Font))
                return rf.Format;
            return new TextFormat(rf.Format) { Font = rf.Font };
        }

        void ApplyParagraphAlignment()
        {
            if (!MaxHeight.HasValue || _lines.Count == 0)
                return;
            var lastLine = _lines[_lines.Count - 1];
            float used = lastLine.Position + lastLine.Height - _lines[0].Position;
            float room = MaxHeight.Value - MarginTop - MarginBottom;
            float shift;
            switch (ParagraphAlignment)
            {
                case ParagraphAlignment.Far: shift = room - used; break;
                case ParagraphAlignment.Center: shift = (room - used) / 2f; break;
                default: shift = 0f; break;
            }
            if (shift <= 0f)
                return;
            foreach (var line in _lines)
                line.Position += shift;
        }

        void ComputeContent()
        {
            if (_lines.Count == 0)
            {
                ContentX = MarginLeft;
                ContentY = MarginTop;
                ContentWidth = ContentHeight = 0f;
                return;
            }
            float minX = float.MaxValue, maxX = float.MinValue;
            foreach (var line in _lines)
            {
                minX = Math.Min(minX, line.X + line.LeadingHang);
                maxX = Math.Max(maxX, line.X + line.LeadingHang + line.Width);
            }
            var last = _lines[_lines.Count - 1];
            ContentX = minX;
            ContentY = _lines[0].Position;
            ContentWidth = Math.Max(0f, maxX - minX);
            ContentHeight = last.Position + last.Height - _lines[0].Position;
        }

        /// <summary>
        /// Drops the lines that do not fit in <see cref="MaxHeight"/> (less the bottom margin).
        /// Returns false when no line is left.
        /// </summary>
        public bool Truncate(TrimmingGranularity granularity)
        {
            if (MaxHeight.HasValue)
            {
                float bottom = MaxHeight.Value - MarginBottom;
                int keep = _lines.Count;
                while (keep > 0 && _lines[keep - 1].Position + _lines[keep - 1].Height > bottom + 0.01f)
                    keep--;
                if (keep < _lines.Count)
                {
                    _lines.RemoveRange(keep, _lines.Count - keep);
                    LinkGlyphs();
                    ComputeContent();
                }
            }
            return _lines.Count > 0;
        }

        /// <summary>
        /// Places each anchored object: its left and top are set from the reference its
        /// <see cref="AnchoredObject.HorizontalPosition"/> and <see cref="AnchoredObject.VerticalPosition"/>
        /// name (the character it was appended before and that character's line, the paragraph
        /// holding it, the content area between the margins, the whole box with the margins), at
        /// its offsets, or at the offset itself for the Fixed values; it is then kept within
        /// MinLeft..MaxRight and MinTop..MaxBottom when it is asked to. The object's rectangle goes
        /// in <see cref="AnchoredObject.ContentObjectRect"/>, and with its wrap distances in
        /// <see cref="AnchoredObject.ObjectRect"/>.
        /// </summary>
        void PlaceAnchoredObjects()
        {
            float contentLeft = MarginLeft;
            float contentRight = MaxWidth.HasValue ? MaxWidth.Value - MarginRight : ContentX + ContentWidth;
            float contentTop = MarginTop;
            float contentBottom = MaxHeight.HasValue ? MaxHeight.Value - MarginBottom : ContentY + ContentHeight;
            foreach (var ao in AnchoredObjects)
            {
                float w = ao.Width, h = ao.Height;
                int li = AnchorLine(ao.AnchorIndex);
                TextLine line = li >= 0 ? _lines[li] : null;
                float charLeft = contentLeft, charRight = contentLeft;
                float lineTop = contentTop, lineBottom = contentTop, paraTop = contentTop, paraBottom = contentTop;
                if (line != null)
                {
                    AnchorCharSpan(line, ao.AnchorIndex, out charLeft, out charRight);
                    lineTop = line.Position;
                    lineBottom = line.Position + line.Height;
                    int first = li, last = li;
                    while (first > 0 && !_lines[first - 1].LastLineInParagraph)
                        first--;
                    while (last < _lines.Count - 1 && !_lines[last].LastLineInParagraph)
                        last++;
                    paraTop = _lines[first].Position;
                    paraBottom = _lines[last].Position + _lines[last].Height;
                }

                float left;
                var hp = ao.HorizontalPosition;
                if (hp >= HorizontalPosition.FixedLeft)
                    left = ao.HorizontalOffset - (hp == HorizontalPosition.FixedCenter ? w / 2f : hp == HorizontalPosition.FixedRight ? w : 0f);
                else
                {
                    // Five values per reference: the character, the paragraph, the content, the margin.
                    float l, r;
                    int group = (int)hp / 5, kind = (int)hp % 5;
                    switch (group)
                    {
                        case 0: l = charLeft; r = charRight; break;
                        case 1:
                        case 2: l = contentLeft; r = contentRight; break;
                        default: l = 0f; r = contentRight + MarginRight; break;
                    }
                    // The character's values start with CharCenter; they are put in the others' order:
                    // 0 left in, 1 left out, 2 center, 3 right in, 4 right out.
                    if (group == 0)
                        kind = kind == 0 ? 2 : kind < 3 ? kind - 1 : kind;
                    switch (kind)
                    {
                        case 0: left = l; break;
                        case 1: left = l - w; break;
                        case 2: left = (l + r - w) / 2f; break;
                        case 3: left = r - w; break;
                        default: left = r; break;
                    }
                    left += ao.HorizontalOffset;
                }

                float top;
                var vp = ao.VerticalPosition;
                if (vp >= VerticalPosition.FixedTop)
                    top = ao.VerticalOffset - (vp == VerticalPosition.FixedCenter ? h / 2f : vp == VerticalPosition.FixedBottom ? h : 0f);
                else
                {
                    // Five values per reference (the line, the paragraph, the content, the margin), each
                    // in the order center, top in, top out, bottom in, bottom out.
                    float t, b;
                    switch ((int)vp / 5)
                    {
                        case 0: t = lineTop; b = lineBottom; break;
                        case 1: t = paraTop; b = paraBottom; break;
                        case 2: t = contentTop; b = contentBottom; break;
                        default: t = 0f; b = contentBottom + MarginBottom; break;
                    }
                    switch ((int)vp % 5)
                    {
                        case 0: top = (t + b - h) / 2f; break;
                        case 1: top = t; break;
                        case 2: top = t - h; break;
                        case 3: top = b - h; break;
                        default: top = b; break;
                    }
                    top += ao.VerticalOffset;
                }

                if (ao.KeepInHorizontalBounds)
                {
                    if (left + w > ao.MaxRight)
                        left = ao.MaxRight - w;
                    if (left < ao.MinLeft)
                        left = ao.MinLeft;
                }
                if (ao.KeepInVerticalBounds)
                {
                    if (top + h > ao.MaxBottom)
                        top = ao.MaxBottom - h;
                    if (top < ao.MinTop)
                        top = ao.MinTop;
                }
                ao.ContentObjectRect = new ObjectRect(left, top, w, h) { Tag = ao };
                ao.ObjectRect = new ObjectRect { Left = left - ao.DistanceLeft, Top = top - ao.DistanceTop, Right = left + w + ao.DistanceRight, Bottom = top + h + ao.DistanceBottom, Tag = ao };
            }
        }

        /// <summary>The index of the line holding the code point (the last line for an anchor at the end of the text), or -1 with no lines.</summary>
        int AnchorLine(int codePointIndex)
        {
            for (int i = 0; i + 1 < _lines.Count; i++)
                if (codePointIndex < _lines[i + 1].CodePointIndex)
                    return i;
            return _lines.Count - 1;
        }

        /// <summary>The left and right of the glyph of the code point in its line (the line's end when the code point is not in it).</summary>
        static void AnchorCharSpan(TextLine line, int codePointIndex, out float left, out float right)
        {
            left = right = line.X + line.LeadingHang + line.Width;
            foreach (var run in line.GlyphRuns)
            {
                float x = line.X + run.Offset;
                var g = run.FirstGlyph;
                for (int k = 0; k < run.GlyphCount && g != null; k++, g = g.NextGlyph)
                {
                    float adv = run.GlyphCount == 1 ? run.Length : g.GlyphAdvance * run.FontUnitsToSize;
                    if (codePointIndex >= g.CodePointIndex && codePointIndex <= g.CodePointIndex + g.ExtraCodePointCount)
                    {
                        left = run.RightToLeft ? x - adv : x;
                        right = left + adv;
                        return;
                    }
                    x += run.RightToLeft ? -adv : adv;
                }
            }
        }
    }
}
