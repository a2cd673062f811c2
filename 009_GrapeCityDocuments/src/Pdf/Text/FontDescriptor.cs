using GrapeCity.Documents.Fonts;
using System;
using System.Drawing;
using System.IO;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Text
{
    /// <summary>
    /// The flags of a font descriptor (PDF 1.7, table 123).
    /// </summary>
    [Flags]
    public enum FontDescriptorFlags
    {
        /// <summary>No flag.</summary>
        None = 0,
        /// <summary>All glyphs have the same width.</summary>
        FixedPitch = 1 << 0,
        /// <summary>The glyphs have serifs.</summary>
        Serif = 1 << 1,
        /// <summary>The font holds glyphs outside the Adobe standard Latin set.</summary>
        Symbolic = 1 << 2,
        /// <summary>The glyphs look handwritten.</summary>
        Script = 1 << 3,
        /// <summary>The font uses the Adobe standard Latin set.</summary>
        Nonsymbolic = 1 << 5,
        /// <summary>The glyphs slant.</summary>
        Italic = 1 << 6,
        /// <summary>No lowercase letters.</summary>
        AllCap = 1 << 16,
        /// <summary>Lowercase letters are small capitals.</summary>
        SmallCap = 1 << 17,
        /// <summary>Bold glyphs are drawn bolder at small sizes.</summary>
        ForceBold = 1 << 18,
    }

    /// <summary>
    /// The names of font descriptor entries (PDF 1.7, tables 122 and 124).
    /// </summary>
    internal static class FontDescriptorNames
    {
        internal static readonly PdfName FontName = PdfName.GetOrCreate("FontName");
        internal static readonly PdfName FontFamily = PdfName.GetOrCreate("FontFamily");
        internal static readonly PdfName FontStretch = PdfName.GetOrCreate("FontStretch");
        internal static readonly PdfName FontWeight = PdfName.GetOrCreate("FontWeight");
        internal static readonly PdfName Flags = PdfName.GetOrCreate("Flags");
        internal static readonly PdfName FontBBox = PdfName.GetOrCreate("FontBBox");
        internal static readonly PdfName ItalicAngle = PdfName.GetOrCreate("ItalicAngle");
        internal static readonly PdfName Ascent = PdfName.GetOrCreate("Ascent");
        internal static readonly PdfName Descent = PdfName.GetOrCreate("Descent");
        internal static readonly PdfName Leading = PdfName.GetOrCreate("Leading");
        internal static readonly PdfName CapHeight = PdfName.GetOrCreate("CapHeight");
        internal static readonly PdfName XHeight = PdfName.GetOrCreate("XHeight");
        internal static readonly PdfName StemV = PdfName.GetOrCreate("StemV");
        internal static readonly PdfName FontFile = PdfName.GetOrCreate("FontFile");
        internal static readonly PdfName FontFile2 = PdfName.GetOrCreate("FontFile2");
        internal static readonly PdfName FontFile3 = PdfName.GetOrCreate("FontFile3");
        internal static readonly PdfName CIDSet = PdfName.GetOrCreate("CIDSet");
        internal static readonly PdfName Length2 = PdfName.GetOrCreate("Length2");
    }

    /// <summary>
    /// A font descriptor (PDF 1.7, 9.8): the metrics and style of a font, and its embedded font
    /// program (FontFile for Type 1, FontFile2 for TrueType, FontFile3 for CFF and OpenType) when
    /// there is one.
    /// </summary>
    public class FontDescriptor : PdfDictWrapper
    {
        private static readonly string[] s_Stretches =
        {
            "UltraCondensed", "ExtraCondensed", "Condensed", "SemiCondensed", "Normal", "SemiExpanded", "Expanded", "ExtraExpanded", "UltraExpanded",
        };

        internal FontDescriptor(IPdfDict dict) : base(dict ?? NewDict())
        {
        }

        /// <summary>Initializes a new, empty font descriptor.</summary>
        public FontDescriptor() : base(NewDict())
        {
        }

        private static PdfDict NewDict()
        {
            var dict = new PdfDict();
            dict.Set(PdfName.Std.Type, PdfName.Std.FontDescriptor);
            return dict;
        }

        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data) => new FontDescriptor((IPdfDict)null);

        private float? GetNumber(PdfName key) => m_PdfObject.TryGetFloat(key, out var v) ? v : (float?)null;

        private void SetNumber(PdfName key, float? value)
        {
            if (value == null)
                m_PdfObject.Remove(key);
            else
                m_PdfObject.Set(key, new PdfNumber(value.Value));
        }

        /// <summary>Gets or sets the PostScript name of the font (FontName).</summary>
        internal string FontName
        {
            get => m_PdfObject.GetName(FontDescriptorNames.FontName)?.AsString();
            set
            {
                if (string.IsNullOrEmpty(value))
                    m_PdfObject.Remove(FontDescriptorNames.FontName);
                else
                    m_PdfObject.Set(FontDescriptorNames.FontName, PdfName.GetOrCreate(value));
            }
        }

        /// <summary>Gets or sets the font family name (FontFamily).</summary>
        public string FontFamily
        {
            get => m_PdfObject.GetString(FontDescriptorNames.FontFamily, null);
            set => m_PdfObject.SetString(FontDescriptorNames.FontFamily, value);
        }

        /// <summary>Gets or sets the width of the glyphs (FontStretch); null when not given.</summary>
        public FontStretch? FontStretch
        {
            get
            {
                var name = m_PdfObject.GetName(FontDescriptorNames.FontStretch)?.AsString();
                int i = name == null ? -1 : Array.IndexOf(s_Stretches, name);
                return i < 0 ? (FontStretch?)null : (FontStretch)(i + 1);
            }
            set
            {
                if (value == null)
                    m_PdfObject.Remove(FontDescriptorNames.FontStretch);
                else
                    m_PdfObject.Set(FontDescriptorNames.FontStretch, PdfName.GetOrCreate(s_Stretches[(int)value.Value - 1]));
            }
        }

        /// <summary>Gets or sets the weight (FontWeight: 100 to 900); null when not given.</summary>
        public FontWeight? FontWeight
        {
            get
            {
                if (!m_PdfObject.TryGetInt(FontDescriptorNames.FontWeight, out int w) || w <= 0)
                    return null;
                // Weights between the hundreds round to the nearest one.
                w = Math.Max(100, Math.Min(900, (w + 50) / 100 * 100));
                return (FontWeight)w;
            }
            set
            {
                if (value == null)
                    m_PdfObject.Remove(FontDescriptorNames.FontWeight);
                else
                    m_PdfObject.SetInt(FontDescriptorNames.FontWeight, (int)value.Value);
            }
        }

        /// <summary>Gets or sets the flags (Flags); null when not given.</summary>
        public FontDescriptorFlags? Flags
        {
            get => m_PdfObject.TryGetInt(FontDescriptorNames.Flags, out int f) ? (FontDescriptorFlags)f : (FontDescriptorFlags?)null;
            set
            {
                if (value == null)
                    m_PdfObject.Remove(FontDescriptorNames.Flags);
                else
                    m_PdfObject.SetInt(FontDescriptorNames.Flags, (int)value.Value);
            }
        }

        /// <summary>
        /// Gets or sets the box that holds all glyphs (FontBBox) in glyph space: left, bottom,
        /// right and top given as a rectangle from the lower left corner.
        /// </summary>
        public RectangleF? FontBBox
        {
            get
            {
                var a = m_PdfObject.GetFloatArray(FontDescriptorNames.FontBBox, true);
                if (a == null || a.Length < 4)
                    return null;
                return RectangleF.FromLTRB(Math.Min(a[0], a[2]), Math.Min(a[1], a[3]), Math.Max(a[0], a[2]), Math.Max(a[1], a[3]));
            }
            set
            {
                if (value == null)
                    m_PdfObject.Remove(FontDescriptorNames.FontBBox);
                else
                    m_PdfObject.Set(FontDescriptorNames.FontBBox, new PdfArray(value.Value.Left, value.Value.Top, value.Value.Right, value.Value.Bottom));
            }
        }

        /// <summary>Gets or sets the slant of the glyphs in degrees (ItalicAngle).</summary>
        public float? ItalicAngle { get => GetNumber(FontDescriptorNames.ItalicAngle); set => SetNumber(FontDescriptorNames.ItalicAngle, value); }

        /// <summary>Gets or sets the height above the baseline of the tallest glyphs (Ascent).</summary>
        public float? Ascent { get => GetNumber(FontDescriptorNames.Ascent); set => SetNumber(FontDescriptorNames.Ascent, value); }

        /// <summary>Gets or sets the depth below the baseline of the lowest glyphs (Descent, negative).</summary>
        public float? Descent { get => GetNumber(FontDescriptorNames.Descent); set => SetNumber(FontDescriptorNames.Descent, value); }

        /// <summary>Gets or sets the space between lines (Leading).</summary>
        public float? Leading { get => GetNumber(FontDescriptorNames.Leading); set => SetNumber(FontDescriptorNames.Leading, value); }

        /// <summary>Gets or sets the height of flat capital letters (CapHeight).</summary>
        public float? CapHeight { get => GetNumber(FontDescriptorNames.CapHeight); set => SetNumber(FontDescriptorNames.CapHeight, value); }

        /// <summary>Gets or sets the height of flat lowercase letters (XHeight).</summary>
        public float? XHeight { get => GetNumber(FontDescriptorNames.XHeight); set => SetNumber(FontDescriptorNames.XHeight, value); }

        /// <summary>Gets or sets the thickness of vertical stems (StemV).</summary>
        public float? StemV { get => GetNumber(FontDescriptorNames.StemV); set => SetNumber(FontDescriptorNames.StemV, value); }

        /// <summary>
        /// Gets the ascent, descent (negative) and cap height in text space units (1/1000 of the
        /// font size); a missing cap height is taken as the ascent.
        /// </summary>
        internal void GetMetrics(out float ascent, out float descent, out float capHeight)
        {
            ascent = (Ascent ?? 0f) / 1000f;
            descent = (Descent ?? 0f) / 1000f;
            capHeight = (CapHeight ?? Ascent ?? 0f) / 1000f;
        }

        /// <summary>Gets the key under which a font program is kept, by what the program is.</summary>
        private static PdfName FontFileKey(IPdfObject program)
        {
            if (program is IPdfDict dict)
            {
                var subtype = dict.GetName(PdfName.Std.Subtype)?.AsString();
                if (subtype == "Type1")
                    return FontDescriptorNames.FontFile;
                if (subtype == "TrueType")
                    return FontDescriptorNames.FontFile2;
                // Type1C, CIDFontType0C and OpenType programs (FontFile3 has a Subtype).
                if (subtype != null)
                    return FontDescriptorNames.FontFile3;
                // A Type 1 program has the length of its encrypted part.
                if (dict.ContainsKey(FontDescriptorNames.Length2))
                    return FontDescriptorNames.FontFile;
            }
            return FontDescriptorNames.FontFile2;
        }

        /// <summary>
        /// Gets or sets the embedded font program (FontFile, FontFile2 or FontFile3); null when the
        /// font is not embedded.
        /// </summary>
        internal ContentStreamSet FontProgram
        {
            get
            {
                foreach (var key in new[] { FontDescriptorNames.FontFile, FontDescriptorNames.FontFile2, FontDescriptorNames.FontFile3 })
                {
                    if (!m_PdfObject.Dict.TryGetValue(key, out var entry) || entry == null)
                        continue;
                    if (entry is ContentStreamSet program)
                        return program;
                    if (entry.Resolve() is IPdfDict stream)
                    {
                        // The wrapper takes the entry's place, so the same program is given each time.
                        var wrapper = new ContentStreamSet(stream);
                        wrapper.Kind = key == FontDescriptorNames.FontFile ? PdfName.Std.Type1 : key == FontDescriptorNames.FontFile2 ? PdfName.Std.TrueType : stream.GetName(PdfName.Std.Subtype);
                        m_PdfObject.Dict[key] = wrapper;
                        return wrapper;
                    }
                }
                return null;
            }
            set
            {
                m_PdfObject.Remove(FontDescriptorNames.FontFile);
                m_PdfObject.Remove(FontDescriptorNames.FontFile2);
                m_PdfObject.Remove(FontDescriptorNames.FontFile3);
                if (value != null)
                    m_PdfObject.Set(FontFileKey(value), value);
            }
        }

        /// <summary>Gets or sets the set of CIDs the embedded subset holds (CIDSet).</summary>
        internal IPdfObject CidSet
        {
            get => m_PdfObject.Get<IPdfObject>(FontDescriptorNames.CIDSet, true);
            set
            {
                if (value == null)
                    m_PdfObject.Remove(FontDescriptorNames.CIDSet);
                else
                    m_PdfObject.Set(FontDescriptorNames.CIDSet, value);
            }
        }

        /// <summary>The descriptor a font dictionary names, wrapped once (kept in cache).</summary>
        internal static FontDescriptor Of(IPdfDict font, ref FontDescriptor cache)
        {
            if (cache == null && font.TryGet(PdfName.Std.FontDescriptor, out IPdfDict d, true))
                cache = new FontDescriptor(d);
            return cache;
        }

        /// <summary>
        /// Removes the embedded program (and the CIDSet); gives the font's name without its
        /// six-letter subset tag, which the descriptor's FontName takes too.
        /// </summary>
        internal string RemoveProgram(string baseFont)
        {
            FontProgram = null;
            CidSet = null;
            int plus = baseFont == null ? -1 : baseFont.IndexOf('+');
            if (plus != 6)
                return baseFont;
            baseFont = baseFont.Substring(plus + 1);
            FontName = baseFont;
            return baseFont;
        }

        /// <summary>The decoded data of the embedded program, or null.</summary>
        internal byte[] ReadProgram()
        {
            using (Stream s = GetStreamData())
            {
                if (s == null)
                    return null;
                var ms = new MemoryStream();
                s.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The font of the embedded program when the font loader reads it (TrueType or OpenType);
        /// null for none, or for a bare Type 1 or CFF program.
        /// </summary>
        internal GrapeCity.Documents.Text.Font CreateProgramFont()
        {
            try
            {
                byte[] data = HasFontProgram ? ReadProgram() : null;
                return data == null ? null : GrapeCity.Documents.Text.Font.FromArray(data);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Gets whether the descriptor holds a font program.</summary>
        public bool HasFontProgram => FontProgram != null;

        /// <summary>
        /// Gets the decoded data of the embedded font program, or null when the font is not
        /// embedded (or its data cannot be decoded).
        /// </summary>
        public Stream GetStreamData()
        {
            IPdfObject program = FontProgram?.PdfObject;
            if (program is IPdfRef r)
                program = r.Ref;
            return (program as PdfStreamObjectBase)?.GetStream();
        }
    }
}
