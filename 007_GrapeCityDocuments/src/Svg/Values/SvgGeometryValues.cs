using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Numerics;

namespace GrapeCity.Documents.Svg
{
    /// <summary>
    /// Reads the numbers of SVG attribute values: separated by white space and/or one comma, a
    /// sign or a second decimal point also starting a new number ("1-2.5.5" is 1, -2.5, .5).
    /// </summary>
    internal static class SvgNumberReader
    {
        public static List<float> ReadNumbers(string s)
        {
            var list = new List<float>();
            int i = 0;
            while (i < s.Length)
            {
                while (i < s.Length && (char.IsWhiteSpace(s[i]) || s[i] == ','))
                    i++;
                if (i >= s.Length)
                    break;
                if (!TryReadNumber(s, ref i, out float v))
                    throw new FormatException("Bad number in '" + s + "' at " + i + ".");
                list.Add(v);
            }
            return list;
        }

        /// <summary>
        /// Reads one number at i (a sign, digits with at most one point, an exponent) and moves i
        /// past it; false, with i unchanged, when there is none.
        /// </summary>
        public static bool TryReadNumber(string s, ref int i, out float value)
        {
            value = 0f;
            int start = i;
            if (i < s.Length && (s[i] == '+' || s[i] == '-'))
                i++;
            bool dot = false, digits = false;
            while (i < s.Length && (char.IsDigit(s[i]) || (s[i] == '.' && !dot)))
            {
                dot |= s[i] == '.';
                digits |= s[i] != '.';
                i++;
            }
            if (digits && i < s.Length && (s[i] == 'e' || s[i] == 'E'))
            {
                int e = i + 1;
                if (e < s.Length && (s[e] == '+' || s[e] == '-'))
                    e++;
                if (e < s.Length && char.IsDigit(s[e]))
                {
                    i = e;
                    while (i < s.Length && char.IsDigit(s[i]))
                        i++;
                }
            }
            if (!digits)
            {
                i = start;
                return false;
            }
            return float.TryParse(s.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }

    /// <summary>
    /// An angle with its units ("90", "90deg", "1.57rad", "100grad", "0.25turn").
    /// </summary>
    public readonly struct SvgAngle
    {
        public SvgAngle(float value, SvgAngleUnits units = SvgAngleUnits.Unspecified)
        {
            Value = value;
            Units = units;
        }

        public float Value { get; }
        public SvgAngleUnits Units { get; }

        public static readonly SvgAngle Zero = new SvgAngle(0f);

        public float ToDegrees()
        {
            switch (Units)
            {
                case SvgAngleUnits.Radians: return (float)(Value * 180.0 / Math.PI);
                case SvgAngleUnits.Grads: return Value * 0.9f;
                case SvgAngleUnits.Turns: return Value * 360f;
                default: return Value;
            }
        }

        /// <summary>The angle as markup: its number and unit.</summary>
        public override string ToString()
        {
            var v = Value.ToString("0.####", CultureInfo.InvariantCulture);
            switch (Units)
            {
                case SvgAngleUnits.Degrees: return v + "deg";
                case SvgAngleUnits.Grads: return v + "grad";
                case SvgAngleUnits.Radians: return v + "rad";
                case SvgAngleUnits.Turns: return v + "turn";
                default: return v;
            }
        }

        /// <summary>The angle of markup, or null when it is none.</summary>
        internal static SvgAngle? ParseOrNull(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            try
            {
                return Parse(text);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Whether the angle is valid where it is given: a finite number; in a property (CSS) a non-zero angle needs
        /// a unit, in a presentation attribute a plain number is degrees.
        /// </summary>
        internal bool IsValidIn(SvgContext context)
        {
            if (float.IsNaN(Value) || float.IsInfinity(Value))
                return false;
            return context != SvgContext.Property || Units != SvgAngleUnits.Unspecified || Value == 0f;
        }

        public static SvgAngle Parse(string text)
        {
            var s = text.Trim();
            var units = SvgAngleUnits.Unspecified;
            foreach (var (suffix, u) in new[] { ("deg", SvgAngleUnits.Degrees), ("grad", SvgAngleUnits.Grads), ("rad", SvgAngleUnits.Radians), ("turn", SvgAngleUnits.Turns) })
            {
                if (s.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                {
                    units = u;
                    s = s.Substring(0, s.Length - suffix.Length);
                    break;
                }
            }
            return new SvgAngle(float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture), units);
        }
    }

    /// <summary>
    /// A point of a polyline or polygon.
    /// </summary>
    public readonly struct SvgPoint
    {
        public SvgPoint(SvgLength x, SvgLength y)
        {
            X = x;
            Y = y;
        }

        public SvgLength X { get; }
        public SvgLength Y { get; }

        /// <summary>
        /// The points of a 'points' attribute; an odd last number is dropped, as SVG says.
        /// </summary>
        public static List<SvgPoint> ParseList(string text)
        {
            var n = SvgNumberReader.ReadNumbers(text ?? string.Empty);
            var list = new List<SvgPoint>(n.Count / 2);
            for (int i = 0; i + 1 < n.Count; i += 2)
                list.Add(new SvgPoint(new SvgLength(n[i]), new SvgLength(n[i + 1])));
            return list;
        }
    }

    /// <summary>
    /// The viewBox attribute: the user-space rectangle mapped onto the viewport.
    /// </summary>
    public readonly struct SvgViewBox
    {
        public SvgViewBox(float minX, float minY, float width, float height)
        {
            MinX = minX;
            MinY = minY;
            Width = width;
            Height = height;
        }

        public float MinX { get; }
        public float MinY { get; }
        public float Width { get; }
        public float Height { get; }

        /// <summary>False for a zero or negative width or height, which disables rendering.</summary>
        public bool IsValid => Width > 0f && Height > 0f;

        public RectangleF ToRectangleF() => new RectangleF(MinX, MinY, Width, Height);

        public static SvgViewBox Parse(string text)
        {
            var n = SvgNumberReader.ReadNumbers(text ?? string.Empty);
            if (n.Count != 4)
                throw new FormatException("A viewBox has four numbers: '" + text + "'.");
            return new SvgViewBox(n[0], n[1], n[2], n[3]);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", MinX, MinY, Width, Height);
        }
    }

    /// <summary>
    /// The preserveAspectRatio attribute: how a view box is fitted into a viewport.
    /// </summary>
    public readonly struct SvgPreserveAspectRatio
    {
        public SvgPreserveAspectRatio(SvgPreserveAspectRatioAlign align, SvgPreserveAspectRatioMeetOrSlice meetOrSlice = SvgPreserveAspectRatioMeetOrSlice.Meet)
        {
            Align = align;
            MeetOrSlice = meetOrSlice;
        }

        public SvgPreserveAspectRatioAlign Align { get; }
        public SvgPreserveAspectRatioMeetOrSlice MeetOrSlice { get; }

        /// <summary>xMidYMid meet.</summary>
        public static readonly SvgPreserveAspectRatio Default = new SvgPreserveAspectRatio(SvgPreserveAspectRatioAlign.XMidYMid);

        /// <summary>No uniform scaling: the view box is stretched to the viewport.</summary>
        public static readonly SvgPreserveAspectRatio None = new SvgPreserveAspectRatio(SvgPreserveAspectRatioAlign.None);

        /// <summary>True when the content is centred horizontally.</summary>
        public bool AlignX() => Align == SvgPreserveAspectRatioAlign.XMidYMin || Align == SvgPreserveAspectRatioAlign.XMidYMid || Align == SvgPreserveAspectRatioAlign.XMidYMax;

        /// <summary>True when the content goes to the right edge.</summary>
        public bool AlignXMax() => Align == SvgPreserveAspectRatioAlign.XMaxYMin || Align == SvgPreserveAspectRatioAlign.XMaxYMid || Align == SvgPreserveAspectRatioAlign.XMaxYMax;

        /// <summary>True when the content is centred vertically.</summary>
        public bool AlignY() => Align == SvgPreserveAspectRatioAlign.XMinYMid || Align == SvgPreserveAspectRatioAlign.XMidYMid || Align == SvgPreserveAspectRatioAlign.XMaxYMid;

        /// <summary>True when the content goes to the bottom edge.</summary>
        public bool AlignYMax() => Align == SvgPreserveAspectRatioAlign.XMinYMax || Align == SvgPreserveAspectRatioAlign.XMidYMax || Align == SvgPreserveAspectRatioAlign.XMaxYMax;

        /// <summary>The same tests under the names the svg element uses.</summary>
        internal bool IsXMid() => AlignX();

        internal bool IsXMax() => AlignXMax();

        internal bool IsYMid() => AlignY();

        internal bool IsYMax() => AlignYMax();

        public static SvgPreserveAspectRatio Parse(string text)
        {
            var parts = (text ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            int i = 0;
            if (i < parts.Length && parts[i] == "defer")
                i++;
            if (i >= parts.Length || !Enum.TryParse(parts[i], true, out SvgPreserveAspectRatioAlign align))
                throw new FormatException("Bad preserveAspectRatio: '" + text + "'.");
            var mos = SvgPreserveAspectRatioMeetOrSlice.Meet;
            if (i + 1 < parts.Length && !Enum.TryParse(parts[i + 1], true, out mos))
                throw new FormatException("Bad preserveAspectRatio: '" + text + "'.");
            return new SvgPreserveAspectRatio(align, mos);
        }

        /// <summary>
        /// The transform that maps the view box onto the viewport (SVG's view box to viewport
        /// transformation).
        /// </summary>
        public Matrix3x2 GetTransform(SvgViewBox viewBox, RectangleF viewport)
        {
            float sx = viewport.Width / viewBox.Width, sy = viewport.Height / viewBox.Height;
            if (Align != SvgPreserveAspectRatioAlign.None)
            {
                float s = MeetOrSlice == SvgPreserveAspectRatioMeetOrSlice.Meet ? Math.Min(sx, sy) : Math.Max(sx, sy);
                sx = sy = s;
            }
            float tx = viewport.X - viewBox.MinX * sx, ty = viewport.Y - viewBox.MinY * sy;
            if (AlignX())
                tx += (viewport.Width - viewBox.Width * sx) / 2f;
            else if (AlignXMax())
                tx += viewport.Width - viewBox.Width * sx;
            if (AlignY())
                ty += (viewport.Height - viewBox.Height * sy) / 2f;
            else if (AlignYMax())
                ty += viewport.Height - viewBox.Height * sy;
            return new Matrix3x2(sx, 0f, 0f, sy, tx, ty);
        }

        public override string ToString()
        {
            var a = Align.ToString();
            a = char.ToLowerInvariant(a[0]) + a.Substring(1);
            return MeetOrSlice == SvgPreserveAspectRatioMeetOrSlice.Meet ? a : a + " slice";
        }
    }

    /// <summary>The functions of a transform list.</summary>
    public enum SvgTransformType
    {
        Matrix,
        Translate,
        Scale,
        Rotate,
        SkewX,
        SkewY,
    }

    /// <summary>
    /// One function of a transform attribute, such as translate(10 20) or rotate(45 5 5).
    /// </summary>
    public sealed class SvgTransform
    {
        public SvgTransform(SvgTransformType type, params float[] values)
        {
            Type = type;
            Values = values ?? Array.Empty<float>();
        }

        public SvgTransformType Type { get; }

        /// <summary>The function's numbers, as written.</summary>
        public float[] Values { get; }

        public Matrix3x2 ToMatrix()
        {
            var v = Values;
            float V(int i, float dflt) => i < v.Length ? v[i] : dflt;
            switch (Type)
            {
                case SvgTransformType.Matrix:
                    return new Matrix3x2(V(0, 1), V(1, 0), V(2, 0), V(3, 1), V(4, 0), V(5, 0));
                case SvgTransformType.Translate:
                    return Matrix3x2.CreateTranslation(V(0, 0), V(1, 0));
                case SvgTransformType.Scale:
                    return Matrix3x2.CreateScale(V(0, 1), V(1, V(0, 1)));
                case SvgTransformType.Rotate:
                    return Matrix3x2.CreateRotation((float)(V(0, 0) * Math.PI / 180.0), new Vector2(V(1, 0), V(2, 0)));
                case SvgTransformType.SkewX:
                    return new Matrix3x2(1, 0, (float)Math.Tan(V(0, 0) * Math.PI / 180.0), 1, 0, 0);
                default:
                    return new Matrix3x2(1, (float)Math.Tan(V(0, 0) * Math.PI / 180.0), 0, 1, 0, 0);
            }
        }

        /// <summary>
        /// The functions of a transform attribute, in order.
        /// </summary>
        public static List<SvgTransform> ParseList(string text)
        {
            var list = new List<SvgTransform>();
            var s = text ?? string.Empty;
            int i = 0;
            while (i < s.Length)
            {
                while (i < s.Length && (char.IsWhiteSpace(s[i]) || s[i] == ','))
                    i++;
                if (i >= s.Length)
                    break;
                int open = s.IndexOf('(', i), close = open < 0 ? -1 : s.IndexOf(')', open);
                if (open < 0 || close < 0)
                    throw new FormatException("Bad transform: '" + text + "'.");
                string name = s.Substring(i, open - i).Trim();
                if (!Enum.TryParse(name, true, out SvgTransformType type) || name.Length == 0 || char.IsDigit(name[0]))
                    throw new FormatException("Unknown transform '" + name + "'.");
                list.Add(new SvgTransform(type, SvgNumberReader.ReadNumbers(s.Substring(open + 1, close - open - 1)).ToArray()));
                i = close + 1;
            }
            return list;
        }

        /// <summary>
        /// The product of the list's functions: the first one written is applied last, as SVG
        /// says (transform="translate(..) scale(..)" scales, then translates).
        /// </summary>
        /// <summary>The matrix of a transform list in a layout (transforms take no lengths: the layout changes nothing).</summary>
        internal static Matrix3x2 CreateTransformMatrix(LayoutContext context, IList<SvgTransform> transforms) => CreateTransformMatrix(transforms);

        public static Matrix3x2 CreateTransformMatrix(IList<SvgTransform> transforms)
        {
            var m = Matrix3x2.Identity;
            if (transforms != null)
                for (int i = transforms.Count - 1; i >= 0; i--)
                    m *= transforms[i].ToMatrix();
            return m;
        }

        public override string ToString()
        {
            return Type.ToString().Substring(0, 1).ToLowerInvariant() + Type.ToString().Substring(1)
                + "(" + string.Join(" ", Array.ConvertAll(Values, x => x.ToString("R", CultureInfo.InvariantCulture))) + ")";
        }
    }
}
