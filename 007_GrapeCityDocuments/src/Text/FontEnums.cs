using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// The state and properties of a <see cref="Font"/>, gathered from its tables when it loads.
    /// </summary>
    [Flags]
    public enum FontFlags : uint
    {
        None = 0,
        /// <summary>The font came from a font collection (TTC/OTC).</summary>
        Collection = 1 << 0,
        /// <summary>The outlines are CFF (PostScript), not TrueType.</summary>
        PostScript = 1 << 1,
        /// <summary>The font data is WOFF: its tables are zlib-compressed.</summary>
        Compressed = 1 << 2,
        NoBitmapCache = 1 << 3,
        DisableHinting = 1 << 4,
        PermissionToEmbedGranted = 1 << 5,
        /// <summary>The glyphs carry no TrueType instructions.</summary>
        NoGlyphInstructions = 1 << 6,
        /// <summary>fsType forbids embedding (restricted licence or bitmap only).</summary>
        CannotEmbed = 1 << 7,
        PreviewPrintEmbedding = 1 << 8,
        EditableEmbedding = 1 << 9,
        /// <summary>fsType forbids subsetting.</summary>
        CannotSubset = 1 << 10,
        FixedPitch = 1 << 11,
        /// <summary>head, hhea, maxp, OS/2 and the other tables the font needs are all present.</summary>
        RequiredTables = 1 << 12,
        /// <summary>The font has vertical metrics (vhea and vmtx).</summary>
        Vertical = 1 << 13,
        Italic = 1 << 14,
        Bold = 1 << 15,
        Oblique = 1 << 16,
        ItalicOrOblique = Italic | Oblique,
        Underscore = 1 << 17,
        Strikeout = 1 << 18,
        Negative = 1 << 19,
        Hollow = 1 << 20,
        /// <summary>head.flags bit 14: the font is a last resort font.</summary>
        LastResort = 1 << 21,
        /// <summary>head.indexToLocFormat is 1: 'loca' holds 32-bit offsets.</summary>
        LongOffsets = 1 << 22,
        /// <summary>The font has a MATH table.</summary>
        HasMathTable = 1 << 23,
    }

    /// <summary>
    /// The IBM font family class of the OS/2 table (sFamilyClass): the class in the high byte, the
    /// subclass in the low byte.
    /// </summary>
    public enum FontFamilyClass : short
    {
        NoClassification = 0,
        OldstyleSerifs = 0x0100,
        TransitionalSerifs = 0x0200,
        ModernSerifs = 0x0300,
        ClarendonSerifs = 0x0400,
        SlabSerifs = 0x0500,
        FreeformSerifs = 0x0700,
        SansSerif = 0x0800,
        Ornamentals = 0x0900,
        Scripts = 0x0A00,
        Symbolic = 0x0C00,
        /// <summary>Masks the class out of a value that also holds a subclass.</summary>
        ClassMask = 0x7F00,
    }

    /// <summary>
    /// What a font subset keeps besides the glyph outlines and the required tables.
    /// </summary>
    [Flags]
    public enum FontSubsetFlags
    {
        /// <summary>No subsetting: the whole font is written.</summary>
        None = 0,
        /// <summary>Keep only the requested glyphs, with the required tables.</summary>
        Glyphs = 1 << 0,
        Cmap = 1 << 1,
        Name = 1 << 2,
        Kerning = 1 << 3,
        BitmapGlyphs = 1 << 4,
        AdvancedPositioning = 1 << 5,
        DeviceMetrics = 1 << 6,
        Svg = 1 << 7,
        Gsub = 1 << 8,
        Jstf = 1 << 9,
        /// <summary>Write WOFF (compressed) instead of a plain OpenType file.</summary>
        Woff = 1 << 10,
        CmapName = Cmap | Name,
        /// <summary>What a PDF renderer needs: the glyphs alone (PDF maps codes to glyphs itself).</summary>
        PdfRenderer = Glyphs,
        /// <summary>What a PDF form field needs: the glyphs with cmap and names, so viewers can type with it.</summary>
        PdfTextField = Glyphs | Cmap | Name,
        /// <summary>Every subsetting flag (not <see cref="Woff"/>).</summary>
        AllFlags = Glyphs | Cmap | Name | Kerning | BitmapGlyphs | AdvancedPositioning | DeviceMetrics | Svg | Gsub | Jstf,
    }

    /// <summary>
    /// A font to fall back to for the characters the base font lacks, with a size factor.
    /// </summary>
    public class FontLink
    {
        public FontLink(Font font, float? scaleFactor)
        {
            Font = font ?? throw new ArgumentNullException(nameof(font));
            ScaleFactor = scaleFactor;
        }

        public Font Font { get; }

        /// <summary>The size of the linked font relative to the base font; null means 1.</summary>
        public float? ScaleFactor { get; }
    }

    /// <summary>
    /// An inclusive range of Unicode code points.
    /// </summary>
    internal struct CodePointRange
    {
        /// <summary>The first code point.</summary>
        internal int First;
        /// <summary>The last code point.</summary>
        internal int Last;

        internal CodePointRange(int first, int last)
        {
            First = first;
            Last = last;
        }

        internal bool Contains(int cp) => cp >= First && cp <= Last;
    }

    /// <summary>
    /// The set of code points a font maps, as sorted ranges, with its first and last one.
    /// </summary>
    internal class CharMap
    {
        readonly CodePointRange[] _ranges;

        /// <summary>The first mapped code point.</summary>
        internal int First;
        /// <summary>The last mapped code point.</summary>
        internal int Last;

        internal CharMap(List<CodePointRange> ranges)
        {
            _ranges = ranges.ToArray();
            First = -1;
            Last = -1;
        }

        /// <summary>Tells whether the code point is mapped (binary search over the ranges).</summary>
        internal bool Contains(int codePoint)
        {
            if (codePoint < First || codePoint > Last)
                return false;
            int lo = 0, hi = _ranges.Length - 1;
            while (lo <= hi)
            {
                int mid = (lo + hi) >> 1;
                var r = _ranges[mid];
                if (codePoint < r.First)
                    hi = mid - 1;
                else if (codePoint > r.Last)
                    lo = mid + 1;
                else
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A set of Unicode code points, such as the characters a PDF form needs embedded.
    /// </summary>
    public class Utf32CodeSet
    {
        readonly HashSet<int> _set = new HashSet<int>();

        public Utf32CodeSet()
        {
        }

        public Utf32CodeSet(string text)
        {
            Add(text);
        }

        public int Count => _set.Count;

        public void Add(int codePoint) => _set.Add(codePoint);

        /// <summary>Adds each code point of the text (surrogate pairs as one).</summary>
        public void Add(string text)
        {
            if (text == null)
                return;
            for (int i = 0; i < text.Length; i++)
            {
                int cp = text[i];
                if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    cp = char.ConvertToUtf32(text[i], text[i + 1]);
                    i++;
                }
                _set.Add(cp);
            }
        }

        public bool Contains(int codePoint) => _set.Contains(codePoint);

        public void Clear() => _set.Clear();

        /// <summary>A copy of the set.</summary>
        public HashSet<int> ToHashSet() => new HashSet<int>(_set);
    }
}
