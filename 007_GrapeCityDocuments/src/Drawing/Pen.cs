using System.Drawing;

namespace GrapeCity.Documents.Drawing
{
    /// <summary>
    /// Describes how lines and outlines are stroked: colour, width, caps, joins and dashes.
    /// </summary>
    public class Pen
    {
        float[] _dashPattern;

        /// <summary>A black pen of width 1.</summary>
        public Pen() : this(Color.Black, 1f)
        {
        }

        /// <summary>A pen of the given colour and width 1.</summary>
        public Pen(Color color) : this(color, 1f)
        {
        }

        /// <summary>A black pen of the given width.</summary>
        public Pen(float width) : this(Color.Black, width)
        {
        }

        /// <summary>A pen of the given colour and width.</summary>
        public Pen(Color color, float width)
        {
            Color = color;
            Width = width;
            LineCap = PenLineCap.Flat;
            LineJoin = PenLineJoin.Miter;
            MiterLimit = 10f;
        }

        public Color Color { get; set; }

        /// <summary>The line width; 0 means the thinnest line the surface can draw.</summary>
        public float Width { get; set; }

        public PenLineCap LineCap { get; set; }

        public PenLineJoin LineJoin { get; set; }

        /// <summary>The limit of the ratio of a miter join's length to the line width.</summary>
        public float MiterLimit { get; set; }

        /// <summary>The start offset into the dash pattern, in line widths.</summary>
        public float DashOffset { get; set; }

        /// <summary>
        /// Setting a style other than <see cref="DashStyle.Custom"/> replaces the dash pattern by the
        /// style's own; setting a dash pattern makes the style <see cref="DashStyle.Custom"/>.
        /// </summary>
        public DashStyle DashStyle
        {
            get => _dashPattern == null ? DashStyle.Solid : _dashStyle;
            set
            {
                _dashStyle = value;
                switch (value)
                {
                    case DashStyle.Solid:
                        _dashPattern = null;
                        break;
                    case DashStyle.Dash:
                        _dashPattern = new float[] { 3f, 1f };
                        break;
                    case DashStyle.Dot:
                        _dashPattern = new float[] { 1f, 1f };
                        break;
                    case DashStyle.DashDot:
                        _dashPattern = new float[] { 3f, 1f, 1f, 1f };
                        break;
                    case DashStyle.DashDotDot:
                        _dashPattern = new float[] { 3f, 1f, 1f, 1f, 1f, 1f };
                        break;
                }
            }
        }
        DashStyle _dashStyle;

        /// <summary>
        /// Lengths of dashes and gaps in line widths, alternating, starting with a dash; null or
        /// empty draws a solid line.
        /// </summary>
        public float[] DashPattern
        {
            get => _dashPattern;
            set
            {
                _dashPattern = value != null && value.Length > 0 ? value : null;
                _dashStyle = _dashPattern == null ? DashStyle.Solid : DashStyle.Custom;
            }
        }

        /// <summary>
        /// Returns a copy of this pen.
        /// </summary>
        public Pen Clone()
        {
            var p = (Pen)MemberwiseClone();
            if (_dashPattern != null)
                p._dashPattern = (float[])_dashPattern.Clone();
            return p;
        }

        /// <summary>
        /// Two pens are equal when they stroke alike.
        /// </summary>
        internal static bool AreEqual(Pen x, Pen y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            if (x.Color != y.Color || x.Width != y.Width || x.LineCap != y.LineCap || x.LineJoin != y.LineJoin
                || x.MiterLimit != y.MiterLimit || x.DashOffset != y.DashOffset)
                return false;
            var dx = x._dashPattern;
            var dy = y._dashPattern;
            if (dx == null || dy == null)
                return dx == dy;
            if (dx.Length != dy.Length)
                return false;
            for (int i = 0; i < dx.Length; i++)
                if (dx[i] != dy[i])
                    return false;
            return true;
        }
    }
}
