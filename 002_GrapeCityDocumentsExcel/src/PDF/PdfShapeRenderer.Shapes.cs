/*
 * Draws three kinds of shape onto a GcGraphics surface: freeform shapes built from path commands,
 * straight lines, and stroked rectangles. Freeform drawing converts each sub-shape's commands from
 * EMU into points and builds IPath figures while tracking the current point, then fills and
 * strokes every path it collected. Lines and rectangles each build one pen from the view model's
 * width, color and dash settings and draw with it. The line is drawn inside a clip region that is
 * pushed and popped around the call when one is set. Freeform shapes and rectangles both save the
 * graphics transform, apply the flip sequence, and restore the transform afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Excel.Drawing;
using GradientStop = GrapeCity.Documents.Drawing.GradientStop;
using GrapeCity.Documents.Excel.ViewModel;
using GrapeCity.Documents.Text;
using Microsoft.Extensions.Logging;


namespace GrapeCity.Documents.Excel.PDF
{
    /// <summary>
    /// Overrides the freeform, line and stroked-rectangle drawing of ViewModelRenderer, and its
    /// constructor hands every argument to the base unchanged.
    /// </summary>
    internal class PdfShapeRenderer : ViewModelRenderer
    {
        private static readonly ILogger _defaultLogger = AppLogger.CreateLogger<PdfShapeRenderer>();

        public PdfShapeRenderer(GcGraphics g, IFontCollection fonts, IShrinkToFitSettings shrinkToFitSettings = null, bool isOpenTypeFirst = false) : base(g, fonts,
            shrinkToFitSettings, isOpenTypeFirst)
        {
        }

        //Custom
        protected override void DrawFreeformShape(GroupShape vm)
        {
            // The transform is captured before any flip so it can be restored once every sub-shape
            // is drawn.
            var oldTransform = DrawingGraphics.Transform;
            if (vm.gn)
            {
                ApplyFlipSequence(vm.Transforms, oldTransform);
            }
            foreach (var vmShape in vm.gi)
            {
                // Paths are gathered per sub-shape and drawn only after all of its commands are
                // read. The current point starts at (0,0) until a MoveTo sets it.
                List<IPath> paths = new List<IPath>();
                var path = DrawingGraphics.CreatePath();
                var curPoint = System.Drawing.PointF.Empty;
                // This is a 1-based counter that lets Close detect the last command of the list.
                int index = 1;
                foreach (var shapePath in vmShape.e)
                {
                    switch (shapePath.a)
                    {
                        case PathCommand.MoveTo:
                        {
                            var moveTo = (PathMoveSegment)shapePath;
                            curPoint = new PointF((float)FontMetrics.EmuToPoints((long)moveTo.b), (float)FontMetrics.EmuToPoints((long)moveTo.c));
                            // If the path is already closed, a new path starts. Otherwise an
                            // unfinished figure with segments is ended open before the new figure
                            // begins at the converted point.
                            if (path.IsClosed)
                            {
                                path = DrawingGraphics.CreatePath();
                            }
                            else if (path.FigureStarted && path.FigureHasSegments)
                            {
                                path.EndFigure(FigureEnd.Open);
                            }
                            path.BeginFigure(curPoint);
                        }

                            break;
                        case PathCommand.ArcTo:
                        {
                            var arcTo = (ArcPathCommand)shapePath;
                            // Angles are stored in 60000ths of a degree: 2700000 becomes 45
                            // degrees.
                            var stAng = arcTo.g / 60000d;
                            var swAng = arcTo.h / 60000d;
                            // A full turn is pulled back to 359.9 degrees, because an end point
                            // equal to the start point would draw nothing.
                            if (swAng == 360)
                                swAng = 359.9;
                            if (swAng == -360)
                                swAng = -359.9;
                                
                            var startAngle = FontMetrics.DegreesToRadians(stAng);
                            var sweepAngle = FontMetrics.DegreesToRadians(swAng);
                            var wr = FontMetrics.EmuToPoints((long)arcTo.e);
                            var hr = FontMetrics.EmuToPoints((long)arcTo.f);

                            // A zero-width or zero-height ellipse produces no arc, so the command
                            // is skipped and the current point is left unchanged.
                            if (wr == 0 || hr == 0)
                                break;

                            // The sign of the sweep picks the direction and its size picks the
                            // large or small arc: -200 gives Counterclockwise and Large.
                            ArcSegment arcSegment = new ArcSegment()
                            {
                                RotationAngle = (float)arcTo.i,
                                SweepDirection =  swAng >= 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise,
                                Size = new SizeF((float)wr, (float)hr),
                                ArcSize  = Math.Abs(swAng) > 180 ? ArcSize.Large : ArcSize.Small
                            };
                            // ComputeArcEndPoint works from the current point, both radii, the
                            // rotation in radians, the start angle and the sweep, and its result
                            // becomes both the segment's end and the new current point.
                            var end = ComputeArcEndPoint(curPoint.X, curPoint.Y, wr, hr,
                                FontMetrics.DegreesToRadians(arcSegment.RotationAngle),
                                startAngle, sweepAngle);
                            arcSegment.Point = end;
                            path.AddArc(arcSegment);

                            curPoint = end;
                        }
                            break;
                        case PathCommand.LnTo:
                        {
                            var lnTo = (PathMoveSegment)shapePath;
                            curPoint = new PointF((float)FontMetrics.EmuToPoints((long)lnTo.b), (float)FontMetrics.EmuToPoints((long)lnTo.c));
                            path.AddLine(curPoint);
                        }
                            break;
                        case PathCommand.QuadBezTo:
                        {
                            var quadBezTo = (CurvePathCommand)shapePath;

                            var (x2, y2) = quadBezTo.d[0];
                            PointF p2 = new PointF((float)FontMetrics.EmuToPoints((long)x2), (float)FontMetrics.EmuToPoints((long)y2));
                            var (x3, y3) = quadBezTo.d[1];
                            PointF p3 = new PointF((float)FontMetrics.EmuToPoints((long)x3), (float)FontMetrics.EmuToPoints((long)y3));
                            path.AddQuadraticBezier(p2, p3);
                            curPoint = p3;
                        }
                            break;
                        case PathCommand.CubicBezTo:
                        {
                            // The three points in d are read as the first control point, the
                            // second control point and the end point.
                            var curveTo = (CurvePathCommand)shapePath;
                            var (x2, y2) = curveTo.d[0];
                            PointF p2 = new PointF((float)FontMetrics.EmuToPoints((long)x2), (float)FontMetrics.EmuToPoints((long)y2));
                            var (x3, y3) = curveTo.d[1];
                            PointF p3 = new PointF((float)FontMetrics.EmuToPoints((long)x3), (float)FontMetrics.EmuToPoints((long)y3));
                            var (x4, y4) = curveTo.d[2];
                            PointF p4 = new PointF((float)FontMetrics.EmuToPoints((long)x4), (float)FontMetrics.EmuToPoints((long)y4));
                            path.AddBezier(p2, p3, p4);
                            curPoint = p4;
                        }
                            break;
                        case PathCommand.Close:
                        {
                            // The last command closes and stores the whole path, while an interior
                            // Close only ends its figure, so several closed figures can share one
                            // path.
                            if(index == vmShape.e.Count)
                            {
                                path.EndFigure(FigureEnd.Closed);
                                path.Close();
                                paths.Add(path);
                            }
                            else
                            {
                                path.EndFigure(FigureEnd.Closed);
                            }
                        break;
                        }
                    }
                    index += 1;
                }
                // The leftover path has its figure ended open and is added without a Close() call,
                // whereas a final Close inside the loop does call Close(). The fill test below
                // checks IsClosed.
                if (!path.IsClosed)
                {
                    path.EndFigure(FigureEnd.Open);
                    paths.Add(path);
                }

                foreach (var fillPath in paths)
                {
                    // Filling requires a fill mode other than none, a closed path and a visible,
                    // non-null vm.aj. Stroking is decided on its own below.
                    if (vmShape.d != GrapeCity.Documents.Excel.Drawing.OOModels.FillModes.none && fillPath.IsClosed
                        && vm.aj != null && vm.aj.Visible)
                    {
                        // With a clipped picture and a picture or textured fill, the image is
                        // painted through the path. Otherwise a brush sized to vm.Box is built,
                        // and a null brush means no fill.
                        if (vm.ClippedPicture != null && (vm.aj.Type == FillType.Textured || vm.aj.Type == FillType.Picture))
                        {
                            FillClipWithImage(vm, fillPath);
                        }
                        else
                        {
                            var brush = CreateFillBrush(vm.aj, vmShape.d, vm.Box.Width, vm.Box.Height, false);
                            switch (brush)
                            {
                                case RadialGradientBrush rgBrush:
                                    XLGradientStop_Element_Preprocess(rgBrush);
                                    break;
                            }
                            if (brush is { })
                                DrawingGraphics.FillPath(fillPath, brush);
                        }
                    }

                    // The outline is drawn when vmShape.b is set and vm.gj is Visible, using the
                    // pen from CreatePen, and skipped when that pen is null.
                    if (vmShape.b && vm.gj.Visible)
                    {
                        var pen = CreatePen(vm.gj, vm.gk, vmShape.c);
                        if (pen is { })
                            DrawingGraphics.DrawPath(fillPath, pen);
                    }
                }
            }

            DrawingGraphics.Transform = oldTransform;
        }

        /// <summary>
        /// Rebuilds a radial brush's stops as a new list of new GradientStop objects with the same
        /// colors and offsets, in order. A null or empty stop list returns at once.
        /// </summary>
        private void XLGradientStop_Element_Preprocess(RadialGradientBrush rgBrush)
        {
            if (rgBrush.GradientStops == null || rgBrush.GradientStops.Count == 0)
            {
                return;
            }

            List<GrapeCity.Documents.Drawing.GradientStop> tmpGradientStops = new List<GradientStop>();
            foreach (var gs in rgBrush.GradientStops)
            {
                tmpGradientStops.Add(new GrapeCity.Documents.Drawing.GradientStop(gs.Color, gs.Offset));
            }

            rgBrush.GradientStops = tmpGradientStops;
        }


        //Line
        protected override void DrawLineShape(LineShape vm)
        {
            // Pen width is at least 1 and otherwise rounded to a whole number: 0.4 gives 1 and 2.6
            // gives 3, while 2.5 gives 2 because Math.Round rounds halves to even.
            var wr = vm.Width < 1.0 ? 1 : (int)Math.Round(vm.Width);
            // The line is always fully opaque, and vm.Color.fc, fd and fe fill the red, green and
            // blue slots of FromArgb.
            GrapeCity.Documents.Drawing.Pen pen = new GrapeCity.Documents.Drawing.Pen(System.Drawing.Color.FromArgb(255, vm.Color.fc, vm.Color.fd, vm.Color.fe), wr);
            // With a dash pattern the pen uses flat caps, and each entry is copied in order into a
            // float array of the same length.
            if (vm.DashPattern != null)
            {
                pen.DashOffset = (float)vm.DashOffset;
                pen.LineCap = PenLineCap.Flat;
                pen.DashPattern = new float[vm.DashPattern.Count];
                for (int i = 0; i < vm.DashPattern.Count; i++)
                {
                    pen.DashPattern[i] = (float)vm.DashPattern[i];
                }
            }

            // When ItemClip is set, the line is drawn inside a clip region built from that
            // rectangle, and the same region is popped right after the line is drawn.
            if (vm.ItemClip.HasValue)
            {
                var vmShapesBoundsRectangle = vm.ItemClip.Value;
                var clipRegion = DrawingGraphics.CreateClipRegion(new RectangleF((float)vmShapesBoundsRectangle.X, (float)vmShapesBoundsRectangle.Y,
                    (float)vmShapesBoundsRectangle.Width, (float)vmShapesBoundsRectangle.Height));
                DrawingGraphics.PushClip(clipRegion);
                // Start and end coordinates are truncated to whole numbers before drawing, so 10.7
                // becomes 10.
                DrawingGraphics.DrawLine(new PointF((int)vm.Start.iuh, (int)vm.Start.iui), new PointF((int)vm.End.iuh, (int)vm.End.iui), pen);
                DrawingGraphics.PopClip(clipRegion);
            }
            else
                DrawingGraphics.DrawLine(new PointF((int)vm.Start.iuh, (int)vm.Start.iui), new PointF((int)vm.End.iuh, (int)vm.End.iui), pen);
        }

        //Rectangle
        protected override void DrawStrokedRectangle(RectangleShape2 vm)
        {
            // The rectangle uses the box's own coordinates, and any flip is applied through the
            // transform below rather than by changing rect.
            var rect = new RectangleF((float)vm.Box.X, (float)vm.Box.Y, (float)vm.Box.Width, (float)vm.Box.Height);
            // Lines and rectangles share the same width rule: widths below 1 become 1, and others
            // are rounded.
            var wr = vm.OutlineWidth < 1.0 ? 1 : (int)Math.Round(vm.OutlineWidth);
            // Alpha comes from the transparency: 0.25 gives (1 - 0.25) * 255 = 191.25, stored as
            // 191, and 0 gives a fully opaque 255.
            GrapeCity.Documents.Drawing.Pen pen = new GrapeCity.Documents.Drawing.Pen(System.Drawing.Color.FromArgb((int)((1.0f - vm.TransparencyAmount) * 255), vm.OutlineColor.fc, vm.OutlineColor.fd, vm.OutlineColor.fe), wr);
            // Several LineDashStyle values share one DashStyle. SquareDot, RoundDot and SysDot map
            // to Dot, and the long and system forms fall back to Dash, DashDot or DashDotDot. A
            // value without a case keeps the pen's default dash style.
            switch (vm.ev)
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
                    pen.DashStyle = DashStyle.Dash;
                    break;
                case LineDashStyle.LongDashDot:
                    pen.DashStyle = DashStyle.DashDot;
                    break;
                case LineDashStyle.LongDashDotDot:
                    pen.DashStyle = DashStyle.DashDotDot;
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

            // Join styles map one to one, and an unlisted value keeps the pen's default join.
            switch (vm.eu)
            {
                case LineJoinStyle.Miter:
                    pen.LineJoin = PenLineJoin.Miter;
                    break;
                case LineJoinStyle.Round:
                    pen.LineJoin = PenLineJoin.Round;
                    break;
                case LineJoinStyle.Bevel:
                    pen.LineJoin = PenLineJoin.Bevel;
                    break;
            }

            // Flat and Square both give a square cap here, and Round gives a round cap.
            switch (vm.et)
            {
                case LineCapStyle.Flat:
                    pen.LineCap = PenLineCap.Square;
                    break;
                case LineCapStyle.Square:
                    pen.LineCap = PenLineCap.Square;
                    break;
                case LineCapStyle.Round:
                    pen.LineCap = PenLineCap.Round;
                    break;
            }

            // The flip sequence is always applied for rectangles, unlike freeform shapes, where
            // vm.gn decides. The saved transform is put back after drawing.
            var oldTransform = DrawingGraphics.Transform;
            ApplyFlipSequence(vm.Transforms, oldTransform);
            DrawingGraphics.DrawRectangle(rect, pen);

            DrawingGraphics.Transform = oldTransform;
        }
    }
}
