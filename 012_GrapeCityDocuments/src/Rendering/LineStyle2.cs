/*
 * Turns a Word line format into pen settings and draws the decorations at the ends of a line:
 * arrow, diamond, oval, stealth and triangle. Create drops lines that would not show. It then
 * fixes the color, width, cap, join, dash pattern and both end styles in readonly fields, and
 * CreatePen builds a pen from them. GetTrimmedPoint shortens a straight segment by the distance
 * GetEndInset gives, SolveEllipseIntersection does the same for an elliptic arc and
 * SolveBezierIntersection for a cubic curve, so the stroke stops inside the shape. DrawEnd fills
 * that shape at the end point, turned to the line's direction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using System.Runtime.InteropServices;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Rendering
{
    /// <summary>
    /// Instances come only from Create, because the constructor is private, and no field changes
    /// after construction.
    /// </summary>
    internal class LineStyle2
    {
        /// <summary>
        /// Dash tables indexed by (int)LineDashType. Solid, Custom and any member without an entry
        /// stay null. The Round table serves every cap other than Flat.
        /// </summary>
        internal static readonly float[][] FlatDashPatterns, RoundDashPatterns;

        static LineStyle2()
        {
            // Sized by the number of enum names, so the numeric value of every preset filled in
            // below must be less than that count.
            int count = Enum.GetNames(typeof(LineDashType)).Length;
            var flat = new float[count][];
            var round = new float[count][];
            flat[(int)LineDashType.Dot] = new float[] { 1, 3 };
            // Each round row with paired entries takes one from every dash and adds one to every
            // gap, so the period is kept. Dot goes from 1+3 to 0+4, and DashDot from 4+3+1+3 to
            // 3+4+0+4, which still total 4 and 11.
            round[(int)LineDashType.Dot] = new float[] { 0, 4 };
            flat[(int)LineDashType.Dash] = new float[] { 4, 3 };
            round[(int)LineDashType.Dash] = new float[] { 3, 4 };
            flat[(int)LineDashType.LongDash] = new float[] { 8, 3 };
            round[(int)LineDashType.LongDash] = new float[] { 7, 4 };
            flat[(int)LineDashType.DashDot] = new float[] { 4, 3, 1, 3 };
            round[(int)LineDashType.DashDot] = new float[] { 3, 4, 0, 4 };
            flat[(int)LineDashType.LongDashDot] = new float[] { 8, 3, 1, 3 };
            round[(int)LineDashType.LongDashDot] = new float[] { 7, 4, 0, 4 };
            flat[(int)LineDashType.LongDashDotDot] = new float[] { 8, 3, 1, 3, 1, 3 };
            round[(int)LineDashType.LongDashDotDot] = new float[] { 7, 4, 0, 4, 0, 4 };

            flat[(int)LineDashType.SysDash] = new float[] { 3, 1 };
            // SysDash round and SysDot flat hold a single entry, so these two rows do not follow
            // the dash/gap pairing of the others.
            round[(int)LineDashType.SysDash] = new float[] { 2 };
            flat[(int)LineDashType.SysDot] = new float[] { 1 };
            round[(int)LineDashType.SysDot] = new float[] { 0, 2 };
            flat[(int)LineDashType.SysDashDot] = new float[] { 3, 1, 1, 1 };
            round[(int)LineDashType.SysDashDot] = new float[] { 2, 2, 0, 2 };
            flat[(int)LineDashType.SysDashDotDot] = new float[] { 3, 1, 1, 1, 1, 1 };
            round[(int)LineDashType.SysDashDotDot] = new float[] { 2, 2, 0, 2, 0, 2 };
            FlatDashPatterns = flat;
            RoundDashPatterns = round;
        }

        /// <summary>
        /// Returns null when the fill is unset, is neither solid nor gradient, converts to a fully
        /// transparent color, or the width is zero or less.
        /// </summary>
        internal static LineStyle2 Create(LineFormat lineFormat)
        {
            var fill = lineFormat.Fill;
            if (!fill.IsSet) return null;
            Color color;
            switch (fill.Type)
            {
                case FillType.Solid:
                    color = ModelConverter.ToDrawingColor(fill.SolidFill);
                    break;
                case FillType.Gradient:
                    // Only the first stop's color is used, so a gradient line draws as one solid
                    // color.
                    color = ModelConverter.ToDrawingColor(fill.GradientFill.Stops[0].Color);
                    break;
                default:
                    return null;
            }
            // Alpha is tested after conversion, so a solid fill that converts to alpha 0 also
            // yields null.
            return color.A != 0 && lineFormat.Width > 0 ? new LineStyle2(lineFormat, color) : null;
        }

        /// <summary>
        /// Maps the Word settings onto pen values: miter limit, cap, join and dash. End types,
        /// lengths and widths are kept as they are for GetEndInset and DrawEnd.
        /// </summary>
        private LineStyle2(LineFormat lineFormat, Color lineColor)
        {
            color = lineColor;
            width = lineFormat.Width;
            // Scaled by 0.01, so a format value of 800 gives a pen miter limit of 8.
            miterLimit = lineFormat.MiterLimit * 0.01f;

            var headEnd = lineFormat.HeadEnd;
            headLength = headEnd.Length;
            headWidth = headEnd.Width;
            headType = headEnd.Type;
            var tailEnd = lineFormat.TailEnd;
            tailLength = tailEnd.Length;
            tailWidth = tailEnd.Width;
            tailType = tailEnd.Type;

            LineCapType capType = lineFormat.CapType;
            switch (capType)
            {
                case LineCapType.Round:
                    cap = PenLineCap.Round;
                    break;
                case LineCapType.Square:
                    cap = PenLineCap.Square;
                    break;
                // Every cap type other than Round or Square becomes Flat.
                default:
                    cap = PenLineCap.Flat;
                    break;
            }

            LineJoinType joinType = lineFormat.JoinType;
            switch (joinType)
            {
                case LineJoinType.Round:
                    lineJoin = PenLineJoin.Round;
                    break;
                case LineJoinType.Miter:
                    lineJoin = PenLineJoin.Miter;
                    break;
                // Every join type other than Round or Miter becomes Bevel.
                default:
                    lineJoin = PenLineJoin.Bevel;
                    break;
            }

            LineDashType dashType = lineFormat.DashType;
            // Returns early and leaves dashPattern null; CreatePen reads the pattern only for
            // Custom.
            if (dashType == LineDashType.Solid)
            {
                dashStyle = DashStyle.Solid;
                return;
            }
            // Presets from Dot through SysDashDotDot, by numeric value, read their table row.
            // Square caps share the Round row, because any cap other than Flat selects it.
            if (dashType >= LineDashType.Dot && dashType <= LineDashType.SysDashDotDot)
            {
                dashPattern = cap == PenLineCap.Flat ? FlatDashPatterns[(int)dashType] : RoundDashPatterns[(int)dashType];
                dashStyle = DashStyle.Custom;
                return;
            }
            // Solid is the fallback for every other dash type and for a Custom scheme with no
            // stops.
            dashStyle = DashStyle.Solid;
            if (dashType == LineDashType.Custom)
            {
                var stops = lineFormat.CustomDashScheme;
                int count = stops.Count;
                if (count > 0)
                {
                    var pattern = new List<float>(count * 2);
                    for (int i = 0; i < count; i++)
                    {
                        var stop = stops[i];
                        // Scheme lengths are scaled by 0.01, so a stop of 300/100 gives a dash of
                        // 3 and a gap of 1. With a round or square cap this becomes 2 and 2, the
                        // same shift the Round table applies, and a dash below 1 is clamped to 0.
                        float dash = stop.DashLength * 0.01f;
                        float space = stop.SpaceLength * 0.01f;
                        if (cap != PenLineCap.Flat)
                        {
                            dash = Math.Max(0, dash - 1);
                            space++;
                        }
                        pattern.Add(dash);
                        pattern.Add(space);
                    }
                    dashPattern = pattern.ToArray();
                    dashStyle = DashStyle.Custom;
                }
            }
        }

        internal float Width => width;
        internal Color Color => color;
        internal bool HasHeadEnd => headType != LineEndType.None;
        internal bool HasTailEnd => tailType != LineEndType.None;

        /// <summary>
        /// Builds a new pen on each call from the stored settings.
        /// </summary>
        internal Pen CreatePen()
        {
            var pen = new Pen(color, width)
            {
                LineCap = cap,
                LineJoin = lineJoin,
                MiterLimit = miterLimit,
                DashStyle = dashStyle
            };
            // The pattern is assigned only for Custom; in every other case dashPattern may be
            // null.
            if (dashStyle == DashStyle.Custom) pen.DashPattern = dashPattern;
            return pen;
        }

        /// <summary>
        /// Shortens the segment from 'from' to 'to' by the end inset and keeps 'from' fixed. Length
        /// is reduced in place, and the new end lies at the fraction new/old along the segment. For
        /// example, length 20 with inset 5 gives length 15, scale 0.75 and a point three quarters
        /// of the way to 'to'. A negative inset lengthens the segment instead.
        /// </summary>
        internal PointF GetTrimmedPoint(bool isTail, PointF from, PointF to, ref float length)
        {
            float original = length;
            length -= GetEndInset(isTail, out float tipLength);
            float scale = length / original;
            float x = (to.X - from.X) * scale + from.X;
            float y = (to.Y - from.Y) * scale + from.Y;
            return new PointF(x, y);
        }

        /// <summary>
        /// Moves the end of an elliptic arc along the ellipse until its straight-line distance from
        /// the original end (x, y) equals the inset. The angle increases for a head and decreases
        /// for a tail. On success, angle, x and y hold the new end, and tip holds the point at
        /// tipLength from the original end, or the new end when no tip is found. On false, the ref
        /// values are left unchanged and tip is empty.
        /// </summary>
        internal bool SolveEllipseIntersection(bool isTail, float centerX, float centerY, float radiusX, float radiusY, ref float angle, ref float x, ref float y, out PointF tip)
        {
            float inset;
            EllipseParams ellipse;
            ellipse.RadiusX = radiusX;
            ellipse.CenterX = centerX;
            ellipse.RadiusY = radiusY;
            ellipse.CenterY = centerY;
            inset = GetEndInset(isTail, out float tipLength);
            ellipse.OriginX = x;
            ellipse.OriginY = y;
            tip = PointF.Empty;
            // t is the angle of the new end and u the angle of the tip.
            float t = angle, u = t;
            bool found = false;
            if (!isTail)
            {
                // The first probe is one degree (π/180 radians) past the start, so the bisection
                // below always has a nonzero bracket.
                t += (float)(Math.PI / 180);
                float dist = EllipseDistance(t, ref ellipse), lo, hi;
                while (dist < inset)
                {
                    t += (float)(Math.PI / 180);
                    float next = EllipseDistance(t, ref ellipse);
                    // If the distance stops growing, the arc is turning back toward the start and
                    // stepping cannot reach the inset, so the method gives up.
                    if (dist >= next) return false;
                    dist = next;
                }
                lo = angle;
                hi = t;
                // Bisection keeps dist(lo) below the inset and dist(hi) at or above it. It halves
                // the angle interval until the distance is within 0.1 of the inset.
                while (Math.Abs(dist - inset) > 0.1f)
                {
                    t = (lo + hi) * 0.5f;
                    dist = EllipseDistance(t, ref ellipse);
                    if (dist < inset) lo = t; else hi = t;
                }
                // Runs only when tipLength exceeds the inset. An example is a Diamond, Oval,
                // Stealth or Triangle end with a Flat cap, whose inset is 0.1 × width shorter than
                // its tip length.
                if (inset < tipLength)
                {
                    u = t;
                    found = true;
                    // Keeps stepping from the trimmed angle. If the distance stops growing, found
                    // is cleared and the tip falls back to the trimmed end.
                    while (dist < tipLength)
                    {
                        u += (float)(Math.PI / 180);
                        float next = EllipseDistance(u, ref ellipse);
                        if (dist >= next)
                        {
                            found = false;
                            break;
                        }
                        dist = next;
                    }
                    if (found)
                    {
                        lo = angle;
                        hi = u;
                        // The tip bisection restarts from the original angle, not from t.
                        while (Math.Abs(dist - tipLength) > 0.1f)
                        {
                            u = (lo + hi) * 0.5f;
                            dist = EllipseDistance(u, ref ellipse);
                            if (dist < tipLength) lo = u; else hi = u;
                        }
                    }
                }
            }
            else
            {
                // Mirror of the head case: steps toward smaller angles, so the bracket runs from t
                // up to the original angle.
                t -= (float)(Math.PI / 180);
                float dist = EllipseDistance(t, ref ellipse), lo, hi;
                while (dist < inset)
                {
                    t -= (float)(Math.PI / 180);
                    float next = EllipseDistance(t, ref ellipse);
                    if (dist >= next) return false;
                    dist = next;
                }
                lo = t;
                hi = angle;
                while (Math.Abs(dist - inset) > 0.1f)
                {
                    t = (lo + hi) * 0.5f;
                    dist = EllipseDistance(t, ref ellipse);
                    // Smaller angles are farther away here, so a short distance moves hi down
                    // rather than lo up.
                    if (dist < inset) hi = t; else lo = t;
                }
                if (inset < tipLength)
                {
                    u = t;
                    found = true;
                    while (dist < tipLength)
                    {
                        u -= (float)(Math.PI / 180);
                        float next = EllipseDistance(u, ref ellipse);
                        if (dist >= next)
                        {
                            found = false;
                            break;
                        }
                        dist = next;
                    }
                    if (found)
                    {
                        lo = u;
                        hi = angle;
                        while (Math.Abs(dist - tipLength) > 0.1f)
                        {
                            u = (lo + hi) * 0.5f;
                            dist = EllipseDistance(u, ref ellipse);
                            if (dist < tipLength) hi = u; else lo = u;
                        }
                    }
                }
            }
            // angle, x and y are overwritten only here, after the end search has succeeded.
            angle = t;
            x = ellipse.RadiusX * (float)Math.Cos(t) + ellipse.CenterX;
            y = ellipse.RadiusY * (float)Math.Sin(t) + ellipse.CenterY;
            if (found)
                tip = new PointF(
                    ellipse.RadiusX * (float)Math.Cos(u) + ellipse.CenterX,
                    ellipse.RadiusY * (float)Math.Sin(u) + ellipse.CenterY);
            else
                tip = new PointF(x, y);
            return true;
        }

        /// <summary>
        /// Cuts a cubic Bézier at its start (head) or end (tail) so the cut lies the inset's chord
        /// distance from the original end, then rewrites the control points to describe the
        /// remaining piece. t steps by 0.01 and then bisects. A failed search leaves the points
        /// untouched and tip at the original p1 (head) or p2 (tail). A failed tip search still
        /// returns true, with tip at the new end.
        /// </summary>
        internal bool SolveBezierIntersection(bool isTail, ref PointF p0, ref PointF p1, ref PointF p2, ref PointF p3, out PointF tip)
        {
            float inset;
            BezierControls bezier;
            inset = GetEndInset(isTail, out float tipLength);
            bezier.Point0X = p0.X;
            bezier.Point0Y = p0.Y;
            bezier.Point1X = p1.X;
            bezier.Point1Y = p1.Y;
            bezier.Point2X = p2.X;
            bezier.Point2Y = p2.Y;
            bezier.Point3X = p3.X;
            bezier.Point3Y = p3.Y;
            if (!isTail)
            {
                // Distances are chords from the original p0, not arc lengths.
                float t = 0.01f;
                var start = p0;
                float dist = GeometryUtil.Distance(start, BezierPoint(t, ref bezier)), lo, hi;
                tip = p1;
                while (dist < inset)
                {
                    t += 0.01f;
                    float next = GeometryUtil.Distance(start, BezierPoint(t, ref bezier));
                    // Fails if the chord shrinks or t passes 0.95, meaning the inset would take up
                    // nearly the whole curve.
                    if (dist >= next || t > 0.95f) return false;
                    dist = next;
                }
                lo = 0;
                hi = t;
                while (Math.Abs(dist - inset) > 0.1f)
                {
                    t = (lo + hi) * 0.5f;
                    dist = GeometryUtil.Distance(start, BezierPoint(t, ref bezier));
                    if (dist < inset) lo = t; else hi = t;
                }
                // De Casteljau split at t: the piece from t to 1 keeps p3 and gets p2 =
                // lerp(P2,P3,t), p1 = lerp(lerp(P1,P2,t), p2, t) and p0 = B(t). Over [t,1] it
                // traces the same curve as the original.
                p2 = LerpCoords(bezier.Point2X, bezier.Point2Y, bezier.Point3X, bezier.Point3Y, t);
                p1 = LerpPoints(LerpCoords(bezier.Point1X, bezier.Point1Y, bezier.Point2X, bezier.Point2Y, t), p2, t);
                p0 = BezierPoint(t, ref bezier);
                tip = p0;

                if (inset < tipLength)
                {
                    while (dist < tipLength)
                    {
                        t += 0.01f;
                        float next = GeometryUtil.Distance(start, BezierPoint(t, ref bezier));
                        // Returning true here keeps the trim and leaves tip at the new start.
                        if (dist >= next || t > 0.95f) return true;
                        dist = next;
                    }
                    // The tip bisection samples the original curve held in bezier and restarts at
                    // lo = 0.
                    lo = 0;
                    hi = t;
                    while (Math.Abs(dist - tipLength) > 0.1f)
                    {
                        t = (lo + hi) * 0.5f;
                        dist = GeometryUtil.Distance(start, BezierPoint(t, ref bezier));
                        if (dist < tipLength) lo = t; else hi = t;
                    }
                    tip = BezierPoint(t, ref bezier);
                }
            }
            else
            {
                // Mirror of the head case: starts at t = 0.99, measures chords to the original p3
                // and walks t down, failing below 0.05.
                float t = 0.99f;
                var end = p3;
                float dist = GeometryUtil.Distance(BezierPoint(t, ref bezier), end), lo, hi;
                tip = p2;
                while (dist < inset)
                {
                    t -= 0.01f;
                    float next = GeometryUtil.Distance(BezierPoint(t, ref bezier), end);
                    if (dist >= next || t < 0.05f) return false;
                    dist = next;
                }
                lo = t;
                hi = 1;
                while (Math.Abs(dist - inset) > 0.1f)
                {
                    t = (lo + hi) * 0.5f;
                    dist = GeometryUtil.Distance(BezierPoint(t, ref bezier), end);
                    if (dist < inset) hi = t; else lo = t;
                }
                // Split at t, keeping the piece from 0 to t: p0 stays, p1 = lerp(P0,P1,t), p2 =
                // lerp(p1, lerp(P1,P2,t), t) and p3 = B(t).
                p1 = LerpCoords(bezier.Point0X, bezier.Point0Y, bezier.Point1X, bezier.Point1Y, t);
                p2 = LerpPoints(p1, LerpCoords(bezier.Point1X, bezier.Point1Y, bezier.Point2X, bezier.Point2Y, t), t);
                p3 = BezierPoint(t, ref bezier);
                tip = p3;

                if (inset < tipLength)
                {
                    while (dist < tipLength)
                    {
                        t -= 0.01f;
                        float next = GeometryUtil.Distance(BezierPoint(t, ref bezier), end);
                        if (dist >= next || t < 0.05f) return true;
                        dist = next;
                    }
                    lo = t;
                    hi = 1;
                    while (Math.Abs(dist - tipLength) > 0.1f)
                    {
                        t = (lo + hi) * 0.5f;
                        dist = GeometryUtil.Distance(BezierPoint(t, ref bezier), end);
                        if (dist < tipLength) hi = t; else lo = t;
                    }
                    tip = BezierPoint(t, ref bezier);
                }
            }
            return true;
        }

        /// <summary>
        /// Linear interpolation: t = 0 gives the first point and t = 1 the second.
        /// </summary>
        private static PointF LerpCoords(float x0, float y0, float x1, float y1, float t)
            => new PointF((x1 - x0) * t + x0, (y1 - y0) * t + y0);

        private static PointF LerpPoints(PointF from, PointF to, float t)
            => new PointF((to.X - from.X) * t + from.X, (to.Y - from.Y) * t + from.Y);

        /// <summary>
        /// Returns how far the stroke stops short of an end, and through tipLength the distance at
        /// which the solvers place the tip point. Sizes scale with offset, which is the pen width
        /// but at least 1.75, so widths 1 and 1.75 give the same decoration.
        /// </summary>
        private float GetEndInset(bool isTail, out float tipLength)
        {
            LineEndType type;
            LineEndLength length;
            LineEndWidth endWidth;
            if (!isTail)
            {
                type = headType;
                length = headLength;
                endWidth = headWidth;
            }
            else
            {
                type = tailType;
                length = tailLength;
                endWidth = tailWidth;
            }

            float ret = 0, offset = Math.Max(1.75f, width);
            switch (type)
            {
                case LineEndType.Arrow:
                    {
                        float len, wid;
                        if (endWidth == LineEndWidth.Narrow) wid = 1.75f;
                        else if (endWidth == LineEndWidth.Medium) wid = 2.25f;
                        else wid = 3;
                        if (length == LineEndLength.Short)
                        {
                            len = 3.5f;
                            tipLength = offset;
                        }
                        else if (length == LineEndLength.Medium)
                        {
                            len = 4.5f;
                            tipLength = offset * 2;
                        }
                        else
                        {
                            len = 6;
                            tipLength = offset * 3;
                        }

                        // x and y are the arrow's half-width and length, each shrunk by half an
                        // offset. atan(x/y) is the half-angle at the tip. Adding asin(r/arcLen)
                        // turns the front edge so it touches a circle of radius r = width/2
                        // centered at (y, x), and the new arcLen is the length of that tangent.
                        var x = (wid - 0.5f) * offset;
                        var y = (len - 0.5f) * offset;
                        var angle = Math.Atan(x / y);
                        var arcLen = GeometryUtil.Length(y, x);
                        var r = width * 0.5f;
                        angle += Math.Asin(r / arcLen);
                        arcLen = (float)Math.Sqrt(arcLen * arcLen - r * r);
                        var cosAngle = (float)Math.Cos(angle);
                        var sinAngle = (float)Math.Sin(angle);
                        var x0 = cosAngle * arcLen;
                        var y0 = sinAngle * arcLen;
                        // (cx, cy) mirrors the tangent point (x0, y0) through the circle center
                        // (y, x), giving the opposite side of the circle.
                        var cx = y * 2 - x0;
                        var cy = x * 2 - y0;
                        // The rear edge runs from (cx, cy) parallel to the front edge and meets
                        // the axis here, so each barb is one pen width thick. The value equals ox
                        // in DrawEnd, the depth of the rear notch.
                        ret = cx - cy * cosAngle / sinAngle;
                        break;
                    }
                case LineEndType.Diamond:
                    {
                        float w, h;
                        if (endWidth == LineEndWidth.Narrow) h = 1;
                        else if (endWidth == LineEndWidth.Medium) h = 1.5f;
                        else h = 2.5f;
                        if (length == LineEndLength.Short) w = 1;
                        else if (length == LineEndLength.Medium) w = 1.5f;
                        else w = 2.5f;
                        // Places the line end where the diamond drawn by DrawEnd (half-length
                        // w·offset, half-width h·offset) is exactly offset wide. Example: width 2,
                        // Medium/Medium gives 1.5 × (1 − 1/3) × 2 = 2, which becomes 1.8 after the
                        // Flat-cap adjustment.
                        ret = w * (1 - 0.5f / h) * offset;
                        tipLength = ret;
                        break;
                    }
                case LineEndType.Oval:
                    {
                        float w;
                        if (length == LineEndLength.Short) w = 1;
                        else if (length == LineEndLength.Medium) w = 1.5f;
                        else w = 2.5f;
                        // Half of the oval's radius along the line in DrawEnd, which is w·offset.
                        ret = w * offset * 0.5f;
                        tipLength = ret;
                        break;
                    }
                case LineEndType.Stealth:
                    {
                        if (length == LineEndLength.Short) ret = 1;
                        else if (length == LineEndLength.Medium) ret = 2;
                        else ret = 3;
                        // 1, 2 or 3 offsets, matching the notch depth in DrawEnd.
                        ret *= offset;
                        tipLength = ret;
                        break;
                    }
                case LineEndType.Triangle:
                    {
                        if (length == LineEndLength.Short) ret = 2;
                        else if (length == LineEndLength.Medium) ret = 3;
                        else ret = 5;
                        // 2, 3 or 5 offsets, matching the depth of the triangle's base in DrawEnd.
                        ret *= offset;
                        tipLength = ret;
                        break;
                    }
                default:
                    {
                        // No decoration: the inset starts at 0 but still gets the cap adjustment
                        // below.
                        tipLength = 0;
                        break;
                    }
            }

            // Round caps add 0.4 × width, Flat subtracts 0.1 × width and Square leaves the value
            // as it is. For width 2 and a None end this gives 0.8, −0.2 or 0.
            if (cap == PenLineCap.Round) ret += width * 0.4f;
            else if (cap != PenLineCap.Square) ret -= width * 0.1f;

            return ret;
        }

        /// <summary>
        /// Builds the decoration in a local frame, with the end point at the origin and the line
        /// direction along +x. Arrow, Stealth and Triangle extend toward negative x, back along the
        /// line, while Diamond and Oval are centered on the end point. The path is then rotated,
        /// moved to 'to' and filled, not stroked, with the line color.
        /// </summary>
        internal void DrawEnd(GcGraphics g, bool isTail, PointF from, PointF to)
        {
            LineEndType type;
            LineEndLength length;
            LineEndWidth endWidth;
            if (!isTail)
            {
                type = headType;
                length = headLength;
                endWidth = headWidth;
            }
            else
            {
                type = tailType;
                length = tailLength;
                endWidth = tailWidth;
            }

            // Uses the same minimum-size rule as GetEndInset. The two must stay in step so the
            // trimmed line ends under the shape.
            float offset = Math.Max(1.75f, width);
            using (var path = g.CreatePath())
            {
                switch (type)
                {
                    case LineEndType.Arrow:
                        {
                            float len, wid;
                            if (endWidth == LineEndWidth.Narrow) wid = 1.75f;
                            else if (endWidth == LineEndWidth.Medium) wid = 2.25f;
                            else wid = 3;
                            if (length == LineEndLength.Short) len = 3.5f;
                            else if (length == LineEndLength.Medium) len = 4.5f;
                            else len = 6;

                            var x = (wid - 0.5f) * offset;
                            var y = (len - 0.5f) * offset;
                            var angle = Math.Atan(x / y);
                            var arcLen = GeometryUtil.Length(y, x);
                            var r = width * 0.5f;
                            angle += Math.Asin(r / arcLen);
                            arcLen = (float)Math.Sqrt(arcLen * arcLen - r * r);
                            var cosAngle = (float)Math.Cos(angle);
                            var sinAngle = (float)Math.Sin(angle);
                            var x0 = cosAngle * arcLen;
                            var y0 = sinAngle * arcLen;
                            var cx = y * 2 - x0;
                            var cy = x * 2 - y0;
                            var ox = cx - cy * cosAngle / sinAngle;

                            // Outline: from the tip along the front edge to the tangent point,
                            // round the corner, along the rear edge to the notch at −ox, then the
                            // mirrored barb and back to the tip.
                            path.BeginFigure(new PointF(0, 0));
                            path.AddLine(new PointF(-x0, y0));
                            var arc = new ArcSegment
                            {
                                Size = new SizeF(r, r),
                                Point = new PointF(-cx, cy),
                                SweepDirection = SweepDirection.Clockwise
                            };
                            path.AddArc(arc);
                            path.AddLine(new PointF(-ox, 0));
                            path.AddLine(new PointF(-cx, -cy));
                            arc.Point = new PointF(-x0, -y0);
                            path.AddArc(arc);
                            path.EndFigure(FigureEnd.Closed);
                        }
                        break;
                    case LineEndType.Diamond:
                        {
                            float len, wid;
                            if (endWidth == LineEndWidth.Narrow) wid = 1;
                            else if (endWidth == LineEndWidth.Medium) wid = 1.5f;
                            else wid = 2.5f;
                            if (length == LineEndLength.Short) len = 1;
                            else if (length == LineEndLength.Medium) len = 1.5f;
                            else len = 2.5f;

                            len *= offset;
                            wid *= offset;
                            // Corners lie at ±len along the axis and ±wid across it.
                            path.BeginFigure(new PointF(0, -wid));
                            path.AddLine(new PointF(len, 0));
                            path.AddLine(new PointF(0, wid));
                            path.AddLine(new PointF(-len, 0));
                            path.EndFigure(FigureEnd.Closed);
                        }
                        break;
                    case LineEndType.Oval:
                        {
                            float len, wid;
                            if (endWidth == LineEndWidth.Narrow) wid = 1;
                            else if (endWidth == LineEndWidth.Medium) wid = 1.5f;
                            else wid = 2.5f;
                            if (length == LineEndLength.Short) len = 1;
                            else if (length == LineEndLength.Medium) len = 1.5f;
                            else len = 2.5f;

                            len *= offset;
                            wid *= offset;
                            // Ellipse with radii len along the line and wid across it, centered on
                            // the end point.
                            path.AddEllipse(new RectangleF(-len, -wid, len + len, wid + wid), FigureEnd.Closed);
                        }
                        break;
                    case LineEndType.Stealth:
                        {
                            float len, notch, wid;
                            if (endWidth == LineEndWidth.Narrow) wid = 1;
                            else if (endWidth == LineEndWidth.Medium) wid = 1.5f;
                            else wid = 2.5f;
                            if (length == LineEndLength.Short) len = -2;
                            else if (length == LineEndLength.Medium) len = -3;
                            else len = -5;

                            // The notch sits between the tip and the rear corners: for Short the
                            // corners are at −2 offsets and the notch at −1.
                            if (length == LineEndLength.Short) notch = -1;
                            else if (length == LineEndLength.Medium) notch = -2;
                            else notch = -3;

                            len *= offset;
                            notch *= offset;
                            wid *= offset;
                            path.BeginFigure(new PointF(len, -wid));
                            path.AddLine(new PointF(0, 0));
                            path.AddLine(new PointF(len, wid));
                            path.AddLine(new PointF(notch, 0));
                            path.EndFigure(FigureEnd.Closed);
                        }
                        break;
                    case LineEndType.Triangle:
                        {
                            float len, wid;
                            if (endWidth == LineEndWidth.Narrow) wid = 1;
                            else if (endWidth == LineEndWidth.Medium) wid = 1.5f;
                            else wid = 2.5f;
                            if (length == LineEndLength.Short) len = -2;
                            else if (length == LineEndLength.Medium) len = -3;
                            else len = -5;

                            len *= offset;
                            wid *= offset;
                            path.BeginFigure(new PointF(len, -wid));
                            path.AddLine(new PointF(0, 0));
                            path.AddLine(new PointF(len, wid));
                            path.EndFigure(FigureEnd.Closed);
                        }
                        break;
                }
                // For a None end no figure was added above.
                path.Close();

                // Matrix3x2 multiplies row vectors left to right, so the shape is rotated, then
                // moved to 'to', then passed through the existing transform. The previous
                // transform is restored after filling.
                var transform = g.Transform;
                float rotation = (float)Math.Atan2(to.Y - from.Y, to.X - from.X);
                var mat = Matrix3x2.CreateTranslation(to.X, to.Y) * transform;
                g.Transform = Matrix3x2.CreateRotation(rotation) * mat;
                g.FillPath(path, color);
                g.Transform = transform;
            }
        }

        /// <summary>
        /// Inputs for EllipseDistance: the ellipse's center and radii plus the origin that
        /// distances are measured from.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct EllipseParams
        {
            public float RadiusX, CenterX;
            public float RadiusY, CenterY;
            public float OriginX, OriginY;
        }

        /// <summary>
        /// Original control points, kept unchanged while p0 to p3 are rewritten, so every sample
        /// uses the full curve.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct BezierControls
        {
            public float Point0X, Point0Y;
            public float Point1X, Point1Y;
            public float Point2X, Point2Y;
            public float Point3X, Point3Y;
        }

        /// <summary>
        /// Chord distance from the origin to the point (cx + rx·cos a, cy + ry·sin a).
        /// </summary>
        private static float EllipseDistance(float angle, ref EllipseParams ellipse)
        {
            float x = ellipse.RadiusX * (float)Math.Cos(angle) + ellipse.CenterX;
            float y = ellipse.RadiusY * (float)Math.Sin(angle) + ellipse.CenterY;
            return GeometryUtil.Length(x - ellipse.OriginX, y - ellipse.OriginY);
        }

        /// <summary>
        /// Cubic Bézier in Bernstein form, (1−t)³P0 + 3(1−t)²tP1 + 3(1−t)t²P2 + t³P3; t = 0 gives
        /// P0 and t = 1 gives P3.
        /// </summary>
        private static PointF BezierPoint(float t, ref BezierControls bezier)
        {
            float c = 1 - t;
            float c2 = c * c;
            float t2 = t * t;
            float x = c2 * c * bezier.Point0X + c2 * t * bezier.Point1X * 3 + c * t2 * bezier.Point2X * 3 + t2 * t * bezier.Point3X;
            float y = c2 * c * bezier.Point0Y + c2 * t * bezier.Point1Y * 3 + c * t2 * bezier.Point2Y * 3 + t2 * t * bezier.Point3Y;
            return new PointF(x, y);
        }

        private readonly Color color;
        private readonly PenLineCap cap;
        private readonly DashStyle dashStyle;
        /// <summary>
        /// Null unless dashStyle is Custom.
        /// </summary>
        private readonly float[] dashPattern;
        private readonly PenLineJoin lineJoin;
        /// <summary>
        /// Already scaled by 0.01.
        /// </summary>
        private readonly float miterLimit;
        private readonly float width;
        /// <summary>
        /// End settings are kept unconverted and read by both GetEndInset and DrawEnd.
        /// </summary>
        private readonly LineEndType headType;
        private readonly LineEndLength headLength;
        private readonly LineEndWidth headWidth;
        private readonly LineEndType tailType;
        private readonly LineEndLength tailLength;
        private readonly LineEndWidth tailWidth;
    }
}
