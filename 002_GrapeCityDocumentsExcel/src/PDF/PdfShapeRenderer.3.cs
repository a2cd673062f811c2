/*
 * Paints image fills inside a shape's outline and turns shape geometry and line formats into the
 * path and pen objects used to draw it. PaintImageFill clips the renderer's graphics to the shape
 * path and captures the transform before applying mirroring. It then draws one of three things: a
 * single raster image, an SVG document (optionally cropped through an injected clip path and
 * recolored by the recursive grayscale helpers), or a grid of raster tiles laid out by
 * GetTileRectangles. Afterwards it restores the transform and pops the clip. BuildPath carries the
 * current point from command to command so ComputeArcPoint and GetArcCenter can derive each arc's
 * end point, and CreatePen maps dash, cap and join settings onto a Pen.
 */
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.ViewModel;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Svg;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Numerics;
using Pen = GrapeCity.Documents.Drawing.Pen;

namespace GrapeCity.Documents.Excel.PDF
{
    internal abstract partial class PdfShapeRenderer : IFormElement, ICellPainter
    {
        /// <summary>
        /// The fill's image data and layout come from a.gn, and b is the outline the image is
        /// clipped to. The clip push and the transform capture near the top are paired with the
        /// restore and pop at the bottom, so their order must stay mirrored.
        /// </summary>
        protected void PaintImageFill(CustomGeometryModel a, IPath b)
        {
            var gn = a.gn;

            // The four values of gn.h become X, Y, width and height; this rectangle is the
            // destination for single raster draws and for the SVG.
            RectangleF bound = new RectangleF((float)gn.h.jbd, (float)gn.h.jbe,
                (float)gn.h.jbf, (float)gn.h.jbg);

            // The image stays null when gn.fb is null and the type is SVG, because the SVG branch
            // parses gn.fa itself.
            IImage image = null;

            if (gn.fb != null)
            {
                // A stream in gn.fb takes precedence over the bytes in gn.fa.
                image = GrapeCity.Documents.Drawing.Image.FromStream(gn.fb, false, 0);
            }
            else if (gn.fl != ImageType.SVG)
            {
                image = GrapeCity.Documents.Drawing.Image.FromBytes(gn.fa, 0);
            }

            // Only the raster image is converted here, using BT.709 weights; SVG content is
            // recolored later by ConvertChildrenToGrayscale, which uses the weights 0.299, 0.587
            // and 0.114 instead.
            if (gn.ez && image != null)
            {
                GcBitmap bitmap = image.ToGcBitmap(out _);
                bitmap.ApplyEffect(GrayscaleEffect.Get(GrayscaleStandard.BT709));
                image = bitmap;
            }

            // Every raster draw below, whether single or tiled, uses this same alignment.
            ImageAlign imageAlign = new ImageAlign(ImageAlignHorz.Left, ImageAlignVert.Top, true, true, false, false, false);

            RectangleF? srcRect = null;
            // When gn.ex is present, raster draws receive it as the source rectangle, while the
            // SVG branch turns it into a clip path instead.
            if (gn.ex != null)
            {
                RectangleF crop = new RectangleF((float)gn.ex.Value.jbd, (float)gn.ex.Value.jbe,
                    (float)gn.ex.Value.jbf, (float)gn.ex.Value.jbg);
                srcRect = crop;
            }

            // Clipping to the shape path hides any part of the image, or of overhanging tiles,
            // that falls outside the outline; the same region object is passed to PopClip at the
            // end.
            var cr = graphics.CreateClipRegion(b);
            graphics.PushClip(cr);

            // The transform is captured before ApplyMirrorTransforms and reassigned after drawing,
            // so changes made for this fill do not carry over into later drawing.
            var t = graphics.Transform;
            ApplyMirrorTransforms(gn.m, t);

            // When gn.fd is false, the image is drawn once into bound; otherwise the tiling branch
            // is used.
            if (!gn.fd)
            {
                if (gn.fl == ImageType.SVG)
                {
                    // The SVG is always parsed from gn.fa, even if gn.fb held a stream.
                    var doc = GcSvgDocument.FromStream(new MemoryStream(gn.fa));

                    var svg = doc.RootSvg;
                    // With no aspect-ratio preservation, the SVG stretches to fill bound exactly.
                    svg.PreserveAspectRatio = SvgPreserveAspectRatio.None;
                    // Without an intrinsic size, a 500 by 500 view box is set so the size read on
                    // the next line is non-empty and can scale the crop.
                    if (doc.GetIntrinsicSize(SvgLengthUnits.Pixels).IsEmpty)
                        svg.ViewBox = new SvgViewBox(0, 0, 500, 500);

                    SizeF originalSize = doc.GetIntrinsicSize(SvgLengthUnits.Pixels);

                    if (srcRect != null)
                    {
                        var clipPath = new SvgClipPathElement();
                        // A fresh GUID gives the clip path an ID that the SvgReference set on the
                        // root can resolve to.
                        clipPath.ID = Guid.NewGuid().ToString();
                        var rect = new SvgRectElement();
                        rect.X = new SvgLength(srcRect.Value.X - bound.X != 0 ? srcRect.Value.X - bound.X : 0, SvgLengthUnits.Number);
                        rect.Y = new SvgLength(srcRect.Value.Y - bound.Y != 0 ? srcRect.Value.Y - bound.Y : 0, SvgLengthUnits.Number);
                        // Example: with a bound width of 200, a crop width of 250 and an SVG width
                        // of 500, the clip width is (50 / 200) * 500 = 125; when the two widths
                        // are equal, the full SVG width is used.
                        rect.Width = new SvgLength(srcRect.Value.Width - bound.Width != 0 ?
                            ((srcRect.Value.Width - bound.Width) / bound.Width) * originalSize.Width : originalSize.Width, SvgLengthUnits.Number);
                        rect.Height = new SvgLength(srcRect.Value.Height - bound.Height != 0 ?
                            ((srcRect.Value.Height - bound.Height) / bound.Height) * originalSize.Height : originalSize.Height, SvgLengthUnits.Number);
                        clipPath.Children.Add(rect);
                        svg.Children.Add(clipPath);
                        // The clip is placed on the root svg element, so it applies to the whole
                        // drawing.
                        svg.ClipPath = new SvgReference(clipPath.ID);
                    }

                    if (gn.ez)
                    {
                        // Recoloring changes the parsed element tree in place before it is drawn.
                        ConvertChildrenToGrayscale(svg.Children);
                    }

                    graphics.DrawSvg(doc, bound);
                }
                else
                {
                    // The opacity passed is 1 minus gn.fc; for example, gn.fc = 0.25 draws at
                    // 0.75.
                    graphics.DrawImage(image, bound, srcRect, imageAlign, (float)(1 - gn.fc));
                }
            }
            else
            {
                // gn.fa is decoded again here only to read its pixel size; this bitmap is disposed
                // right away, and the tiles are drawn from image.
                var bitmap = new GcBitmap(gn.fa, 0, null, false);
                var totalWidth = UnitConverter.h(bitmap.PixelWidth, -1);
                var totalHeight = UnitConverter.h(bitmap.PixelHeight, -1);
                bitmap.Dispose();

                // Each tile uses the same source rectangle and opacity as a single draw, and the
                // clip trims tiles that extend past the outline.
                var rects = GetTileRectangles(gn, totalWidth, totalHeight);
                foreach (var rect in rects)
                {
                    graphics.DrawImage(image, rect, srcRect, imageAlign, (float)(1 - gn.fc));
                }
            }

            graphics.Transform = t;
            graphics.PopClip(cr);
        }

        /// <summary>
        /// Walks the tree depth-first, recursing into every element's children, so shapes and
        /// gradient stops nested inside groups or definitions are reached.
        /// </summary>
        void ConvertChildrenToGrayscale(SvgElementCollection c)
        {
            foreach (var element in c)
            {
                if (element is SvgGraphicsElement grahicsElement)
                {
                    if (element is SvgImageElement imgElement)
                    {
                        // Image elements get ResolveSvgImageHref called on them before their
                        // paints are converted.
                        ResolveSvgImageHref(imgElement);
                    }

                    // Paints with an Href, which refer to other elements, are left as they are;
                    // their colors change only if the referenced stops are found in this tree.
                    if (grahicsElement.Stroke != null && grahicsElement.Stroke.Href == null)
                        grahicsElement.Stroke = ToGrayscalePaint(grahicsElement.Stroke);
                    if (grahicsElement.Fill != null && grahicsElement.Fill.Href == null)
                        grahicsElement.Fill = ToGrayscalePaint(grahicsElement.Fill);
                }
                else if (element is SvgStopElement stop)
                {
                    if (stop.StopColor != null)
                    {
                        stop.StopColor = ToGrayscaleColor(stop.StopColor.Value);
                    }
                }
                ConvertChildrenToGrayscale(element.Children);
            }
        }

        /// <summary>
        /// Example: pure red (255, 0, 0) gives round(76.245) = 76, so (76, 76, 76). The
        /// three-argument FromArgb makes the result fully opaque.
        /// </summary>
        SvgColor ToGrayscaleColor(SvgColor color)
        {
            var c = color.Rgb;
            int gray = (int)Math.Round(0.299 * c.R + 0.587 * c.G + 0.114 * c.B);
            return new SvgColor(Color.FromArgb(gray, gray, gray));
        }

        SvgPaint ToGrayscalePaint(SvgPaint paint)
        {
            if (paint == null) return null;
            // Only solid color paints keep their brightness; every other paint type is replaced
            // with solid Color.Gray.
            if (paint.PaintType == SvgPaintType.Color)
            {
                var c = paint.Color.Rgb;
                int gray = (int)Math.Round(0.299 * c.R + 0.587 * c.G + 0.114 * c.B);
                return new SvgPaint(Color.FromArgb(gray, gray, gray));
            }

            return new SvgPaint(Color.Gray);
        }
        /// <summary>
        /// The tile size is the given width times image.fh and the given height times image.fi.
        /// Columns and rows are the area's jbf and jbg divided by the tile size, rounded up, plus
        /// one more wherever image.ff or image.fg is nonzero, so the shifted grid still covers the
        /// area.
        /// </summary>
        RectangleF[] GetTileRectangles(ImageShape image, double width, double height)
        {
            var totalWidth = image.fh * width;
            var totalHeight = image.fi * height;

            int cols = (int)Math.Ceiling(image.ey.jbf / totalWidth);
            int rows = (int)Math.Ceiling(image.ey.jbg / totalHeight);

            double x = image.ey.e;
            double y = image.ey.g;

            // diffX is image.ff reduced modulo the tile width by truncating division, so its sign
            // follows image.ff; for example, ff = 70 with tile width 30 gives 10.
            double diffX = image.ff - (int)(image.ff / totalWidth) * totalWidth;
            double diffY = image.fg - (int)(image.fg / totalHeight) * totalHeight;

            if (image.ff != 0)
                cols++;
            if (image.fg != 0)
                rows++;

            switch (image.fe)
            {
                // Example: with area width 100 and tile width 30, cols is 4, and ff = 10 makes it
                // 5. A positive diffX moves x left by 20, so the tiles span from e - 20 to e +
                // 130.
                case TextureAlignment.TopLeft:
                case TextureAlignment.Left:
                case TextureAlignment.BottomLeft:
                    {
                        if (diffX > 0)
                            x -= (totalWidth - diffX);
                        else
                            x += diffX;
                    }
                    break;
                case TextureAlignment.Top:
                case TextureAlignment.Center:
                case TextureAlignment.Bottom:
                    {
                        // cols / 2 is integer division. With 5 columns, tile width 30, area width
                        // 100 and diffX 10, w = 60 - 35 - 10 = 15.
                        var w = (cols / 2) * totalWidth - ((image.ey.jbf - totalWidth) / 2) - diffX;
                        x -= w;
                    }
                    break;
                case TextureAlignment.TopRight:
                case TextureAlignment.Right:
                case TextureAlignment.BottomRight:
                    {
                        // With the same numbers, w = 150 - 100 - 10 = 40, which aligns the grid's
                        // right edge with the area's right edge plus the offset.
                        var w = cols * totalWidth - image.ey.jbf - diffX;
                        x -= w;
                    }
                    break;
            }

            // The vertical placement mirrors the horizontal one, using rows, diffY and jbg.
            switch (image.fe)
            {
                case TextureAlignment.TopLeft:
                case TextureAlignment.Top:
                case TextureAlignment.TopRight:
                    {
                        if (diffY > 0)
                            y -= (totalHeight - diffY);
                        else
                            y += diffY;
                    }
                    break;
                case TextureAlignment.Left:
                case TextureAlignment.Center:
                case TextureAlignment.Right:
                    {
                        var h = (rows / 2) * totalHeight - ((image.ey.jbg - totalHeight) / 2) - diffY;
                        y -= h;
                    }
                    break;
                case TextureAlignment.BottomLeft:
                case TextureAlignment.Bottom:
                case TextureAlignment.BottomRight:
                    {
                        var h = rows * totalHeight - image.ey.jbg - diffY;
                        y -= h;
                    }
                    break;
            }

            // Tiles are stored row by row, so tile (i, j) sits at index j * cols + i.
            var rects = new RectangleF[cols * rows];
            for (int j = 0; j < rows; j++)
            {
                for (int i = 0; i < cols; i++)
                {
                    var rect = new RectangleF((float)(x + i * totalWidth), (float)(y + j * totalHeight), (float)totalWidth, (float)totalHeight);
                    rects[j * cols + i] = rect;
                }
            }

            return rects;
        }

        /// <summary>
        /// Builds a path from the model's command list. cp holds the current point because an arc's
        /// end point is computed from where the previous command ended. Command types not listed in
        /// the switch are skipped.
        /// </summary>
        public IPath BuildPath(GeometryPathModel a)
        {
            var path = Graphics.CreatePath();

            var cp = PointF.Empty;
            bool closePath = false;
            foreach (var command in a.e)
            {
                switch (command.a)
                {
                    case PathCommand.MoveTo:
                        {
                            var move = (PointCommandModel)command;
                            cp = new PointF((float)UnitConverter.l((long)move.b), (float)UnitConverter.l((long)move.c));
                            path.BeginFigure(cp);
                        }
                        break;
                    case PathCommand.ArcTo:
                        {
                            var arc = (ArcCommandModel)command;

                            // Dividing by 60000 converts the stored angles to degrees, since
                            // DrawingML stores angles in 60000ths of a degree.
                            var sweepAngle = arc.g / 60000.0;
                            var swingAngle = arc.h / 60000.0;
                            // A swing of exactly 360 degrees would end where it starts, which
                            // leaves the arc segment with no distinct end point, so it is kept
                            // just short of a full turn.
                            if (swingAngle == 360.0)
                                swingAngle = 359.9;
                            if (swingAngle == -360.0)
                                swingAngle = -359.9;

                            double sa = UnitConverter.s(sweepAngle);
                            double swa = UnitConverter.s(swingAngle);

                            double w = UnitConverter.l((long)arc.e);
                            double h = UnitConverter.l((long)arc.f);

                            // Arcs with a zero radius add nothing, and the current point stays
                            // where it was.
                            if (w != 0 && h != 0)
                            {
                                ArcSegment segment = new ArcSegment();
                                segment.RotationAngle = (float)arc.i;
                                // Example: a swing of 270 gives a clockwise direction and, since
                                // 270 exceeds 180, a large arc.
                                segment.SweepDirection = swingAngle >= 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
                                segment.Size = new SizeF((float)w, (float)h);
                                segment.ArcSize = Math.Abs(swingAngle) > 180 ? ArcSize.Large : ArcSize.Small;

                                // The end point is computed from the current point rather than
                                // read from the command, and it becomes the new current point.
                                var p = ComputeArcPoint(cp.X, cp.Y, w, h, UnitConverter.s(segment.RotationAngle), sa, swa);
                                segment.Point = p;
                                path.AddArc(segment);
                                cp = p;
                            }
                        }
                        break;
                    case PathCommand.LnTo:
                        {
                            var line = (PointCommandModel)command;
                            cp = new PointF((float)UnitConverter.l((long)line.b), (float)UnitConverter.l((long)line.c));
                            path.AddLine(cp);
                        }
                        break;
                    case PathCommand.QuadBezTo:
                        {
                            var curve = (BezierCommandModel)command;
                            // For a quadratic curve, d[0] is the control point and d[1] the end
                            // point; for a cubic curve, d[2] is the end point. The end point
                            // becomes the current point.
                            var p1 = curve.d[0];
                            PointF p11 = new PointF((float)UnitConverter.l((long)p1.Item1), (float)UnitConverter.l((long)p1.Item2));
                            var p2 = curve.d[1];
                            PointF p22 = new PointF((float)UnitConverter.l((long)p2.Item1), (float)UnitConverter.l((long)p2.Item2));

                            path.AddQuadraticBezier(p11, p22);
                            cp = p22;
                        }
                        break;
                    case PathCommand.CubicBezTo:
                        {
                            var curve = (BezierCommandModel)command;
                            var p1 = curve.d[0];
                            PointF p11 = new PointF((float)UnitConverter.l((long)p1.Item1), (float)UnitConverter.l((long)p1.Item2));
                            var p2 = curve.d[1];
                            PointF p22 = new PointF((float)UnitConverter.l((long)p2.Item1), (float)UnitConverter.l((long)p2.Item2));
                            var p3 = curve.d[2];
                            PointF p33 = new PointF((float)UnitConverter.l((long)p3.Item1), (float)UnitConverter.l((long)p3.Item2));

                            path.AddBezier(p11, p22, p33);
                            cp = p33;
                        }
                        break;
                    case PathCommand.Close:
                        // The figure is ended as closed; the path itself is closed after the last command.
                        path.EndFigure(FigureEnd.Closed);
                        closePath = true;
                        break;
                }
            }
            // A single Close on the path follows all the commands whenever any Close command was
            // seen.
            if (closePath)
                path.Close();
            return path;
        }

        /// <summary>
        /// Returns null for a single line with an automatic color, so callers must handle a missing
        /// pen. The alpha is 255 times (1 - Transparency), truncated; for example, a transparency
        /// of 0.5 gives 127.
        /// </summary>
        protected Pen CreatePen(ILineFormat a, double b, bool c)
        {
            if (a.Type == Drawing.MsoLineStyle.Single && a.Color.ColorType == Drawing.MsoColorType.Auto)
                return null;

            var format = a;

            var color = Drawing.AnchorHelper.x(format.Color.TintAndShade, format.Color.Brightness, format.Color, false);
            var pen = new Pen(Color.FromArgb((int)(255 * (1 - format.Transparency)), (Color)color));

            // Dash styles not listed here keep the pen's default dash. The long dashes are built
            // from explicit on and off lengths, such as 10 on and 4 off.
            switch (format.DashStyle)
            {
                case LineDashStyle.Solid:
                    pen.DashStyle = DashStyle.Solid;
                    break;
                case LineDashStyle.SquareDot:
                    pen.DashStyle = DashStyle.Dot;
                    break;
                case LineDashStyle.RoundDot:
                    pen.DashStyle = DashStyle.Dot;
                    break;
                case LineDashStyle.Dash:
                    pen.DashStyle = DashStyle.Dash;
                    break;
                case LineDashStyle.DashDot:
                    pen.DashStyle = DashStyle.DashDot;
                    break;
                case LineDashStyle.DashDotDot:
                    pen.DashStyle = DashStyle.DashDotDot;
                    break;
                case LineDashStyle.LongDash:
                    var dp = new List<float>();
                    dp.Add(10f);
                    dp.Add(4f);
                    pen.DashPattern = dp.ToArray();
                    break;
                case LineDashStyle.LongDashDot:
                    var dp1 = new List<float>();
                    dp1.Add(10f);
                    dp1.Add(4f);
                    dp1.Add(1f);
                    dp1.Add(4f);
                    pen.DashPattern = dp1.ToArray();
                    break;
                case LineDashStyle.LongDashDotDot:
                    var dp2 = new List<float>();
                    dp2.Add(10f);
                    dp2.Add(4f);
                    dp2.Add(1f);
                    dp2.Add(4f);
                    dp2.Add(1f);
                    dp2.Add(4f);
                    pen.DashPattern = dp2.ToArray();
                    break;
                case LineDashStyle.SysDash:
                    pen.DashStyle = DashStyle.Dash;
                    break;
                case LineDashStyle.SysDot:
                    pen.DashStyle = DashStyle.Dot;
                    break;
                case LineDashStyle.SysDashDot:
                    pen.DashStyle = DashStyle.DashDot;
                    break;
            }

            switch (format.CapStyle)
            {
                case LineCapStyle.Flat:
                    pen.LineCap = PenLineCap.Flat;
                    break;
                // Square caps are drawn as flat caps.
                case LineCapStyle.Square:
                    pen.LineCap = PenLineCap.Flat;
                    break;
                case LineCapStyle.Round:
                    pen.LineCap = PenLineCap.Round;
                    break;
            }

            switch (format.JoinStyle)
            {
                case LineJoinStyle.Round:
                    pen.LineJoin = PenLineJoin.Round;
                    break;
                case LineJoinStyle.Miter:
                    pen.LineJoin = PenLineJoin.Miter;
                    break;
                case LineJoinStyle.Bevel:
                    pen.LineJoin = PenLineJoin.Bevel;
                    break;
            }

            // When c is set, this overrides the cap, join and dash chosen above, so it must stay
            // after those switches.
            if (c)
            {
                pen.LineCap = PenLineCap.Round;
                pen.LineJoin = PenLineJoin.Miter;
                pen.DashStyle = DashStyle.Solid;
            }

            // b is used directly as the width, with no conversion.
            pen.Width = (float)b;

            return pen;
        }

        /// <summary>
        /// Math.Cos and Math.Sin take radians, so sweep, swing and angle must already be in
        /// radians. The end point sits at angle sweep + swing on the ellipse whose center
        /// GetArcCenter finds from the start point. Example: start (0, 0), both radii 10, sweep 0
        /// and swing π/2 give center (-10, 0) and end (-10, 10).
        /// </summary>
        protected PointF ComputeArcPoint(double x, double y, double radX, double radY, double angle, double sweep, double swing)
        {
            double xc;
            double yc;

            (xc, yc) = GetArcCenter(x, y, radX, radY, sweep);

            double angle1 = sweep + swing;
            double px = xc + radX * Math.Cos(angle1);
            double py = yc + radY * Math.Sin(angle1);

            double sin;
            double cos;
            // A nonzero angle rotates the end point about the start point; an angle of zero skips
            // the rotation.
            if (Math.Abs(angle) > Double.Epsilon)
            {
                cos = Math.Cos(angle);
                sin = Math.Sin(angle);

                double dx = px - x;
                double dy = py - y;

                double rotateX = dx * cos - dy * sin;
                double rotateY = dx * sin + dy * cos;

                px = x + rotateX;
                py = y + rotateY;
            }
            return new PointF((float)px, (float)py);
        }

        /// <summary>
        /// The start point lies on the ellipse at the given angle, so stepping back by the radius
        /// components along that angle gives the center.
        /// </summary>
        static (double, double) GetArcCenter(double x, double y, double radX, double radY, double angle)
        {
            double xc = x - radX * Math.Cos(angle);
            double yc = y - radY * Math.Sin(angle);

            return (xc, yc);
        }
    }
}
