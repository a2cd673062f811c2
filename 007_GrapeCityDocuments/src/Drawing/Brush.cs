using System.Collections.Generic;
using System.Drawing;

namespace GrapeCity.Documents.Drawing
{
    /// <summary>
    /// The base of the objects that fill areas: a solid colour, a gradient, a hatch or an image.
    /// </summary>
    public abstract class Brush
    {
        /// <summary>
        /// Tells whether this brush fills exactly like the other one.
        /// </summary>
        internal abstract bool SameAs(Brush other);

        /// <summary>
        /// Two brushes are equal when both are null, the same object, or fill alike.
        /// </summary>
        internal static bool AreEqual(Brush x, Brush y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null || x.GetType() != y.GetType())
                return false;
            return x.SameAs(y);
        }

        /// <summary>
        /// A colour that stands for this brush where only one colour can be used.
        /// </summary>
        internal abstract Color RepresentativeColor { get; }
    }

    /// <summary>
    /// Fills with one colour.
    /// </summary>
    public class SolidBrush : Brush
    {
        public SolidBrush()
        {
            Color = Color.Black;
        }

        public SolidBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }

        internal override bool SameAs(Brush other) => ((SolidBrush)other).Color == Color;

        internal override Color RepresentativeColor => Color;
    }

    /// <summary>
    /// One colour of a gradient at a position from 0 (start) to 1 (end).
    /// </summary>
    public class GradientStop
    {
        public GradientStop()
        {
        }

        public GradientStop(Color color, float offset)
        {
            Color = color;
            Offset = offset;
        }

        public Color Color { get; set; }

        public float Offset { get; set; }
    }

    /// <summary>
    /// The base of gradient brushes: the start and end colours and the stops between them.
    /// </summary>
    public abstract class GradientBrush : Brush
    {
        protected GradientBrush(Color startColor, Color endColor)
        {
            StartColor = startColor;
            EndColor = endColor;
        }

        public Color StartColor { get; set; }

        public Color EndColor { get; set; }

        /// <summary>Optional colours between the start and the end.</summary>
        public IList<GradientStop> GradientStops { get; set; }

        /// <summary>
        /// The colour at the given position (0..1) of the gradient, interpolated between the
        /// start colour, the stops sorted by offset and the end colour.
        /// </summary>
        public Color GetColorAt(float t)
        {
            var stops = new List<GradientStop>();
            stops.Add(new GradientStop(StartColor, 0f));
            if (GradientStops != null)
                foreach (var s in GradientStops)
                    if (s != null)
                        stops.Add(new GradientStop(s.Color, System.Math.Max(0f, System.Math.Min(1f, s.Offset))));
            stops.Add(new GradientStop(EndColor, 1f));
            stops.Sort((a, b) => a.Offset.CompareTo(b.Offset));
            if (t <= stops[0].Offset)
                return stops[0].Color;
            for (int i = 1; i < stops.Count; i++)
            {
                var s1 = stops[i];
                if (t <= s1.Offset)
                {
                    var s0 = stops[i - 1];
                    float span = s1.Offset - s0.Offset;
                    float k = span <= 0f ? 1f : (t - s0.Offset) / span;
                    return Lerp(s0.Color, s1.Color, k);
                }
            }
            return stops[stops.Count - 1].Color;
        }

        static Color Lerp(Color a, Color b, float k)
        {
            int L(int x, int y) => (int)System.Math.Round(x + (y - x) * k);
            return Color.FromArgb(L(a.A, b.A), L(a.R, b.R), L(a.G, b.G), L(a.B, b.B));
        }

        internal bool SameStops(GradientBrush o)
        {
            if (StartColor != o.StartColor || EndColor != o.EndColor)
                return false;
            var a = GradientStops;
            var b = o.GradientStops;
            if (a == null || b == null)
                return (a == null || a.Count == 0) && (b == null || b.Count == 0);
            if (a.Count != b.Count)
                return false;
            for (int i = 0; i < a.Count; i++)
                if (a[i].Color != b[i].Color || a[i].Offset != b[i].Offset)
                    return false;
            return true;
        }

        internal override Color RepresentativeColor => GetColorAt(0.5f);
    }

    /// <summary>
    /// Fills with colours that change along the line from <see cref="StartPoint"/> to
    /// <see cref="EndPoint"/>, given relative to the filled bounds (0,0 top left, 1,1 bottom right).
    /// </summary>
    public class LinearGradientBrush : GradientBrush
    {
        public LinearGradientBrush(Color startColor, Color endColor)
            : this(startColor, new PointF(0f, 0f), endColor, new PointF(1f, 0f))
        {
        }

        public LinearGradientBrush(Color startColor, PointF startPoint, Color endColor, PointF endPoint)
            : base(startColor, endColor)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public PointF StartPoint { get; set; }

        public PointF EndPoint { get; set; }

        internal override bool SameAs(Brush other)
        {
            var o = (LinearGradientBrush)other;
            return StartPoint == o.StartPoint && EndPoint == o.EndPoint && SameStops(o);
        }
    }

    /// <summary>
    /// Fills with colours that change from a start circle to an end circle, given relative to
    /// the filled bounds. With no start circle the gradient starts at the end circle's centre.
    /// </summary>
    public class RadialGradientBrush : GradientBrush
    {
        public RadialGradientBrush(Color startColor, Color endColor)
            : base(startColor, endColor)
        {
            CenterOfEndCircle = new PointF(0.5f, 0.5f);
            RadiusOfEndCircle = 0.5f;
        }

        /// <summary>A gradient from the start colour at <paramref name="gradientOrigin"/> (in parts of the filled bounds) out to the end circle.</summary>
        public RadialGradientBrush(Color startColor, Color endColor, PointF gradientOrigin)
            : this(startColor, endColor)
        {
            GradientOrigin = gradientOrigin;
        }

        public PointF? CenterOfStartCircle { get; set; }

        /// <summary>The point the gradient starts from (the start circle's centre, of radius <see cref="RadiusOfStartCircle"/>); the end circle's centre when none is set.</summary>
        public PointF GradientOrigin
        {
            get => CenterOfStartCircle ?? CenterOfEndCircle;
            set => CenterOfStartCircle = value;
        }

        public float RadiusOfStartCircle { get; set; }

        public PointF CenterOfEndCircle { get; set; }

        public float RadiusOfEndCircle { get; set; }

        /// <summary>
        /// When true, the area outside the end circle is filled with the end colour so that the
        /// brush covers the whole filled rectangle.
        /// </summary>
        public bool CoverRectangle { get; set; }

        internal override bool SameAs(Brush other)
        {
            var o = (RadialGradientBrush)other;
            return CenterOfStartCircle == o.CenterOfStartCircle && RadiusOfStartCircle == o.RadiusOfStartCircle
                && CenterOfEndCircle == o.CenterOfEndCircle && RadiusOfEndCircle == o.RadiusOfEndCircle
                && CoverRectangle == o.CoverRectangle && SameStops(o);
        }
    }

    /// <summary>
    /// Fills with a repeating hatch pattern in the fore colour over the back colour.
    /// </summary>
    public class HatchBrush : Brush
    {
        public HatchBrush() : this(HatchStyle.Horizontal)
        {
        }

        public HatchBrush(HatchStyle style)
        {
            Style = style;
            ForeColor = Color.Black;
            BackColor = Color.Transparent;
        }

        public HatchStyle Style { get; set; }

        public Color ForeColor { get; set; }

        public Color BackColor { get; set; }

        internal override bool SameAs(Brush other)
        {
            var o = (HatchBrush)other;
            return Style == o.Style && ForeColor == o.ForeColor && BackColor == o.BackColor;
        }

        internal override Color RepresentativeColor => ForeColor;

        /// <summary>
        /// The 8 x 8 pattern of the hatch: bit 7 of row 0 is the top left pixel; a set bit is
        /// drawn in the fore colour.
        /// </summary>
        internal byte[] GetPattern()
        {
            switch (Style)
            {
                case HatchStyle.Horizontal: return P(0xFF, 0, 0, 0, 0, 0, 0, 0);
                case HatchStyle.Vertical: return P(0x80, 0x80, 0x80, 0x80, 0x80, 0x80, 0x80, 0x80);
                case HatchStyle.ForwardDiagonal: return P(0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01);
                case HatchStyle.BackwardDiagonal: return P(0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40, 0x80);
                case HatchStyle.Cross:
                case HatchStyle.LargeGrid: return P(0xFF, 0x80, 0x80, 0x80, 0x80, 0x80, 0x80, 0x80);
                case HatchStyle.DiagonalCross: return P(0x81, 0x42, 0x24, 0x18, 0x18, 0x24, 0x42, 0x81);
                case HatchStyle.DarkCross: return P(0xFF, 0xFF, 0xC0, 0xC0, 0xC0, 0xC0, 0xC0, 0xC0);
                case HatchStyle.DarkDiagonalCross: return P(0xC3, 0xE7, 0x7E, 0x3C, 0x3C, 0x7E, 0xE7, 0xC3);
                case HatchStyle.SmallGrid:
                case HatchStyle.LightGrid: return P(0xFF, 0x88, 0x88, 0x88, 0xFF, 0x88, 0x88, 0x88);
                case HatchStyle.DottedGrid: return P(0xAA, 0, 0x80, 0, 0x80, 0, 0x80, 0);
                case HatchStyle.Percent05: return P(0x80, 0, 0, 0, 0x08, 0, 0, 0);
                case HatchStyle.Percent10: return P(0x80, 0, 0x08, 0, 0x80, 0, 0x08, 0);
                case HatchStyle.Percent20: return P(0x88, 0, 0x22, 0, 0x88, 0, 0x22, 0);
                case HatchStyle.Percent25: return P(0x88, 0x22, 0x88, 0x22, 0x88, 0x22, 0x88, 0x22);
                case HatchStyle.Percent30: return P(0xAA, 0x44, 0xAA, 0x11, 0xAA, 0x44, 0xAA, 0x11);
                case HatchStyle.Percent40: return P(0xAA, 0x55, 0xAA, 0x51, 0xAA, 0x55, 0xAA, 0x15);
                case HatchStyle.Percent50: return P(0xAA, 0x55, 0xAA, 0x55, 0xAA, 0x55, 0xAA, 0x55);
                case HatchStyle.Percent60: return P(0xEE, 0x55, 0xBB, 0x55, 0xEE, 0x55, 0xBB, 0x55);
                case HatchStyle.Percent70: return P(0x77, 0xFF, 0xDD, 0xFF, 0x77, 0xFF, 0xDD, 0xFF);
                case HatchStyle.Percent75: return P(0x77, 0xDD, 0x77, 0xDD, 0x77, 0xDD, 0x77, 0xDD);
                case HatchStyle.Percent80: return P(0x7F, 0xFF, 0xF7, 0xFF, 0x7F, 0xFF, 0xF7, 0xFF);
                case HatchStyle.Percent90: return P(0x7F, 0xFF, 0xFF, 0xFF, 0xF7, 0xFF, 0xFF, 0xFF);
                case HatchStyle.LightDownwardDiagonal: return P(0x88, 0x44, 0x22, 0x11, 0x88, 0x44, 0x22, 0x11);
                case HatchStyle.LightUpwardDiagonal: return P(0x11, 0x22, 0x44, 0x88, 0x11, 0x22, 0x44, 0x88);
                case HatchStyle.DarkDownwardDiagonal: return P(0xCC, 0x66, 0x33, 0x99, 0xCC, 0x66, 0x33, 0x99);
                case HatchStyle.DarkUpwardDiagonal: return P(0x33, 0x66, 0xCC, 0x99, 0x33, 0x66, 0xCC, 0x99);
                case HatchStyle.WideDownwardDiagonal: return P(0xC1, 0xE0, 0x70, 0x38, 0x1C, 0x0E, 0x07, 0x83);
                case HatchStyle.WideUpwardDiagonal: return P(0x83, 0x07, 0x0E, 0x1C, 0x38, 0x70, 0xE0, 0xC1);
                case HatchStyle.LightVertical: return P(0x88, 0x88, 0x88, 0x88, 0x88, 0x88, 0x88, 0x88);
                case HatchStyle.LightHorizontal: return P(0xFF, 0, 0, 0, 0xFF, 0, 0, 0);
                case HatchStyle.NarrowVertical: return P(0xAA, 0xAA, 0xAA, 0xAA, 0xAA, 0xAA, 0xAA, 0xAA);
                case HatchStyle.NarrowHorizontal: return P(0xFF, 0, 0xFF, 0, 0xFF, 0, 0xFF, 0);
                case HatchStyle.DarkVertical: return P(0xCC, 0xCC, 0xCC, 0xCC, 0xCC, 0xCC, 0xCC, 0xCC);
                case HatchStyle.DarkHorizontal: return P(0xFF, 0xFF, 0, 0, 0xFF, 0xFF, 0, 0);
                case HatchStyle.DashedDownwardDiagonal: return P(0, 0, 0x88, 0x44, 0x22, 0x11, 0, 0);
                case HatchStyle.DashedUpwardDiagonal: return P(0, 0, 0x11, 0x22, 0x44, 0x88, 0, 0);
                case HatchStyle.DashedHorizontal: return P(0xF0, 0, 0, 0, 0x0F, 0, 0, 0);
                case HatchStyle.DashedVertical: return P(0x80, 0x80, 0x80, 0x80, 0x08, 0x08, 0x08, 0x08);
                case HatchStyle.SmallConfetti: return P(0x80, 0x10, 0x02, 0x40, 0x04, 0x20, 0x01, 0x08);
                case HatchStyle.LargeConfetti: return P(0xB1, 0x30, 0x03, 0x1B, 0xD8, 0xC0, 0x0C, 0x8D);
                case HatchStyle.ZigZag: return P(0x81, 0x42, 0x24, 0x18, 0x81, 0x42, 0x24, 0x18);
                case HatchStyle.Wave: return P(0, 0x18, 0xA4, 0x03, 0, 0x18, 0xA4, 0x03);
                case HatchStyle.DiagonalBrick: return P(0x01, 0x02, 0x04, 0x08, 0x18, 0x24, 0x42, 0x81);
                case HatchStyle.HorizontalBrick: return P(0xFF, 0x80, 0x80, 0x80, 0xFF, 0x08, 0x08, 0x08);
                case HatchStyle.Weave: return P(0x88, 0x54, 0x22, 0x45, 0x88, 0x14, 0x22, 0x51);
                case HatchStyle.Plaid: return P(0xAA, 0x55, 0xAA, 0x55, 0xF0, 0xF0, 0xF0, 0xF0);
                case HatchStyle.Divot: return P(0, 0x20, 0x10, 0x20, 0, 0x02, 0x04, 0x02);
                case HatchStyle.DottedDiamond: return P(0x80, 0, 0x22, 0, 0x08, 0, 0x22, 0);
                case HatchStyle.Shingle: return P(0x03, 0x84, 0x48, 0x30, 0x0C, 0x02, 0x01, 0x01);
                case HatchStyle.Trellis: return P(0xFF, 0x66, 0xFF, 0x99, 0xFF, 0x66, 0xFF, 0x99);
                case HatchStyle.Sphere: return P(0x77, 0x98, 0xF8, 0xF8, 0x77, 0x89, 0x8F, 0x8F);
                case HatchStyle.SmallCheckerBoard: return P(0x99, 0x66, 0x66, 0x99, 0x99, 0x66, 0x66, 0x99);
                case HatchStyle.LargeCheckerBoard: return P(0xF0, 0xF0, 0xF0, 0xF0, 0x0F, 0x0F, 0x0F, 0x0F);
                case HatchStyle.OutlinedDiamond: return P(0x82, 0x44, 0x28, 0x10, 0x28, 0x44, 0x82, 0x01);
                case HatchStyle.SolidDiamond: return P(0x10, 0x38, 0x7C, 0xFE, 0x7C, 0x38, 0x10, 0);
                default: return P(0xFF, 0, 0, 0, 0, 0, 0, 0);
            }
        }

        static byte[] P(params int[] rows)
        {
            var r = new byte[8];
            for (int i = 0; i < 8; i++)
                r[i] = (byte)rows[i];
            return r;
        }
    }

    /// <summary>
    /// Fills with an image, stretched over the filled bounds or placed as <see cref="ImageAlign"/> says.
    /// </summary>
    public class ImageBrush : Brush
    {
        public ImageBrush(IImage image)
        {
            Image = image;
            ImageAlign = ImageAlign.StretchImage;
            Opacity = 1f;
        }

        public ImageBrush(IImage image, ImageAlign imageAlign) : this(image)
        {
            ImageAlign = imageAlign ?? ImageAlign.StretchImage;
        }

        public IImage Image { get; set; }

        public ImageAlign ImageAlign { get; set; }

        public float Opacity { get; set; }

        internal override bool SameAs(Brush other)
        {
            var o = (ImageBrush)other;
            return ReferenceEquals(Image, o.Image) && Equals(ImageAlign, o.ImageAlign) && Opacity == o.Opacity;
        }

        internal override Color RepresentativeColor => Color.Gray;
    }
}
