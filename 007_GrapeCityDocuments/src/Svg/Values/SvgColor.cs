/*
 * Holds an SVG colour as either a concrete ARGB value or the currentColor marker, and converts it
 * to and from the SVG/CSS text forms. TryParse tries the forms in a fixed order: currentColor,
 * hex, rgb()/rgba(), transparent, then colour names. Parse wraps TryParse and throws on failure.
 * ToString writes hex when the colour is opaque and rgba() otherwise. Equality compares the marker
 * flag and the ARGB integer, not the Color objects.
 */
using System;
using System.Drawing;
using System.Globalization;

namespace GrapeCity.Documents.Svg
{
    /// <summary>
    /// An SVG colour: an RGB(A) colour, or currentColor (the element's 'color' property).
    /// </summary>
    public readonly struct SvgColor : IEquatable<SvgColor>
    {
        public SvgColor(Color rgb)
        {
            Rgb = rgb;
            IsCurrentColor = false;
        }

        /// <summary>
        /// Only used for the CurrentColor instance. Rgb is set to black so that every currentColor
        /// value has the same ARGB and compares equal.
        /// </summary>
        private SvgColor(bool currentColor)
        {
            Rgb = Color.Black;
            IsCurrentColor = currentColor;
        }

        public Color Rgb { get; }

        /// <summary>True for "currentColor", which takes the colour from the 'color' property.</summary>
        public bool IsCurrentColor { get; }

        public static readonly SvgColor Black = new SvgColor(Color.Black);

        public static readonly SvgColor CurrentColor = new SvgColor(true);

        /// <summary>
        /// Reads #rgb, #rgba, #rrggbb, #rrggbbaa, rgb(...) and rgba(...) with numbers or
        /// percentages, transparent, currentColor and the CSS colour names.
        /// </summary>
        public static bool TryParse(string text, out SvgColor color)
        {
            // Every failing path returns false with color left as Black. Null input is treated
            // like empty input.
            color = Black;
            var s = (text ?? string.Empty).Trim();
            if (s.Length == 0)
                return false;
            if (s.Equals("currentColor", StringComparison.OrdinalIgnoreCase))
            {
                color = CurrentColor;
                return true;
            }
            if (s[0] == '#')
            {
                var h = s.Substring(1);
                // Short forms double each digit, so "#f0a" becomes "ff00aa" and "#f0a8" becomes
                // "ff00aa88".
                if (h.Length == 3 || h.Length == 4)
                    h = string.Concat(Array.ConvertAll(h.ToCharArray(), c => new string(c, 2)));
                // Lengths other than 3, 4, 6 or 8 digits are rejected, as is any non-hex digit.
                if ((h.Length != 6 && h.Length != 8) || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
                    return false;
                // Six digits get a full 0xFF alpha OR-ed in. Eight digits are RRGGBBAA, so alpha
                // is the low byte: "#ff000080" gives A=128, R=255, G=0, B=0.
                color = h.Length == 6
                    ? new SvgColor(Color.FromArgb(unchecked((int)(0xFF000000 | v))))
                    : new SvgColor(Color.FromArgb((int)(v & 0xFF), (int)(v >> 24), (int)((v >> 16) & 0xFF), (int)((v >> 8) & 0xFF)));
                return true;
            }
            int open = s.IndexOf('(');
            if (open > 0 && s.EndsWith(")"))
            {
                var fn = s.Substring(0, open).Trim().ToLowerInvariant();
                if (fn != "rgb" && fn != "rgba")
                    return false;
                // Commas, spaces and slashes all separate values, so both "rgb(255,0,0)" and
                // "rgb(255 0 0 / 50%)" split into their numbers. The function name itself does not
                // limit the count: rgb may take 4 values and rgba may take 3.
                var parts = s.Substring(open + 1, s.Length - open - 2).Split(new[] { ',', ' ', '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 3 && parts.Length != 4)
                    return false;
                var c = new int[4];
                c[3] = 255;
                for (int i = 0; i < parts.Length; i++)
                {
                    var p = parts[i];
                    bool pct = p.EndsWith("%");
                    if (!float.TryParse(pct ? p.Substring(0, p.Length - 1) : p, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
                        return false;
                    // Colour channels take plain numbers as-is and percentages times 2.55. Alpha
                    // takes a 0..1 number times 255, or a percentage times 2.55. For example,
                    // alpha 0.25 gives 63.75, which rounds to 64, and 40% gives 102.
                    float scale = i == 3 ? (pct ? 2.55f : 255f) : (pct ? 2.55f : 1f);
                    // Out-of-range values are clamped instead of rejected, so "rgb(300,-5,0)"
                    // gives 255, 0, 0.
                    c[i] = (int)Math.Clamp(MathF.Round(f * scale), 0f, 255f);
                }
                // When only three values are given, alpha keeps the 255 set earlier.
                color = new SvgColor(Color.FromArgb(c[3], c[0], c[1], c[2]));
                return true;
            }
            if (s.Equals("transparent", StringComparison.OrdinalIgnoreCase))
            {
                color = new SvgColor(Color.FromArgb(0, 0, 0, 0));
                return true;
            }
            // The CSS colour names are among .NET's known colours; system colours are not CSS names.
            var named = Color.FromName(s);
            if (!named.IsKnownColor || named.IsSystemColor)
                return false;
            // Rebuilding from the ARGB integer drops the known-colour name, so Rgb holds a plain
            // ARGB colour, the same kind a hex form produces.
            color = new SvgColor(Color.FromArgb(named.ToArgb()));
            return true;
        }

        public static SvgColor Parse(string text)
        {
            if (!TryParse(text, out var c))
                throw new FormatException("Bad SVG colour: '" + text + "'.");
            return c;
        }

        public override string ToString()
        {
            if (IsCurrentColor)
                return "currentColor";
            // Non-opaque colours print alpha as a 0..1 fraction rounded to three places, so A=128
            // prints as 0.502. Parsing that text back rounds to 128 again.
            return Rgb.A == 255
                ? string.Format(CultureInfo.InvariantCulture, "#{0:x2}{1:x2}{2:x2}", Rgb.R, Rgb.G, Rgb.B)
                : string.Format(CultureInfo.InvariantCulture, "rgba({0},{1},{2},{3})", Rgb.R, Rgb.G, Rgb.B, Math.Round(Rgb.A / 255.0, 3));
        }

        /// <summary>
        /// Comparing ToArgb values ignores whether a Color carries a name. This keeps Equals and
        /// GetHashCode consistent.
        /// </summary>
        public bool Equals(SvgColor other) => IsCurrentColor == other.IsCurrentColor && Rgb.ToArgb() == other.Rgb.ToArgb();
        public override bool Equals(object obj) => obj is SvgColor c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(IsCurrentColor, Rgb.ToArgb());
    }
}
