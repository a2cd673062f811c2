// The named colors (web colors and system colors such as WindowText) are the framework's.
global using NamedColor = System.Drawing.KnownColor;

using System;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// An ARGB color, or no color at all (Empty, the default value). Callers read it under two sets
    /// of names: A, R, G, B, Argb, IsEmpty, FromArgb, FromRgb... and the short ones ff, fc, fd, fe,
    /// fl, fh, b, d, f...; both sets stand for the same values.
    /// </summary>
    internal struct ColorValue : IEquatable<ColorValue>
    {
        private readonly int argb;
        private readonly bool isSet;

        private ColorValue(int argb)
        {
            this.argb = argb;
            this.isSet = true;
        }

        /// <summary>
        /// The color of a framework color name: a web color such as LightGray, or a system
        /// color such as WindowText.
        /// </summary>
        public ColorValue(NamedColor name)
            : this(System.Drawing.Color.FromKnownColor(name).ToArgb())
        {
        }

        /// <summary>No color.</summary>
        public static readonly ColorValue Empty = default(ColorValue);

        /// <summary>No color: the value a color takes when none is set.</summary>
        public static readonly ColorValue ey = default(ColorValue);

        /// <summary>No color: the value a color takes when none is set.</summary>
        public static readonly ColorValue mre = default(ColorValue);

        public static readonly ColorValue Black = new ColorValue(unchecked((int)0xFF000000));

        public static readonly ColorValue White = new ColorValue(unchecked((int)0xFFFFFFFF));

        /// <summary>Opaque black, the color of text and lines that set none.</summary>
        public static readonly ColorValue w = Black;

        public byte A => (byte)((argb >> 24) & 0xFF);

        public byte R => (byte)((argb >> 16) & 0xFF);

        public byte G => (byte)((argb >> 8) & 0xFF);

        public byte B => (byte)(argb & 0xFF);

        /// <summary>Alpha.</summary>
        public byte ff => A;

        /// <summary>Red.</summary>
        public byte fc => R;

        /// <summary>Green.</summary>
        public byte fd => G;

        /// <summary>Blue.</summary>
        public byte fe => B;

        public int Argb => argb;

        /// <summary>The color as one ARGB number.</summary>
        public int fl => argb;

        public bool IsEmpty => !isSet;

        /// <summary>Whether there is no color.</summary>
        public bool fh => !isSet;

        public int ToArgb() => argb;

        /// <summary>The color as one RGB number, without alpha: 0xRRGGBB.</summary>
        public int ToRgb() => argb & 0xFFFFFF;

        public int j() => ToRgb();

        /// <summary>The colour as an ARGB number (ToArgb), as the palettes store it.</summary>
        public int k() => ToArgb();

        /// <summary>The colour as an ARGB number, as the comment records keep it.</summary>
        public int npa => argb;

        public static ColorValue FromArgb(int argb) => new ColorValue(argb);

        public static ColorValue b(int argb) => FromArgb(argb);

        public static ColorValue FromArgb(int alpha, int red, int green, int blue)
        {
            return new ColorValue(((alpha & 0xFF) << 24) | ((red & 0xFF) << 16) | ((green & 0xFF) << 8) | (blue & 0xFF));
        }

        public static ColorValue d(int alpha, int red, int green, int blue) => FromArgb(alpha, red, green, blue);

        public static ColorValue FromRgb(int red, int green, int blue) => FromArgb(255, red, green, blue);

        public static ColorValue f(int red, int green, int blue) => FromRgb(red, green, blue);

        /// <summary>An opaque color from an RGB number (0xRRGGBB); any alpha bits are replaced.</summary>
        public static ColorValue FromValue(int rgb) => new ColorValue(unchecked((int)0xFF000000) | (rgb & 0xFFFFFF));

        public static ColorValue c(int rgb) => FromValue(rgb);

        /// <summary>A color to draw with: no color resolves to black, any other color to itself.</summary>
        public static ColorValue Resolve(ColorValue color) => color.isSet ? color : Black;

        public static ColorValue e(ColorValue color) => Resolve(color);

        /// <summary>
        /// Reads a color written as #RRGGBB, #AARRGGBB, #RGB, rgb(r, g, b), rgba(r, g, b, a) with
        /// alpha from 0 to 1, or a color name (any case). Text that is none of these gives no
        /// color.
        /// </summary>
        public static ColorValue Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return Empty;
            }
            string s = text.Trim();
            if (s[0] == '#')
            {
                string hex = s.Substring(1);
                if (hex.Length == 3)
                {
                    hex = new string(new[] { hex[0], hex[0], hex[1], hex[1], hex[2], hex[2] });
                }
                uint value;
                if ((hex.Length == 6 || hex.Length == 8) && uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                {
                    return hex.Length == 6 ? FromValue((int)value) : FromArgb(unchecked((int)value));
                }
                return Empty;
            }
            if (s.StartsWith("rgb", StringComparison.OrdinalIgnoreCase))
            {
                int open = s.IndexOf('(');
                int close = s.LastIndexOf(')');
                if (open < 0 || close < open)
                {
                    return Empty;
                }
                string[] parts = s.Substring(open + 1, close - open - 1).Split(',');
                if (parts.Length != 3 && parts.Length != 4)
                {
                    return Empty;
                }
                int[] rgb = new int[3];
                for (int i = 0; i < 3; i++)
                {
                    if (!int.TryParse(parts[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out rgb[i]))
                    {
                        return Empty;
                    }
                }
                int alpha = 255;
                if (parts.Length == 4)
                {
                    double a;
                    if (!double.TryParse(parts[3].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out a))
                    {
                        return Empty;
                    }
                    alpha = (int)Math.Round(Math.Max(0d, Math.Min(1d, a)) * 255);
                }
                return FromArgb(alpha, rgb[0], rgb[1], rgb[2]);
            }
            NamedColor name;
            if (Enum.TryParse(s, true, out name) && Enum.IsDefined(typeof(NamedColor), name))
            {
                return new ColorValue(name);
            }
            return Empty;
        }

        /// <summary>
        /// The color lightened (tint above 0) or darkened (tint below 0) the way spreadsheet tints
        /// work: the lightness on the 0..240 scale becomes L * (1 + tint) for a negative tint and
        /// L * (1 - tint) + 240 * tint for a positive one; hue, saturation and alpha stay. A tint
        /// of 0, or no color, leaves the color as it is.
        /// </summary>
        public ColorValue ApplyTint(double tint)
        {
            if (!isSet || tint == 0d)
            {
                return this;
            }
            const double max = 240d;
            double r = R / 255d, g = G / 255d, b = B / 255d;
            double hi = Math.Max(r, Math.Max(g, b)), lo = Math.Min(r, Math.Min(g, b));
            double l = (hi + lo) / 2d;
            double h = 0d, s = 0d;
            if (hi != lo)
            {
                double d = hi - lo;
                s = l > 0.5d ? d / (2d - hi - lo) : d / (hi + lo);
                if (hi == r)
                {
                    h = (g - b) / d + (g < b ? 6d : 0d);
                }
                else if (hi == g)
                {
                    h = (b - r) / d + 2d;
                }
                else
                {
                    h = (r - g) / d + 4d;
                }
                h /= 6d;
            }
            double lum = l * max;
            lum = tint < 0d ? lum * (1d + tint) : lum * (1d - tint) + max * tint;
            l = Math.Max(0d, Math.Min(max, lum)) / max;
            double nr, ng, nb;
            if (s == 0d)
            {
                nr = ng = nb = l;
            }
            else
            {
                double q = l < 0.5d ? l * (1d + s) : l + s - l * s;
                double p = 2d * l - q;
                nr = HueToRgb(p, q, h + 1d / 3d);
                ng = HueToRgb(p, q, h);
                nb = HueToRgb(p, q, h - 1d / 3d);
            }
            return FromArgb(A, (int)Math.Round(nr * 255d), (int)Math.Round(ng * 255d), (int)Math.Round(nb * 255d));
        }

        private static double HueToRgb(double p, double q, double t)
        {
            if (t < 0d) t += 1d;
            if (t > 1d) t -= 1d;
            if (t < 1d / 6d) return p + (q - p) * 6d * t;
            if (t < 0.5d) return q;
            if (t < 2d / 3d) return p + (q - p) * (2d / 3d - t) * 6d;
            return p;
        }

        public static explicit operator System.Drawing.Color(ColorValue color)
        {
            return color.isSet ? System.Drawing.Color.FromArgb(color.argb) : System.Drawing.Color.Empty;
        }

        public static explicit operator ColorValue(System.Drawing.Color color)
        {
            return color.IsEmpty ? Empty : new ColorValue(color.ToArgb());
        }

        public bool Equals(ColorValue other) => isSet == other.isSet && argb == other.argb;

        public override bool Equals(object obj) => obj is ColorValue other && Equals(other);

        public override int GetHashCode() => isSet ? argb : 0;

        public static bool operator ==(ColorValue a, ColorValue b) => a.Equals(b);

        public static bool operator !=(ColorValue a, ColorValue b) => !a.Equals(b);
    }
}
