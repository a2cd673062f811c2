/*
 * Renders freeform shapes onto a GcGraphics surface. It turns each sub-shape's path commands,
 * given in EMU with angles in 60000ths of a degree, into IPath figures, and then fills and strokes
 * each finished path. DrawFreeformShape walks the commands in order and tracks the current point,
 * which arc commands need in order to place their end point. It collects every path in a local
 * list before any drawing happens. Fill and stroke run per path after that walk, and the graphics
 * transform saved at the start is restored once all sub-shapes are drawn.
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
    /// Overrides only the freeform drawing of ViewModelRenderer, and the constructor passes every
    /// argument through to the base unchanged.
    /// </summary>
    internal class PdfClosedPathShapeRenderer : ViewModelRenderer
    {
        private static readonly ILogger _defaultLogger = AppLogger.CreateLogger<PdfShapeRenderer>();

        public PdfClosedPathShapeRenderer(GcGraphics g, IFontCollection fonts, IShrinkToFitSettings shrinkToFitSettings = null, bool isOpenTypeFirst = false) : base(g, fonts,
            shrinkToFitSettings, isOpenTypeFirst)
        {
        }

        //Custom
        protected override void DrawFreeformShape(GroupShape vm)
        {
            // Saved here so that whatever ApplyFlipSequence changes below is undone when the
            // method finishes.
            var oldTransform = DrawingGraphics.Transform;
            if (vm.gn)
            {
                ApplyFlipSequence(vm.Transforms, oldTransform);
            }
            foreach (var vmShape in vm.gi)
            {
                // Each sub-shape gets its own path list and starting path. curPoint starts at the
                // origin, so an arc issued before any MoveTo is measured from (0,0).
                List<IPath> paths = new List<IPath>();
                var path = DrawingGraphics.CreatePath();
                var curPoint = System.Drawing.PointF.Empty;
                // index is the 1-based position of the current command, so the Close case can
                // compare it with the command count to tell whether it is the last command.
                int index = 1;
                foreach (var shapePath in vmShape.e)
                {
                    switch (shapePath.a)
                    {
                        case PathCommand.MoveTo:
                        {
                            var moveTo = (PathMoveSegment)shapePath;
                            // EMU values are converted to points, so 127000 EMU becomes 10 points.
                            curPoint = new PointF((float)FontMetrics.EmuToPoints((long)moveTo.b), (float)FontMetrics.EmuToPoints((long)moveTo.c));
                            // A path that a final Close has already closed is replaced by a new
                            // one. Otherwise a figure that already has segments is ended open, so
                            // the next figure starts separately, and a started figure with no
                            // segments gets no EndFigure.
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
                            // Both angles are divided by 60000, so a raw 5400000 becomes 90
                            // degrees.
                            var stAng = arcTo.g / 60000d;
                            var swAng = arcTo.h / 60000d;
                            // A sweep of exactly 360 or -360 would bring the end point back onto
                            // the start point and give an arc with no extent, so 359.9 keeps an
                            // almost full ellipse.
                            if (swAng == 360)
                                swAng = 359.9;
                            if (swAng == -360)
                                swAng = -359.9;
                            var startAngle = FontMetrics.DegreesToRadians(stAng);
                            var sweepAngle = FontMetrics.DegreesToRadians(swAng);
                            var wr = FontMetrics.EmuToPoints((long)arcTo.e);
                            var hr = FontMetrics.EmuToPoints((long)arcTo.f);

                            // A zero radius gives no ellipse, so the command is skipped and
                            // curPoint stays where it was.
                            if (wr == 0 || hr == 0)
                                break;

                            // ArcSegment holds only the end point, radii, rotation and two flags.
                            // Direction comes from the sign of the sweep, and ArcSize is Large
                            // past 180 degrees: a sweep of 270 gives Clockwise and Large, and -90
                            // gives Counterclockwise and Small.
                            ArcSegment arcSegment = new ArcSegment()
                            {
                                RotationAngle = (float)arcTo.i,
                                SweepDirection =  swAng >= 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise,
                                Size = new SizeF((float)wr, (float)hr),
                                ArcSize  = Math.Abs(swAng) > 180 ? ArcSize.Large : ArcSize.Small
                            };
                            // The end point is derived with the current point taken as the place
                            // on the rotated ellipse at the start angle, with the rotation
                            // converted to radians like the other angles.
                            var end = ComputeArcEndPoint(curPoint.X, curPoint.Y, wr, hr,
                                FontMetrics.DegreesToRadians(arcSegment.RotationAngle),
                                startAngle, sweepAngle);
                            arcSegment.Point = end;
                            path.AddArc(arcSegment);

                            // Later commands continue from the arc's end.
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

                            // d holds the control points in order, and the quadratic case reads
                            // the first as the control point and the second as the end point.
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
                            // Only a Close that is the final command closes the whole path and
                            // adds it to the list. An earlier Close ends just the current figure,
                            // so later figures keep adding to the same path.
                            if (index == vmShape.e.Count)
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
                // A path that no final Close has closed, such as one ending on LnTo, is still
                // kept. Its figure ends open and Close() is called, as the final-Close branch
                // does, before the IsClosed test in the fill step below.
                if (!path.IsClosed)
                {
                    path.EndFigure(FigureEnd.Open);
                    path.Close();
                    paths.Add(path);
                }

                foreach (var fillPath in paths)
                {
                    // Filling needs a fill mode other than none, a closed path, and a non-null
                    // vm.aj that is Visible. A path that fails these tests can still be stroked
                    // below.
                    if (vmShape.d != GrapeCity.Documents.Excel.Drawing.OOModels.FillModes.none && fillPath.IsClosed
                        && vm.aj != null && vm.aj.Visible)
                    {
                        // Picture and textured fills with a clipped picture are painted with the
                        // path as a clip. Every other fill uses a brush sized to the shape's box.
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
                                    // A radial gradient brush has its stop list rebuilt before it
                                    // is used.
                                    XLGradientStop_Element_Preprocess(rgBrush);
                                    break;
                            }
                            // CreateFillBrush can return null, and then the path is not filled.
                            if (brush is { })
                                DrawingGraphics.FillPath(fillPath, brush);
                        }
                    }

                    // Stroking is separate from filling. It needs vmShape.b to be set and vm.gj to
                    // be Visible, and it is skipped when CreatePen returns null.
                    if (vmShape.b && vm.gj.Visible)
                    {
                        var pen = CreatePen(vm.gj, vm.gk, vmShape.c);
                        if (pen is { })
                            DrawingGraphics.DrawPath(fillPath, pen);
                    }
                }
            }

            // Puts back the transform saved at entry, so the flips do not leak into later drawing.
            DrawingGraphics.Transform = oldTransform;
        }

        /// <summary>
        /// Replaces the brush's GradientStops with a new list that holds a new GradientStop for
        /// each original, with the same color and offset, in the same order. A null or empty list
        /// is left untouched.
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
    }
}
