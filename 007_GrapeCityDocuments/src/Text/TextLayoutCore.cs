using System;
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// A piece of the text of a <see cref="TextLayout"/>: a run of text, or an object set in the text.
    /// </summary>
    public abstract class Inline
    {
        /// <summary>The index of the inline's first code point in the layout's text.</summary>
        public int CodePointIndex { get; internal set; }

        /// <summary>The count of code points the inline takes.</summary>
        public int CodePointCount { get; internal set; }
    }

    /// <summary>An inline with a format.</summary>
    public abstract class FormattableInline : Inline
    {
        /// <summary>The format; null uses the layout's <see cref="TextLayout.DefaultFormat"/>.</summary>
        public TextFormat Format { get; internal set; }

        /// <summary>Any object the caller attached when appending.</summary>
        public object Tag { get; set; }
    }

    /// <summary>A run of text with one format.</summary>
    public class TextRun : FormattableInline
    {
        internal TextRun(string text, TextFormat format)
        {
            Text = text ?? string.Empty;
            Format = format;
        }

        /// <summary>The run's text; a change shows at the next <see cref="TextLayout.PerformLayout"/>.</summary>
        public string Text { get; set; }
    }

    /// <summary>
    /// An object set in the text like a character: it takes its width and height in the line.
    /// </summary>
    public class InlineObject : FormattableInline
    {
        public InlineObject(object obj, float width, float height)
        {
            Object = obj;
            Width = width;
            Height = height;
        }

        public object Object { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        /// <summary>The rectangle the object takes, set by the layout.</summary>
        public ObjectRect ObjectRect { get; internal set; }

        public bool MustBreakBefore { get; set; }

        public bool MustBreakAfter { get; set; }

        public bool MayNotBreakBefore { get; set; }

        public bool MayNotBreakAfter { get; set; }

        public bool SidewaysInVerticalText { get; set; }
    }

    /// <summary>
    /// One glyph of a laid out run: its index in the font, its advance and placement in font
    /// units, and the code point it comes from. The glyphs of a run form a linked list.
    /// </summary>
    public class GlyphInfo
    {
        public ushort GlyphIndex { get; set; }

        /// <summary>The advance, in font units.</summary>
        public int GlyphAdvance { get; set; }

        /// <summary>The horizontal shift of the glyph from its pen position, in font units.</summary>
        public int XPlacement { get; set; }

        /// <summary>The vertical shift of the glyph (up), in font units.</summary>
        public int YPlacement { get; set; }

        /// <summary>The index of the first code point the glyph shows.</summary>
        public int CodePointIndex { get; set; }

        /// <summary>The count of code points after the first one that the glyph shows too.</summary>
        public int ExtraCodePointCount { get; set; }

        public GlyphFlags Flags { get; set; }

        public byte BidiLevel { get; set; }

        /// <summary>True for the glyph of the ellipsis that ends trimmed text.</summary>
        public bool IsEllipsis { get; internal set; }

        public GlyphInfo NextGlyph { get; set; }

        public GlyphInfo PrevGlyph { get; set; }

        /// <summary>The horizontal advance, in font units (the advance of a glyph in a horizontal line).</summary>
        public int XAdvance => (Flags & GlyphFlags.Vertical) != 0 ? 0 : GlyphAdvance;

        /// <summary>The vertical advance, in font units (the advance of a glyph in a vertical line).</summary>
        public int YAdvance => (Flags & GlyphFlags.Vertical) != 0 ? GlyphAdvance : 0;

        public bool ClusterStart => (Flags & GlyphFlags.ClusterStart) != 0;

        public bool Vertical => (Flags & GlyphFlags.Vertical) != 0;

        public bool EmulatedUpright => (Flags & GlyphFlags.EmulatedUpright) != 0;

        public bool MarkClass => (Flags & GlyphFlags.ClassMask) == GlyphFlags.MarkClass;

        /// <summary>
        /// The horizontal advance of a glyph set upright in vertical text (EmulatedUpright): the
        /// bitmap renderer centres such a glyph on the column by half of it.
        /// </summary>
        internal int HorizontalAdvance { get; set; }

        internal int Width => HorizontalAdvance;
        internal int BearingY => HorizontalAdvance;

        /// <summary>How far the origin of a glyph of a right-to-left run lies left of the pen: its advance.</summary>
        internal int RtlOffset => XAdvance;
        internal int BearingX => XAdvance;

        /// <summary>The extent of the glyph's ink along the line, taken as its advance (the layout keeps no ink bounds).</summary>
        internal int InkWidth => GlyphAdvance;
    }

    /// <summary>
    /// A run of glyphs of one format in a line.
    /// </summary>
    public class GlyphRun
    {
        public TextFormat Format { get; internal set; }

        public GlyphInfo FirstGlyph { get; internal set; }

        public GlyphInfo LastGlyph { get; internal set; }

        public int GlyphCount { get; internal set; }

        /// <summary>The index of the run's first code point.</summary>
        public int CodePointIndex { get; internal set; }

        public int CodePointCount { get; internal set; }

        /// <summary>The run's start from the line's start, in layout units.</summary>
        public float Offset { get; internal set; }

        /// <summary>The run's width, in layout units.</summary>
        public float Length { get; internal set; }

        /// <summary>The factor from font units to layout units for the run's font and size.</summary>
        public float FontUnitsToSize { get; internal set; }

        /// <summary>The shift of the run's baseline from the line's baseline (up), in layout units.</summary>
        public float BaselineOffset { get; internal set; }

        public bool RightToLeft { get; internal set; }

        public bool Vertical { get; internal set; }

        public bool IsVertical => Vertical;

        public bool IsVerticalRun => Vertical;

        /// <summary>True for glyphs set upright in a vertical line by emulation (rotated back).</summary>
        public bool EmulatedUpright { get; internal set; }

        /// <summary>The baseline shift of the run in a vertical line.</summary>
        public float VerticalBaselineOffset { get; internal set; }

        /// <summary>The run is white space at the end of its line: underlines and strikethroughs leave it out.</summary>
        public bool TrimDecorations { get; internal set; }

        /// <summary>Decorations are drawn glyph by glyph (not as one line over the run).</summary>
        public bool DecoratePerGlyph { get; internal set; }

        /// <summary>The run stands for a line break.</summary>
        public bool IsLineBreak { get; internal set; }

        /// <summary>True for a run that draws nothing (a line break).</summary>
        internal bool undocumentedDoNotRender => IsLineBreak;

        /// <summary>The part of the line the run lies in.</summary>
        public LineSection LineSection { get; internal set; }

        /// <summary>The leader of a tab run.</summary>
        public TabStopLeader TabStopLeader => TabStop?.Leader ?? TabStopLeader.None;

        /// <summary>The object of an inline object run; null for text.</summary>
        public InlineObject InlineObject { get; internal set; }

        public bool IsTab { get; internal set; }

        /// <summary>The tab stop a tab run goes to (its alignment and leader), or null for a default stop.</summary>
        public TabStop TabStop { get; internal set; }

        public bool TabWithAlignment => TabStop != null && TabStop.Alignment != TabStopAlignment.Leading;

        public bool IsEllipsis { get; internal set; }

        /// <summary>The glyphs of the run, in order.</summary>
        public IEnumerable<GlyphInfo> Glyphs
        {
            get
            {
                var g = FirstGlyph;
                for (int i = 0; i < GlyphCount && g != null; i++, g = g.NextGlyph)
                    yield return g;
            }
        }
    }

    /// <summary>
    /// A part of a line between the rectangles the line keeps out of: its runs and the width of
    /// their content.
    /// </summary>
    public class LineSection
    {
        /// <summary>The start of the section from the line's start.</summary>
        public float Offset { get; internal set; }

        /// <summary>The width of the section's glyphs, trailing white space left out.</summary>
        public float ContentLength { get; internal set; }

        public List<GlyphRun> GlyphRuns { get; } = new List<GlyphRun>();
    }

    /// <summary>
    /// A line of a laid out text.
    /// </summary>
    public class TextLine
    {
        /// <summary>The top of the line from the top of the layout, in layout units.</summary>
        public float Position { get; internal set; }

        /// <summary>The start of the line from the left of the layout, in layout units.</summary>
        public float X { get; internal set; }

        /// <summary>
        /// The width of the white space that hangs at the visual start of a right-to-left line
        /// (its trailing spaces), before its <see cref="Width"/> of content; 0 otherwise.
        /// </summary>
        internal float LeadingHang { get; set; }

        public float Height { get; internal set; }

        /// <summary>The distance from the top of the line to its baseline.</summary>
        public float Baseline { get; internal set; }

        /// <summary>The width of the line's glyphs.</summary>
        public float Width { get; internal set; }

        /// <summary>The space added after the line (line gap).</summary>
        public float Spacing { get; internal set; }

        public int CodePointIndex { get; internal set; }

        public int CodePointCount { get; internal set; }

        public bool LastLineInParagraph { get; internal set; }

        public List<GlyphRun> GlyphRuns { get; } = new List<GlyphRun>();

        /// <summary>The sections of the line (one: a line is laid out in the widest free part of its room).</summary>
        public List<LineSection> Sections { get; } = new List<LineSection>();
    }

    public partial class TextLayout
    {
        readonly List<Inline> _inlines = new List<Inline>();
        readonly List<TextLine> _lines = new List<TextLine>();
        TextFormat _defaultFormat = new TextFormat();

        public TextLayout() : this(72f)
        {
        }

        /// <summary>A layout whose coordinates are in units of <paramref name="resolution"/> dots per inch.</summary>
        public TextLayout(float resolution)
        {
            Resolution = resolution;
            LineSpacingScaleFactor = 1f;
            WrapMode = WrapMode.WordWrap;
            FontFallbackScope = FontFallbackScope.Default;
        }

        #region settings
        /// <summary>The dots per inch of the layout's coordinates (72: points).</summary>
        public float Resolution { get; set; }

        /// <summary>The fonts that formats naming a font family are resolved in; null uses the system fonts.</summary>
        public FontCollection FontCollection { get; set; }

        internal FontCollection Fonts => FontCollection;

        /// <summary>The format of the text appended without one.</summary>
        public TextFormat DefaultFormat
        {
            get => _defaultFormat;
            set => _defaultFormat = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>The width the text is wrapped to (margins included); null: no limit.</summary>
        public float? MaxWidth { get; set; }

        /// <summary>The height the lines are fitted in (margins included); null: no limit.</summary>
        public float? MaxHeight { get; set; }

        public float MarginLeft { get; set; }

        public float MarginTop { get; set; }

        public float MarginRight { get; set; }

        public float MarginBottom { get; set; }

        /// <summary>The indent of the first line of each paragraph.</summary>
        public float FirstLineIndent { get; set; }

        public TextAlignment TextAlignment { get; set; }

        public ParagraphAlignment ParagraphAlignment { get; set; }

        public WrapMode WrapMode { get; set; }

        /// <summary>The factor applied to the line height.</summary>
        public float LineSpacingScaleFactor { get; set; }

        /// <summary>Paragraphs run right to left: leading alignment is at the right.</summary>
        public bool RightToLeft { get; set; }

        public FontFallbackScope FontFallbackScope { get; set; }

        internal FontFallbackScope ActiveFallbackScope => FontFallbackScope;

        /// <summary>Names of the font families searched only in the layout's collection, not in the system fonts.</summary>
        public bool DisableSystemFonts { get; set; }

        /// <summary>The width of a tab stop when no tab stops are given.</summary>
        public float DefaultTabStops { get; set; } = 36f;

        /// <summary>The tab stops of the paragraphs, with positions from the left margin; null uses <see cref="DefaultTabStops"/> only.</summary>
        public List<TabStop> TabStops { get; set; }

        /// <summary>Rectangles that lines keep out of.</summary>
        public List<ObjectRect> ObjectRects
        {
            get => _objectRects;
            set => _objectRects = value ?? new List<ObjectRect>();
        }
        List<ObjectRect> _objectRects = new List<ObjectRect>();

        /// <summary>Objects anchored in the text (their wrap rectangles are kept out of like <see cref="ObjectRects"/>).</summary>
        public List<AnchoredObject> AnchoredObjects { get; } = new List<AnchoredObject>();
        #endregion

        #region text
        /// <summary>The inlines of the text, in order.</summary>
        internal List<Inline> Inlines => _inlines;

        /// <summary>The count of code points of the text.</summary>
        public int CodePointCount
        {
            get
            {
                int n = 0;
                foreach (var i in _inlines)
                    n += i.CodePointCount;
                return n;
            }
        }

        /// <summary>Appends text; null format uses <see cref="DefaultFormat"/>.</summary>
        public TextRun Append(string text, TextFormat format = null) => Append(text, format, (object)null);

        /// <summary>Appends text with an object attached to it (as <see cref="TextRun.Tag"/>).</summary>
        public TextRun Append(string text, TextFormat format, object tag)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            var run = new TextRun(text, format) { CodePointIndex = CodePointCount, Tag = tag };
            run.CodePointCount = CountCodePoints(text);
            _inlines.Add(run);
            return run;
        }

        /// <summary>
        /// Appends text whose glyph runs carry <paramref name="tag"/> as their format's <see cref="TextFormat.GcTag"/>
        /// (the run gets its own copy of the format).
        /// </summary>
        public TextRun Append(string text, TextFormat format, IGcTag tag) =>
            Append(text, WithGcTag(format, tag), (object)null);

        /// <summary>Appends code points whose glyph runs carry <paramref name="tag"/> as their format's <see cref="TextFormat.GcTag"/>.</summary>
        public TextRun Append(int[] codePoints, int start, int count, TextFormat format, IGcTag tag) =>
            Append(codePoints, start, count, WithGcTag(format, tag), (object)null);

        /// <summary>Appends an object whose format carries <paramref name="tag"/> as its <see cref="TextFormat.GcTag"/>.</summary>
        public InlineObject AppendInlineObject(object obj, float width, float height, TextFormat format, IGcTag tag) =>
            AppendInlineObject(obj, width, height, WithGcTag(format, tag), (object)null);

        TextFormat WithGcTag(TextFormat format, IGcTag tag) =>
            tag == null ? format : new TextFormat(format ?? DefaultFormat) { GcTag = tag };

        /// <summary>Appends <paramref name="count"/> characters of the text from <paramref name="start"/>.</summary>
        public TextRun Append(string text, int start, int count, TextFormat format, object tag = null)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));
            return Append(text.Substring(start, count), format, tag);
        }

        /// <summary>Appends <paramref name="count"/> code points of the array from <paramref name="start"/>.</summary>
        public TextRun Append(int[] codePoints, int start, int count, TextFormat format, object tag = null)
        {
            if (codePoints == null)
                throw new ArgumentNullException(nameof(codePoints));
            var sb = new System.Text.StringBuilder(count);
            for (int i = start; i < start + count; i++)
                sb.Append(char.ConvertFromUtf32(codePoints[i]));
            return Append(sb.ToString(), format, tag);
        }

        /// <summary>Breaks the line without ending the paragraph.</summary>
        public void AppendSoftBreak(TextFormat format = null) => Append("\u2028", format);

        /// <summary>Appends text and ends the paragraph.</summary>
        public void AppendLine(string text, TextFormat format = null)
        {
            Append(text, format);
            Append("\n", format);
        }

        /// <summary>Ends the paragraph.</summary>
        public void AppendLine(TextFormat format = null) => Append("\n", format);

        /// <summary>Appends an object that takes its width and height in the line.</summary>
        public InlineObject AppendInlineObject(object obj, float width, float height) => AppendInlineObject(obj, width, height, null, (object)null);

        /// <summary>Appends an object with the format of its line height and an attached object.</summary>
        public InlineObject AppendInlineObject(object obj, float width, float height, TextFormat format, object tag)
        {
            var io = new InlineObject(obj, width, height) { CodePointIndex = CodePointCount, CodePointCount = 1, Format = format, Tag = tag };
            _inlines.Add(io);
            return io;
        }

        /// <summary>Appends an object anchored at the current end of the text.</summary>
        public AnchoredObject AppendAnchoredObject(float width, float height, bool wrapWithText)
        {
            var ao = new AnchoredObject(width, height) { WrapWithText = wrapWithText, AnchorIndex = CodePointCount };
            AnchoredObjects.Add(ao);
            return ao;
        }

        /// <summary>Removes the text, the lines and the objects.</summary>
        public void Clear()
        {
            _inlines.Clear();
            _lines.Clear();
            ObjectRects.Clear();
            AnchoredObjects.Clear();
        }

        /// <summary>The text of <paramref name="codePointCount"/> code points from <paramref name="codePointIndex"/> (objects show as U+FFFC).</summary>
        public string GetText(int codePointIndex, int codePointCount)
        {
            var sb = new System.Text.StringBuilder();
            int end = codePointIndex + codePointCount;
            foreach (var inline in _inlines)
            {
                int a = Math.Max(codePointIndex, inline.CodePointIndex);
                int b = Math.Min(end, inline.CodePointIndex + inline.CodePointCount);
                if (a >= b)
                    continue;
                if (inline is TextRun tr)
                {
                    int cp = 0;
                    for (int i = 0; i < tr.Text.Length && cp < b - inline.CodePointIndex; i++, cp++)
                    {
                        bool pair = char.IsHighSurrogate(tr.Text[i]) && i + 1 < tr.Text.Length && char.IsLowSurrogate(tr.Text[i + 1]);
                        if (cp >= a - inline.CodePointIndex)
                            sb.Append(pair ? tr.Text.Substring(i, 2) : tr.Text[i].ToString());
                        if (pair)
                            i++;
                    }
                }
                else
                    sb.Append('\uFFFC', b - a);
            }
            return sb.ToString();
        }

        static int CountCodePoints(string s)
        {
            int n = 0;
            for (int i = 0; i < s.Length; i++, n++)
                if (char.IsHighSurrogate(s[i]) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1]))
                    i++;
            return n;
        }
        #endregion

        #region results
        /// <summary>The lines made by <see cref="PerformLayout"/>.</summary>
        public IReadOnlyList<TextLine> Lines => _lines;

        public float ContentX { get; private set; }

        public float ContentY { get; private set; }

        public float ContentWidth { get; private set; }

        public float ContentHeight { get; private set; }

        public RectangleF ContentRectangle => new RectangleF(ContentX, ContentY, ContentWidth, ContentHeight);

        /// <summary>True when the text was laid out with a code point no font had a glyph for.</summary>
        public bool HasMissingGlyphs { get; private set; }
        #endregion
    }
}
