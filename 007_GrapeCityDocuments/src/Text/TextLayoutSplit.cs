using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// The direction the lines of a layout follow one another in. The callers use two sets of
    /// names: <see cref="TopToBottom"/> (also <see cref="LeftToRight"/>) for horizontal lines, the
    /// default, and <see cref="VerticalRightToLeft"/> / <see cref="VerticalLeftToRight"/> (also
    /// <see cref="RightToLeft"/>) for vertical lines. The reading direction of horizontal text is
    /// <see cref="TextLayout.RightToLeft"/>.
    /// </summary>
    public enum FlowDirection
    {
        /// <summary>Horizontal lines, placed from top to bottom (the default).</summary>
        TopToBottom = 0,
        /// <summary>Horizontal lines (the same as <see cref="TopToBottom"/>).</summary>
        LeftToRight = TopToBottom,
        /// <summary>Vertical lines, read top to bottom, placed from right to left.</summary>
        VerticalRightToLeft = 1,
        /// <summary>Vertical lines placed from right to left (the same as <see cref="VerticalRightToLeft"/>).</summary>
        RightToLeft = VerticalRightToLeft,
        /// <summary>Vertical lines, read top to bottom, placed from left to right.</summary>
        VerticalLeftToRight = 2,
    }

    /// <summary>
    /// How <see cref="TextLayout.Split"/> divides a layout between the room it has and the rest,
    /// and the bounds the rest is laid out in.
    /// </summary>
    public class TextSplitOptions
    {
        public TextSplitOptions()
        {
        }

        /// <summary>Options with the rest's bounds of the layout.</summary>
        public TextSplitOptions(TextLayout layout)
        {
            if (layout == null)
                throw new ArgumentNullException(nameof(layout));
            RestMaxWidth = layout.MaxWidth;
            RestMaxHeight = layout.MaxHeight ?? 0f;
            RestMarginLeft = layout.MarginLeft;
            RestMarginTop = layout.MarginTop;
            RestMarginRight = layout.MarginRight;
            RestMarginBottom = layout.MarginBottom;
        }

        /// <summary>A copy of the options.</summary>
        public TextSplitOptions(TextSplitOptions source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            RestMaxWidth = source.RestMaxWidth;
            RestMaxHeight = source.RestMaxHeight;
            RestMarginLeft = source.RestMarginLeft;
            RestMarginTop = source.RestMarginTop;
            RestMarginRight = source.RestMarginRight;
            RestMarginBottom = source.RestMarginBottom;
            RestObjectRects = source.RestObjectRects;
            KeepParagraphLinesTogether = source.KeepParagraphLinesTogether;
            MinLinesInFirstParagraph = source.MinLinesInFirstParagraph;
            MinLinesInLastParagraph = source.MinLinesInLastParagraph;
            AddSpacingAfterLastLine = source.AddSpacingAfterLastLine;
            LineGapBeforeFirstLine = source.LineGapBeforeFirstLine;
        }

        public float? RestMaxWidth { get; set; }

        /// <summary>The height of the rest's bounds; 0 or less: no limit.</summary>
        public float RestMaxHeight { get; set; }

        public float RestMarginLeft { get; set; }

        public float RestMarginTop { get; set; }

        public float RestMarginRight { get; set; }

        public float RestMarginBottom { get; set; }

        /// <summary>The rectangles the rest's lines keep out of.</summary>
        public List<ObjectRect> RestObjectRects { get; set; }

        /// <summary>A paragraph is not split: it goes to the rest whole.</summary>
        public bool KeepParagraphLinesTogether { get; set; }

        /// <summary>The least count of lines of a split paragraph kept before the split (orphans).</summary>
        public int MinLinesInFirstParagraph { get; set; }

        /// <summary>The least count of lines of a split paragraph moved after the split (widows).</summary>
        public int MinLinesInLastParagraph { get; set; }

        /// <summary>The spacing of the last line that stays counts in its height.</summary>
        public bool AddSpacingAfterLastLine { get; set; }

        /// <summary>The rest starts with the line gap before its first line.</summary>
        public bool LineGapBeforeFirstLine { get; set; }
    }

    public partial class TextLayout
    {
        #region more settings
        /// <summary>The first line starts a paragraph (it gets the first line indent).</summary>
        public bool FirstLineIsStartOfParagraph { get; set; } = true;

        /// <summary>The first line gets the line gap of its fonts above it too.</summary>
        public bool LineGapBeforeFirstLine { get; set; }

        /// <summary>
        /// A paragraph's first line with an indent that an object rectangle keeps from starting at its
        /// indent moves down below that rectangle instead of starting beside it.
        /// </summary>
        public bool CanSkipFirstLineWithIndentation { get; set; }

        /// <summary>The last line ends a paragraph (it is not justified).</summary>
        public bool LastLineIsEndOfParagraph { get; set; } = true;

        /// <summary>The factor applied to every font size.</summary>
        public float FontScaleFactor { get; set; } = 1f;

        /// <summary>The spacing of the last line counts in the content height.</summary>
        public bool HonorLastLineSpacing { get; set; }

        /// <summary>The spacing after the last line is added to the content height.</summary>
        public bool AddSpacingAfterLastLine { get; set; }

        /// <summary>When set (greater than 0), every line is this high, and lines follow one another at this distance (no line gap).</summary>
        public float UniformLineSpacing { get; set; }

        /// <summary>When set (greater than 0), lines follow one another at no less than this distance (line gap included).</summary>
        public float MinimalLineSpacing { get; set; }

        /// <summary>
        /// In justified lines, how much a space may be widened, as a part of its width, before
        /// the extra room is spread between letters too (0: spaces take all of it).
        /// </summary>
        public float JustifiedSpaceExtension { get; set; }

        /// <summary>In justified lines, how much the text may be stretched, as a part of the line width (0: no limit).</summary>
        public float JustifiedTextExtension { get; set; }

        /// <summary>The last line of a justified paragraph is justified too (else it is leading aligned).</summary>
        public bool JustifyLastLine { get; set; }

        /// <summary>
        /// The rules lines are broken by. The layout has no dictionary based breaking nor tailoring,
        /// so <see cref="LineBreakingRules.Simplified"/> breaks as <see cref="LineBreakingRules.Unicode"/> does.
        /// </summary>
        public LineBreakingRules LineBreakingRules { get; set; }

        /// <summary>The rules words are told apart by: with <see cref="WordBoundaryRules.Simplified"/> only white space ends a word, not punctuation.</summary>
        public WordBoundaryRules WordBoundaryRules { get; set; }

        /// <summary>The font metrics a line's extent is measured with (<see cref="TextExtensionStrategy.Normal"/>: the font's own ascent, descent and line gap).</summary>
        public TextExtensionStrategy TextExtensionStrategy { get; set; } = TextExtensionStrategy.Normal;

        /// <summary>Words that do not fit a line may run past its end instead of being broken.</summary>
        public bool AllowOverhangingWords { get; set; }

        /// <summary>The character shown where text is cut by truncation.</summary>
        public int EllipsisCharCode { get; set; } = 0x2026;

        /// <summary>
        /// How a line wider than <see cref="MaxWidth"/> is trimmed: by characters or by words, ending
        /// with the <see cref="EllipsisCharCode"/> glyph; <see cref="TrimmingGranularity.None"/> leaves it whole.
        /// </summary>
        public TrimmingGranularity TrimmingGranularity { get; set; }

        /// <summary>The character used for hyphenation.</summary>
        public int HyphenCodePoint { get; set; } = 0x2010;

        /// <summary>
        /// The direction the lines follow one another in (see <see cref="FlowDirection"/>); the
        /// default is <see cref="FlowDirection.TopToBottom"/>.
        /// </summary>
        public FlowDirection FlowDirection { get; set; } = FlowDirection.TopToBottom;

        /// <summary>
        /// True when the lines are laid out vertically. This layout sets its lines horizontally
        /// whatever <see cref="FlowDirection"/> says (vertical layout is not written yet), so the
        /// renderers, which read this to draw the lines, get false.
        /// </summary>
        public bool VerticalDirection => false;

        /// <summary>Sideways text in vertical lines is turned counterclockwise instead of clockwise.</summary>
        public bool RotateSidewaysCounterclockwise { get; set; }

        /// <summary>
        /// Extra spacing after the last line of each paragraph, in the layout's units
        /// (kept in that line's <see cref="TextLine.Spacing"/>). The default is 0.
        /// </summary>
        public float ParagraphSpacing { get; set; }

        /// <summary>True when the layout holds anchored objects (<see cref="AnchoredObjects"/>).</summary>
        public bool HasAnchors => AnchoredObjects.Count > 0;

        /// <summary>True when the content, margins included, fits in <see cref="MaxHeight"/>.</summary>
        public bool ContentHeightFitsInBounds => !MaxHeight.HasValue || ContentY + ContentHeight + MarginBottom <= MaxHeight.Value + 0.01f;

        /// <summary>The formats of the laid out text, with their fonts resolved.</summary>
        public List<TextFormat> Formats { get; } = new List<TextFormat>();

        /// <summary>The count of glyphs in the lines.</summary>
        public int GlyphCount
        {
            get
            {
                int n = 0;
                foreach (var line in _lines)
                    foreach (var run in line.GlyphRuns)
                        n += run.GlyphCount;
                return n;
            }
        }

        /// <summary>
        /// The first glyph of the layout: all glyphs are linked through <see cref="GlyphInfo.NextGlyph"/>
        /// in text order, <see cref="GlyphCount"/> of them.
        /// </summary>
        public GlyphInfo GlyphLinkedList => _lines.Count > 0 ? _firstGlyph : null;
        #endregion

        /// <summary>
        /// Moves the laid out lines and objects, and the layout's text box with them: the left
        /// and top margins grow by the offset and so do the maximum width and height, so the right
        /// and bottom margins keep their size.
        /// </summary>
        public void ApplyOffset(float dx, float dy)
        {
            MarginLeft += dx;
            MarginTop += dy;
            if (MaxWidth.HasValue)
                MaxWidth += dx;
            if (MaxHeight.HasValue)
                MaxHeight += dy;
            foreach (var line in _lines)
            {
                line.X += dx;
                line.Position += dy;
                foreach (var run in line.GlyphRuns)
                    if (run.InlineObject?.ObjectRect != null)
                    {
                        run.InlineObject.ObjectRect.X += dx;
                        run.InlineObject.ObjectRect.Y += dy;
                    }
            }
            foreach (var ao in AnchoredObjects)
                if (ao.ContentObjectRect != null)
                {
                    ao.ContentObjectRect.X += dx;
                    ao.ContentObjectRect.Y += dy;
                    ao.ObjectRect.X += dx;
                    ao.ObjectRect.Y += dy;
                }
            ContentX += dx;
            ContentY += dy;
        }

        /// <summary>
        /// Divides the laid out text: the lines that fit in <see cref="MaxHeight"/> stay, the
        /// rest of the text goes to <paramref name="rest"/>, a new layout with the options' bounds,
        /// laid out. Paragraph lines are kept together and widows and orphans avoided as the
        /// options say. Returns <see cref="SplitResult.FitAll"/> (rest is null) when everything
        /// fits, <see cref="SplitResult.CannotSplit"/> (rest is null) when no line can stay.
        /// </summary>
        public SplitResult Split(TextSplitOptions options, out TextLayout rest)
        {
            rest = null;
            if (options == null)
                throw new ArgumentNullException(nameof(options));
            if (_lines.Count == 0)
                PerformLayout(_useObjectRects);
            int n = CountFittingLines();
            if (n >= _lines.Count)
                return SplitResult.FitAll;
            n = AdjustSplit(n, options);
            if (n <= 0)
                return SplitResult.CannotSplit;

            rest = CreateRest(_lines[n].CodePointIndex, options, _lines[n - 1].LastLineInParagraph);
            _lines.RemoveRange(n, _lines.Count - n);
            LinkGlyphs();
            LastLineIsEndOfParagraph = _lines[n - 1].LastLineInParagraph;
            ComputeContent();
            if (options.AddSpacingAfterLastLine)
                ContentHeight += _lines[n - 1].Spacing;
            rest.PerformLayout(true);
            return SplitResult.Split;
        }

        /// <summary>
        /// Like <see cref="Split"/>, but fills the layout given in <paramref name="rest"/> (or a
        /// new one when it is null) with the rest.
        /// </summary>
        public SplitResult SplitRef(TextSplitOptions options, ref TextLayout rest)
        {
            var result = Split(options, out var made);
            if (made != null && rest != null)
            {
                rest.Clear();
                rest.CopySettings(made);
                rest._inlines.AddRange(made._inlines);
                rest.PerformLayout(true);
            }
            else
                rest = made;
            return result;
        }

        /// <summary>
        /// Takes back the rest that <see cref="Split"/> gave away: this layout holds the whole
        /// text again (it never gave its text away, only its lines) and is laid out anew in its
        /// own bounds.
        /// </summary>
        public void JoinSplit(TextLayout rest)
        {
            if (rest == null)
                throw new ArgumentNullException(nameof(rest));
            LastLineIsEndOfParagraph = rest.LastLineIsEndOfParagraph;
            PerformLayout(_useObjectRects);
        }

        int CountFittingLines()
        {
            if (!MaxHeight.HasValue)
                return _lines.Count;
            float bottom = MaxHeight.Value - MarginBottom + 0.01f;
            int n = 0;
            while (n < _lines.Count && _lines[n].Position + _lines[n].Height <= bottom)
                n++;
            return n;
        }

        int AdjustSplit(int n, TextSplitOptions options)
        {
            if (n <= 0 || n >= _lines.Count)
                return n;
            // The paragraph the cut falls in starts after the last line that ends a paragraph.
            int paraStart = n;
            while (paraStart > 0 && !_lines[paraStart - 1].LastLineInParagraph)
                paraStart--;
            bool cutInside = paraStart < n;
            if (!cutInside)
                return n;
            if (options.KeepParagraphLinesTogether)
                return paraStart;
            int paraEnd = n;
            while (paraEnd < _lines.Count - 1 && !_lines[paraEnd].LastLineInParagraph)
                paraEnd++;
            int after = paraEnd - n + 1;
            if (options.MinLinesInLastParagraph > 0 && after < options.MinLinesInLastParagraph)
                n -= options.MinLinesInLastParagraph - after;
            if (options.MinLinesInFirstParagraph > 0 && n - paraStart < options.MinLinesInFirstParagraph && (paraStart != 0 || !FirstLineIsStartOfParagraph || n - paraStart < options.MinLinesInFirstParagraph))
                n = paraStart;
            return Math.Max(n, 0);
        }

        TextLayout CreateRest(int codePointIndex, TextSplitOptions options, bool startsParagraph)
        {
            var rest = new TextLayout(Resolution);
            rest.CopySettings(this);
            rest.FirstLineIsStartOfParagraph = startsParagraph;
            rest.LastLineIsEndOfParagraph = LastLineIsEndOfParagraph;
            rest.MaxWidth = options.RestMaxWidth;
            rest.MaxHeight = options.RestMaxHeight > 0 ? options.RestMaxHeight : (float?)null;
            rest.MarginLeft = options.RestMarginLeft;
            rest.MarginTop = options.RestMarginTop;
            rest.LineGapBeforeFirstLine = options.LineGapBeforeFirstLine;
            rest.MarginRight = options.RestMarginRight;
            rest.MarginBottom = options.RestMarginBottom;
            if (options.RestObjectRects != null)
                rest.ObjectRects = new List<ObjectRect>(options.RestObjectRects);
            foreach (var inline in _inlines)
            {
                int end = inline.CodePointIndex + inline.CodePointCount;
                if (end <= codePointIndex)
                    continue;
                if (inline is TextRun tr && inline.CodePointIndex < codePointIndex)
                {
                    int skip = codePointIndex - inline.CodePointIndex;
                    int pos = 0;
                    for (int k = 0; k < skip; k++)
                        pos += char.IsHighSurrogate(tr.Text[pos]) && pos + 1 < tr.Text.Length ? 2 : 1;
                    rest.Append(tr.Text.Substring(pos), tr.Format, tr.Tag);
                }
                else if (inline is TextRun whole)
                    rest.Append(whole.Text, whole.Format, whole.Tag);
                else if (inline is InlineObject io)
                    rest.AppendInlineObject(io.Object, io.Width, io.Height, io.Format, io.Tag);
            }
            return rest;
        }

        void CopySettings(TextLayout source)
        {
            Resolution = source.Resolution;
            FontCollection = source.FontCollection;
            DefaultFormat = source.DefaultFormat;
            MaxWidth = source.MaxWidth;
            MaxHeight = source.MaxHeight;
            MarginLeft = source.MarginLeft;
            MarginTop = source.MarginTop;
            MarginRight = source.MarginRight;
            MarginBottom = source.MarginBottom;
            FirstLineIndent = source.FirstLineIndent;
            TextAlignment = source.TextAlignment;
            ParagraphAlignment = source.ParagraphAlignment;
            WrapMode = source.WrapMode;
            LineSpacingScaleFactor = source.LineSpacingScaleFactor;
            FlowDirection = source.FlowDirection;
            RightToLeft = source.RightToLeft;
            FontFallbackScope = source.FontFallbackScope;
            DisableSystemFonts = source.DisableSystemFonts;
            DefaultTabStops = source.DefaultTabStops;
            TabStops = source.TabStops;
            FirstLineIsStartOfParagraph = source.FirstLineIsStartOfParagraph;
            LastLineIsEndOfParagraph = source.LastLineIsEndOfParagraph;
            FontScaleFactor = source.FontScaleFactor;
            HonorLastLineSpacing = source.HonorLastLineSpacing;
            AddSpacingAfterLastLine = source.AddSpacingAfterLastLine;
            LineGapBeforeFirstLine = source.LineGapBeforeFirstLine;
            CanSkipFirstLineWithIndentation = source.CanSkipFirstLineWithIndentation;
            UniformLineSpacing = source.UniformLineSpacing;
            MinimalLineSpacing = source.MinimalLineSpacing;
            JustifiedSpaceExtension = source.JustifiedSpaceExtension;
            JustifiedTextExtension = source.JustifiedTextExtension;
            JustifyLastLine = source.JustifyLastLine;
            LineBreakingRules = source.LineBreakingRules;
            WordBoundaryRules = source.WordBoundaryRules;
            TextExtensionStrategy = source.TextExtensionStrategy;
            AllowOverhangingWords = source.AllowOverhangingWords;
            EllipsisCharCode = source.EllipsisCharCode;
            TrimmingGranularity = source.TrimmingGranularity;
            HyphenCodePoint = source.HyphenCodePoint;
            RotateSidewaysCounterclockwise = source.RotateSidewaysCounterclockwise;
        }
    }
}
