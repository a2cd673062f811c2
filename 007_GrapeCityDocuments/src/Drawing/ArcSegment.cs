using System;
using System.Collections.Generic;
using System.Drawing;

namespace GrapeCity.Documents.Drawing
{
    /// <summary>
    /// An elliptical arc from a path's current point to <see cref="Point"/>, with the radii
    /// <see cref="Size"/> (as in SVG's arc command).
    /// </summary>
    public class ArcSegment
    {
        public PointF Point { get; set; }

        /// <summary>The x and y radii of the ellipse.</summary>
        public SizeF Size { get; set; }

        /// <summary>The rotation of the ellipse's x axis, in degrees.</summary>
        public float RotationAngle { get; set; }

        public ArcSize ArcSize { get; set; }

        public SweepDirection SweepDirection { get; set; }

        /// <summary>
        /// Splits the arc from <paramref name="start"/> into cubic Bezier curves; each curve is
        /// three points (two control points and the end point). A zero radius gives one straight
        /// curve to the end point.
        /// </summary>
        public List<PointF> ToBeziers(PointF start)
        {
            var result = new List<PointF>();
            PointF end = Point;
            double rx = Math.Abs(Size.Width), ry = Math.Abs(Size.Height);
            if (start == end)
                return result;
            if (rx == 0 || ry == 0)
            {
                result.Add(start);
                result.Add(end);
                result.Add(end);
                return result;
            }
            double phi = RotationAngle * Math.PI / 180.0;
            double cos = Math.Cos(phi), sin = Math.Sin(phi);
            // Endpoint to centre parameterisation (SVG implementation notes F.6.5).
            double dx = (start.X - end.X) / 2.0, dy = (start.Y - end.Y) / 2.0;
            double x1 = cos * dx + sin * dy, y1 = -sin * dx + cos * dy;
            double lambda = x1 * x1 / (rx * rx) + y1 * y1 / (ry * ry);
            if (lambda > 1)
            {
                double s = Math.Sqrt(lambda);
                rx *= s;
                ry *= s;
            }
            bool large = ArcSize == ArcSize.Large;
            bool sweep = SweepDirection == SweepDirection.Clockwise;
            double num = rx * rx * ry * ry - rx * rx * y1 * y1 - ry * ry * x1 * x1;
            double den = rx * rx * y1 * y1 + ry * ry * x1 * x1;
            double coef = den == 0 ? 0 : Math.Sqrt(Math.Max(0, num / den));
            if (large == sweep)
                coef = -coef;
            double cx1 = coef * rx * y1 / ry, cy1 = -coef * ry * x1 / rx;
            double cx = cos * cx1 - sin * cy1 + (start.X + end.X) / 2.0;
            double cy = sin * cx1 + cos * cy1 + (start.Y + end.Y) / 2.0;
            double theta1 = Angle(1, 0, (x1 - cx1) / rx, (y1 - cy1) / ry);
            double delta = Angle((x1 - cx1) / rx, (y1 - cy1) / ry, (-x1 - cx1) / rx, (-y1 - cy1) / ry);
            if (!sweep && delta > 0)
                delta -= 2 * Math.PI;
            else if (sweep && delta < 0)
                delta += 2 * Math.PI;
            int n = (int)Math.Ceiling(Math.Abs(delta) / (Math.PI / 2) - 1e-9);
            if (n < 1)
                n = 1;
            double step = delta / n;
            double k = 4.0 / 3.0 * Math.Tan(step / 4);
            double t = theta1;
            for (int i = 0; i < n; i++)
            {
                double c0 = Math.Cos(t), s0 = Math.Sin(t);
                double c1 = Math.Cos(t + step), s1 = Math.Sin(t + step);
                result.Add(Map(c0 - k * s0, s0 + k * c0));
                result.Add(Map(c1 + k * s1, s1 - k * c1));
                result.Add(i == n - 1 ? end : Map(c1, s1));
                t += step;
            }
            return result;

            PointF Map(double ux, double uy)
            {
                double px = ux * rx, py = uy * ry;
                return new PointF((float)(cos * px - sin * py + cx), (float)(sin * px + cos * py + cy));
            }
        }

        static double Angle(double ux, double uy, double vx, double vy)
        {
            double a = Math.Atan2(uy, ux);
            double b = Math.Atan2(vy, vx);
            double d = b - a;
            while (d > Math.PI)
                d -= 2 * Math.PI;
            while (d < -Math.PI)
                d += 2 * Math.PI;
            return d;
        }
    }
}
