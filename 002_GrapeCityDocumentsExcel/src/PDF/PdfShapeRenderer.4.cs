/*
 * Builds drawing brushes from spreadsheet fill formats and draws simple outlined and filled shapes
 * onto the renderer's graphics target. CreateBrush is the main entry point. It resolves group
 * fills to their parent's fill, optionally shifts lightness through AdjustBrightness, and then
 * returns one of four results: a solid, hatch, radial or linear gradient brush, or null. Hatch
 * patterns are translated by ToHatchStyle. The drawing methods share the graphics field and return
 * without drawing when it is null. ComputeRotationAngle stands alone and folds a geometry's flip
 * and rotation steps into one angle in the range 0 to 360.
 */
namespace GrapeCity.Documents.Excel.PDF
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    using ViewModel;

    using Documents.Drawing;
    using Documents.Excel.Drawing;
    using Documents.Excel.Drawing.OOModels;

    using Brush = Documents.Drawing.Brush;
    using GradientStop = Documents.Drawing.GradientStop;
    using Pen = Documents.Drawing.Pen;
    using SolidBrush = Documents.Drawing.SolidBrush;

    internal abstract partial class PdfShapeRenderer : IFormElement, ICellPainter
    {
        /// <summary>
        /// Returns null when no brush applies: an empty or zero-type solid colour, a pattern or
        /// gradient whose sc or sh is not positive, or a textured or picture fill. Callers must
        /// handle that null. The grayscale flag converts every colour that goes into the brush.
        /// </summary>
        protected Brush CreateBrush(IFillFormat fill, FillModes shade, double sc, double sh, bool grayscale = false)
        {
            // Group fills carry no colours of their own, so the loop climbs parent groups until it
            // finds a concrete fill. It casts to ExtendedFillFormat and assumes every group fill
            // is one, with a parent.
            while (fill.Type == FillType.Group)
                fill = ((ExtendedFillFormat)fill).ParentGroup.Fill;

            double baseShade = 0;
            // The shade fraction is passed to AdjustBrightness. A positive value moves luminance
            // toward the top of the scale by that share of the remaining headroom; a negative
            // value removes that share of the current luminance.
            switch (shade)
            {
                case FillModes.lighten: baseShade = 0.15; break;
                case FillModes.lightenLess: baseShade = 0.10; break;
                case FillModes.darken: baseShade = -0.40; break;
                case FillModes.darkenLess: baseShade = -0.20; break;
                case FillModes.none:
                case FillModes.norm:
                default: break;
            }

            // The pattern colour becomes the hatch foreground and the main colour becomes the
            // solid colour or hatch background. Only the solid and patterned branches read these
            // two shaded values; gradients take their colours from the stops instead.
            var dkColor = fill.PatternColor.RGB;
            var ltColor = fill.Color.RGB;

            if (baseShade != 0)
            {
                dkColor = (Color)AdjustBrightness((ColorValue)dkColor, baseShade);
                ltColor = (Color)AdjustBrightness((ColorValue)ltColor, baseShade);
            }

            Brush result = null;
            switch (fill.Type)
            {
                case FillType.Solid:
                    if (!ltColor.IsEmpty)
                    {
                        // Alpha is computed as 255 × (1 − Transparency) and truncated. For
                        // example, a Transparency of 0.25 gives 191.25, which becomes 191.
                        if (fill.Color.ColorType != 0)
                            result = new SolidBrush(Color.FromArgb((int)(255.0 * (1 - fill.Transparency)), grayscale ? AnchorHelper.ToGrayscale(ltColor) : ltColor));
                    }
                    break;

                case FillType.Patterned:
                    // A non-positive sc or sh leaves the result null, so nothing is painted for a
                    // degenerate area.
                    if (sc <= 0.0 || sh <= 0.0)
                        break;
                    // A hatch brush is built when at least one of the two colours is non-empty.
                    // The other colour is passed through as it is.
                    if (!ltColor.IsEmpty || !dkColor.IsEmpty)
                    {
                        result = new HatchBrush
                        {
                            ForeColor = grayscale ? AnchorHelper.ToGrayscale(dkColor) : dkColor,
                            BackColor = grayscale ? AnchorHelper.ToGrayscale(ltColor) : ltColor,
                            Style = ToHatchStyle(fill.Pattern),
                        };
                    }
                    break;

                case FillType.Gradient:
                    {
                        if (sc <= 0.0 || sh <= 0.0)
                            break;

                        // The first and last stops supply default end colours. This indexing needs
                        // at least one stop; with a single stop, both ends get the same colour.
                        var g0 = grayscale ? AnchorHelper.ToGrayscale(fill.GradientStops[0].Color.RGB) : fill.GradientStops[0].Color.RGB;
                        var g1 = grayscale ? AnchorHelper.ToGrayscale(fill.GradientStops[fill.GradientStops.Count - 1].Color.RGB) : fill.GradientStops[fill.GradientStops.Count - 1].Color.RGB;
                        Color gradientBegin = Color.FromArgb((int)(255.0 * (1.0 - fill.GradientStops[0].Transparency)),
                            (int)g0.R, (int)g0.G, (int)g0.B);
                        Color gradientEnd = Color.FromArgb((int)((1.0 - fill.GradientStops[fill.GradientStops.Count - 1].Transparency) * 255.0),
                            (int)g1.R, (int)g1.G, (int)g1.B);

                        var stops = new List<GradientStop>();

                        // A stop whose Position is exactly 0 or 1 replaces the matching end
                        // colour. These end colours use the raw RGB, while every stop added to the
                        // list goes through ApplyTintAndShade first.
                        foreach (var stop in fill.GradientStops)
                        {
                            if (stop.Position == 0)
                            {
                                g0 = grayscale ? AnchorHelper.ToGrayscale(stop.Color.RGB) : stop.Color.RGB;
                                gradientBegin = Color.FromArgb((int)(255.0 * (1.0 - stop.Transparency)),
                                    (int)g0.R, (int)g0.G, (int)g0.B);
                            }

                            if (stop.Position == 1)
                            {
                                g1 = grayscale ? AnchorHelper.ToGrayscale(stop.Color.RGB) : stop.Color.RGB;
                                gradientEnd = Color.FromArgb((int)((1.0 - stop.Transparency) * 255.0),
                                    (int)g1.R, (int)g1.G, (int)g1.B);
                            }

                            var c = (Color)AnchorHelper.ApplyTintAndShade(stop.Color.TintAndShade, stop.Color.Brightness, stop.Color, grayscale);

                            var stopColor = Color.FromArgb((int)((1.0 - stop.Transparency) * 255.0),
                                (int)c.R, (int)c.G, (int)c.B);
                            var newStop = new GradientStop(stopColor, (float)stop.Position);
                            stops.Add(newStop);
                        }

                        // A circle path type gives a radial brush. Every other path type falls
                        // through to the linear brush below.
                        if (((ExtendedFillFormat)fill).PathType == GradientPathType.circle)
                        {
                            var rgb = new RadialGradientBrush(gradientBegin, gradientEnd);
                            rgb.CoverRectangle = true;
                            rgb.GradientStops = stops;

                            // Variants 1 to 4 put the origin at the four corners of the unit box,
                            // in order (0,0), (1,0), (0,1), (1,1). Any other variant puts it at
                            // the centre.
                            switch (fill.GradientVariant)
                            {
                                case 1: rgb.GradientOrigin = new PointF(0, 0); break;
                                case 2: rgb.GradientOrigin = new PointF(1, 0); break;
                                case 3: rgb.GradientOrigin = new PointF(0, 1); break;
                                case 4: rgb.GradientOrigin = new PointF(1, 1); break;
                                default: rgb.GradientOrigin = new PointF(0.5f, 0.5f); break;
                            }

                            // The FromCenter style overrides whatever origin the variant chose.
                            if (fill.GradientStyle == GradientStyle.FromCenter)
                            {
                                rgb.GradientOrigin = new PointF(0.5f, 0.5f);
                            }

                            result = rgb;
                        }
                        else
                        {
                            // The linear branch rebuilds its own stop list using the same tint,
                            // shade and alpha formula as the list above.
                            var brush = new LinearGradientBrush(gradientBegin, gradientEnd);
                            var newStops = new List<GradientStop>();
                            foreach (var stop in fill.GradientStops)
                            {
                                var c = (Color)AnchorHelper.ApplyTintAndShade(stop.Color.TintAndShade, stop.Color.Brightness, stop.Color, grayscale);

                                var stopColor = Color.FromArgb((int)((1.0 - stop.Transparency) * 255.0),
                                    (int)c.R, (int)c.G, (int)c.B);
                                var newStop = new GradientStop(stopColor, (float)stop.Position);
                                newStops.Add(newStop);
                            }

                            brush.GradientStops = newStops;

                            // angle of the gradient line
                            var gradAngle = 0.0;
                            // The FromCenter and FromCorner styles ignore GradientAngle and use 0.
                            if (fill.GradientStyle != GradientStyle.FromCenter && fill.GradientStyle != GradientStyle.FromCorner)
                            {
                                gradAngle = fill.GradientAngle;
                            }

                            // ny is the sh/sc ratio and rescales the angle so it is measured
                            // against the real proportions. For example, with sc = 2 and sh = 1,
                            // ny is 0.5 and tangent is about 26.57 degrees.
                            var ny = sh / sc;
                            // control is the angle inside its own 90-degree quadrant. For example,
                            // 120 degrees gives 30 degrees, expressed in radians.
                            var control = UnitConverter.ToRadians(gradAngle % 90);
                            // tangent is the diagonal's angle in degrees. It and its reflections
                            // 180 − tangent, 180 + tangent and 360 − tangent, plus the multiples
                            // of 90, split the circle into the eight sectors tested below. The
                            // sector picks which edge of the unit box dotdata lies on.
                            var tangent = UnitConverter.ToDegrees(Math.Atan2(sh, sc));

                            // dotdata is a point on an edge of the unit box. The angleSquareHit
                            // pair, worked out from dotdata, control and ny, becomes the start
                            // point, and the end point mirrors it through the centre.
                            var dotdata = new PointF();
                            float angleSquareHit_x = 0, angleSquareHit_y = 0;
                            // Worked case with sc = sh and angle 0: tangent is 45 and control is
                            // 0, so dotdata is (0, 0.5). The hit point stays (0, 0.5), and the
                            // gradient runs from (0, 0.5) to (1, 0.5), left to right.
                            if (gradAngle >= 0 && gradAngle < tangent)
                            {
                                dotdata.X = 0;
                                dotdata.Y = (float)(0.5 - 0.5 * Math.Tan(control) / ny);
                                angleSquareHit_x = dotdata.X - (float)(dotdata.Y * Math.Cos(control) * Math.Sin(control) * ny);
                                angleSquareHit_y = (float)(dotdata.Y * Math.Cos(control) * Math.Cos(control));
                            }
                            else if (gradAngle >= tangent && gradAngle < 90)
                            {
                                // Worked case with sc = sh and angle 45: control is π/4, so
                                // dotdata.X = 0.5 − 0.5 × 1 = 0. Both hit coordinates become 0,
                                // and the gradient runs from corner (0, 0) to corner (1, 1).
                                dotdata.X = (float)(.5 - 0.5 * Math.Tan(Math.PI / 2 - control) * ny);
                                dotdata.Y = 0;
                                angleSquareHit_x = (float)(dotdata.X * Math.Sin(control) * Math.Sin(control));
                                angleSquareHit_y = (float)(dotdata.Y - dotdata.X * Math.Sin(control) * Math.Cos(control) / ny);
                            }
                            else if (gradAngle >= 90 && gradAngle < 180 - tangent)
                            {
                                // Worked case with sc = sh and angle 90: control is 0, so dotdata
                                // is (0.5, 0) and the hit point stays (0.5, 0). The gradient runs
                                // from top centre (0.5, 0) to bottom centre (0.5, 1).
                                dotdata.X = (float)(.5 + 0.5 * Math.Tan(control) * ny);
                                dotdata.Y = 0;
                                angleSquareHit_x = dotdata.X + (float)((1 - dotdata.X) * Math.Sin(control) * Math.Sin(control));
                                angleSquareHit_y = (float)(dotdata.Y - (1 - dotdata.X) * Math.Sin(control) * Math.Cos(control) / ny);
                            }
                            else if (gradAngle >= 180 - tangent && gradAngle < 180)
                            {
                                dotdata.X = 1;
                                dotdata.Y = (float)(.5 - 0.5 * Math.Tan(Math.PI / 2 - control) / ny);
                                angleSquareHit_x = dotdata.X + (float)(dotdata.Y * Math.Sin(control) * Math.Cos(control) * ny);
                                angleSquareHit_y = (float)(dotdata.Y * Math.Sin(control) * Math.Sin(control));
                            }
                            else if (gradAngle >= 180 && gradAngle < 180 + tangent)
                            {
                                dotdata.X = 1;
                                dotdata.Y = (float)(.5 + 0.5 * Math.Tan(control) / ny);
                                angleSquareHit_x = dotdata.X + (float)((1 - dotdata.Y) * Math.Sin(control) * Math.Cos(control) * ny);
                                angleSquareHit_y = dotdata.Y + (float)((1 - dotdata.Y) * Math.Sin(control) * Math.Sin(control));
                            }
                            else if (gradAngle >= 180 + tangent && gradAngle < 270)
                            {
                                dotdata.X = (float)(.5 + 0.5 * Math.Tan(Math.PI / 2 - control) * ny);
                                dotdata.Y = 1;
                                angleSquareHit_x = dotdata.X + (float)((1 - dotdata.X) * Math.Cos(control) * Math.Cos(control));
                                angleSquareHit_y = dotdata.Y + (float)((1 - dotdata.X) * Math.Cos(control) * Math.Sin(control) / ny);
                            }
                            else if (gradAngle >= 270 && gradAngle < 360 - tangent)
                            {
                                dotdata.X = (float)(.5 - 0.5 * Math.Tan(control) * ny);
                                dotdata.Y = 1;
                                angleSquareHit_x = dotdata.X * (float)(Math.Cos(control) * Math.Cos(control));
                                angleSquareHit_y = dotdata.Y + dotdata.X * (float)(Math.Cos(control) * Math.Sin(control) / ny);
                            }
                            else
                            {
                                dotdata.X = 0;
                                dotdata.Y = (float)(.5 + 0.5 * Math.Tan(Math.PI / 2 - control) / ny);
                                angleSquareHit_x = dotdata.X - (float)((1 - dotdata.Y) * Math.Cos(control) * Math.Sin(control) * ny);
                                angleSquareHit_y = dotdata.Y + (float)((1 - dotdata.Y) * Math.Cos(control) * Math.Cos(control));
                            }

                            // Start and end are in unit coordinates of the filled area. End = 1 −
                            // start keeps the gradient line centred on (0.5, 0.5).
                            brush.StartPoint = new PointF(angleSquareHit_x, angleSquareHit_y);
                            brush.EndPoint = new PointF(1 - angleSquareHit_x, 1 - angleSquareHit_y);

                            result = brush;
                        }
                    }
                    break;

                // Textured and picture fills produce no brush here, so the method returns null for
                // them.
                case FillType.Textured:
                    break;
                case FillType.Picture:
                    break;

                case FillType.Group:
                    break;

            }
            return result;
        }

        /// <summary>
        /// Maps a spreadsheet pattern to a drawing hatch style, mostly by matching names.
        /// </summary>
        internal static HatchStyle ToHatchStyle(PatternType pt)
        {

            switch (pt)
            {
                case PatternType.Percent5:
                    return HatchStyle.Percent05;
                case PatternType.Percent10:
                    return HatchStyle.Percent10;
                case PatternType.Percent20:
                    return HatchStyle.Percent20;
                case PatternType.Percent25:
                    return HatchStyle.Percent25;
                case PatternType.Percent30:
                    return HatchStyle.Percent30;
                case PatternType.Percent40:
                    return HatchStyle.Percent40;
                case PatternType.Percent50:
                    return HatchStyle.Percent50;
                case PatternType.Percent60:
                    return HatchStyle.Percent60;
                case PatternType.Percent70:
                    return HatchStyle.Percent70;
                case PatternType.Percent75:
                    return HatchStyle.Percent75;
                case PatternType.Percent80:
                    return HatchStyle.Percent80;
                case PatternType.Percent90:
                    return HatchStyle.Percent90;
                case PatternType.DarkHorizontal:
                    return HatchStyle.DarkHorizontal;
                case PatternType.DarkVertical:
                    return HatchStyle.DarkVertical;
                case PatternType.DarkDownwardDiagonal:
                    return HatchStyle.DarkDownwardDiagonal;
                case PatternType.DarkUpwardDiagonal:
                    return HatchStyle.DarkUpwardDiagonal;
                case PatternType.SmallCheckerBoard:
                    return HatchStyle.SmallCheckerBoard;
                case PatternType.Trellis:
                    return HatchStyle.Trellis;
                case PatternType.LightHorizontal:
                    return HatchStyle.LightHorizontal;
                case PatternType.LightVertical:
                    return HatchStyle.LightVertical;
                case PatternType.LightDownwardDiagonal:
                    return HatchStyle.LightDownwardDiagonal;
                case PatternType.LightUpwardDiagonal:
                    return HatchStyle.LightUpwardDiagonal;
                case PatternType.SmallGrid:
                    return HatchStyle.SmallGrid;
                case PatternType.DottedDiamond:
                    return HatchStyle.DottedDiamond;
                case PatternType.WideDownwardDiagonal:
                    return HatchStyle.WideDownwardDiagonal;
                case PatternType.WideUpwardDiagonal:
                    return HatchStyle.WideUpwardDiagonal;
                case PatternType.DashedUpwardDiagonal:
                    return HatchStyle.DashedUpwardDiagonal;
                case PatternType.DashedDownwardDiagonal:
                    return HatchStyle.DashedDownwardDiagonal;
                case PatternType.NarrowVertical:
                    return HatchStyle.NarrowVertical;
                case PatternType.NarrowHorizontal:
                    return HatchStyle.NarrowHorizontal;
                case PatternType.DashedVertical:
                    return HatchStyle.DashedVertical;
                case PatternType.DashedHorizontal:
                    return HatchStyle.DashedHorizontal;
                case PatternType.LargeConfetti:
                    return HatchStyle.LargeConfetti;
                case PatternType.LargeGrid:
                    return HatchStyle.LargeGrid;
                case PatternType.HorizontalBrick:
                    return HatchStyle.HorizontalBrick;
                case PatternType.LargeCheckerBoard:
                    return HatchStyle.LargeCheckerBoard;
                case PatternType.SmallConfetti:
                    return HatchStyle.SmallConfetti;
                case PatternType.ZigZag:
                    return HatchStyle.ZigZag;
                case PatternType.SolidDiamond:
                    return HatchStyle.SolidDiamond;
                case PatternType.DiagonalBrick:
                    return HatchStyle.DiagonalBrick;
                case PatternType.OutlinedDiamond:
                    return HatchStyle.OutlinedDiamond;
                case PatternType.Plaid:
                    return HatchStyle.Plaid;
                case PatternType.Sphere:
                    return HatchStyle.Sphere;
                case PatternType.Weave:
                    return HatchStyle.Weave;
                case PatternType.DottedGrid:
                    return HatchStyle.DottedGrid;
                case PatternType.Divot:
                    return HatchStyle.Divot;
                case PatternType.Shingle:
                    return HatchStyle.Shingle;
                case PatternType.Wave:
                    return HatchStyle.Wave;
                case PatternType.Horizontal:
                    return HatchStyle.Horizontal;
                case PatternType.Vertical:
                    return HatchStyle.Vertical;
                case PatternType.Cross:
                    return HatchStyle.Cross;
                // The plain diagonal patterns borrow the light diagonal styles, and DiagonalCross
                // borrows Cross, so each of these pairs draws identically.
                case PatternType.DownwardDiagonal:
                    return HatchStyle.LightDownwardDiagonal;
                case PatternType.UpwardDiagonal:
                    return HatchStyle.LightUpwardDiagonal;
                case PatternType.DiagonalCross:
                    return HatchStyle.Cross;

                // None, Mixed and any unlisted pattern all fall back to one fixed numeric hatch
                // style, so none of them ever leaves the brush without a style.
                case PatternType.None:
                case PatternType.Mixed:
                default: return (HatchStyle)36;
            }
        }

        /// <summary>
        /// Replays the geometry's transforms in order. Each step may flip the running angle and
        /// then adds its own rotation; the final angle is reduced into the range 0 up to, but not
        /// including, 360.
        /// </summary>
        private double ComputeRotationAngle(CustomGeometryModel lib, double rotation)
        {

            var deg = 0.0;

            foreach (var f in lib.Transforms)
            {
                var flip = f.Item2;
                var angle = f.Item1;

                // Flip code 1 negates the running angle, 2 reflects it as 180 − deg, and 3 turns
                // it as 180 + deg. Any other code leaves it unchanged before the step's angle is
                // added.
                if (flip == 1) deg = -deg;
                else if (flip == 2) deg = 180 - deg;
                else if (flip == 3) deg = 180 + deg;
                deg += angle;
            }

            // In C#, % keeps the sign of the dividend, so a negative remainder needs 360 added.
            // For example, −30 stays −30 after % 360 and then becomes 330.
            deg = deg % 360;
            if (deg < 0) deg += 360;
            return deg;
        }

        /// <summary>
        /// Shifts luminance in HSL space while keeping hue and saturation, and always returns alpha
        /// 255. A zero shade or an empty colour comes back unchanged, so empty colours stay empty
        /// for the IsEmpty checks in CreateBrush.
        /// </summary>
        private ColorValue AdjustBrightness(ColorValue col, double shade)
        {

            if (shade == 0 || col.IsEmpty)
                return col;

            var hsl = new HslColor(col);

            if (shade > 0)
            {
                // Lightening closes a fraction of the gap to 240, rounded up. For example,
                // luminance 120 with shade 0.15 gives (240 − 120) × 0.15 = 18, so the new
                // luminance is 138.
                double increase = (240 - hsl.Luminance) * shade;
                return HslColor.ToColor(hsl.Hue,
                    hsl.Luminance + (int)Math.Ceiling(increase),
                    hsl.Saturation, 255);

            }
            else
            {
                // Darkening removes a fraction of the current luminance, truncated. For example,
                // luminance 120 with shade −0.40 gives 48, so the new luminance is 72.
                var decrease = hsl.Luminance * -shade;
                return HslColor.ToColor(hsl.Hue, hsl.Luminance - (int)decrease, hsl.Saturation, 255);
            }
        }

        /// <summary>
        /// Strokes a rectangle outline with the command's colour, width, dash, join and cap
        /// settings, under mirror transforms that apply only for this one call.
        /// </summary>
        protected virtual void DrawRectangleOutline(BorderCommand an)
        {
            if (graphics == null) return;

            var rect = new RectangleF((float)an.Bounds.X, (float)an.Bounds.Y, (float)an.Bounds.Width, (float)an.Bounds.Height);

            // Alpha comes from the command's transparency, as 255 × (1 − Transparency), truncated.
            var pen = new Pen(Color.FromArgb((int)((1 - an.Transparency) * 255), (int)an.LineColor.R, (int)an.LineColor.G, (int)an.LineColor.B), (float)an.LineWidth);

            // Several line styles collapse onto the same pen dash, such as the Long and Sys
            // variants. A dash style not listed keeps the pen's default.
            switch (an.DashStyle)
            {
                case LineDashStyle.Solid: pen.DashStyle = DashStyle.Solid; break;
                case LineDashStyle.SquareDot: pen.DashStyle = DashStyle.Dot; break;
                case LineDashStyle.RoundDot: pen.DashStyle = DashStyle.Dot; break;
                case LineDashStyle.Dash: pen.DashStyle = DashStyle.Dash; break;
                case LineDashStyle.DashDot: pen.DashStyle = DashStyle.DashDot; break;
                case LineDashStyle.DashDotDot: pen.DashStyle = DashStyle.DashDotDot; break;
                case LineDashStyle.LongDash: pen.DashStyle = DashStyle.Dash; break;
                case LineDashStyle.LongDashDot: pen.DashStyle = DashStyle.DashDot; break;
                case LineDashStyle.LongDashDotDot: pen.DashStyle = DashStyle.DashDotDot; break;
                case LineDashStyle.SysDash: pen.DashStyle = DashStyle.Dash; break;
                case LineDashStyle.SysDot: pen.DashStyle = DashStyle.Dot; break;
                case LineDashStyle.SysDashDot: pen.DashStyle = DashStyle.DashDot; break;
            }

            switch (an.JoinStyle)
            {
                case LineJoinStyle.Miter: pen.LineJoin = PenLineJoin.Miter; break;
                case LineJoinStyle.Round: pen.LineJoin = PenLineJoin.Round; break;
                case LineJoinStyle.Bevel: pen.LineJoin = PenLineJoin.Bevel; break;
            }

            switch (an.CapStyle)
            {
                case LineCapStyle.Flat: pen.LineCap = PenLineCap.Square; break;
                case LineCapStyle.Square: pen.LineCap = PenLineCap.Square; break;
                case LineCapStyle.Round: pen.LineCap = PenLineCap.Round; break;
            }

            // The transform read here is assigned back after drawing, so any change
            // ApplyMirrorTransforms makes to graphics does not carry over into later drawing.
            var rot = graphics.Transform;
            ApplyMirrorTransforms(an.Transforms, rot);
            graphics.DrawRectangle(rect, pen);
            graphics.Transform = rot;
        }

        /// <summary>
        /// Draws the element's bounds rectangle, then the outline of a triangle through its first
        /// three points, then fills that triangle in the same fully opaque colour.
        /// </summary>
        protected virtual void DrawTriangle(RotatedTextElement zy)
        {

            if (graphics == null) return;
            
            var rect = new RectangleF((float)zy.Bounds.X, (float)zy.Bounds.Y, (float)zy.Bounds.Width, (float)zy.Bounds.Height);
            
            var pen = new Pen(Color.FromArgb(255, (int)zy.Color.R, (int)zy.Color.G, (int)zy.Color.B), (float)zy.LineWidth);
            
            // The bounds rectangle is stroked before the triangle, with the same pen, so it always
            // appears around the shape.
            graphics.DrawRectangle(rect, pen);
            
            PointF[] pt = new PointF[3];

            // Only the first three points are read, so Points must hold at least three entries;
            // any extra points are ignored.
            for (int k = 0; k < 3; k++)
            {
                pt[k] = new PointF((float)zy.Points[k].X, (float)zy.Points[k].Y);
            }
            
            graphics.DrawPolygon(pt, pen);

            // The fill is drawn after the outline, in the same colour, using the alternate fill
            // rule.
            graphics.FillPolygon(pt, (Color)zy.Color, FillMode.Alternate);
        }

        /// <summary>
        /// Chooses between a filled and a stroked ellipse. The null check here is the only one; the
        /// two helpers below do not repeat it.
        /// </summary>
        protected virtual void DrawEllipseShape(ShadowElement gp)
        {
            if (graphics == null) return;

            if (gp.IsFilled)
            {
                FillEllipse(gp);
            }
            else
            {
                StrokeEllipse(gp);
            }
        }

        /// <summary>
        /// Strokes the ellipse inscribed in the bounds with a fully opaque pen. It relies on the
        /// caller having checked that graphics is not null.
        /// </summary>
        private void StrokeEllipse(ShadowElement gp)
        {
            var rect = new RectangleF((float)gp.Bounds.X, (float)gp.Bounds.Y, (float)gp.Bounds.Width, (float)gp.Bounds.Height);
            var pen = new Pen(Color.FromArgb(255, (int)gp.Color.R, (int)gp.Color.G, (int)gp.Color.B), (float)gp.LineWidth);
            graphics.DrawEllipse(rect, pen);
        }

        /// <summary>
        /// Fills the ellipse inscribed in the bounds with a fully opaque colour, relying on the
        /// caller's null check of graphics.
        /// </summary>
        private void FillEllipse(ShadowElement gp)
        {
            var rect = new RectangleF((float)gp.Bounds.X, (float)gp.Bounds.Y, (float)gp.Bounds.Width, (float)gp.Bounds.Height);
            graphics.FillEllipse(rect, Color.FromArgb(255, (int)gp.Color.R, (int)gp.Color.G, (int)gp.Color.B));
        }
    }
}
