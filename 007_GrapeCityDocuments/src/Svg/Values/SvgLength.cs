using System;
using System.Globalization;

namespace GrapeCity.Documents.Svg
{
    /// <summary>
    /// An SVG length: a number and its units ("10", "2.5cm", "50%", "1.2em", "auto").
    /// </summary>
    public readonly struct SvgLength : IEquatable<SvgLength>
    {
        /// <summary>CSS pixels per inch.</summary>
        internal const float PixelsPerInch = 96f;

        public SvgLength(float value, SvgLengthUnits units = SvgLengthUnits.Number)
        {
            Value = value;
            Units = units;
        }

        public float Value { get; }

        public SvgLengthUnits Units { get; }

        public static readonly SvgLength Zero = new SvgLength(0f);

        public static readonly SvgLength Auto = new SvgLength(0f, SvgLengthUnits.Auto);

        public static readonly SvgLength Percent50 = new SvgLength(50f, SvgLengthUnits.Percentage);

        public static readonly SvgLength Percent100 = new SvgLength(100f, SvgLengthUnits.Percentage);

        /// <summary>3 user units: the default width and height of a marker.</summary>
        public static readonly SvgLength Default3 = new SvgLength(3f);

        /// <summary>100%: the default x2 of a linear gradient.</summary>
        public static readonly SvgLength RightCoordinate = Percent100;

        /// <summary>
        /// The length in user units (CSS pixels): percentages are of percentBase, em and ex of the
        /// font size (an ex is taken as half an em); auto gives 0.
        /// </summary>
        public float ToPixels(float percentBase, float fontSize)
        {
            switch (Units)
            {
                case SvgLengthUnits.Auto: return 0f;
                case SvgLengthUnits.Percentage: return Value * percentBase / 100f;
                case SvgLengthUnits.Ems: return Value * fontSize;
                case SvgLengthUnits.Exs: return Value * fontSize / 2f;
                case SvgLengthUnits.Centimeters: return Value * PixelsPerInch / 2.54f;
                case SvgLengthUnits.Millimeters: return Value * PixelsPerInch / 25.4f;
                case SvgLengthUnits.Inches: return Value * PixelsPerInch;
                case SvgLengthUnits.Points: return Value * PixelsPerInch / 72f;
                case SvgLengthUnits.Picas: return Value * PixelsPerInch / 6f;
                default: return Value;
            }
        }

        /// <summary>
        /// The length in the user units of a layout: percentages of its viewport along axis, em and ex of its font
        /// size. The element files call this under several names (GetPixelLength, GetOnPixels, ToPixel, ToReal,
        /// ToUser, UserValue); they are one operation.
        /// </summary>
        internal float GetPixelLength(LayoutContext context, LengthAxis axis) =>
            ToPixels(GetPercentBase(axis, context.ViewportWidth, context.ViewportHeight), context.FontSize);

        internal float GetOnPixels(LayoutContext context, LengthAxis axis) => GetPixelLength(context, axis);

        internal float ToPixel(LayoutContext context, LengthAxis axis) => GetPixelLength(context, axis);

        internal float ToReal(LayoutContext context, LengthAxis axis) => GetPixelLength(context, axis);

        internal float ToUser(LayoutContext context, LengthAxis axis) => GetPixelLength(context, axis);

        internal float UserValue(LayoutContext context, LengthAxis axis) => GetPixelLength(context, axis);

        /// <summary>
        /// What a percentage along axis is of, in a viewport of width x height.
        /// </summary>
        public static float GetPercentBase(LengthAxis axis, float width, float height)
        {
            switch (axis)
            {
                case LengthAxis.X: return width;
                case LengthAxis.Y: return height;
                default: return (float)(Math.Sqrt((double)width * width + (double)height * height) / Math.Sqrt(2.0));
            }
        }

        private static readonly (string suffix, SvgLengthUnits units)[] Suffixes =
        {
            ("%", SvgLengthUnits.Percentage), ("em", SvgLengthUnits.Ems), ("ex", SvgLengthUnits.Exs), ("px", SvgLengthUnits.Pixels),
            ("cm", SvgLengthUnits.Centimeters), ("mm", SvgLengthUnits.Millimeters), ("in", SvgLengthUnits.Inches),
            ("pt", SvgLengthUnits.Points), ("pc", SvgLengthUnits.Picas),
        };

        public static bool TryParse(string text, out SvgLength length)
        {
            length = Zero;
            if (text == null)
                return false;
            var s = text.Trim();
            if (s.Equals("auto", StringComparison.OrdinalIgnoreCase))
            {
                length = Auto;
                return true;
            }
            var units = SvgLengthUnits.Number;
            foreach (var (suffix, u) in Suffixes)
            {
                if (s.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                {
                    units = u;
                    s = s.Substring(0, s.Length - suffix.Length).TrimEnd();
                    break;
                }
            }
            if (!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) || float.IsNaN(v) || float.IsInfinity(v))
                return false;
            length = new SvgLength(v, units);
            return true;
        }

        public static SvgLength Parse(string text)
        {
            if (!TryParse(text, out var length))
                throw new FormatException("Bad SVG length: '" + text + "'.");
            return length;
        }

        public override string ToString()
        {
            if (Units == SvgLengthUnits.Auto)
                return "auto";
            string n = Value.ToString("R", CultureInfo.InvariantCulture);
            foreach (var (suffix, u) in Suffixes)
                if (u == Units)
                    return n + suffix;
            return n;
        }

        public bool Equals(SvgLength other) => Value == other.Value && Units == other.Units;
        public override bool Equals(object obj) => obj is SvgLength l && Equals(l);
        public override int GetHashCode() => HashCode.Combine(Value, Units);
        public static bool operator ==(SvgLength a, SvgLength b) => a.Equals(b);
        public static bool operator !=(SvgLength a, SvgLength b) => !a.Equals(b);
    }
}
