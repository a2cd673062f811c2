using System;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// A rectangle of the page layout, in points. The view model's files read it under several
    /// names: X/Y/Width/Height (also x/y/width/height and jbd/jbe/jbf/jbg) and its edges e (left),
    /// f (right), g (top) and h (bottom); the one-letter operations are in RectFOperations.
    /// </summary>
    internal struct RectF
    {
        public double jbd;
        public double jbe;
        public double jbf;
        public double jbg;

        public RectF(double x, double y, double width, double height)
        {
            jbd = x;
            jbe = y;
            jbf = width;
            jbg = height;
        }

        public double X { get { return jbd; } set { jbd = value; } }

        public double Y { get { return jbe; } set { jbe = value; } }

        public double Width { get { return jbf; } set { jbf = value; } }

        public double Height { get { return jbg; } set { jbg = value; } }

        public double x { get { return jbd; } set { jbd = value; } }

        public double y { get { return jbe; } set { jbe = value; } }

        public double width { get { return jbf; } set { jbf = value; } }

        public double height { get { return jbg; } set { jbg = value; } }

        /// <summary>The left edge.</summary>
        public double Left { get { return jbd; } }

        /// <summary>The right edge.</summary>
        public double Right { get { return jbd + jbf; } }

        /// <summary>The top edge.</summary>
        public double Top { get { return jbe; } }

        /// <summary>The bottom edge.</summary>
        public double Bottom { get { return jbe + jbg; } }

        /// <summary>
        /// Moves every edge outwards by amount (inwards when negative), e.g. -1 leaves a 1-point
        /// margin all round.
        /// </summary>
        public void AdjustRect(double amount)
        {
            AdjustWH(amount, amount, amount, amount);
        }

        /// <summary>
        /// Moves the left and right edges outwards by dx and the top and bottom edges by dy.
        /// </summary>
        public void AdjustRect(double dx, double dy)
        {
            AdjustWH(dx, dy, dx, dy);
        }

        /// <summary>
        /// Moves each edge outwards by its own amount, e.g. AdjustWH(0, 0, -20, 0) takes 20 points
        /// off the right.
        /// </summary>
        public void AdjustWH(double left, double top, double right, double bottom)
        {
            jbd -= left;
            jbe -= top;
            jbf += left + right;
            jbg += top + bottom;
        }

        public void Offset(double dx, double dy)
        {
            jbd += dx;
            jbe += dy;
        }

        /// <summary>
        /// Scales position and size, as a zoom of the page does.
        /// </summary>
        public void Scale(double sx, double sy)
        {
            jbd *= sx;
            jbe *= sy;
            jbf *= sx;
            jbg *= sy;
        }
    }

    /// <summary>
    /// The operations of RectF, as extension methods on the rectangle: a call such as
    /// rect.Inflate(-1) reaches these.
    /// </summary>
    internal static class RectFOperations
    {
        /// <summary>Moves the rectangle by dx, dy.</summary>
        public static void Offset(this ref RectF rect, double dx, double dy)
        {
            rect.Offset(dx, dy);
        }

        /// <summary>Moves every edge outwards by amount.</summary>
        public static void Inflate(this ref RectF rect, double amount)
        {
            rect.AdjustRect(amount);
        }

        /// <summary>Moves the side edges by dx and the top and bottom edges by dy.</summary>
        public static void InflateBy(this ref RectF rect, double dx, double dy)
        {
            rect.AdjustRect(dx, dy);
        }

        /// <summary>Moves the left, top, right and bottom edges outwards by their amounts.</summary>
        public static void InflateEdges(this ref RectF rect, double left, double top, double right, double bottom)
        {
            rect.AdjustWH(left, top, right, bottom);
        }

        /// <summary>
        /// The part both rectangles cover; where they do not meet, an empty rectangle at the
        /// nearer corner.
        /// </summary>
        public static RectF Intersect(this RectF rect, RectF other)
        {
            double left = Math.Max(rect.Left, other.Left);
            double top = Math.Max(rect.Top, other.Top);
            double right = Math.Min(rect.Right, other.Right);
            double bottom = Math.Min(rect.Bottom, other.Bottom);
            return new RectF(left, top, Math.Max(0d, right - left), Math.Max(0d, bottom - top));
        }
    }

    /// <summary>
    /// The measured size of a text or a glyph box, in points: Width (also jbb) and Height (also
    /// jbc).
    /// </summary>
    internal struct MeasuredSize
    {
        public double jbb;
        public double jbc;

        public MeasuredSize(double width, double height)
        {
            jbb = width;
            jbc = height;
        }

        public double Width { get { return jbb; } set { jbb = value; } }

        public double Height { get { return jbc; } set { jbc = value; } }
    }
}
