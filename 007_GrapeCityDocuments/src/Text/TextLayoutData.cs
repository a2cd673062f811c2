using System.Collections.Generic;

namespace GrapeCity.Documents.Text
{
    public partial class TextLayout
    {
        int[] _codePoints;
        TextFormat[] _codePointFormats;
        // The inlines the cached code points were made from (their texts do not change).
        int _cachedInlineCount = -1;
        Inline _cachedFirstInline, _cachedLastInline;

        bool CodePointCacheValid => _codePoints != null && _cachedInlineCount == _inlines.Count
            && (_inlines.Count == 0 || (ReferenceEquals(_cachedFirstInline, _inlines[0]) && ReferenceEquals(_cachedLastInline, _inlines[_inlines.Count - 1])));

        /// <summary>
        /// The layout's text as code points, indexed like <see cref="GlyphInfo.CodePointIndex"/>
        /// (an inline object is U+FFFC).
        /// </summary>
        public int[] CodePoints
        {
            get
            {
                if (!CodePointCacheValid)
                {
                    var list = new List<int>();
                    foreach (var inline in _inlines)
                    {
                        if (inline is TextRun run)
                        {
                            var text = run.Text;
                            for (int i = 0; i < text.Length; i++)
                            {
                                int cp = text[i];
                                if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                                    cp = char.ConvertToUtf32(text[i], text[++i]);
                                list.Add(cp);
                            }
                        }
                        else
                            list.Add(0xFFFC);
                    }
                    _codePoints = list.ToArray();
                    _codePointFormats = null;
                    _cachedInlineCount = _inlines.Count;
                    _cachedFirstInline = _inlines.Count > 0 ? _inlines[0] : null;
                    _cachedLastInline = _inlines.Count > 0 ? _inlines[_inlines.Count - 1] : null;
                }
                return _codePoints;
            }
        }

        /// <summary>
        /// The format of each code point, indexed like <see cref="GlyphInfo.CodePointIndex"/>: after
        /// <see cref="PerformLayout"/> its <see cref="TextFormat.Font"/> is the font the code point's
        /// glyph comes from (a fallback font where the format's font lacks the character); before,
        /// the formats as appended.
        /// </summary>
        public TextFormat[] CodePointFormats
        {
            get
            {
                int count = CodePoints.Length;
                if (_codePointFormats == null || _codePointFormats.Length != count)
                {
                    var formats = new TextFormat[count];
                    int at = 0;
                    foreach (var inline in _inlines)
                    {
                        var format = (inline as FormattableInline)?.Format ?? DefaultFormat;
                        int n = inline is TextRun tr ? CountCodePoints(tr.Text) : 1;
                        for (int k = 0; k < n && at < count; k++)
                            formats[at++] = format;
                    }
                    _codePointFormats = formats;
                }
                return _codePointFormats;
            }
        }

        /// <summary>Sets <see cref="CodePointFormats"/> from the laid out items (fonts resolved).</summary>
        void SetCodePointFormats(List<Item> items)
        {
            _codePoints = null;
            var formats = CodePointFormats;
            var withFont = new Dictionary<ResolvedFormat, TextFormat>();
            foreach (var it in items)
            {
                if (it.CodePointIndex < 0 || it.CodePointIndex >= formats.Length || it.Format == null)
                    continue;
                if (!withFont.TryGetValue(it.Format, out var f))
                    withFont[it.Format] = f = FormatWithFont(it.Format);
                formats[it.CodePointIndex] = f;
                // The CR of a CRLF has no item: it takes the format of the LF after it.
                if (it.CodePointIndex > 0 && it.CodePoint == '\n' && CodePoints[it.CodePointIndex - 1] == '\r')
                    formats[it.CodePointIndex - 1] = f;
            }
        }

        GlyphInfo _firstGlyph;

        /// <summary>
        /// Links the glyphs of all lines into one list in text (logical) order, as
        /// <see cref="GlyphLinkedList"/> gives it: each run's glyphs are a stretch of that list
        /// (<see cref="GlyphRun.FirstGlyph"/>, <see cref="GlyphRun.GlyphCount"/>), and walking
        /// <see cref="GlyphCount"/> glyphs from the first one visits them all.
        /// </summary>
        void LinkGlyphs()
        {
            var all = new List<GlyphInfo>();
            foreach (var line in _lines)
                foreach (var run in line.GlyphRuns)
                {
                    var g = run.FirstGlyph;
                    for (int i = 0; i < run.GlyphCount && g != null; i++, g = g.NextGlyph)
                        all.Add(g);
                }
            // Stable: glyphs of one code point keep their order.
            var sorted = new List<(GlyphInfo glyph, int order)>(all.Count);
            for (int i = 0; i < all.Count; i++)
                sorted.Add((all[i], i));
            sorted.Sort((a, b) => a.glyph.CodePointIndex != b.glyph.CodePointIndex ? a.glyph.CodePointIndex.CompareTo(b.glyph.CodePointIndex) : a.order.CompareTo(b.order));
            GlyphInfo prev = null;
            foreach (var (g, _) in sorted)
            {
                g.PrevGlyph = prev;
                if (prev != null)
                    prev.NextGlyph = g;
                prev = g;
            }
            if (prev != null)
                prev.NextGlyph = null;
            _firstGlyph = sorted.Count > 0 ? sorted[0].glyph : null;
        }

        /// <summary>The inline objects of the layout, in text order.</summary>
        public IReadOnlyList<InlineObject> InlineObjects
        {
            get
            {
                var list = new List<InlineObject>();
                foreach (var inline in _inlines)
                    if (inline is InlineObject io)
                        list.Add(io);
                return list;
            }
        }
    }
}
