using System;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Buffers
{
    /// <summary>
    /// A gradient brush as a fill source: the brush's geometry is relative to the brush bounds
    /// (0,0 their top left, 1,1 their bottom right), and each device pixel takes the colour at
    /// its position along the gradient.
    /// </summary>
    internal abstract class GradientFill : FillSource
    {
        private readonly GradientBrush _brush;
        protected readonly RectangleF Bounds;
        // The colours at 256 steps along the gradient, so a row costs no stop search.
        private readonly uint[] _lut = new uint[256];

        protected GradientFill(GradientBrush brush, RectangleF bounds)
        {
            _brush = brush ?? throw new ArgumentNullException(nameof(brush));
            Bounds = bounds;
            for (int i = 0; i < 256; i++)
                _lut[i] = (uint)brush.GetColorAt(i / 255f).ToArgb();
        }

        /// <summary>A user-space point relative to the bounds.</summary>
        protected Vector2 Relative(Vector2 user)
        {
            float w = Bounds.Width != 0f ? Bounds.Width : 1f, h = Bounds.Height != 0f ? Bounds.Height : 1f;
            return new Vector2((user.X - Bounds.X) / w, (user.Y - Bounds.Y) / h);
        }

        /// <summary>The gradient position of a relative point, or NaN where the brush paints nothing.</summary>
        protected abstract float Position(Vector2 relative);

        internal override void GetRow(int x, int y, int count, Matrix3x2 deviceToUser, uint[] colors)
        {
            for (int i = 0; i < count; i++)
            {
                float t = Position(Relative(Vector2.Transform(new Vector2(x + i + 0.5f, y + 0.5f), deviceToUser)));
                colors[i] = float.IsNaN(t) ? 0u : _lut[(int)(Math.Clamp(t, 0f, 1f) * 255f + 0.5f)];
            }
        }
    }

    /// <summary>
    /// Colours along the line from the brush's start point to its end point, the end colours
    /// carried on past the ends.
    /// </summary>
    internal sealed class LinearGradientFill : GradientFill
    {
        private readonly Vector2 _start, _axis;
        private readonly float _len2;

        public LinearGradientFill(LinearGradientBrush brush, RectangleF bounds)
            : base(brush, bounds)
        {
            // Projected in user space, so lines of one colour stay at right angles to the axis.
            _start = new Vector2(bounds.X + brush.StartPoint.X * bounds.Width, bounds.Y + brush.StartPoint.Y * bounds.Height);
            var end = new Vector2(bounds.X + brush.EndPoint.X * bounds.Width, bounds.Y + brush.EndPoint.Y * bounds.Height);
            _axis = end - _start;
            _len2 = _axis.LengthSquared();
        }

        protected override float Position(Vector2 relative)
        {
            var p = new Vector2(Bounds.X + relative.X * Bounds.Width, Bounds.Y + relative.Y * Bounds.Height);
            return _len2 <= 0f ? 0f : Vector2.Dot(p - _start, _axis) / _len2;
        }
    }

    /// <summary>
    /// Colours from the start circle (a point, the end circle's centre, when the brush gives
    /// none) out to the end circle, in bounds-relative space (so circles become ellipses in
    /// non-square bounds); past the end circle the end colour when the brush covers the
    /// rectangle, else nothing.
    /// </summary>
    internal class RadialGradientFill : GradientFill
    {
        private readonly Vector2 _c0, _c1;
        private readonly float _r0, _r1;
        private readonly bool _cover;

        public RadialGradientFill(RadialGradientBrush brush, RectangleF bounds)
            : base(brush, bounds)
        {
            var c1 = brush.CenterOfEndCircle;
            var c0 = brush.CenterOfStartCircle ?? c1;
            _c0 = new Vector2(c0.X, c0.Y);
            _c1 = new Vector2(c1.X, c1.Y);
            _r0 = brush.CenterOfStartCircle.HasValue ? Math.Max(0f, brush.RadiusOfStartCircle) : 0f;
            _r1 = Math.Max(0f, brush.RadiusOfEndCircle);
            _cover = brush.CoverRectangle;
        }

        /// <summary>
        /// The largest t with the point on the circle between the two circles at t (centre and
        /// radius interpolated), the radius not negative.
        /// </summary>
        protected override float Position(Vector2 p)
        {
            Vector2 dc = _c1 - _c0, pc = p - _c0;
            float dr = _r1 - _r0;
            float a = Vector2.Dot(dc, dc) - dr * dr;
            float b = Vector2.Dot(pc, dc) + _r0 * dr;
            float c = Vector2.Dot(pc, pc) - _r0 * _r0;
            float t;
            if (Math.Abs(a) < 1e-9f)
            {
                if (Math.Abs(b) < 1e-9f)
                    return float.NaN;
                t = c / (2f * b);
            }
            else
            {
                float disc = b * b - a * c;
                if (disc < 0f)
                    return float.NaN;
                float sq = MathF.Sqrt(disc);
                t = (b + sq) / a;
                if (_r0 + t * dr < 0f)
                    t = (b - sq) / a;
            }
            if (_r0 + t * dr < 0f)
                return float.NaN;
            if (t > 1f && !_cover)
                return float.NaN;
            return t;
        }
    }
}
