using System;
using System.Collections;
using System.Collections.Generic;
using GrapeCity.Documents.Fonts;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// Controls how one font is embedded and encoded in a document: the embedding mode asked for
    /// it (or the document's), and the embedder that makes its PDF font object and codes.
    /// </summary>
    public class FontHandler
    {
        private FontBase m_Embedder;
        private string m_SubsetTag;

        /// <summary>Creates a handler for a font.</summary>
        public FontHandler(GrapeCity.Documents.Text.Font font)
        {
            Font = font ?? throw new ArgumentNullException(nameof(font));
        }

        /// <summary>Gets the font.</summary>
        public GrapeCity.Documents.Text.Font Font { get; }

        /// <summary>
        /// Gets or sets how this font is embedded; null takes the document's
        /// <see cref="EldeRaDocument.FontEmbedMode"/> (or StandardFontEmbedMode for the standard fonts).
        /// </summary>
        public FontEmbedMode? EmbedMode { get; set; }

        /// <summary>Gets or sets what decides on the embedding of the font (e.g. a FontEmbedChecker).</summary>
        public object FontParameters { get; set; }

        /// <summary>Gets whether the font's PDF object was made, so that it is written with the document.</summary>
        public bool EmbedPending => m_Embedder != null;

        /// <summary>Gets the document the handler belongs to.</summary>
        internal EldeRaDocument Document { get; set; }

        /// <summary>Set when form fields show text with the font: EmbedSubsetNoForms embeds it whole.</summary>
        internal bool UsedInForms { get; set; }

        /// <summary>Gets whether the font is one of the standard 14 PDF fonts.</summary>
        internal bool IsStandardFont => Font.Tag is StandardFonts.StandardFont;

        /// <summary>
        /// The embedding mode that applies: the handler's own when set, else the document's; a
        /// FontEmbedChecker among the parameters can turn it into NotEmbed for a font whose licence
        /// does not allow embedding.
        /// </summary>
        internal FontEmbedMode EffectiveEmbedMode(FontEmbedMode? own, FontEmbedMode documentMode)
        {
            FontEmbedMode mode = own ?? documentMode;
            if (mode != FontEmbedMode.NotEmbed && FontParameters is FontEmbedChecker checker && !checker.CanEmbed(Font))
                return FontEmbedMode.NotEmbed;
            return mode;
        }

        /// <summary>The embedding mode of the font in its document (a subset of a font of forms is embedded whole).</summary>
        internal FontEmbedMode ResolvedEmbedMode
        {
            get
            {
                FontEmbedMode documentMode = Document == null ? FontEmbedMode.EmbedSubset : IsStandardFont ? Document.StandardFontEmbedMode : Document.FontEmbedMode;
                FontEmbedMode mode = EffectiveEmbedMode(EmbedMode, documentMode);
                // PDF/A requires every font to be embedded.
                if (mode == FontEmbedMode.NotEmbed && IsPdfA)
                    mode = FontEmbedMode.EmbedSubset;
                if (mode == FontEmbedMode.EmbedSubsetNoForms && UsedInForms)
                    return FontEmbedMode.EmbedFullFont;
                return mode;
            }
        }

        /// <summary>Whether the document is written to a PDF/A level.</summary>
        internal bool IsPdfA => Document != null && Document.ConformanceLevel != PdfAConformanceLevel.None;

        /// <summary>Whether all the codes of the font may be shown (it serves form fields).</summary>
        internal bool f() => UsedInForms;

        /// <summary>
        /// The embedder of the font, made at its first use: standard fonts not embedded as simple
        /// Type 1 fonts by name (symbol fonts with their own encoding), other fonts, and standard
        /// ones that are embedded (their TrueType stand-ins), as composite Type 0 fonts.
        /// </summary>
        internal FontBase Embedder
        {
            get
            {
                if (m_Embedder == null)
                {
                    if (Font.Tag is StandardFonts.StandardFont standard && ResolvedEmbedMode == FontEmbedMode.NotEmbed)
                        m_Embedder = standard.BaseFont == "Symbol" || standard.BaseFont == "ZapfDingbats" ? (FontBase)StandardSymbolFont.Create(this) : StandardNonSymbolFont.Create(this);
                    else
                        m_Embedder = new CompositeFont(this);
                }
                return m_Embedder;
            }
        }

        /// <summary>The six-letter tag of the font's subset (BAAAAA, CAAAAA... by the handler's place in the document).</summary>
        internal string SubsetTag
        {
            get
            {
                if (m_SubsetTag == null)
                {
                    int n = Document == null ? 1 : Document.FontHandlers.IndexOf(this) + 1;
                    var tag = new char[6];
                    for (int k = 0; k < 6; k++)
                    {
                        tag[k] = (char)('A' + n % 26);
                        n /= 26;
                    }
                    m_SubsetTag = new string(tag);
                }
                return m_SubsetTag;
            }
        }

        /// <summary>Gets whether a PDF font object was made by this handler.</summary>
        internal bool OwnsFont(GrapeCity.Documents.Pdf.Text.Font font) => m_Embedder != null && m_Embedder.OwnsFont(font);

        /// <summary>Brings the font objects up to date (before the document's objects are copied elsewhere).</summary>
        internal void c() => PrepareFontTK();

        /// <summary>
        /// Before pages are cloned: the font objects are brought up to date with the glyphs used
        /// so far, so that the copies refer to complete fonts; glyphs the copies add later are
        /// written with the next update.
        /// </summary>
        internal void ResetSubset() => PrepareFontTK();

        /// <summary>
        /// Before the document is written: the widths, the descriptor's name and font program,
        /// and the CID font's metrics of the glyphs used.
        /// </summary>
        internal void PrepareFontTK()
        {
            if (m_Embedder == null)
                return;
            m_Embedder.ApplyFontDescriptor();
            m_Embedder.UpdateFontDescriptor();
            if (m_Embedder is CidFontBase cid)
                cid.cidFont.UpdateMetrics();
        }
    }

    /// <summary>
    /// Decides whether a font may be embedded, by the embedding permissions of its OS/2 table
    /// (fsType): a font with the restricted-licence bit alone may not be.
    /// </summary>
    public class FontEmbedChecker
    {
        /// <summary>Gets whether the font may be embedded.</summary>
        public virtual bool CanEmbed(GrapeCity.Documents.Text.Font font) => font != null && font.CanEmbed;
    }

    /// <summary>The handlers of the fonts of a document.</summary>
    public class FontHandlerCollection : IEnumerable<FontHandler>
    {
        private readonly EldeRaDocument m_Doc;
        private readonly List<FontHandler> m_Handlers = new List<FontHandler>();

        internal FontHandlerCollection(EldeRaDocument doc)
        {
            m_Doc = doc;
        }

        /// <summary>Gets the number of handlers.</summary>
        public int Count => m_Handlers.Count;

        /// <summary>Gets a handler by index.</summary>
        public FontHandler this[int index] => m_Handlers[index];

        /// <summary>Adds a handler (one a font).</summary>
        public void Add(FontHandler handler)
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));
            if (TryGetFontHandler(handler.Font, out var existing))
            {
                if (existing == handler)
                    return;
                throw new ArgumentException("The document has a handler for this font already.", nameof(handler));
            }
            handler.Document = m_Doc;
            m_Handlers.Add(handler);
        }

        /// <summary>Gets the handler of a font.</summary>
        public bool TryGetFontHandler(GrapeCity.Documents.Text.Font font, out FontHandler handler)
        {
            foreach (var h in m_Handlers)
            {
                if (ReferenceEquals(h.Font, font))
                {
                    handler = h;
                    return true;
                }
            }
            handler = null;
            return false;
        }

        /// <summary>Gets the handler of a font, adding one when there is none.</summary>
        public FontHandler GetFontHandler(GrapeCity.Documents.Text.Font font)
        {
            if (!TryGetFontHandler(font, out var handler))
            {
                handler = new FontHandler(font);
                Add(handler);
            }
            return handler;
        }

        internal int IndexOf(FontHandler handler) => m_Handlers.IndexOf(handler);

        /// <summary>Removes all handlers.</summary>
        public void Clear() => m_Handlers.Clear();

        public IEnumerator<FontHandler> GetEnumerator() => m_Handlers.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
