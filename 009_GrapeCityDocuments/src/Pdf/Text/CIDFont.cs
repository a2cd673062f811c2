using System;
using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Text
{
    /// <summary>
    /// The descendant font of a Type 0 font (CIDFontType0 with compact outlines, CIDFontType2 with
    /// TrueType outlines): its glyphs are selected by CID, and its widths are given by CID (W, DW,
    /// and for vertical writing W2, DW2).
    /// </summary>
    public abstract class CIDFont : PdfDictWrapper
    {
        private static readonly PdfName s_W = PdfName.GetOrCreate("W");
        private static readonly PdfName s_W2 = PdfName.GetOrCreate("W2");
        private static readonly PdfName s_DW = PdfName.GetOrCreate("DW");
        private static readonly PdfName s_DW2 = PdfName.GetOrCreate("DW2");
        internal static readonly PdfName s_CIDFontType0 = PdfName.GetOrCreate("CIDFontType0");
        internal static readonly PdfName s_CIDFontType2 = PdfName.GetOrCreate("CIDFontType2");

        private FontDescriptor m_Descriptor;
        private CidFontMetrics m_Metrics;

        internal CIDFont(IPdfDict d) : base(d) { }

        internal CIDFont(PdfName subtype) : base(new PdfDictObject())
        {
            m_PdfObject.Set(PdfName.Std.Type, PdfName.Std.Font);
            m_PdfObject.Set(PdfName.Std.Subtype, subtype);
        }

        /// <summary>Makes the wrapper of a CID font dictionary by its Subtype.</summary>
        internal static CIDFont Create(EldeRaDocument doc, IPdfDict d)
        {
            if (d == null)
                return null;
            if (d.Get<PdfName>(PdfName.Std.Subtype, true) == s_CIDFontType0)
                return new CIDFontType0(d);
            return new CIDFontType2(d);
        }

        /// <summary>Gets or sets the PostScript name of the font.</summary>
        public string BaseFont
        {
            get => m_PdfObject.GetName(PdfName.Std.BaseFont, null);
            set => m_PdfObject.SetName(PdfName.Std.BaseFont, value, null);
        }

        /// <summary>Gets or sets the font descriptor.</summary>
        public FontDescriptor Descriptor
        {
            get => FontDescriptor.Of(m_PdfObject, ref m_Descriptor);
            set
            {
                m_Descriptor = value;
                m_PdfObject.Set(PdfName.Std.FontDescriptor, value);
            }
        }

        /// <summary>Gets whether the font program is embedded.</summary>
        public bool IsEmbedded => Descriptor != null && Descriptor.HasFontProgram;

        /// <summary>Gets or sets the embedded font program.</summary>
        internal ContentStreamSet FontProgram
        {
            get => Descriptor?.FontProgram;
            set
            {
                var descriptor = Descriptor;
                if (descriptor == null)
                {
                    if (value == null)
                        return;
                    Descriptor = descriptor = new FontDescriptor();
                }
                descriptor.FontProgram = value;
            }
        }

        /// <summary>
        /// Set for a font made by an embedder: its metrics are kept in memory while glyphs are added,
        /// and written into W (and W2) by <see cref="UpdateMetrics"/>.
        /// </summary>
        internal bool MadeByEmbedder { get; set; }

        /// <summary>Gets the metrics: read from the dictionary once, or kept for a new font.</summary>
        internal CidFontMetrics GetMetrics()
        {
            if (m_Metrics == null)
                m_Metrics = MadeByEmbedder ? new CidFontMetrics() : CidFontMetrics.Read(m_PdfObject);
            return m_Metrics;
        }

        /// <summary>An embedded font is drawn with its own program, not with a standard font.</summary>
        internal bool HasOwnProgram() => IsEmbedded;

        /// <summary>
        /// Removes the embedded font program (and CIDSet), and the subset tag of the font's name.
        /// </summary>
        internal void RemoveFontProgram(EldeRaDocument doc, FontType0 owner)
        {
            var descriptor = Descriptor;
            if (descriptor != null)
                BaseFont = descriptor.RemoveProgram(BaseFont);
        }

        /// <summary>
        /// The font of the embedded program (TrueType or OpenType), or null when the font is not
        /// embedded or its program cannot be read.
        /// </summary>
        public GrapeCity.Documents.Text.Font GetNativeFont() => Descriptor?.CreateProgramFont();

        /// <summary>Writes the widths (W, and W2 for vertical metrics) of a font made by an embedder.</summary>
        internal void UpdateMetrics()
        {
            if (!MadeByEmbedder || m_Metrics == null)
                return;
            var w = new PdfArray();
            var cids = new List<uint>(m_Metrics.Widths.Keys);
            cids.Sort();
            int i = 0;
            while (i < cids.Count)
            {
                // Consecutive CIDs share one array: c [w1 w2 ...].
                var widths = new PdfArray();
                uint first = cids[i];
                widths.Add(new PdfNumber(m_Metrics.Widths[cids[i]]));
                while (i + 1 < cids.Count && cids[i + 1] == cids[i] + 1)
                {
                    i++;
                    widths.Add(new PdfNumber(m_Metrics.Widths[cids[i]]));
                }
                w.Add(new PdfNumber((long)first));
                w.Add(widths);
                i++;
            }
            m_PdfObject.Set(s_W, w.Count > 0 ? w : null);
            if (m_Metrics.VerticalMetrics.Count > 0)
            {
                var w2 = new PdfArray();
                var vcids = new List<uint>(m_Metrics.VerticalMetrics.Keys);
                vcids.Sort();
                foreach (uint cid in vcids)
                {
                    var info = m_Metrics.VerticalMetrics[cid];
                    // c c w1y vx vy
                    w2.Add(new PdfNumber((long)cid));
                    w2.Add(new PdfNumber((long)cid));
                    w2.Add(new PdfNumber(info.W1y));
                    w2.Add(new PdfNumber(info.Vx));
                    w2.Add(new PdfNumber(info.Vy));
                }
                m_PdfObject.Set(s_W2, w2);
            }
        }

        public override string ToString() => BaseFont;

        /// <summary>The vertical metrics of a CID: w1y, vx, vy.</summary>
        internal struct GlyphWidthInfo
        {
            public float W1y;
            public float Vx;
            public float Vy;

            public GlyphWidthInfo(float w1y, float vx, float vy)
            {
                this.W1y = w1y;
                this.Vx = vx;
                this.Vy = vy;
            }
        }

        /// <summary>The default vertical metrics (DW2): w1y, vy.</summary>
        internal struct DefaultVerticalMetrics
        {
            public float W1y;
            public float Vy;
        }

        /// <summary>
        /// The metrics of a CID font in thousandths of an em: Registry, Ordering,
        /// widths by CID (Widths), the default width, the default vertical metrics and the
        /// vertical metrics by CID.
        /// </summary>
        internal sealed class CidFontMetrics
        {
            public string Registry;
            public string Ordering;
            public readonly Dictionary<uint, float> Widths = new Dictionary<uint, float>();
            public float DefaultWidth = 1000f;
            public DefaultVerticalMetrics DefaultVertical = new DefaultVerticalMetrics { W1y = -1000f, Vy = 880f };
            public readonly Dictionary<uint, GlyphWidthInfo> VerticalMetrics = new Dictionary<uint, GlyphWidthInfo>();

            internal static CidFontMetrics Read(IPdfDict font)
            {
                var m = new CidFontMetrics();
                if (font.TryGet(PdfName.Std.CIDSystemInfo, out IPdfDict info, true))
                {
                    m.Registry = info.GetString(PdfName.Std.Registry);
                    m.Ordering = info.GetString(PdfName.Std.Ordering);
                }
                if (font.TryGetFloat(s_DW, out float dw))
                    m.DefaultWidth = dw;
                if (font.TryGet(s_DW2, out IPdfArray dw2, true) && dw2.Count() >= 2)
                {
                    if (dw2.TryGetFloat(0, out float vy, true))
                        m.DefaultVertical.Vy = vy;
                    if (dw2.TryGetFloat(1, out float w1y, true))
                        m.DefaultVertical.W1y = w1y;
                }
                if (font.TryGet(s_W, out IPdfArray w, true))
                    ReadRanges(w, 1, (cid, v) => m.Widths[cid] = v[0]);
                if (font.TryGet(s_W2, out IPdfArray w2, true))
                    ReadRanges(w2, 3, (cid, v) => m.VerticalMetrics[cid] = new GlyphWidthInfo(v[0], v[1], v[2]));
                return m;
            }

            /// <summary>
            /// Reads a W or W2 array: "c [v1 v2 ...]" gives consecutive CIDs their values (each of n
            /// numbers), "cfirst clast v" gives the range one value.
            /// </summary>
            private static void ReadRanges(IPdfArray a, int n, Action<uint, float[]> set)
            {
                int count = a.Count();
                int i = 0;
                while (i < count)
                {
                    if (!a.TryGetFloat(i, out float first, true))
                        break;
                    if (a.TryGet(i + 1, out IPdfArray values, true))
                    {
                        int k = 0;
                        int vc = values.Count();
                        uint cid = (uint)first;
                        while (k + n <= vc)
                        {
                            var v = new float[n];
                            for (int j = 0; j < n; j++)
                                values.TryGetFloat(k + j, out v[j], true);
                            set(cid++, v);
                            k += n;
                        }
                        i += 2;
                    }
                    else
                    {
                        if (i + 1 + n >= count + 1 || !a.TryGetFloat(i + 1, out float last, true))
                            break;
                        var v = new float[n];
                        for (int j = 0; j < n; j++)
                            a.TryGetFloat(i + 2 + j, out v[j], true);
                        // A range is kept to a sane size.
                        for (uint cid = (uint)first; cid <= (uint)last && cid - (uint)first < 0x10000; cid++)
                            set(cid, v);
                        i += 2 + n;
                    }
                }
            }
        }
    }

    /// <summary>A CID font with compact (CFF) outlines.</summary>
    public class CIDFontType0 : CIDFont
    {
        internal CIDFontType0(IPdfDict d) : base(d) { }

        internal CIDFontType0() : base(s_CIDFontType0) { }
    }

    /// <summary>A CID font with TrueType outlines; CIDToGIDMap maps its CIDs to glyph ids.</summary>
    public class CIDFontType2 : CIDFont
    {
        private static readonly PdfName s_CIDToGIDMap = PdfName.GetOrCreate("CIDToGIDMap");
        private CidGlyphMap m_Map;
        private bool m_MapRead;

        internal CIDFontType2(IPdfDict d) : base(d) { }

        internal CIDFontType2() : base(s_CIDFontType2) { }

        /// <summary>Gets or sets the CID to glyph id map (null: the CIDs are the glyph ids).</summary>
        internal CidGlyphMap CidToGidMap
        {
            get
            {
                if (!m_MapRead)
                {
                    m_MapRead = true;
                    m_Map = CidGlyphMap.Read(m_PdfObject.Get<IPdfObject>(s_CIDToGIDMap, true));
                }
                return m_Map;
            }
            set
            {
                m_MapRead = true;
                m_Map = value;
                m_PdfObject.Set(s_CIDToGIDMap, value?.PdfObject);
            }
        }
    }
}
