using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using A = DocumentFormat.OpenXml.Drawing;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// The family of a font, for finding a similar one when it is missing.
    /// </summary>
    public enum FontFamily
    {
        Auto = 0,
        Roman = 1,
        Swiss = 2,
        Modern = 3,
        Script = 4,
        Decorative = 5,
    }

    /// <summary>
    /// Whether a font's characters are all of one width.
    /// </summary>
    public enum FontPitch
    {
        Default = 0,
        Fixed = 1,
        Variable = 2,
    }

    /// <summary>
    /// The character set of a font, by the numbers of the format (and of Windows).
    /// </summary>
    public enum FontCharSet
    {
        Ansi = 0,
        Default = 1,
        Symbol = 2,
        Mac = 77,
        ShiftJIS = 128,
        Hangeul = 129,
        Johab = 130,
        GB2312 = 134,
        Big5 = 136,
        Greek = 161,
        Turkish = 162,
        Vietnamese = 163,
        Hebrew = 177,
        Arabic = 178,
        Baltic = 186,
        Russian = 204,
        Thai = 222,
        EastEurope = 238,
        Oem = 255,
    }

    /// <summary>
    /// Reads the font descriptions the format writes as hex strings and bytes.
    /// </summary>
    internal static class FontDescription
    {
        /// <summary>
        /// The ten PANOSE bytes of a hex string, or null.
        /// </summary>
        internal static byte[] Panose(string hex)
        {
            if (string.IsNullOrEmpty(hex) || hex.Length != 20)
                return null;
            var bytes = new byte[10];
            for (int i = 0; i < 10; i++)
            {
                if (!byte.TryParse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i]))
                    return null;
            }
            return bytes;
        }

        internal static FontCharSet CharSet(string hex)
        {
            return !string.IsNullOrEmpty(hex) && int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var n) && Enum.IsDefined(typeof(FontCharSet), n)
                ? (FontCharSet)n : FontCharSet.Default;
        }

        /// <summary>
        /// The family in the high nibble of a DrawingML pitch-and-family byte.
        /// </summary>
        internal static FontFamily FamilyOf(int pitchFamily)
        {
            switch (pitchFamily & 0xF0)
            {
                case 0x10: return FontFamily.Roman;
                case 0x20: return FontFamily.Swiss;
                case 0x30: return FontFamily.Modern;
                case 0x40: return FontFamily.Script;
                case 0x50: return FontFamily.Decorative;
                default: return FontFamily.Auto;
            }
        }

        /// <summary>
        /// The pitch in the low bits of a DrawingML pitch-and-family byte.
        /// </summary>
        internal static FontPitch PitchOf(int pitchFamily)
        {
            switch (pitchFamily & 0x03)
            {
                case 1: return FontPitch.Fixed;
                case 2: return FontPitch.Variable;
                default: return FontPitch.Default;
            }
        }
    }

    /// <summary>
    /// A font of the document's font table: how to find it or a similar one.
    /// </summary>
    public partial class FontInfo
    {
        private readonly W.Font _font;

        internal FontInfo(W.Font font)
        {
            _font = font;
        }

        /// <summary>Gets the name of the font.</summary>
        public string Name => _font.Name?.Value;

        /// <summary>Gets the other names of the font.</summary>
        public IEnumerable<string> AlternateNames =>
            (_font.AltName?.Val?.Value ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim());

        /// <summary>Gets whether the table gives the font's PANOSE numbers.</summary>
        public bool HasPanose => Panose != null;

        /// <summary>Gets the PANOSE numbers of the font, or null.</summary>
        public byte[] Panose => FontDescription.Panose(_font.Panose1Number?.Val?.Value);

        /// <summary>Gets whether the table gives the font's family.</summary>
        public bool HasFamily => _font.FontFamily?.Val != null;

        /// <summary>Gets the family of the font.</summary>
        public FontFamily Family
        {
            get
            {
                var f = _font.FontFamily?.Val;
                if (f == null)
                    return FontFamily.Auto;
                return Enum.TryParse<FontFamily>(((DocumentFormat.OpenXml.IEnumValue)f.Value).Value, true, out var family) ? family : FontFamily.Auto;
            }
        }

        /// <summary>Gets whether the table gives the font's pitch.</summary>
        public bool HasPitch => _font.Pitch?.Val != null;

        /// <summary>Gets the pitch of the font.</summary>
        public FontPitch Pitch
        {
            get
            {
                var p = _font.Pitch?.Val;
                if (p == null)
                    return FontPitch.Default;
                if (p.Value == W.FontPitchValues.Fixed)
                    return FontPitch.Fixed;
                if (p.Value == W.FontPitchValues.Variable)
                    return FontPitch.Variable;
                return FontPitch.Default;
            }
        }

        /// <summary>Gets the character set of the font.</summary>
        public FontCharSet CharSet => FontDescription.CharSet(_font.FontCharSet?.Val?.Value);
    }

    /// <summary>
    /// The document's font table.
    /// </summary>
    public class FontInfoCollection : IReadOnlyList<FontInfo>
    {
        private readonly List<FontInfo> _fonts;

        internal FontInfoCollection(DocumentBase document)
        {
            _fonts = document.Package.MainPart.FontTablePart?.Fonts?.Elements<W.Font>().Select(f => new FontInfo(f)).ToList()
                ?? new List<FontInfo>();
        }

        public int Count => _fonts.Count;

        public FontInfo this[int index] => _fonts[index];

        /// <summary>
        /// Returns the font of the name, or of the alternate name, ignoring case; null when the
        /// table has none.
        /// </summary>
        public FontInfo Find(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            return _fonts.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? _fonts.FirstOrDefault(f => f.AlternateNames.Any(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase)));
        }

        public IEnumerator<FontInfo> GetEnumerator() => _fonts.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// One font of the theme (a:latin, a:ea, a:cs).
    /// </summary>
    public class ThemeFont
    {
        private readonly A.TextFontType _font;

        internal ThemeFont(A.TextFontType font)
        {
            _font = font;
        }

        /// <summary>Gets whether the theme names a font here.</summary>
        public bool HasName => !string.IsNullOrEmpty(Name);

        /// <summary>Gets the name of the font (empty when the theme leaves it to the script).</summary>
        public string Name => _font?.Typeface?.Value ?? string.Empty;

        /// <summary>Gets whether the theme gives the font's PANOSE numbers.</summary>
        public bool HasPanose => Panose != null;

        /// <summary>Gets the PANOSE numbers of the font, or null.</summary>
        public byte[] Panose => FontDescription.Panose(_font?.Panose?.Value);

        /// <summary>Gets whether the theme gives the font's family.</summary>
        public bool HasFamily => _font?.PitchFamily != null && (_font.PitchFamily.Value & 0xF0) != 0;

        /// <summary>Gets the family of the font.</summary>
        public FontFamily Family => FontDescription.FamilyOf(_font?.PitchFamily?.Value ?? 0);

        /// <summary>Gets whether the theme gives the font's pitch.</summary>
        public bool HasPitch => _font?.PitchFamily != null && (_font.PitchFamily.Value & 0x03) != 0;

        /// <summary>Gets the pitch of the font.</summary>
        public FontPitch Pitch => FontDescription.PitchOf(_font?.PitchFamily?.Value ?? 0);

        /// <summary>Gets the character set of the font.</summary>
        public FontCharSet CharSet
        {
            get
            {
                var c = _font?.CharacterSet?.Value;
                return c != null && Enum.IsDefined(typeof(FontCharSet), (int)c.Value) ? (FontCharSet)c.Value : FontCharSet.Default;
            }
        }
    }

    /// <summary>
    /// The major (headings) or minor (body) fonts of a theme: one a script kind, and fonts for
    /// further scripts by script tag.
    /// </summary>
    public class ThemeFontCollection
    {
        internal ThemeFontCollection(A.FontCollectionType fonts)
        {
            Latin = new ThemeFont(fonts?.LatinFont);
            EastAsian = new ThemeFont(fonts?.EastAsianFont);
            ComplexScript = new ThemeFont(fonts?.ComplexScriptFont);
            var supplemental = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (fonts != null)
            {
                foreach (var f in fonts.Elements<A.SupplementalFont>())
                {
                    var script = f.Script?.Value;
                    if (!string.IsNullOrEmpty(script) && !supplemental.ContainsKey(script))
                        supplemental.Add(script, f.Typeface?.Value ?? string.Empty);
                }
            }
            Supplemental = supplemental;
        }

        /// <summary>Gets the font of Latin text.</summary>
        public ThemeFont Latin { get; }

        /// <summary>Gets the font of East Asian text.</summary>
        public ThemeFont EastAsian { get; }

        /// <summary>Gets the font of complex script text.</summary>
        public ThemeFont ComplexScript { get; }

        /// <summary>Gets font names by script tag (Jpan, Hang, Arab...).</summary>
        public IDictionary<string, string> Supplemental { get; }
    }

    /// <summary>
    /// The fonts of a theme.
    /// </summary>
    public class FontScheme
    {
        internal FontScheme(A.FontScheme scheme)
        {
            Name = scheme?.Name?.Value;
            MajorFont = new ThemeFontCollection(scheme?.MajorFont);
            MinorFont = new ThemeFontCollection(scheme?.MinorFont);
        }

        /// <summary>Gets the name of the scheme.</summary>
        public string Name { get; }

        /// <summary>Gets the fonts of headings.</summary>
        public ThemeFontCollection MajorFont { get; }

        /// <summary>Gets the fonts of body text.</summary>
        public ThemeFontCollection MinorFont { get; }
    }

    /// <summary>
    /// The colors of a theme, by their scheme names (dk1, lt1, dk2, lt2, accent1..6, hlink,
    /// folHlink; tx1/bg1/tx2/bg2 stand for the dark and light ones).
    /// </summary>
    public class ColorScheme
    {
        private readonly A.ColorScheme _scheme;

        internal ColorScheme(A.ColorScheme scheme)
        {
            _scheme = scheme;
        }

        /// <summary>Gets the name of the scheme, or null.</summary>
        public string Name => _scheme?.Name?.Value;

        /// <summary>
        /// Gets the color of the name; empty when the scheme lacks it.
        /// </summary>
        public System.Drawing.Color this[string name]
        {
            get
            {
                switch (name)
                {
                    case "tx1": name = "dk1"; break;
                    case "bg1": name = "lt1"; break;
                    case "tx2": name = "dk2"; break;
                    case "bg2": name = "lt2"; break;
                }
                var entry = _scheme?.ChildElements.FirstOrDefault(c => c.LocalName == name);
                switch (entry?.ChildElements.FirstOrDefault())
                {
                    case A.RgbColorModelHex hex:
                        return FromHex(hex.Val?.Value);
                    case A.SystemColor sys:
                        return FromHex(sys.LastColor?.Value);
                    default:
                        return System.Drawing.Color.Empty;
                }
            }
        }

        internal static System.Drawing.Color FromHex(string hex)
        {
            if (hex != null && hex.Length == 6 && int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
                return System.Drawing.Color.FromArgb(255, (v >> 16) & 0xFF, (v >> 8) & 0xFF, v & 0xFF);
            return System.Drawing.Color.Empty;
        }
    }

    /// <summary>
    /// The document's theme, as far as text and fills use it.
    /// </summary>
    public class Theme
    {
        internal Theme(DocumentBase document)
        {
            var theme = document.Package.MainPart.ThemePart?.Theme;
            Name = theme?.Name?.Value;
            FontScheme = new FontScheme(theme?.ThemeElements?.FontScheme);
            HasColorScheme = theme?.ThemeElements?.ColorScheme != null;
            ColorScheme = new ColorScheme(theme?.ThemeElements?.ColorScheme);
        }

        /// <summary>Gets the name of the theme, or null.</summary>
        public string Name { get; }

        /// <summary>Gets whether the theme has colors.</summary>
        public bool HasColorScheme { get; }

        /// <summary>Gets the colors of the theme (empty colors when it has none).</summary>
        public ColorScheme ColorScheme { get; }

        /// <summary>Gets the fonts of the theme (empty names when the document has no theme).</summary>
        public FontScheme FontScheme { get; }
    }
}
