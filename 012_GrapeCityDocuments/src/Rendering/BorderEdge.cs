/*
 * Draws rectangle borders, and the points where border lines meet, on a GcGraphics surface in
 * solid, dashed, multi-line, hatched and shaded styles. Each BorderEdge holds a style, color and
 * width. ComputeMetrics turns these into the band thickness and per-line offsets that every corner
 * and junction routine reads, so it has to run after Style or Width changes and before drawing.
 * DrawEdges lays out the four sides of one rectangle inside or outside its bounds, draws the
 * straight runs, then passes each corner square to a corner routine. The corner, T-joint and
 * crossing routines choose between overlapping plain lines and nested multi-line outlines, which
 * DrawHorizontalSegments and DrawVerticalSegments draw with a separate extent per line.
 * GetShadeColors derives dark and light tones for the shaded styles.
 */
#nullable disable

using System;
using System.Drawing;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Rendering
{
    #region Border
    /// <summary>
    /// Holds one border line's style, color and width, plus the metrics derived from them. Static
    /// routines draw rectangle edges, corners, T-shaped joints and four-way crossings from several
    /// such edges. Horizontal and vertical drawing mirror each other. The near line of a band is
    /// the one at the smaller coordinate (top or left) and the far line is the one at the larger
    /// coordinate (bottom or right).
    /// </summary>
    internal class BorderEdge
    {
        /// <summary>
        /// Serves as the initial color and as the replacement when Color is set to Color.Empty.
        /// </summary>
        internal static readonly System.Drawing.Color DefaultColor = System.Drawing.Color.Black;
        /// <summary>
        /// Shared instance built by the parameterless constructor; its Length and offsets stay zero
        /// unless ComputeMetrics is called on it.
        /// </summary>
        internal static readonly BorderEdge Default = new BorderEdge();
        /// <summary>
        /// Dash and gap lengths, in the units Pen.DashPattern takes, assigned to the pen for the
        /// matching dash style in DrawDashedLine, DrawHorizontalEnd and DrawVerticalEnd.
        /// </summary>
        private static readonly float[] DottedPattern = {1f, 1f};
        private static readonly float[] DashedPattern = {4f, 1f};
        private static readonly float[] DashDotPattern = {4f, 4f};
        private static readonly float[] DashDotDotPattern = {7f, 3f, 3f, 3f};
        private static readonly float[] LongDashPattern = {6f, 2f, 2f, 2f, 2f, 2f};

        private System.Drawing.Color color;
        private LineEndStyle style;
        private float width;
        /// <summary>
        /// Full thickness of the band across the line, set only by ComputeMetrics. For example,
        /// Double with width 1 gives 3: two lines of width 1 with a gap of 1.
        /// </summary>
        private float length;
        /// <summary>
        /// Thickness of the near-side line of the band, set by ComputeMetrics. Corners add it to a
        /// band's outer edge to reach the inner side of that line.
        /// </summary>
        private float topOffset;
        /// <summary>
        /// Half the width of the band's center line, or half the whole band for styles without a
        /// center line. Corners use it to start a crossing band's middle line at this band's center
        /// line.
        /// </summary>
        private float halfExtent;
        /// <summary>
        /// Thickness of the far-side line of the band, set by ComputeMetrics. Corners subtract it
        /// from a band's far edge to reach the inner side of that line.
        /// </summary>
        private float tailOffset;
        /// <summary>
        /// Extra space that TotalLength adds on top of Length.
        /// </summary>
        private float padding;

        /// <summary>
        /// Starts as a black line of width 0.5 with every metric zero; ComputeMetrics has to run
        /// before Length or the offsets carry a value.
        /// </summary>
        internal BorderEdge()
        {
            color = DefaultColor;
            width = 0.5f;
        }

        #region properties

        internal System.Drawing.Color Color
        {
            get { return color; }
            // An empty color falls back to DefaultColor, so pens and GetShadeColors never receive
            // Color.Empty.
            set { color = value.IsEmpty ? DefaultColor : value; }
        }

        /// <summary>
        /// Changing Style or Width leaves this stale until ComputeMetrics runs again.
        /// </summary>
        internal float Length
        {
            get { return length; }
        }

        /// <summary>
        /// Distance from the band's center line to either outer edge; corner and joint routines use
        /// it to reach the outside of a crossing band.
        /// </summary>
        internal float HalfLength
        {
            get { return length * 0.5f; }
        }

        internal float TopOffset
        {
            get { return topOffset; }
        }

        internal float HalfExtent
        {
            get { return halfExtent; }
        }

        internal float TailOffset
        {
            get { return tailOffset; }
        }

        /// <summary>
        /// Setting the width does not refresh Length or the offsets; ComputeMetrics must follow.
        /// </summary>
        internal float Width
        {
            get { return width; }
            set { width = value; }
        }

        internal float Padding
        {
            get { return padding; }
            set { padding = value; }
        }

        /// <summary>
        /// True for the styles drawn as two or three parallel lines. Corners and joints use this to
        /// choose between simple overlap and nested outlines drawn by the Segments methods. Solid,
        /// dashed, hatched, Blank and Hidden styles count as single-line.
        /// </summary>
        internal bool IsMultiLine
        {
            get
            {
                switch(style)
                {
                    case LineEndStyle.Double:
                    case LineEndStyle.Triple:
                    case LineEndStyle.ThinThick:
                    case LineEndStyle.ThickThin:
                    case LineEndStyle.ThinDouble:
                    case LineEndStyle.ThickDouble:
                    case LineEndStyle.ThickThinOuter:
                    case LineEndStyle.ThinDoubleOuter:
                    case LineEndStyle.ThickDoubleThin:
                    case LineEndStyle.ThinDoubleThick:
                    case LineEndStyle.ThickCenterThin:
                    case LineEndStyle.ColoredTriple:
                    case LineEndStyle.ColoredDouble:
                        return true;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Only None counts as invisible. Blank and Hidden pass this test, so DrawEdges reserves
        /// their Length even though DrawHorizontalEnd and DrawVerticalEnd paint nothing for them.
        /// </summary>
        internal bool IsVisible
        {
            get { return style != LineEndStyle.None; }
        }

        /// <summary>
        /// Band thickness plus Padding.
        /// </summary>
        internal float TotalLength
        {
            get { return length + padding; }
        }

        /// <summary>
        /// Setting the style alone leaves the derived metrics unchanged until ComputeMetrics runs.
        /// </summary>
        internal LineEndStyle Style
        {
            get { return style; }
            set { style = value; }
        }
        #endregion

        /// <summary>
        /// Treats two edges as one line when they are the same object, or when they share the
        /// style, the exact ARGB value and a width within 0.05. So widths 1.0 and 1.04 match, but
        /// 1.0 and 1.1 do not. Padding and the derived metrics are not compared. other must be
        /// non-null unless it is this very instance, because its fields are read directly.
        /// </summary>
        internal bool IsSameAs(BorderEdge other)
        {
            return ReferenceEquals(this, other) ||
                   ((style == other.style) && (color.ToArgb() == other.color.ToArgb()) && (Math.Abs(width - other.width) < 0.05f));
        }

        /// <summary>
        /// Draws the four sides of one rectangle. With outside false the bands lie within bounds;
        /// with outside true they lie just beyond them. Straight runs stop short of the corner
        /// squares, and a corner routine then fills each corner whose two edges are both visible.
        /// Null or invisible edges take no space, so their neighbours run the full side. Example:
        /// bounds (0,0,100,50), all Solid width 1, inside. The top line lies at y 0.5 from x 1 to
        /// 99, the left line at x 0.5 from y 1 to 49, and the top-left corner box is (0,0)-(1,1).
        /// </summary>
        internal static void DrawEdges(GcGraphics graphics, RectangleF bounds, BorderEdge leftEdge, BorderEdge rightEdge, BorderEdge topEdge, BorderEdge bottomEdge, bool outside)
        {
            float leftWidth = 0, rightWidth = 0, topWidth = 0, bottomWidth = 0;
            var isleft = false;
            var isright = false;
            var istop = false;
            var isbottom = false;

            // Only a non-null, visible edge contributes its thickness. Its Length must already
            // have been computed by ComputeMetrics.
            if (leftEdge != null && leftEdge.IsVisible)
            {
                leftWidth = leftEdge.Length;
                isleft = true;
            }

            if (rightEdge != null && rightEdge.IsVisible)
            {
                rightWidth = rightEdge.Length;
                isright = true;
            }

            if (topEdge != null && topEdge.IsVisible)
            {
                topWidth = topEdge.Length;
                istop = true;
            }

            if (bottomEdge != null && bottomEdge.IsVisible)
            {
                bottomWidth = bottomEdge.Length;
                isbottom = true;
            }

            // l, r, t and bottom track the inner box, and lo, ro, to and bo track the outer box.
            // Only one of the two boxes moves by the band widths below, so each corner square lies
            // between them.
            var l = bounds.X;
            var r = bounds.Right;
            var t = bounds.Y;
            var bottom = bounds.Bottom;
            var lo = l;
            var ro = r;
            var to = t;
            var bo = bottom;

            if (!outside)
            {
                // Inside mode shrinks the inner box by each band. Left and right shrink before the
                // top and bottom runs are drawn, so those runs cover only the span between the
                // side bands.
                if (isleft)
                {
                    l += leftWidth;
                }

                if (isright)
                {
                    r -= rightWidth;
                }

                if (istop)
                {
                    // The top band's center lies half its thickness below the outer top.
                    topEdge.DrawHorizontalEnd(graphics, to + (topWidth * 0.5f), l, r);
                    t += topWidth;
                }

                if (isbottom)
                {
                    bottomEdge.DrawHorizontalEnd(graphics, (bo - (bottomWidth * 0.5f)), l, r);
                    bottom -= bottomWidth;
                }
            }
            else
            {
                // Outside mode grows the outer box by each band. The top and bottom runs use the
                // unchanged l to r, again leaving the corner squares for the corner routines.
                if (isleft)
                {
                    lo -= leftWidth;
                }

                if (isright)
                {
                    ro += rightWidth;
                }

                if (istop)
                {
                    // Centered half a band above the original top, so the band's inner edge
                    // touches the bounds.
                    topEdge.DrawHorizontalEnd(graphics, (t - (topWidth * 0.5f)), l, r);
                    to -= topWidth;
                }

                if (isbottom)
                {
                    bottomEdge.DrawHorizontalEnd(graphics, (bottom + (bottomWidth * 0.5f)), l, r);
                    bo += bottomWidth;
                }
            }

            // In either mode the side runs span t to bottom, between the top and bottom bands.
            // Corners are drawn after the runs, and only when both edges meeting there are
            // visible.
            if (isleft)
            {
                leftEdge.DrawVerticalEnd(graphics, lo + (leftWidth * 0.5f), t, bottom);

                if (istop)
                {
                    // The corner box spans the outer point (lo, to) to the inner point (l, t); its
                    // midpoints are the center lines of the left and top bands.
                    DrawTopLeftCorner(graphics, topEdge, leftEdge, lo, to, l, t);
                }

                if (isbottom)
                {
                    // For bottom corners y1 is the inner edge and y2 the outer edge, matching what
                    // DrawBottomLeftCorner expects.
                    DrawBottomLeftCorner(graphics, bottomEdge, leftEdge, lo, bottom, l, bo);
                }
            }

            if (isright)
            {
                rightEdge.DrawVerticalEnd(graphics, ro - (rightWidth * 0.5f), t, bottom);

                if (istop)
                {
                    // Right corners take x1 as the inner edge r and x2 as the outer edge ro.
                    DrawTopRightCorner(graphics, topEdge, rightEdge, r, to, ro, t);
                }

                if (isbottom)
                {
                    DrawBottomRightCorner(graphics, bottomEdge, rightEdge, r, bottom, ro, bo);
                }
            }
        }

        /// <summary>
        /// Draws any straight segment with this edge's color and width. The five dash styles get
        /// their pattern; every other style, multi-line or hatched included, becomes one solid
        /// line. Length is not consulted.
        /// </summary>
        internal void DrawDashedLine(GcGraphics graphics, float x1, float y1, float x2, float y2)
        {
            var p = new Pen(color, width);
            switch (style)
            {
                case LineEndStyle.Dotted:
                    p.DashPattern = DottedPattern;
                    break;

                case LineEndStyle.Dashed:
                    p.DashPattern = DashedPattern;
                    break;

                case LineEndStyle.DashDot:
                    p.DashPattern = DashDotPattern;
                    break;

                case LineEndStyle.DashDotDot:
                    p.DashPattern = DashDotDotPattern;
                    break;

                case LineEndStyle.LongDashed:
                    p.DashPattern = LongDashPattern;
                    break;
            }

            graphics.DrawLine(x1, y1, x2, y2, p);
        }

        /// <summary>
        /// Draws a horizontal band centered on the y value center, from x start to end. Lines of
        /// width 0.75 or 1.5 are placed so their outer side touches center ± h, where h is half of
        /// Length. So Length has to come from ComputeMetrics for the current style and width.
        /// Blank, Hidden, None and any style without a case here draw nothing.
        /// </summary>
        internal void DrawHorizontalEnd(GcGraphics graphics, float center, float start, float end)
        {
            var w = width;
            var p = new Pen(color, w);
            Color c0a, c1a, c2a;
            // h is half the band; while Length is still zero, every offset line collapses onto
            // center.
            var h = length * 0.5f;
            float y;
            
            switch(style)
            {
                    // The single-line styles differ only in dash pattern and ignore h.
                    case LineEndStyle.Solid:
                        graphics.DrawLine(start, center, end, center, p);
                        break;

                    case LineEndStyle.Dotted:
                        p.DashPattern = DottedPattern;
                        graphics.DrawLine(start, center, end, center, p);
                        break;

                    case LineEndStyle.Dashed:
                        p.DashPattern = DashedPattern;
                        graphics.DrawLine(start, center, end, center, p);
                        break;

                    case LineEndStyle.DashDot:
                        p.DashPattern = DashDotPattern;
                        graphics.DrawLine(start, center, end, center, p);
                        break;

                    case LineEndStyle.DashDotDot:
                        p.DashPattern = DashDotDotPattern;
                        graphics.DrawLine(start, center, end, center, p);
                        break;

                    case LineEndStyle.LongDashed:
                        p.DashPattern = LongDashPattern;
                        graphics.DrawLine(start, center, end, center, p);
                        break;

                    // Two lines of width w at center ± w leave a gap of w. With w = 1 they cover
                    // center-1.5 to -0.5 and center+0.5 to +1.5, matching a Length of 3w.
                    case LineEndStyle.Double:
                        y = center - w;
                        graphics.DrawLine(start, y, end, y, p);
                        y = center + w;
                        graphics.DrawLine(start, y, end, y, p);
                        break;

                    // Three lines of width w, spaced 2w apart, fill a Length of 5w with gaps of w.
                    case LineEndStyle.Triple:
                        graphics.DrawLine(start, center, end, center, p);
                        y = center - (w * 2f);
                        graphics.DrawLine(start, y, end, y, p);
                        y = center + (w * 2f);
                        graphics.DrawLine(start, y, end, y, p);
                        break;

                    // A thick line of width w sits against the far (bottom) edge and a 0.75 line
                    // against the near edge. With w = 1, Length is 2.5 and h is 1.25. The thick
                    // line covers center+0.25 to +1.25 and the thin line center-1.25 to -0.5,
                    // leaving a 0.75 gap.
                    case LineEndStyle.ThinThick:
                        y = center + h - (w * 0.5f);
                        graphics.DrawLine(start, y, end, y, p);
                        p.Width = 0.75f;
                        y = (center - h) + 0.375f;
                        graphics.DrawLine(start, y, end, y, p);
                        break;

                    // Mirror of ThinThick: the thick line goes against the near edge and the thin
                    // line against the far edge.
                    case LineEndStyle.ThickThin:
                        y = (center - h) + (w * 0.5f);
                        graphics.DrawLine(start, y, end, y, p);
                        p.Width = 0.75f;
                        y = (center + h) - 0.375f;
                        graphics.DrawLine(start, y, end, y, p);
                        break;

                    // A center line of width w is flanked by 0.75 lines at both edges. With w = 1,
                    // Length is 4, h is 2 and each gap is 0.75.
                    case LineEndStyle.ThinDouble:
                        graphics.DrawLine(start, center, end, center, p);
                        p.Width = 0.75f;
                        y = (center - h) + 0.375f;
                        graphics.DrawLine(start, y, end, y, p);
                        y = (center + h) - 0.375f;
                        graphics.DrawLine(start, y, end, y, p);
                        break;

                    // A line of width w sits against the far edge and a 1.5 line against the near
                    // edge; a Length of w + 3 leaves a 1.5 gap.
                    case LineEndStyle.ThickDouble:
                        y = center + h - (w * 0.5f);
                        graphics.DrawLine(start, y, end, y, p);
                        p.Width = 1.5f;
                        y = (center - h) + 0.75f;
                        graphics.DrawLine(start, y, end, y, p);
                        break;

                    // Mirror of ThickDouble: the width-w line goes near and the 1.5 line far.
                    case LineEndStyle.ThickThinOuter:
                        y = (center - h) + (w * 0.5f);
                        graphics.DrawLine(start, y, end, y, p);
                        p.Width = 1.5f;
                        y = (center + h) - 0.75f;
                        graphics.DrawLine(start, y, end, y, p);
                        break;

                    // Same layout as ThinDouble but with 1.5 outer lines; a Length of w + 6 leaves
                    // gaps of 1.5.
                    case LineEndStyle.ThinDoubleOuter:
                        graphics.DrawLine(start, center, end, center, p);
                        p.Width = 1.5f;
                        y = (center - h) + 0.75f;
                        graphics.DrawLine(start, y, end, y, p);
                        y = (center + h) - 0.75f;
                        graphics.DrawLine(start, y, end, y, p);
                        break;

                    // Uses only fixed widths, 1.5 far and 0.75 near. Here w sets no line width,
                    // only the gap between the lines, since Length is w + 2.25.
                    case LineEndStyle.ThickDoubleThin:
                        p.Width = 1.5f;
                        y = (center + h) - 0.75f;
                        graphics.DrawLine(start, y, end, y, p);
                        p.Width = 0.75f;
                        y = (center - h) + 0.375f;
                        graphics.DrawLine(start, y, end, y, p);
                        break;

                    // Mirror of ThickDoubleThin: the 1.5 line goes near and the 0.75 line far.
                    case LineEndStyle.ThinDoubleThick:
                        p.Width = 1.5f;
                        y = (center - h) + 0.75f;
                        graphics.DrawLine(start, y, end, y, p);
                        p.Width = 0.75f;
                        y = (center + h) - 0.375f;
                        graphics.DrawLine(start, y, end, y, p);
                        break;

                    // A 1.5 center line with 0.75 lines at both edges; a Length of 2w + 3 leaves a
                    // gap of w on each side.
                    case LineEndStyle.ThickCenterThin:
                        p.Width = 1.5f;
                        graphics.DrawLine(start, center, end, center, p);
                        p.Width = 0.75f;
                        y = (center - h) + 0.375f;
                        graphics.DrawLine(start, y, end, y, p);
                        y = (center + h) - 0.375f;
                        graphics.DrawLine(start, y, end, y, p);
                        break;

                    case LineEndStyle.DiagonalHatchLight:
                        // Hatched styles fill the whole band, 2h tall, from start to end instead
                        // of stroking lines. The third argument is a rectangle from the origin to
                        // the fill's far corner.
                        graphics.FillRectangle(new RectangleF(start, center - h, end - start, h + h),
                            new HatchBrush(HatchStyle.BackwardDiagonal) {ForeColor = color},
                            new RectangleF(0, 0, end, center + h));
                        break;

                    case LineEndStyle.DiagonalHatchDark:
                        graphics.FillRectangle(new RectangleF(start, center - h, end - start, h + h),
                            new HatchBrush(HatchStyle.ForwardDiagonal) {ForeColor = color},
                            new RectangleF(0, 0, end, center + h));
                        break;

                    case LineEndStyle.CustomHatch:
                        // Brick hatch in the dark shade over the light shade from GetShadeColors.
                        GetShadeColors(out c0a, out _, out c2a);
                        graphics.FillRectangle(new RectangleF(start, center - h, end - start, h + h),
                            new HatchBrush(HatchStyle.HorizontalBrick) {ForeColor = c0a, BackColor = c2a},
                            new RectangleF(0, 0, end, center + h));
                        break;

                    case LineEndStyle.ColoredTriple:
                        // A center line of width w in the base shade, with 1.5 edge lines in the
                        // light shade near and the dark shade far. A Length of w + 3 makes the
                        // three lines touch. With w = 2, h is 2.5, and the edge lines cover
                        // center-2.5 to -1 and +1 to +2.5 around the center line's -1 to +1.
                        GetShadeColors(out c0a, out c1a, out c2a);
                        p.Color = c1a;
                        graphics.DrawLine(start, center, end, center, p);
                        p.Width = 1.5f;
                        y = (center - h) + 0.75f;

                        p.Color = c2a;
                        graphics.DrawLine(start, y, end, y, p);
                        y = (center + h) - 0.75f;

                        p.Color = c0a;
                        graphics.DrawLine(start, y, end, y, p);
                        break;

                    case LineEndStyle.ColoredDouble:
                        // Same geometry as ColoredTriple with the outer shades swapped: dark near
                        // and light far.
                        GetShadeColors(out c0a, out c1a, out c2a);
                        p.Color = c1a;
                        graphics.DrawLine(start, center, end, center, p);
                        p.Width = 1.5f;
                        y = (center - h) + 0.75f;

                        p.Color = c0a;
                        graphics.DrawLine(start, y, end, y, p);
                        y = (center + h) - 0.75f;

                        p.Color = c2a;
                        graphics.DrawLine(start, y, end, y, p);
                        break;
            }
        }

        /// <summary>
        /// Draws a multi-line band like DrawHorizontalEnd, but with a separate x extent for each
        /// line: near for the top line, mid for the center line and far for the bottom line. Corner
        /// and joint routines use it so inner and outer lines stop at different points and form
        /// nested outlines. Styles without a center line ignore the mid pair, and single-line and
        /// hatched styles draw nothing. Every call in this class passes an edge whose IsMultiLine
        /// is true.
        /// </summary>
        private void DrawHorizontalSegments(GcGraphics graphics, float center, float nearStart, float nearEnd,
            float midStart, float midEnd, float farStart, float farEnd)
        {
            var w = width;
            var p = new Pen(color, w);
            Color c0a, c1a, c2a;
            var hh = length * 0.5f;
            float y;

            // Line positions, widths and colors match DrawHorizontalEnd case for case; only the
            // extents differ.
            switch (style)
            {
                case LineEndStyle.Double:
                    y = center - w;
                    graphics.DrawLine(nearStart, y, nearEnd, y, p);
                    y = center + w;
                    graphics.DrawLine(farStart, y, farEnd, y, p);
                    break;

                case LineEndStyle.Triple:
                    graphics.DrawLine(midStart, center, midEnd, center, p);
                    y = center - (w * 2f);
                    graphics.DrawLine(nearStart, y, nearEnd, y, p);
                    y = center + (w * 2f);
                    graphics.DrawLine(farStart, y, farEnd, y, p);
                    break;

                // The thick far line takes the far extent and the thin near line the near extent,
                // whatever order they are drawn in.
                case LineEndStyle.ThinThick:
                    y = center + hh - (w * 0.5f);
                    graphics.DrawLine(farStart, y, farEnd, y, p);
                    p.Width = 0.75f;
                    y = (center - hh) + 0.375f;
                    graphics.DrawLine(nearStart, y, nearEnd, y, p);
                    break;

                case LineEndStyle.ThickThin:
                    y = (center - hh) + (w * 0.5f);
                    graphics.DrawLine(nearStart, y, nearEnd, y, p);
                    p.Width = 0.75f;
                    y = (center + hh) - 0.375f;
                    graphics.DrawLine(farStart, y, farEnd, y, p);
                    break;

                case LineEndStyle.ThinDouble:
                    graphics.DrawLine(midStart, center, midEnd, center, p);
                    p.Width = 0.75f;
                    y = (center - hh) + 0.375f;
                    graphics.DrawLine(nearStart, y, nearEnd, y, p);
                    y = (center + hh) - 0.375f;
                    graphics.DrawLine(farStart, y, farEnd, y, p);
                    break;

                case LineEndStyle.ThickDouble:
                    y = center + hh - (w * 0.5f);
                    graphics.DrawLine(farStart, y, farEnd, y, p);
                    p.Width = 1.5f;
                    y = (center - hh) + 0.75f;
                    graphics.DrawLine(nearStart, y, nearEnd, y, p);
                    break;

                case LineEndStyle.ThickThinOuter:
                    y = (center - hh) + (w * 0.5f);
                    graphics.DrawLine(nearStart, y, nearEnd, y, p);
                    p.Width = 1.5f;
                    y = (center + hh) - 0.75f;
                    graphics.DrawLine(farStart, y, farEnd, y, p);
                    break;

                case LineEndStyle.ThinDoubleOuter:
                    graphics.DrawLine(midStart, center, midEnd, center, p);
                    p.Width = 1.5f;
                    y = (center - hh) + 0.75f;
                    graphics.DrawLine(nearStart, y, nearEnd, y, p);
                    y = (center + hh) - 0.75f;
                    graphics.DrawLine(farStart, y, farEnd, y, p);
                    break;

                case LineEndStyle.ThickDoubleThin:
                    p.Width = 1.5f;
                    y = (center + hh) - 0.75f;
                    graphics.DrawLine(farStart, y, farEnd, y, p);
                    p.Width = 0.75f;
                    y = (center - hh) + 0.375f;
                    graphics.DrawLine(nearStart, y, nearEnd, y, p);
                    break;

                case LineEndStyle.ThinDoubleThick:
                    p.Width = 1.5f;
                    y = (center - hh) + 0.75f;
                    graphics.DrawLine(nearStart, y, nearEnd, y, p);
                    p.Width = 0.75f;
                    y = (center + hh) - 0.375f;
                    graphics.DrawLine(farStart, y, farEnd, y, p);
                    break;

                case LineEndStyle.ThickCenterThin:
                    p.Width = 1.5f;
                    graphics.DrawLine(midStart, center, midEnd, center, p);
                    p.Width = 0.75f;
                    y = (center - hh) + 0.375f;
                    graphics.DrawLine(nearStart, y, nearEnd, y, p);
                    y = (center + hh) - 0.375f;
                    graphics.DrawLine(farStart, y, farEnd, y, p);
                    break;

                case LineEndStyle.ColoredTriple:
                    // Same shades as DrawHorizontalEnd: base on the mid line, light on the near
                    // line, dark on the far line.
                    GetShadeColors(out c0a, out c1a, out c2a);
                    p.Color = c1a;
                    graphics.DrawLine(midStart, center, midEnd, center, p);
                    p.Width = 1.5f;
                    y = (center - hh) + 0.75f;

                    p.Color = c2a;
                    graphics.DrawLine(nearStart, y, nearEnd, y, p);
                    y = (center + hh) - 0.75f;

                    p.Color = c0a;
                    graphics.DrawLine(farStart, y, farEnd, y, p);
                    break;

                case LineEndStyle.ColoredDouble:
                    GetShadeColors(out c0a, out c1a, out c2a);
                    p.Color = c1a;
                    graphics.DrawLine(midStart, center, midEnd, center, p);
                    p.Width = 1.5f;
                    y = (center - hh) + 0.75f;

                    p.Color = c0a;
                    graphics.DrawLine(nearStart, y, nearEnd, y, p);
                    y = (center + hh) - 0.75f;

                    p.Color = c2a;
                    graphics.DrawLine(farStart, y, farEnd, y, p);
                    break;
            }
        }

        /// <summary>
        /// Vertical counterpart of DrawHorizontalEnd. The band is centered on the x value center
        /// and runs from y start to end, with the same offsets, widths and colors; the near side is
        /// the left.
        /// </summary>
        internal void DrawVerticalEnd(GcGraphics graphics, float center, float start, float end)
        {
            var w = width;
            var p = new Pen(color, w);
            Color c0a, c1a, c2a;
            var h = length * 0.5f;
            // The local y holds the x position of each offset line.
            float y;

            switch (style)
            {
                case LineEndStyle.Solid:
                    graphics.DrawLine(center, start, center, end, p);
                    break;

                case LineEndStyle.Dotted:
                    p.DashPattern = DottedPattern;
                    graphics.DrawLine(center, start, center, end, p);
                    break;

                case LineEndStyle.Dashed:
                    p.DashPattern = DashedPattern;
                    graphics.DrawLine(center, start, center, end, p);
                    break;

                case LineEndStyle.DashDot:
                    p.DashPattern = DashDotPattern;
                    graphics.DrawLine(center, start, center, end, p);
                    break;

                case LineEndStyle.DashDotDot:
                    p.DashPattern = DashDotDotPattern;
                    graphics.DrawLine(center, start, center, end, p);
                    break;

                case LineEndStyle.LongDashed:
                    p.DashPattern = LongDashPattern;
                    graphics.DrawLine(center, start, center, end, p);
                    break;

                case LineEndStyle.Double:
                    y = center - w;
                    graphics.DrawLine(y, start, y, end, p);
                    y = center + w;
                    graphics.DrawLine(y, start, y, end, p);
                    break;

                case LineEndStyle.Triple:
                    graphics.DrawLine(center, start, center, end, p);
                    y = center - (w * 2f);
                    graphics.DrawLine(y, start, y, end, p);
                    y = center + (w * 2f);
                    graphics.DrawLine(y, start, y, end, p);
                    break;

                case LineEndStyle.ThinThick:
                    y = center + h - (w * 0.5f);
                    graphics.DrawLine(y, start, y, end, p);
                    p.Width = 0.75f;
                    y = (center - h) + 0.375f;
                    graphics.DrawLine(y, start, y, end, p);
                    break;

                case LineEndStyle.ThickThin:
                    y = (center - h) + (w * 0.5f);
                    graphics.DrawLine(y, start, y, end, p);
                    p.Width = 0.75f;
                    y = (center + h) - 0.375f;
                    graphics.DrawLine(y, start, y, end, p);
                    break;

                case LineEndStyle.ThinDouble:
                    graphics.DrawLine(center, start, center, end, p);
                    p.Width = 0.75f;
                    y = (center - h) + 0.375f;
                    graphics.DrawLine(y, start, y, end, p);
                    y = (center + h) - 0.375f;
                    graphics.DrawLine(y, start, y, end, p);
                    break;

                case LineEndStyle.ThickDouble:
                    y = center + h - (w * 0.5f);
                    graphics.DrawLine(y, start, y, end, p);
                    p.Width = 1.5f;
                    y = (center - h) + 0.75f;
                    graphics.DrawLine(y, start, y, end, p);
                    break;

                case LineEndStyle.ThickThinOuter:
                    y = (center - h) + (w * 0.5f);
                    graphics.DrawLine(y, start, y, end, p);
                    p.Width = 1.5f;
                    y = (center + h) - 0.75f;
                    graphics.DrawLine(y, start, y, end, p);
                    break;

                case LineEndStyle.ThinDoubleOuter:
                    graphics.DrawLine(center, start, center, end, p);
                    p.Width = 1.5f;
                    y = (center - h) + 0.75f;
                    graphics.DrawLine(y, start, y, end, p);
                    y = (center + h) - 0.75f;
                    graphics.DrawLine(y, start, y, end, p);
                    break;

                case LineEndStyle.ThickDoubleThin:
                    p.Width = 1.5f;
                    y = (center + h) - 0.75f;
                    graphics.DrawLine(y, start, y, end, p);
                    p.Width = 0.75f;
                    y = (center - h) + 0.375f;
                    graphics.DrawLine(y, start, y, end, p);
                    break;

                case LineEndStyle.ThinDoubleThick:
                    p.Width = 1.5f;
                    y = (center - h) + 0.75f;
                    graphics.DrawLine(y, start, y, end, p);
                    p.Width = 0.75f;
                    y = (center + h) - 0.375f;
                    graphics.DrawLine(y, start, y, end, p);
                    break;

                case LineEndStyle.ThickCenterThin:
                    p.Width = 1.5f;
                    graphics.DrawLine(center, start, center, end, p);
                    p.Width = 0.75f;
                    y = (center - h) + 0.375f;
                    graphics.DrawLine(y, start, y, end, p);
                    y = (center + h) - 0.375f;
                    graphics.DrawLine(y, start, y, end, p);
                    break;

                case LineEndStyle.DiagonalHatchLight:
                    // The hatch fill is 2h wide and end - start tall. The third rectangle runs
                    // from the origin to the fill's far corner, as in the horizontal case.
                    graphics.FillRectangle(new RectangleF(center - h, start, h + h, end - start),
                        new HatchBrush(HatchStyle.BackwardDiagonal) {ForeColor = color},
                        new RectangleF(0, 0, center + h, end));
                    break;

                case LineEndStyle.DiagonalHatchDark:
                    graphics.FillRectangle(new RectangleF(center - h, start, h + h, end - start),
                        new HatchBrush(HatchStyle.ForwardDiagonal) {ForeColor = color},
                        new RectangleF(0, 0, center + h, end));
                    break;

                case LineEndStyle.CustomHatch:
                    GetShadeColors(out c0a, out _, out c2a);
                    graphics.FillRectangle(new RectangleF(center - h, start, h + h, end - start),
                        new HatchBrush(HatchStyle.HorizontalBrick) {ForeColor = c0a, BackColor = c2a},
                        new RectangleF(0, 0, center + h, end));
                    break;

                case LineEndStyle.ColoredTriple:
                    GetShadeColors(out c0a, out c1a, out c2a);
                    p.Color = c1a;
                    graphics.DrawLine(center, start, center, end, p);
                    p.Width = 1.5f;
                    y = (center - h) + 0.75f;

                    p.Color = c2a;
                    graphics.DrawLine(y, start, y, end, p);
                    y = (center + h) - 0.75f;

                    p.Color = c0a;
                    graphics.DrawLine(y, start, y, end, p);
                    break;

                case LineEndStyle.ColoredDouble:
                    GetShadeColors(out c0a, out c1a, out c2a);
                    p.Color = c1a;
                    graphics.DrawLine(center, start, center, end, p);
                    p.Width = 1.5f;
                    y = (center - h) + 0.75f;

                    p.Color = c0a;
                    graphics.DrawLine(y, start, y, end, p);
                    y = (center + h) - 0.75f;

                    p.Color = c2a;
                    graphics.DrawLine(y, start, y, end, p);
                    break;
            }
        }

        /// <summary>
        /// Vertical counterpart of DrawHorizontalSegments: the near, mid and far pairs give the y
        /// extents of the left, center and right lines.
        /// </summary>
        private void DrawVerticalSegments(GcGraphics graphics, float center, float nearStart, float nearEnd,
            float midStart, float midEnd, float farStart, float farEnd)
        {
            var w = width;
            var p = new Pen(color, w);
            Color c0a, c1a, c2a;
            var hh = length * 0.5f;
            // hh is half the band; as in DrawVerticalEnd, the local y holds an x position.
            float y;

            switch (style)
            {
                case LineEndStyle.Double:
                    y = center - w;
                    graphics.DrawLine(y, nearStart, y, nearEnd, p);
                    y = center + w;
                    graphics.DrawLine(y, farStart, y, farEnd, p);
                    break;

                case LineEndStyle.Triple:
                    graphics.DrawLine(center, midStart, center, midEnd, p);
                    y = center - (w * 2f);
                    graphics.DrawLine(y, nearStart, y, nearEnd, p);
                    y = center + (w * 2f);
                    graphics.DrawLine(y, farStart, y, farEnd, p);

                    break;

                case LineEndStyle.ThinThick:
                    y = center + hh - (w * 0.5f);
                    graphics.DrawLine(y, farStart, y, farEnd, p);
                    p.Width = 0.75f;
                    y = (center - hh) + 0.375f;
                    graphics.DrawLine(y, nearStart, y, nearEnd, p);
                    break;

                case LineEndStyle.ThickThin:
                    y = (center - hh) + (w * 0.5f);
                    graphics.DrawLine(y, nearStart, y, nearEnd, p);
                    p.Width = 0.75f;
                    y = (center + hh) - 0.375f;
                    graphics.DrawLine(y, farStart, y, farEnd, p);
                    break;

                case LineEndStyle.ThinDouble:
                    graphics.DrawLine(center, midStart, center, midEnd, p);
                    p.Width = 0.75f;
                    y = (center - hh) + 0.375f;
                    graphics.DrawLine(y, nearStart, y, nearEnd, p);
                    y = (center + hh) - 0.375f;
                    graphics.DrawLine(y, farStart, y, farEnd, p);
                    break;

                case LineEndStyle.ThickDouble:
                    y = center + hh - (w * 0.5f);
                    graphics.DrawLine(y, farStart, y, farEnd, p);
                    p.Width = 1.5f;
                    y = (center - hh) + 0.75f;
                    graphics.DrawLine(y, nearStart, y, nearEnd, p);
                    break;

                case LineEndStyle.ThickThinOuter:
                    y = (center - hh) + (w * 0.5f);
                    graphics.DrawLine(y, nearStart, y, nearEnd, p);
                    p.Width = 1.5f;
                    y = (center + hh) - 0.75f;
                    graphics.DrawLine(y, farStart, y, farEnd, p);
                    break;

                case LineEndStyle.ThinDoubleOuter:
                    graphics.DrawLine(center, midStart, center, midEnd, p);
                    p.Width = 1.5f;
                    y = (center - hh) + 0.75f;
                    graphics.DrawLine(y, nearStart, y, nearEnd, p);
                    y = (center + hh) - 0.75f;
                    graphics.DrawLine(y, farStart, y, farEnd, p);
                    break;

                case LineEndStyle.ThickDoubleThin:
                    p.Width = 1.5f;
                    y = (center + hh) - 0.75f;
                    graphics.DrawLine(y, farStart, y, farEnd, p);
                    p.Width = 0.75f;
                    y = (center - hh) + 0.375f;
                    graphics.DrawLine(y, nearStart, y, nearEnd, p);
                    break;

                case LineEndStyle.ThinDoubleThick:
                    p.Width = 1.5f;
                    y = (center - hh) + 0.75f;
                    graphics.DrawLine(y, nearStart, y, nearEnd, p);
                    p.Width = 0.75f;
                    y = (center + hh) - 0.375f;
                    graphics.DrawLine(y, farStart, y, farEnd, p);
                    break;

                case LineEndStyle.ThickCenterThin:
                    p.Width = 1.5f;
                    graphics.DrawLine(center, midStart, center, midEnd, p);
                    p.Width = 0.75f;
                    y = (center - hh) + 0.375f;
                    graphics.DrawLine(y, nearStart, y, nearEnd, p);
                    y = (center + hh) - 0.375f;
                    graphics.DrawLine(y, farStart, y, farEnd, p);
                    break;

                case LineEndStyle.ColoredTriple:
                    GetShadeColors(out c0a, out c1a, out c2a);
                    p.Color = c1a;
                    graphics.DrawLine(center, midStart, center, midEnd, p);
                    p.Width = 1.5f;
                    y = (center - hh) + 0.75f;

                    p.Color = c2a;
                    graphics.DrawLine(y, nearStart, y, nearEnd, p);
                    y = (center + hh) - 0.75f;

                    p.Color = c0a;
                    graphics.DrawLine(y, farStart, y, farEnd, p);
                    break;

                case LineEndStyle.ColoredDouble:
                    GetShadeColors(out c0a, out c1a, out c2a);
                    p.Color = c1a;
                    graphics.DrawLine(center, midStart, center, midEnd, p);
                    p.Width = 1.5f;
                    y = (center - hh) + 0.75f;

                    p.Color = c0a;
                    graphics.DrawLine(y, nearStart, y, nearEnd, p);
                    y = (center + hh) - 0.75f;

                    p.Color = c2a;
                    graphics.DrawLine(y, farStart, y, farEnd, p);
                    break;
            }
        }

        /// <summary>
        /// Draws a vertical run made of two edges, centered on the horizontal midpoint of the box
        /// (x1,y1)-(x2,y2). If the two edges match by IsSameAs, one unbroken line covers y1 to y2.
        /// Otherwise first covers y1 to the vertical midpoint and second covers the rest.
        /// </summary>
        internal static void DrawVerticalPair(GcGraphics graphics, BorderEdge first, BorderEdge second,
            float x1, float y1, float x2, float y2)
        {
            var x = (x1 + x2) * 0.5f;
            var y = (y1 + y2) * 0.5f;
            if (first.IsSameAs(second))
            {
                first.DrawVerticalEnd(graphics, x, y1, y2);
            }
            else
            {
                first.DrawVerticalEnd(graphics, x, y1, y);
                second.DrawVerticalEnd(graphics, x, y, y2);
            }
        }

        /// <summary>
        /// Horizontal counterpart of DrawVerticalPair: the run is split at the horizontal midpoint
        /// unless the two edges match.
        /// </summary>
        internal static void DrawHorizontalPair(GcGraphics graphics, BorderEdge first, BorderEdge second,
            float x1, float y1, float x2, float y2)
        {
            var y = (y1 + y2) * 0.5f;
            var x = (x1 + x2) * 0.5f;
            if (first.IsSameAs(second))
            {
                first.DrawHorizontalEnd(graphics, y, x1, x2);
            }
            else
            {
                first.DrawHorizontalEnd(graphics, y, x1, x);
                second.DrawHorizontalEnd(graphics, y, x, x2);
            }
        }

        /// <summary>
        /// Draws the corner where a horizontal band running right meets a vertical band running
        /// down. It works inside the box (x1,y1)-(x2,y2), whose midpoints are the two center lines,
        /// with (x1,y1) as the outer corner. If either band is single-line, each band extends to
        /// the far side of the other, so they overlap into a square corner. If both are multi-line,
        /// each line is cut so outer lines meet at the outer corner and inner lines at the inner
        /// one.
        /// </summary>
        internal static void DrawTopLeftCorner(GcGraphics graphics, BorderEdge horizontal, BorderEdge vertical,
            float x1, float y1, float x2, float y2)
        {
            var x = (x1 + x2) * 0.5f;
            var y = (y1 + y2) * 0.5f;
            var hw = horizontal.HalfLength;
            var vw = vertical.HalfLength;

            // Example: Solid width 1 on both bands in the box (0,0)-(1,1). x and y are 0.5, the
            // vertical runs from y 0 to 1 and the horizontal from x 0 to 1.
            if (!horizontal.IsMultiLine || !vertical.IsMultiLine)
            {
                vertical.DrawVerticalEnd(graphics, x, y - hw, y2);
                horizontal.DrawHorizontalEnd(graphics, y, x - vw, x2);
            }
            else
            {
                // Outer lines start at the other band's outer edge. Middle lines start at the
                // other band's center line via HalfExtent. Inner lines start at the other band's
                // inner line via TailOffset. Example: Double width 1 on both, with x and y at 1.5.
                // The left line at x 0.5 runs from y 0, and the right line at x 2.5 runs from y 2,
                // the top of the horizontal's bottom line. The horizontals mirror this, giving two
                // nested L shapes.
                vertical.DrawVerticalSegments(graphics, x, y - hw, y2, y - horizontal.HalfExtent, y2, y + hw - horizontal.TailOffset, y2);
                horizontal.DrawHorizontalSegments(graphics, y, x - vw, x2, x - vertical.HalfExtent, x2, x + vw - vertical.TailOffset, x2);
            }
        }

        /// <summary>
        /// Corner where a horizontal band coming from the left meets a vertical band running down;
        /// x1 is the inner edge, and x2 and y1 are the outer edges. With both bands multi-line, the
        /// vertical's right line is outer and starts at the horizontal's outer edge. The vertical's
        /// left line starts at the horizontal's bottom line. The horizontal's top line runs to the
        /// vertical's outer edge, and its bottom line ends flush with the right side of the
        /// vertical's left line, at x - vw + TopOffset.
        /// </summary>
        internal static void DrawTopRightCorner(GcGraphics graphics, BorderEdge horizontal, BorderEdge vertical,
            float x1, float y1, float x2, float y2)
        {
            var x = (x1 + x2) * 0.5f;
            var y = (y1 + y2) * 0.5f;
            var hw = horizontal.HalfLength;
            var vw = vertical.HalfLength;

            if (!horizontal.IsMultiLine || !vertical.IsMultiLine)
            {
                vertical.DrawVerticalEnd(graphics, x, y - hw, y2);
                horizontal.DrawHorizontalEnd(graphics, y, x1, x + vw);
            }
            else
            {
                vertical.DrawVerticalSegments(graphics, x, y + hw - horizontal.TailOffset, y2, y - horizontal.HalfExtent, y2, y - hw, y2);
                horizontal.DrawHorizontalSegments(graphics, y, x1, x + vw, x1, x + vertical.HalfExtent, x1, x - vw + vertical.TopOffset);
            }
        }

        /// <summary>
        /// Corner where a vertical band coming from above meets a horizontal band running right; y1
        /// and x2 are the inner edges, and x1 and y2 the outer edges. The outer lines (the
        /// vertical's left line and the horizontal's bottom line) reach the other band's outer
        /// edge. The inner lines end flush with the other band's inner line through TopOffset and
        /// TailOffset.
        /// </summary>
        internal static void DrawBottomLeftCorner(GcGraphics graphics, BorderEdge horizontal, BorderEdge vertical,
            float x1, float y1, float x2, float y2)
        {
            var x = (x1 + x2) * 0.5f;
            var y = (y1 + y2) * 0.5f;
            var hw = horizontal.HalfLength;
            var vw = vertical.HalfLength;

            if (!horizontal.IsMultiLine || !vertical.IsMultiLine)
            {
                vertical.DrawVerticalEnd(graphics, x, y1, y + hw);
                horizontal.DrawHorizontalEnd(graphics, y, x - vw, x2);
            }
            else
            {
                vertical.DrawVerticalSegments(graphics, x, y1, y + hw, y1, y + horizontal.HalfExtent, y1, y - hw + horizontal.TopOffset);
                horizontal.DrawHorizontalSegments(graphics, y, x + vw - vertical.TailOffset, x2, x - vertical.HalfExtent, x2, x - vw, x2);
            }
        }

        /// <summary>
        /// Corner where bands arrive from the left and from above; x2 and y2 are the outer edges.
        /// The outer lines (right and bottom) reach the other band's outer edge. The inner lines
        /// end at the inner side of the other band's near line, through TopOffset.
        /// </summary>
        internal static void DrawBottomRightCorner(GcGraphics graphics, BorderEdge horizontal, BorderEdge vertical,
            float x1, float y1, float x2, float y2)
        {
            var x = (x1 + x2) * 0.5f;
            var y = (y1 + y2) * 0.5f;
            var hw = horizontal.HalfLength;
            var vw = vertical.HalfLength;

            if (!horizontal.IsMultiLine || !vertical.IsMultiLine)
            {
                vertical.DrawVerticalEnd(graphics, x, y1, y + hw);
                horizontal.DrawHorizontalEnd(graphics, y, x1, x + vw);
            }
            else
            {
                vertical.DrawVerticalSegments(graphics, x, y1, y - hw + horizontal.TopOffset, y1, y + horizontal.HalfExtent, y1, y + hw);
                horizontal.DrawHorizontalSegments(graphics, y, x1, x - vw + vertical.TopOffset, x1, x + vertical.HalfExtent, x1, x + vw);
            }
        }

        /// <summary>
        /// Draws a junction where a vertical line runs through, with upper above and lower below
        /// the midpoint y, and a horizontal band leaves it toward x2 on the right. If the
        /// horizontal is single-line, or neither vertical half is multi-line, the vertical becomes
        /// one or two plain runs. The horizontal then starts at the right side of the thinner
        /// vertical half. Otherwise the multi-line pieces are cut like corners so their outlines
        /// join.
        /// </summary>
        internal static void DrawTopJoint(GcGraphics graphics, BorderEdge horizontal, BorderEdge upper, BorderEdge lower,
            float x1, float y1, float x2, float y2)
        {
            var x = (x1 + x2) * 0.5f;
            var y = (y1 + y2) * 0.5f;
            var uw = upper.HalfLength;
            var lw = lower.HalfLength;

            if (!horizontal.IsMultiLine || (!upper.IsMultiLine && !lower.IsMultiLine))
            {
                if (upper.IsSameAs(lower))
                {
                    upper.DrawVerticalEnd(graphics, x, y1, y2);
                }
                else
                {
                    upper.DrawVerticalEnd(graphics, x, y1, y);
                    lower.DrawVerticalEnd(graphics, x, y, y2);
                }

                // Example: upper HalfLength 3, lower HalfLength 1 and x = 10; the horizontal
                // starts at 11, the right side of the thinner half.
                horizontal.DrawHorizontalEnd(graphics, y, x + Math.Min(uw, lw), x2);
            }
            else
            {
                var hw = horizontal.HalfLength;
                // Only lower is multi-line: upper stops at the top of the horizontal band, and
                // lower and the horizontal are drawn exactly as DrawTopLeftCorner would draw them.
                if (!upper.IsMultiLine)
                {
                    upper.DrawVerticalEnd(graphics, x, y1, y - hw);
                    lower.DrawVerticalSegments(graphics, x, y - hw, y2, y - horizontal.HalfExtent, y2, y + hw - horizontal.TailOffset, y2);
                    horizontal.DrawHorizontalSegments(graphics, y, x - lw, x2, x - lower.HalfExtent, x2, x + lw - lower.TailOffset, x2);
                }
                else if (!lower.IsMultiLine)
                {
                    // Only upper is multi-line: lower starts below the horizontal band, and upper
                    // and the horizontal follow DrawBottomLeftCorner's geometry.
                    upper.DrawVerticalSegments(graphics, x, y1, y + hw, y1, y + horizontal.HalfExtent, y1, y - hw + horizontal.TopOffset);
                    lower.DrawVerticalEnd(graphics, x, y + hw, y2);
                    horizontal.DrawHorizontalSegments(graphics, y, x + uw - upper.TailOffset, x2, x - upper.HalfExtent, x2, x - uw, x2);
                }
                else
                {
                    // Both halves are multi-line. Their left lines run unbroken through y, their
                    // center lines meet at y, and their right lines stop at the horizontal's top
                    // and bottom lines. The horizontal's outer lines start at the halves' right
                    // lines, and its center line starts at x minus the larger HalfExtent.
                    upper.DrawVerticalSegments(graphics, x, y1, y, y1, y, y1, y - hw + horizontal.TopOffset);
                    lower.DrawVerticalSegments(graphics, x, y, y2, y, y2, y + hw - horizontal.TailOffset, y2);
                    horizontal.DrawHorizontalSegments(graphics, y, x + uw - upper.TailOffset, x2, x - Math.Max(upper.HalfExtent, lower.HalfExtent), x2, x + lw - lower.TailOffset, x2);
                }
            }
        }

        /// <summary>
        /// Mirror of DrawTopJoint, with the horizontal band leaving toward x1 on the left. In the
        /// simple case it ends at x - min(uw, lw). The one-sided multi-line cases follow the
        /// geometry of DrawTopRightCorner and DrawBottomRightCorner.
        /// </summary>
        internal static void DrawBottomJoint(GcGraphics graphics, BorderEdge horizontal, BorderEdge upper, BorderEdge lower,
            float x1, float y1, float x2, float y2)
        {
            var x = (x1 + x2) * 0.5f;
            var y = (y1 + y2) * 0.5f;
            var uw = upper.HalfLength;
            var lw = lower.HalfLength;

            if (!horizontal.IsMultiLine || (!upper.IsMultiLine && !lower.IsMultiLine))
            {
                if (upper.IsSameAs(lower))
                {
                    upper.DrawVerticalEnd(graphics, x, y1, y2);
                }
                else
                {
                    upper.DrawVerticalEnd(graphics, x, y1, y);
                    lower.DrawVerticalEnd(graphics, x, y, y2);
                }

                horizontal.DrawHorizontalEnd(graphics, y, x1, x - Math.Min(uw, lw));
            }
            else
            {
                var hw = horizontal.HalfLength;
                if (!upper.IsMultiLine)
                {
                    upper.DrawVerticalEnd(graphics, x, y1, y - hw);
                    lower.DrawVerticalSegments(graphics, x, y + hw - horizontal.TailOffset, y2, y - horizontal.HalfExtent, y2, y - hw, y2);
                    horizontal.DrawHorizontalSegments(graphics, y, x1, x + lw, x1, x + lower.HalfExtent, x1, x - lw + lower.TopOffset);
                }
                else if (!lower.IsMultiLine)
                {
                    upper.DrawVerticalSegments(graphics, x, y1, y - hw + horizontal.TopOffset, y1, y + horizontal.HalfExtent, y1, y + hw);
                    lower.DrawVerticalEnd(graphics, x, y + hw, y2);
                    horizontal.DrawHorizontalSegments(graphics, y, x1, x - uw + upper.TopOffset, x1, x + upper.HalfExtent, x1, x + uw);
                }
                else
                {
                    // Both halves are multi-line: their right lines run through y, while their
                    // left lines stop at the horizontal's top and bottom lines.
                    upper.DrawVerticalSegments(graphics, x, y1, y - hw + horizontal.TopOffset, y1, y, y1, y);
                    lower.DrawVerticalSegments(graphics, x, y + hw - horizontal.TailOffset, y2, y, y2, y, y2);
                    horizontal.DrawHorizontalSegments(graphics, y, x1, x - uw + upper.TopOffset, x1, x + Math.Max(upper.HalfExtent, lower.HalfExtent), x1, x - lw + lower.TopOffset);
                }
            }
        }

        /// <summary>
        /// Draws a junction where a horizontal line runs through, with left and right halves
        /// meeting at x, and a vertical band leaves it downward to y2. In the simple case the
        /// vertical starts at y + min(lw, rw), below the thinner horizontal half. With one half
        /// multi-line, the pieces are cut as DrawTopLeftCorner or DrawTopRightCorner would cut
        /// them. With both halves multi-line, the top lines run through while the bottom lines stop
        /// at the vertical's outer lines.
        /// </summary>
        internal static void DrawLeftJoint(GcGraphics graphics, BorderEdge left, BorderEdge right, BorderEdge vertical,
            float x1, float y1, float x2, float y2)
        {
            var x = (x1 + x2) * 0.5f;
            var y = (y1 + y2) * 0.5f;
            var lw = left.HalfLength;
            var rw = right.HalfLength;

            if ((!vertical.IsMultiLine) || (!left.IsMultiLine && !right.IsMultiLine))
            {
                vertical.DrawVerticalEnd(graphics, x, y + Math.Min(lw, rw), y2);

                if (left.IsSameAs(right))
                {
                    left.DrawHorizontalEnd(graphics, y, x1, x2);
                }
                else
                {
                    left.DrawHorizontalEnd(graphics, y, x1, x);
                    right.DrawHorizontalEnd(graphics, y, x, x2);
                }
            }
            else
            {
                var vw = vertical.HalfLength;
                if (!left.IsMultiLine)
                {
                    vertical.DrawVerticalSegments(graphics, x, y - rw, y2, y - right.HalfExtent, y2, y + rw - right.TailOffset, y2);
                    left.DrawHorizontalEnd(graphics, y, x1, x - vw);
                    right.DrawHorizontalSegments(graphics, y, x - vw, x2, x - vertical.HalfExtent, x2, x + vw - vertical.TailOffset, x2);
                }
                else if (!right.IsMultiLine)
                {
                    vertical.DrawVerticalSegments(graphics, x, y + lw - left.TailOffset, y2, y - left.HalfExtent, y2, y - lw, y2);
                    left.DrawHorizontalSegments(graphics, y, x1, x + vw, x1, x + vertical.HalfExtent, x1, x - vw + vertical.TopOffset);
                    right.DrawHorizontalEnd(graphics, y, x + vw, x2);
                }
                else
                {
                    // The vertical's outer lines start at the top of each half's bottom line, and
                    // its center line starts above y by the larger HalfExtent.
                    vertical.DrawVerticalSegments(graphics, x, y + lw - left.TailOffset, y2, y - Math.Max(left.HalfExtent, right.HalfExtent), y2, y + rw - right.TailOffset, y2);
                    left.DrawHorizontalSegments(graphics, y, x1, x, x1, x, x1, x - vw + vertical.TopOffset);
                    right.DrawHorizontalSegments(graphics, y, x, x2, x, x2, x + vw - vertical.TailOffset, x2);
                }
            }
        }

        /// <summary>
        /// Mirror of DrawLeftJoint, with the vertical band rising to y1. In the simple case it ends
        /// at y - min(lw, rw). With both halves multi-line, the bottom lines run through while the
        /// top lines stop at the vertical's outer lines.
        /// </summary>
        internal static void DrawRightJoint(GcGraphics graphics, BorderEdge left, BorderEdge right, BorderEdge vertical,
            float x1, float y1, float x2, float y2)
        {
            var x = (x1 + x2) * 0.5f;
            var y = (y1 + y2) * 0.5f;
            var lw = left.HalfLength;
            var rw = right.HalfLength;

            if ((!vertical.IsMultiLine) || (!left.IsMultiLine && !right.IsMultiLine))
            {
                vertical.DrawVerticalEnd(graphics, x, y1, y - Math.Min(lw, rw));

                if (left.IsSameAs(right))
                {
                    left.DrawHorizontalEnd(graphics, y, x1, x2);
                }
                else
                {
                    left.DrawHorizontalEnd(graphics, y, x1, x);
                    right.DrawHorizontalEnd(graphics, y, x, x2);
                }
            }
            else
            {
                var vw = vertical.HalfLength;
                if (!left.IsMultiLine)
                {
                    vertical.DrawVerticalSegments(graphics, x, y1, y + rw, y1, y + right.HalfExtent, y1, y - rw + right.TopOffset);
                    left.DrawHorizontalEnd(graphics, y, x1, x - vw);
                    right.DrawHorizontalSegments(graphics, y, x + vw - vertical.TailOffset, x2, x - vertical.HalfExtent, x2, x - vw, x2);
                }
                else if (!right.IsMultiLine)
                {
                    vertical.DrawVerticalSegments(graphics, x, y1, y - lw + left.TopOffset, y1, y + left.HalfExtent, y1, y + lw);
                    left.DrawHorizontalSegments(graphics, y, x1, x - vw + vertical.TopOffset, x1, x + vertical.HalfExtent, x1, x + vw);
                    right.DrawHorizontalEnd(graphics, y, x + vw, x2);
                }
                else
                {
                    vertical.DrawVerticalSegments(graphics, x, y1, y - lw + left.TopOffset, y1, y + Math.Max(left.HalfExtent, right.HalfExtent), y1, y - rw + right.TopOffset);
                    left.DrawHorizontalSegments(graphics, y, x1, x - vw + vertical.TopOffset, x1, x, x1, x);
                    right.DrawHorizontalSegments(graphics, y, x + vw - vertical.TailOffset, x2, x, x2, x, x2);
                }
            }
        }

        /// <summary>
        /// Draws a four-way crossing of left, right, upper and lower arms meeting at the midpoint
        /// of (x1,y1)-(x2,y2). The branches cover every mix of single-line and multi-line arms. A
        /// pair that is single-line on both sides gets plain runs, and four multi-line arms get
        /// interlocking outlines. The mixed cases reuse the corner and joint routines for the
        /// multi-line arms and add plain runs for the rest.
        /// </summary>
        internal static void DrawCrossJunction(GcGraphics graphics, BorderEdge left, BorderEdge right, BorderEdge upper, BorderEdge lower, float x1, float y1, float x2, float y2)
        {
            var x = (x1 + x2) * 0.5f;
            var y = (y1 + y2) * 0.5f;
            var lw = left.HalfLength;
            var rw = right.HalfLength;
            var tw = upper.HalfLength;
            var bw = lower.HalfLength;

            // Either the horizontal pair or the vertical pair is single-line on both sides, so no
            // outlines need to interlock.
            if ((!left.IsMultiLine && !right.IsMultiLine) || (!upper.IsMultiLine && !lower.IsMultiLine))
            {
                // A horizontal arm is multi-line, so each single vertical arm stops at the outer
                // edge of the thinner horizontal arm. This leaves a gap of 2·min(lw, rw) for the
                // horizontal lines; for example, a minimum of 2 at y 50 cuts the vertical from 48
                // to 52.
                if (left.IsMultiLine || right.IsMultiLine)
                {
                    upper.DrawVerticalEnd(graphics, x, y1, y - Math.Min(lw, rw));
                    lower.DrawVerticalEnd(graphics, x, y + Math.Min(lw, rw), y2);
                }
                else if (upper.IsSameAs(lower))
                {
                    upper.DrawVerticalEnd(graphics, x, y1, y2);
                }
                else
                {
                    upper.DrawVerticalEnd(graphics, x, y1, y);
                    lower.DrawVerticalEnd(graphics, x, y, y2);
                }

                // The same rule applies to the horizontal arms around a multi-line vertical pair.
                // When no arm is multi-line, both pairs pass straight through the center and
                // overlap.
                if (upper.IsMultiLine || lower.IsMultiLine)
                {
                    left.DrawHorizontalEnd(graphics, y, x1, x - Math.Min(tw, bw));
                    right.DrawHorizontalEnd(graphics, y, x + Math.Min(tw, bw), x2);
                }
                else if (left.IsSameAs(right))
                {
                    left.DrawHorizontalEnd(graphics, y, x1, x2);
                }
                else
                {
                    left.DrawHorizontalEnd(graphics, y, x1, x);
                    right.DrawHorizontalEnd(graphics, y, x, x2);
                }
            }
            else if (left.IsMultiLine && right.IsMultiLine && upper.IsMultiLine && lower.IsMultiLine)
            {
                // All four arms are multi-line. Each arm's outer lines stop at the neighbouring
                // arms' lines via TopOffset and TailOffset, and the four center lines meet at (x,
                // y).
                upper.DrawVerticalSegments(graphics, x, y1, y - lw + left.TopOffset, y1, y, y1, y - rw + right.TopOffset);
                lower.DrawVerticalSegments(graphics, x, y + lw - left.TailOffset, y2, y, y2, y + rw - right.TailOffset, y2);
                left.DrawHorizontalSegments(graphics, y, x1, x - tw + upper.TopOffset, x1, x, x1, x - bw + lower.TopOffset);
                right.DrawHorizontalSegments(graphics, y, x + tw - upper.TailOffset, x2, x, x2, x + bw - lower.TailOffset, x2);
            }
            else if (!left.IsMultiLine)
            {
                // Left is single-line, so right is multi-line. With upper also single, right and
                // lower form a top-left style corner. Each single arm runs up to the outer edge of
                // the multi-line band it meets.
                if (!upper.IsMultiLine)
                {
                    DrawTopLeftCorner(graphics, right, lower, x1, y1, x2, y2);
                    upper.DrawVerticalEnd(graphics, x, y1, y - rw);
                    left.DrawHorizontalEnd(graphics, y, x1, x - bw);
                }
                else if (!lower.IsMultiLine)
                {
                    // Only lower is single among the vertical arms: right and upper form a
                    // bottom-left style corner, and the single arms stop at the bands they meet.
                    DrawBottomLeftCorner(graphics, right, upper, x1, y1, x2, y2);
                    lower.DrawVerticalEnd(graphics, x, y + rw, y2);
                    left.DrawHorizontalEnd(graphics, y, x1, x - tw);
                }
                else
                {
                    // Both vertical arms are multi-line: they form a joint with right, and left
                    // stops at the left edge of the thinner vertical arm.
                    DrawTopJoint(graphics, right, upper, lower, x1, y1, x2, y2);
                    left.DrawHorizontalEnd(graphics, y, x1, x - Math.Min(tw, bw));
                }
            }
            else if (!right.IsMultiLine)
            {
                // Right is single-line and left multi-line: these cases mirror the left-single
                // ones, using the right-side corners and DrawBottomJoint.
                if (!upper.IsMultiLine)
                {
                    DrawTopRightCorner(graphics, left, lower, x1, y1, x2, y2);
                    upper.DrawVerticalEnd(graphics, x, y1, y - lw);
                    right.DrawHorizontalEnd(graphics, y, x + bw, x2);
                }
                else if (!lower.IsMultiLine)
                {
                    DrawBottomRightCorner(graphics, left, upper, x1, y1, x2, y2);
                    lower.DrawVerticalEnd(graphics, x, y + lw, y2);
                    right.DrawHorizontalEnd(graphics, y, x + tw, x2);
                }
                else
                {
                    DrawBottomJoint(graphics, left, upper, lower, x1, y1, x2, y2);
                    right.DrawHorizontalEnd(graphics, y, x + Math.Min(tw, bw), x2);
                }
            }
            else if (!upper.IsMultiLine)
            {
                // Both horizontal arms are multi-line. A single upper arm stops at the top of the
                // thinner horizontal, and the rest is a DrawLeftJoint with lower as its vertical.
                upper.DrawVerticalEnd(graphics, x, y1, y - Math.Min(lw, rw));
                DrawLeftJoint(graphics, left, right, lower, x1, y1, x2, y2);
            }
            else if (!lower.IsMultiLine)
            {
                // A single lower arm starts below the thinner horizontal, and the rest is a
                // DrawRightJoint with upper as its vertical.
                lower.DrawVerticalEnd(graphics, x, y + Math.Min(lw, rw), y2);
                DrawRightJoint(graphics, left, right, upper, x1, y1, x2, y2);
            }
        }

        /// <summary>
        /// Derives Length and the offsets that the drawing routines read from the current Style and
        /// Width; call it again after either one changes. v is the band thickness, topOffset and
        /// tailOffset are the widths of the near and far lines, and halfExtent is half the center
        /// line, or half the band when there is no center line. None, and any style without a case
        /// here, leaves everything at zero.
        /// </summary>
        internal void ComputeMetrics()
        {
            var w = width;
            var v = 0f;
            // Resets the offsets first so a style without a case cannot keep values from a
            // previous style.
            tailOffset = halfExtent = topOffset = 0f;

            switch (style)
            {
                case LineEndStyle.Solid:
                case LineEndStyle.Dotted:
                case LineEndStyle.Dashed:
                case LineEndStyle.DashDot:
                case LineEndStyle.DashDotDot:
                case LineEndStyle.LongDashed:
                    // One line of width w, so Length is w.
                    v = w;
                    topOffset = w;
                    halfExtent = w * 0.5f;
                    tailOffset = w;
                    break;

                case LineEndStyle.Double:
                    // Two width-w lines plus a gap of w. With w = 0.5, Length is 1.5 and
                    // HalfExtent is 0.75.
                    v = w * 3f;
                    topOffset = w;
                    halfExtent = v * 0.5f;
                    tailOffset = w;
                    break;

                case LineEndStyle.Triple:
                    // Three width-w lines with two gaps of w; HalfExtent covers only half the
                    // center line.
                    v = w * 5f;
                    topOffset = w;
                    halfExtent = w * 0.5f;
                    tailOffset = w;
                    break;

                case LineEndStyle.ThinThick:
                    // A thin 0.75 line, a 0.75 gap and a thick line of width w give a Length of w
                    // + 1.5.
                    v = w + 1.5f;
                    topOffset = 0.75f;
                    halfExtent = v * 0.5f;
                    tailOffset = w;
                    break;

                case LineEndStyle.ThickThin:
                    v = w + 1.5f;
                    topOffset = w;
                    halfExtent = v * 0.5f;
                    tailOffset = 0.75f;
                    break;

                case LineEndStyle.ThinDouble:
                    // 0.75 line, 0.75 gap, width-w line, 0.75 gap, 0.75 line; with w = 1, Length
                    // is 4.
                    v = w + 3f;
                    topOffset = 0.75f;
                    halfExtent = w * 0.5f;
                    tailOffset = 0.75f;
                    break;

                case LineEndStyle.ThickDouble:
                    v = w + 3f;
                    topOffset = 1.5f;
                    halfExtent = v * 0.5f;
                    tailOffset = w;
                    break;

                case LineEndStyle.ThickThinOuter:
                    v = w + 3f;
                    topOffset = w;
                    halfExtent = v * 0.5f;
                    tailOffset = 1.5f;
                    break;

                case LineEndStyle.ThinDoubleOuter:
                    // Like ThinDouble but with 1.5 lines and 1.5 gaps, giving w + 6.
                    v = w + 6f;
                    topOffset = 1.5f;
                    halfExtent = w * 0.5f;
                    tailOffset = 1.5f;
                    break;

                case LineEndStyle.ThickDoubleThin:
                    // Lines of 0.75 and 1.5 with a gap of w between them.
                    v = w + 2.25f;
                    topOffset = 0.75f;
                    halfExtent = v * 0.5f;
                    tailOffset = 1.5f;
                    break;

                case LineEndStyle.ThinDoubleThick:
                    v = w + 2.25f;
                    topOffset = 1.5f;
                    halfExtent = v * 0.5f;
                    tailOffset = 0.75f;
                    break;

                case LineEndStyle.ThickCenterThin:
                    // 0.75 line, gap w, 1.5 center line, gap w, 0.75 line; HalfExtent is half the
                    // 1.5 center line.
                    v = (w * 2f) + 3f;
                    topOffset = 0.75f;
                    halfExtent = 0.75f;
                    tailOffset = 0.75f;
                    break;

                case LineEndStyle.DiagonalHatchLight:
                    // Hatched bands are 4, 7 or 1 times w thick, and they report the whole band as
                    // both the near and the far line.
                    v = w * 4f;
                    topOffset = v;
                    halfExtent = v * 0.5f;
                    tailOffset = v;
                    break;

                case LineEndStyle.DiagonalHatchDark:
                    v = w * 7f;
                    topOffset = v;
                    halfExtent = v * 0.5f;
                    tailOffset = v;
                    break;

                case LineEndStyle.CustomHatch:
                    v = w;
                    topOffset = v;
                    halfExtent = v * 0.5f;
                    tailOffset = v;
                    break;

                case LineEndStyle.ColoredTriple:
                case LineEndStyle.ColoredDouble:
                    // Three touching bands of 1.5 + w + 1.5, with HalfExtent set to half the
                    // center line.
                    v = w + 3f;
                    topOffset = 1.5f;
                    halfExtent = w * 0.5f;
                    tailOffset = 1.5f;
                    break;

                case LineEndStyle.Blank:
                case LineEndStyle.Hidden:
                    // Blank and Hidden reserve one line's thickness, though nothing is painted for
                    // them.
                    v = w;
                    topOffset = w;
                    halfExtent = w * 0.5f;
                    tailOffset = w;
                    break;
            }

            // Length, and through it HalfLength and TotalLength, changes only here.
            length = v;
        }

        /// <summary>
        /// Produces three shades for ColoredTriple, ColoredDouble and CustomHatch. normal is the
        /// edge color, dark is each channel times 0.33, and light is each channel times 1.33 capped
        /// at 255; dark and light are fully opaque. A color within 10 of black or white on every
        /// channel is replaced by Gray first; otherwise a black edge would give three black shades.
        /// </summary>
        private void GetShadeColors(out Color dark, out Color normal, out Color light)
        {
            var baseColor = color;
            if (((baseColor.R < 10) && (baseColor.G < 10) && (baseColor.B < 10)) || ((baseColor.R > 245) && (baseColor.G > 245) && (baseColor.B > 245)))
            {
                baseColor = System.Drawing.Color.Gray;
            }

            normal = baseColor;
            // Example with Gray (128,128,128): dark is (42,42,42), since 128 × 0.33 = 42.24 is
            // truncated; light is (170,170,170), from 128 × 1.33 = 170.24.
            var factor = 0.33f;
            var red = (int) (baseColor.R * factor);
            var green = (int) (baseColor.G * factor);
            var blue = (int) (baseColor.B * factor);
            dark = System.Drawing.Color.FromArgb(red, green, blue);
            // factor becomes 1.33 for the light shade.
            factor++;

            // The cap keeps bright channels in range for FromArgb; a red channel of 255 gives 339
            // before capping.
            red = Math.Min(255, (int) (baseColor.R * factor));
            green = Math.Min(255, (int) (baseColor.G * factor));
            blue = Math.Min(255, (int) (baseColor.B * factor));
            light = System.Drawing.Color.FromArgb(red, green, blue);
        }
    }
    #endregion
}
