using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// The faces of a font a document can embed.
    /// </summary>
    public enum EmbeddedFontType
    {
        Regular,
        Bold,
        Italic,
        BoldItalic,
    }

    /// <summary>
    /// A font face embedded in the document.
    /// </summary>
    public class EmbeddedFont
    {
        private readonly byte[] _data;

        internal EmbeddedFont(EmbeddedFontType type, byte[] data)
        {
            Type = type;
            _data = data;
        }

        /// <summary>Gets the face the font is embedded for.</summary>
        public EmbeddedFontType Type { get; }

        /// <summary>Gets the font file (TrueType or OpenType data).</summary>
        public byte[] FontData => _data;

        /// <summary>
        /// A slot where a renderer keeps the font it loaded from <see cref="FontData"/>, so the
        /// data is read once; callers lock on this object around it.
        /// </summary>
        internal object LoadedFont { get; set; }

        /// <summary>
        /// Reads an embedded font part: the format obfuscates the first 32 bytes of the file by
        /// the font key, a GUID whose bytes, taken from the end of its hex digits, are XORed in.
        /// </summary>
        internal static byte[] Read(OpenXmlPart part, string fontKey)
        {
            byte[] data;
            using (var stream = part.GetStream(FileMode.Open, FileAccess.Read))
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                data = ms.ToArray();
            }
            var hex = fontKey?.Replace("{", string.Empty).Replace("}", string.Empty).Replace("-", string.Empty);
            if (hex == null || hex.Length != 32)
                return data;
            var key = new byte[16];
            for (int i = 0; i < 16; i++)
                key[i] = byte.Parse(hex.Substring(30 - 2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            for (int i = 0; i < 32 && i < data.Length; i++)
                data[i] ^= key[i % 16];
            return data;
        }
    }

    /// <summary>
    /// The Unicode ranges and code pages a font covers, as the font table gives them (w:sig).
    /// </summary>
    public class FontSignature
    {
        private readonly uint[] _unicode;
        private readonly uint[] _codePages;

        internal FontSignature(W.FontSignature sig)
        {
            _unicode = new[] { Hex(sig.UnicodeSignature0), Hex(sig.UnicodeSignature1), Hex(sig.UnicodeSignature2), Hex(sig.UnicodeSignature3) };
            _codePages = new[] { Hex(sig.CodePageSignature0), Hex(sig.CodePageSignature1) };
        }

        /// <summary>Gets whether the font covers the Unicode range of the bit (0 to 127, as in OS/2 ulUnicodeRange).</summary>
        public bool TestUnicodeRange(int bit) => bit >= 0 && bit < 128 && (_unicode[bit / 32] & (1u << (bit % 32))) != 0;

        /// <summary>Gets whether the font covers the code page of the bit (0 to 63, as in OS/2 ulCodePageRange).</summary>
        public bool TestCodePageRange(int bit) => bit >= 0 && bit < 64 && (_codePages[bit / 32] & (1u << (bit % 32))) != 0;

        private static uint Hex(HexBinaryValue value) =>
            value?.Value != null && uint.TryParse(value.Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v) ? v : 0u;
    }

    public partial class FontInfo
    {
        /// <summary>Gets the coverage the font table gives for the font, or null.</summary>
        public FontSignature Signature => _font.FontSignature == null ? null : new FontSignature(_font.FontSignature);

        /// <summary>Gets the faces of the font embedded in the document.</summary>
        public IReadOnlyDictionary<EmbeddedFontType, EmbeddedFont> Embedded
        {
            get
            {
                var result = new Dictionary<EmbeddedFontType, EmbeddedFont>();
                OpenXmlElement root = _font;
                while (root.Parent != null)
                    root = root.Parent;
                var part = (root as OpenXmlPartRootElement)?.OpenXmlPart;
                if (part == null)
                    return result;
                Add(result, part, EmbeddedFontType.Regular, _font.EmbedRegularFont);
                Add(result, part, EmbeddedFontType.Bold, _font.EmbedBoldFont);
                Add(result, part, EmbeddedFontType.Italic, _font.EmbedItalicFont);
                Add(result, part, EmbeddedFontType.BoldItalic, _font.EmbedBoldItalicFont);
                return result;
            }
        }

        private static void Add(Dictionary<EmbeddedFontType, EmbeddedFont> result, OpenXmlPart table, EmbeddedFontType type, W.FontRelationshipType embed)
        {
            var id = embed?.Id?.Value;
            if (id == null)
                return;
            if (!table.TryGetPartById(id, out var fontPart))
                return;
            result[type] = new EmbeddedFont(type, EmbeddedFont.Read(fontPart, embed.FontKey?.Value));
        }
    }
}
