/*
 * Draws a spreadsheet view model onto a GcGraphics surface for PDF output: shapes, pictures,
 * barcodes, charts, text runs and text cells. DrawItem picks a handler by each node's runtime
 * type, and group nodes recurse back through DrawItem for their children. The surface's Transform
 * and clip stack are shared by every handler, so each one saves the transform, applies its own
 * flips, rotations and clips, draws, then restores the transform and pops clips in reverse order.
 * Text handlers build a TextLayout from TextFormats whose fonts come from ResolveFont, with Arial
 * as the fallback. Shrink-to-fit searches by halving over a font size or a scale factor.
 * MeasureText caches one 10-point measurement of "0" per font and scales it to the requested size.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using System.IO;
using System.Linq;

using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using GrapeCity.Documents.Excel.ViewModel;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Svg;
using GrapeCity.Documents.Text;
using System.Numerics;
using Microsoft.Extensions.Logging;
using Brush = GrapeCity.Documents.Drawing.Brush;
using GradientStop = GrapeCity.Documents.Drawing.GradientStop;
using DrawingFactory = GrapeCity.DataVisualization.Chart.DrawingFactory;
using Font = GrapeCity.Documents.Text.Font;
using FontStyle = GrapeCity.Documents.Text.FontStyle;
using HatchStyle = GrapeCity.Documents.Drawing.HatchStyle;
using Image = GrapeCity.Documents.Drawing.Image;
using Pen = GrapeCity.Documents.Drawing.Pen;
using RectangleF = System.Drawing.RectangleF;
using SolidBrush = GrapeCity.Documents.Drawing.SolidBrush;

namespace GrapeCity.Documents.Excel.PDF
{
    internal abstract partial class ViewModelRenderer : IViewModelRenderer, TextMeasurerBase
    {
        /// <summary>
        /// Shared by all instances; DrawItem writes one debug entry per drawn node, except for
        /// clipped groups.
        /// </summary>
        private static readonly ILogger logger = AppLogger.CreateLogger<ViewModelRenderer>();
        /// <summary>
        /// Every draw call, transform change and clip push goes through this surface. A handler
        /// that changes Transform or pushes a clip must undo it before returning, or every later
        /// item is drawn shifted or clipped.
        /// </summary>
        private readonly GrapeCity.Documents.Drawing.GcGraphics graphics;
        /// <summary>
        /// Keyed by font name, bold and italic but not size. It holds the size of "0" measured at
        /// 10 points, which MeasureText scales linearly. Entries are never removed, so it grows
        /// with each distinct key.
        /// </summary>
        private readonly Dictionary<FontInfo, System.Drawing.SizeF> fontSizeCache = new Dictionary<FontInfo, System.Drawing.SizeF>();
        /// <summary>
        /// A 500 by 500 size; the SVG code below uses the same 500 by 500 view box as literals when
        /// a document reports an empty intrinsic size.
        /// </summary>
        private readonly SizeF defaultSvgSize = new System.Drawing.SizeF(500f, 500f);
        /// <summary>
        /// Radius in points of each of the four quarter arcs that DrawAxisMarker joins into a
        /// circle.
        /// </summary>
        private static readonly double markerArcRadius = 6d;
        /// <summary>
        /// Glyph advance factor for text with rotation 255, which is laid out with a vertical flow
        /// direction; glyphs advance 1.3 times their normal distance.
        /// </summary>
        private readonly float verticalGlyphAdvance = 1.3f;
        /// <summary>
        /// Every TextFormat font is resolved from this collection, and it is also assigned to each
        /// TextLayout when it is a concrete FontCollection.
        /// </summary>
        private readonly GrapeCity.Documents.Text.IFontCollection fontCollection;
        /// <summary>
        /// May be null; then shrink-to-fit uses a 1-point minimum and a "..." ellipsis, and
        /// DrawTextContent does not shrink wrapped text.
        /// </summary>
        private readonly IShrinkToFitSettings shrinkToFitSettings;
        /// <summary>
        /// SplitBrackets cuts text at these characters so AppendVerticalText can mark each one as
        /// not upright in vertical text.
        /// </summary>
        private static readonly char[] bracketChars = { '(', ')', '<', '>', '[', ']', '{', '}' };
        private const double ReferenceCharWidth = 5.575;
        /// <summary>
        /// Chooses the TextExtensionStrategy of layouts: EastAsianExcel when true, Excel when
        /// false.
        /// </summary>
        private readonly bool enableTextExtension;
        /// <summary>
        /// Backing field of LastFontSize.
        /// </summary>
        private double lastFontSize;

        /// <summary>
        /// Only stores the collaborators; no drawing happens here. The graphics argument must not
        /// be null, since its FontCollection may be set at once.
        /// </summary>
        public ViewModelRenderer(GcGraphics graphics, IFontCollection fontCollection, IShrinkToFitSettings shrinkToFitSettings, bool enableTextExtension)
        {
            this.fontCollection = fontCollection;
            this.graphics = graphics;
            this.shrinkToFitSettings = shrinkToFitSettings;
            this.enableTextExtension = enableTextExtension;

            // テキスト描画用のグラフィックスにもフォントを設定しておく必要がある。
            if (fontCollection != FontCollection.SystemFonts)
            {
                // The 'as' cast yields null when the collection is some other IFontCollection
                // implementation, and null is then what gets assigned.
                this.graphics.FontCollection = fontCollection as FontCollection;
            }
        }

        /// <summary>
        /// Font size of the last layout drawn by DrawTextContent, taken after any shrink-to-fit
        /// change; it is set just before the layout is drawn.
        /// </summary>
        public double LastFontSize { get => this.lastFontSize; set => this.lastFontSize = value; }

        public RenderTarget OutputFormat => RenderTarget.Pdf;

        protected GcGraphics DrawingGraphics => this.graphics;

        /// <summary>
        /// Does nothing in this renderer; the color argument is ignored.
        /// </summary>
        public void ApplyColorValue(ColorValue backColor)
        {
        }

        /// <summary>
        /// Each node passes through this chain of 'is' tests in order, and the first match wins, so
        /// a node that matches two listed types goes to the earlier handler. A node of any unlisted
        /// type produces no output and no error.
        /// </summary>
        public void DrawItem(RichTextNode controlView)
        {
            // Clipped groups are not logged themselves; their children are logged as
            // DrawClippedGroup passes them back through this method.
            if (!(controlView is ClippedGroupShape))
                logger.LogDebug("Draw " + TypeNameFormatter.GetDisplayName(controlView));

            // ClippedGroupShape is tested ahead of GroupShape, and TextCell ahead of ChartShape;
            // moving a test changes which handler a node gets when it matches more than one type.
            if (controlView is LineShape)
                this.DrawLineShape(controlView as LineShape);
            else if (controlView is ViewModel.RichTextRun)
                this.DrawTextShape(controlView as ViewModel.RichTextRun);
            else if (controlView is RectangleShape)
                this.FillSolidRectangle(controlView as RectangleShape);
            else if (controlView is GradientRectangleShape)
                this.FillGradientRectangle(controlView as GradientRectangleShape);
            else if (controlView is HatchRectangleShape)
                this.FillHatchRectangle(controlView as HatchRectangleShape);
            else if (controlView is PolygonShape)
                this.FillPolygonShape(controlView as PolygonShape);
            else if (controlView is PolylineShape)
                this.DrawPolylineShape(controlView as PolylineShape);
            else if (controlView is RectangleShape2)
                this.DrawStrokedRectangle(controlView as RectangleShape2);
            else if (controlView is PatternRectangleShape)
                this.FillPatternRectangle(controlView as PatternRectangleShape);
            else if (controlView is PictureFillData)
                this.DrawPictureShape(controlView as PictureFillData);
            else if (controlView is ClippedGroupShape)
                this.DrawClippedGroup(controlView as ClippedGroupShape);
            else if (controlView is GroupShape)
                this.DrawGroupShape(controlView as GroupShape);
            else if (controlView is TextCell)
                this.DrawTextCell(controlView as TextCell, true);
            else if (controlView is ViewModel.ChartShape)
                this.DrawChart(controlView as ViewModel.ChartShape);
            else if (controlView is PlaceholderShape)
                this.DrawPlaceholderShape(controlView as PlaceholderShape);
            else if (controlView is TriangleShape)
                this.DrawTriangleShape(controlView as TriangleShape);
            else if (controlView is EllipseShape)
                this.DrawEllipseShape(controlView as EllipseShape);
            else if (controlView is AxisMarkerShape)
                this.DrawAxisMarker(controlView as AxisMarkerShape);
            else if (controlView is BarcodeShape)
                this.DrawBarcodeShape(controlView as BarcodeShape);
        }

        /// <summary>
        /// With a rectangle in g, the children in f are drawn through DrawItem inside that clip;
        /// without it they are drawn unclipped. A null f draws nothing in either case, and nesting
        /// works because each level pushes and pops its own clip.
        /// </summary>
        private void DrawClippedGroup(ClippedGroupShape group)
        {
            if (group.g.HasValue)
            {
                var clipBounds = group.g.Value;

                // The double bounds are narrowed to float for the graphics API.
                var clipRegion = this.graphics.CreateClipRegion(new RectangleF((float)clipBounds.X, (float)clipBounds.Y, (float)clipBounds.Width, (float)clipBounds.Height));
                this.graphics.PushClip(clipRegion);
                if (group.f != null)
                {
                    foreach (var v in group.f)
                    {
                        this.DrawItem(v);
                    }
                }

                // This pop pairs with the push above so items drawn after the group are not
                // clipped by it.
                this.graphics.PopClip(clipRegion);
            }
            else
            {
                if (group.f != null)
                {
                    foreach (var v in group.f)
                    {
                        this.DrawItem(v);
                    }
                }
            }
        }

        /// <summary>
        /// The pen passes fc, fd and fe as the red, green and blue arguments with a fixed alpha of
        /// 255, so no line transparency reaches the output. An ItemClip, when present, is pushed
        /// around the single DrawLine call only.
        /// </summary>
        protected virtual void DrawLineShape(LineShape line)
        {
            if (this.graphics == null)
                return;
            var p = new Pen(
                Color.FromArgb(255, line.Color.fc, line.Color.fd, line.Color.fe),
                (float) line.Width);
            // Dash lengths are copied from double to float one by one; caps are set to Flat only
            // on dashed lines, so a solid line keeps the pen's default cap.
            if (line.DashPattern != null)
            {
                p.DashOffset = (float) line.DashOffset;
                p.LineCap = PenLineCap.Flat;
                p.DashPattern = new float[line.DashPattern.Count];
                for (var i = 0; i < line.DashPattern.Count; i++)
                    p.DashPattern[i] = (float) line.DashPattern[i];
            }

            // The clip wraps only this line and is popped at once, so it cannot leak into later
            // items.
            if (line.ItemClip.HasValue)
            {
                var clipBounds = line.ItemClip.Value;
                var clipRegion = this.graphics.CreateClipRegion(new RectangleF((float)clipBounds.X, (float)clipBounds.Y, (float)clipBounds.Width, (float)clipBounds.Height));
                this.graphics.PushClip(clipRegion);
                this.graphics.DrawLine(
                    new PointF((float)line.Start.iuh,
                        (float)line.Start.iui),
                    new PointF((float)line.End.iuh,
                        (float)line.End.iui),
                    p);
                this.graphics.PopClip(clipRegion);
            }
            else
            {
                this.graphics.DrawLine(
                    new PointF((float)line.Start.iuh,
                        (float)line.Start.iui),
                    new PointF((float)line.End.iuh,
                        (float)line.End.iui),
                    p);
            }
        }

        /// <summary>
        /// Fills the box with one solid color. With UseColorAlpha the alpha is ff; otherwise it is
        /// 255 × (1 − TransparencyAmount), so 0.25 gives 191. The flip sequence is applied first,
        /// then the first clip path, then the rectangular ItemClip; these are undone in reverse
        /// order.
        /// </summary>
        private void FillSolidRectangle(RectangleShape shape)
        {
            if (this.graphics == null)
                return;
            var fillRect = new RectangleF((float)shape.Box.X, (float)shape.Box.Y, (float)shape.Box.Width, (float)shape.Box.Height);
            var brush = new SolidBrush(
                Color.FromArgb(shape.UseColorAlpha ? shape.Color.ff : (int)(255 * (1 - shape.TransparencyAmount)), shape.Color.fc,
                    shape.Color.fd, shape.Color.fe));

            // Saved because ApplyFlipSequence replaces Transform outright; it is restored at the
            // end of this method.
            var currentTransform = this.graphics.Transform;

            this.ApplyFlipSequence(shape.Transforms, currentTransform);
            IClipRegion clip = null;
            // Only ClipPaths[0] is turned into a clip region; further entries in the list are not
            // read here.
            if (shape.ClipPaths.Count > 0)
            {
                var path = this.CreateGeometryPath(shape.ClipPaths[0]);
                clip = this.DrawingGraphics.CreateClipRegion(path);
                this.DrawingGraphics.PushClip(clip);
            }
            if (shape.ItemClip.HasValue)
            {
                var clipBounds = shape.ItemClip.Value;

                var clipRegion = this.graphics.CreateClipRegion(new RectangleF((float)clipBounds.X, (float)clipBounds.Y, (float)clipBounds.Width, (float)clipBounds.Height));
                this.graphics.PushClip(clipRegion);
                this.graphics.FillRectangle(fillRect, brush);
                this.graphics.PopClip(clipRegion);
            }
            else
            {
                this.graphics.FillRectangle(fillRect, brush);
            }

            // Popped after the ItemClip, the reverse of the push order.
            if (clip != null)
            {
                this.DrawingGraphics.PopClip(clip);
            }

            this.graphics.Transform = currentTransform;
        }

        /// <summary>
        /// For each index i this multiplies together a rotation about shiftAndRotations[i].Item2 by
        /// Item1 degrees, a translation by its Item3, and a rotation about
        /// flipsAndRotations[i].Item3 by that tuple's Item1 degrees. Flip codes in Item2 are not
        /// read here. The loop runs flipsAndRotations.Count times and indexes shiftAndRotations
        /// with the same i, so that list needs at least as many entries.
        /// </summary>
        protected void ApplyRotationSequence(List<Tuple<double, int, Vector2>> flipsAndRotations,
            List<Tuple<double, Vector2, Vector2>> shiftAndRotations,
            Matrix3x2 matrix)
        {
            var m = new Matrix3x2(1, 0, 0, 1, 0, 0);
            for (var i = 0; i < flipsAndRotations.Count; i++)
            {
                m = m *
                    Matrix3x2.CreateRotation(
                        (float)(FontMetrics.DegreesToRadians(shiftAndRotations[i].Item1)),
                        shiftAndRotations[i].Item2) *
                    Matrix3x2.CreateTranslation(shiftAndRotations[i].Item3.X,
                        shiftAndRotations[i].Item3.Y) *
                    Matrix3x2.CreateRotation(
                        (float)(FontMetrics.DegreesToRadians(flipsAndRotations[i].Item1)),
                        flipsAndRotations[i].Item3);
            }

            // With System.Numerics row vectors, m * matrix applies the accumulated sequence first
            // and the saved base transform after it, so the sequence works in the shape's local
            // coordinates.
            this.graphics.Transform = m * matrix;
        }

        /// <summary>
        /// Each tuple holds a rotation in degrees (Item1), a flip code (Item2) and a pivot (Item3).
        /// Code 1 mirrors across the horizontal line through the pivot, code 2 across the vertical
        /// line, and code 3 does both; any other code only rotates. The rotation about the pivot
        /// always follows the flip. Tuples apply in list order, and the caller must save Transform
        /// first because it is overwritten.
        /// </summary>
        protected void ApplyFlipSequence(List<Tuple<double, int, Vector2>> flipsAndRotations,
            Matrix3x2 matrix)
        {
            var m = new Matrix3x2(1, 0, 0, 1, 0, 0);
            foreach (var tp in flipsAndRotations)
            {
                if (tp.Item2 == 1) // flip vertically
                {
                    // Maps y to 2·pivot.Y − y, a mirror about y = pivot.Y; with pivot.Y = 50, a
                    // point at y = 10 goes to 90.
                    m *= new Matrix3x2(1, 0, 0, -1, 0, tp.Item3.Y * 2);
                }
                else if (tp.Item2 == 2) // flip horizontally
                {
                    // Maps x to 2·pivot.X − x, the horizontal counterpart of the vertical mirror
                    // above.
                    m *= new Matrix3x2(-1, 0, 0, 1, tp.Item3.X * 2, 0);
                }
                else if (tp.Item2 == 3) // flip both
                {
                    // Applying both mirrors sends every point through the pivot, the same result
                    // as a 180-degree turn about it.
                    m *=  new Matrix3x2(1, 0, 0, -1, 0, tp.Item3.Y * 2) *
                          new Matrix3x2(-1, 0, 0, 1, tp.Item3.X * 2, 0);
                }

                // The rotation comes after the flip, so it turns the already mirrored shape.
                m *= Matrix3x2.CreateRotation(
                    (float)(FontMetrics.DegreesToRadians(tp.Item1)),
                    tp.Item3);
            }

            this.graphics.Transform = m * matrix;
        }

        /// <summary>
        /// The begin and end colors come from the first and last entries of p, so p needs at least
        /// one entry; each alpha follows the same UseColorAlpha rule as the solid fill. The linear
        /// case turns the angle r into start and end points measured in box units, from 0 at one
        /// edge to 1 at the other. The path case makes a radial brush centered on s. Only the first
        /// clip path is applied; flips and ItemClip are not applied here.
        /// </summary>
        private void FillGradientRectangle(GradientRectangleShape shape)
        {
            if (this.graphics == null)
                return;

            var fillRect = new RectangleF((float)shape.Box.X, (float)shape.Box.Y, (float)shape.Box.Width, (float)shape.Box.Height);

            Brush brush = null;

            var beginStop = Color.FromArgb(
                shape.UseColorAlpha ? shape.p[0].a.ff : (int)(255 * (1 - shape.p[0].b)),
                shape.p[0].a.fc,
                shape.p[0].a.fd,
                shape.p[0].a.fe
            );

            var endStop = Color.FromArgb(
                shape.UseColorAlpha ? shape.p[shape.p.Count - 1].a.ff : (int)(255 * (1 - shape.p[shape.p.Count - 1].b)),
                shape.p[shape.p.Count - 1].a.fc,
                shape.p[shape.p.Count - 1].a.fd,
                shape.p[shape.p.Count - 1].a.fe
            );

            // GradientFillType.None leaves brush null, and that null is what reaches
            // FillRectangle.
            switch (shape.q)
            {
                case GradientFillType.Linear:
                {
                    var startPoint = new PointF(0f, 0f);
                    var endPoint = new PointF(0f, 0f);

                    var width = shape.Box.Width;
                    var height = shape.Box.Height;

                    // Angles in (0, 90] start at the top-left corner (0,0). The sweep angle is
                    // atan((w/h)·tan r), which adjusts the angle for the box's aspect ratio. For a
                    // square box with r = 45 the sweep is 45°, so end.X = 0.5 + 0.5 = 1 and end.Y
                    // = 0.5 + 0.5 = 1: the gradient runs along the diagonal to (1,1).
                    double sweepAngle = 0;
                    if (shape.r > 0 && shape.r <= 90)
                    {
                        sweepAngle = Math.Atan((width / height) *
                                               Math.Tan(shape.r * Math.PI / 180));

                        startPoint.X = 0;
                        startPoint.Y = 0;
                        endPoint.X = (float)(Math.Pow(Math.Cos(sweepAngle), 2) +
                                             (height / width) *
                                             Math.Sin(sweepAngle) *
                                             Math.Cos(sweepAngle));
                        endPoint.Y = (float)(Math.Pow(Math.Sin(sweepAngle), 2) +
                                             (width / height) *
                                             Math.Sin(sweepAngle) *
                                             Math.Cos(sweepAngle));
                    }
                    else if (shape.r > 90 && shape.r <= 180)
                    {
                        // Angles in (90, 180] mirror the first case across the vertical center
                        // line. The start is (1,0), the angle used is 180 − r, and end.X is 1
                        // minus the first case's value; in a square box r = 135 ends at (0,1).
                        sweepAngle = Math.Atan((width / height) *
                                               Math.Tan((180 - shape.r) * Math.PI / 180));

                        startPoint.X = 1;
                        startPoint.Y = 0;
                        endPoint.X = (float)(1 - (Math.Pow(Math.Cos(sweepAngle), 2) +
                                                  (height / width) *
                                                  Math.Sin(sweepAngle) *
                                                  Math.Cos(sweepAngle)));
                        endPoint.Y = (float)(Math.Pow(Math.Sin(sweepAngle), 2) +
                                             (width / height) *
                                             Math.Sin(sweepAngle) *
                                             Math.Cos(sweepAngle));
                    }
                    else if (shape.r > 180 && shape.r <= 270)
                    {
                        // Angles in (180, 270] start at (1,1) and use 270 − r with the width and
                        // height ratio inverted; in a square box r = 225 ends at (0,0).
                        sweepAngle = Math.Atan((height / width) *
                                               Math.Tan((270 - shape.r) * Math.PI / 180));

                        startPoint.X = 1;
                        startPoint.Y = 1;
                        endPoint.X =
                            (float)(1 - (Math.Pow(Math.Sin(sweepAngle), 2) +
                                         (height / width) *
                                         Math.Sin(sweepAngle) *
                                         Math.Cos(sweepAngle)));
                        endPoint.Y =
                            (float)(1 - (Math.Pow(Math.Cos(sweepAngle), 2) +
                                         (width / height) *
                                         Math.Sin(sweepAngle) *
                                         Math.Cos(sweepAngle)));
                    }
                    else
                    {
                        // Every other angle lands here, including 0, values above 270 and values
                        // outside 0 to 360. The start is (0,1) and the angle used is 360 − r; in a
                        // square box r = 315 ends at (1,0), and r = 0 gives a sweep of about 0 and
                        // an end of (1,1), a left-to-right run along the bottom edge.
                        sweepAngle =
                            Math.Atan((width / height) *
                                      Math.Tan((360 - shape.r) * Math.PI / 180));

                        startPoint.X = 0;
                        startPoint.Y = 1;
                        endPoint.X = (float)(Math.Pow(Math.Cos(sweepAngle), 2) +
                                             (height / width) *
                                             Math.Sin(sweepAngle) *
                                             Math.Cos(sweepAngle));
                        endPoint.Y =
                            (float)(1 - (Math.Pow(Math.Sin(sweepAngle), 2) +
                                         (width / height) *
                                         Math.Sin(sweepAngle) *
                                         Math.Cos(sweepAngle)));
                    }

                    // When the first stop's c is larger than the last stop's c, the two points are
                    // swapped, so the begin color sits at whichever end the stop positions put it.
                    if (shape.p[0].c > shape.p[shape.p.Count - 1].c)
                    {
                        var tmp = startPoint;
                        startPoint = endPoint;
                        endPoint = tmp;
                    }

                    var linearGradientBrush =
                        new LinearGradientBrush(beginStop, startPoint, endStop, endPoint);

                    // With only one or two stops the brush keeps its two-color ramp. With more,
                    // the full list replaces it, each stop using its own alpha rule and its c as
                    // the offset.
                    if (shape.p.Count > 2)
                    {
                        linearGradientBrush.GradientStops = new List<GradientStop>();
                        foreach (var stop in shape.p)
                        {
                            var color = Color.FromArgb(
                                shape.UseColorAlpha ? stop.a.ff : (int)(255 * (1 - stop.b)),
                                stop.a.fc,
                                stop.a.fd,
                                stop.a.fe);
                            linearGradientBrush.GradientStops.Add(
                                new GradientStop(color, (float)stop.c));
                        }
                    }

                    brush = linearGradientBrush;
                    break;
                }
                // The path case ignores r and only centers the radial ramp on s (iuh as X, iui as
                // Y).
                case GradientFillType.Path:
                    brush = new RadialGradientBrush(beginStop, endStop,
                        new PointF((float)shape.s.iuh, (float)shape.s.iui));
                    break;
                case GradientFillType.None:
                    break;
            }

            // Only ClipPaths[0] is used; this fill has no ItemClip or flip handling, unlike the
            // solid and pattern fills.
            IClipRegion clip = null;
            if (shape.ClipPaths.Count > 0)
            {
                var path = this.CreateGeometryPath(shape.ClipPaths[0]);
                clip = this.DrawingGraphics.CreateClipRegion(path);
                this.DrawingGraphics.PushClip(clip);
            }
            this.graphics.FillRectangle(fillRect, brush);

            if (clip != null)
            {
                this.DrawingGraphics.PopClip(clip);
            }
        }

        /// <summary>
        /// The HatchBrush colors use alpha ff with UseColorAlpha and 255 otherwise. The
        /// PatternType2 value picks the hatch style from the table below, and a pattern missing
        /// from the table keeps the brush's default style. No clip or transform is applied.
        /// </summary>
        private void FillHatchRectangle(HatchRectangleShape shape)
        {
            if (this.graphics == null)
                return;
            var fillRect = new RectangleF((float)shape.Box.X, (float)shape.Box.Y, (float)shape.Box.Width, (float)shape.Box.Height);
            var brush = new HatchBrush();
            brush.ForeColor = Color.FromArgb(shape.UseColorAlpha ? shape.ForeColor.ff : 255, shape.ForeColor.fc, shape.ForeColor.fd, shape.ForeColor.fe);
            brush.BackColor = Color.FromArgb(shape.UseColorAlpha ? shape.BackColor.ff : 255, shape.BackColor.fc, shape.BackColor.fd, shape.BackColor.fe);

            // The table is fixed and does not follow the names one to one; DarkDown and DarkGrid
            // both give DashedUpwardDiagonal. Changing an entry changes the PDF output for that
            // pattern only.
            switch (shape.Pattern)
            {
                case PatternType2.Gray0625:
                    brush.Style = HatchStyle.ZigZag;
                    break;
                case PatternType2.MediumGray:
                    brush.Style = HatchStyle.LightUpwardDiagonal;
                    break;
                case PatternType2.DarkGray:
                    brush.Style = HatchStyle.Sphere;
                    break;
                case PatternType2.LightGray:
                    brush.Style = HatchStyle.LightVertical;
                    break;
                case PatternType2.DarkHorizontal:
                    brush.Style = HatchStyle.Horizontal;
                    break;
                case PatternType2.DarkVertical:
                    brush.Style = HatchStyle.Vertical;
                    break;
                case PatternType2.DarkDown:
                    brush.Style = HatchStyle.DashedUpwardDiagonal;
                    break;
                case PatternType2.DarkUp:
                    brush.Style = HatchStyle.DashedDownwardDiagonal;
                    break;
                case PatternType2.DarkGrid:
                    brush.Style = HatchStyle.DashedUpwardDiagonal;
                    break;
                case PatternType2.DarkTrellis:
                    brush.Style = HatchStyle.Percent60;
                    break;
                case PatternType2.LightHorizontal:
                    brush.Style = HatchStyle.LightHorizontal;
                    break;
                case PatternType2.LightVertical:
                    brush.Style = HatchStyle.NarrowHorizontal;
                    break;
                case PatternType2.LightDown:
                    brush.Style = HatchStyle.LightDownwardDiagonal;
                    break;
                case PatternType2.LightUp:
                    brush.Style = HatchStyle.Divot;
                    break;
                case PatternType2.LightGrid:
                    brush.Style = HatchStyle.LightGrid;
                    break;
                case PatternType2.LightTrellis:
                    brush.Style = HatchStyle.DiagonalCross;
                    break;
                case PatternType2.Gray125:
                    brush.Style = HatchStyle.DarkHorizontal;
                    break;
            }

            this.graphics.FillRectangle(fillRect, brush);
        }

        /// <summary>
        /// The fill is always opaque (alpha 255). An empty Points array is passed on as an empty
        /// polygon.
        /// </summary>
        private void FillPolygonShape(PolygonShape shape)
        {
            if (this.graphics == null)
                return;
            var points = new PointF[shape.Points.Length];
            for (var i = 0; i < shape.Points.Length; i++)
                points[i] = new PointF((float)shape.Points[i].iuh, (float)shape.Points[i].iui);
            var brush = new SolidBrush(
                Color.FromArgb(255, shape.Color.fc, shape.Color.fd, shape.Color.fe)
            );
            this.graphics.FillPolygon(points, brush);
        }

        /// <summary>
        /// Points must hold at least one entry because Points[0] starts the figure; each later
        /// point adds a straight segment.
        /// </summary>
        private void DrawPolylineShape(PolylineShape shape)
        {
            if (this.graphics == null)
                return;

            var path = this.graphics.CreatePath();
            path.BeginFigure(new PointF((float)shape.Points[0].iuh, (float)shape.Points[0].iui));
            for (var i = 1; i < shape.Points.Length; i++)
                path.AddLine(new PointF((float)shape.Points[i].iuh, (float)shape.Points[i].iui));
            // The pen is built from a color only, so its width is the Pen default; the shape's
            // alpha is not used.
            var p = new Pen(
                Color.FromArgb(255, shape.Color.fc, shape.Color.fd, shape.Color.fe)
            );

            // An open figure, so the last point is not joined back to the first.
            path.EndFigure(FigureEnd.Open);
            this.graphics.DrawPath(path, p);
        }

        /// <summary>
        /// Builds a GcBarcode from the shape, sets per-symbology options and a ScaleFactor,
        /// measures it, then draws a background and the code inside the shape's margins. Any
        /// exception in that sequence makes the shape draw FallbackRun as plain text instead. A
        /// null shape or a null surface draws nothing.
        /// </summary>
        private void DrawBarcodeShape(BarcodeShape qrCode)
        {
            if (this.graphics == null || qrCode == null)
                return;

            try
            {
                // These Helvetica 7-point settings only last until the assignment of CaptionFormat
                // a few statements below.
                var qrTextFormat = new TextFormat() { Font = GrapeCity.Documents.Pdf.StandardFonts.Helvetica, FontSize = 7, SkipNormalization = true };
                var gcBarcode = new GrapeCity.Documents.Barcode.GcBarcode { TextFormat = qrTextFormat, ScaleFactor = 1 };

                gcBarcode.CodeType = qrCode.Symbology;
                gcBarcode.Text = qrCode.Text;
                gcBarcode.Options.CaptionPosition = qrCode.Options.CaptionPosition;
                gcBarcode.Options.TextAlign = qrCode.Options.TextAlign;
                // From here on the caption uses CaptionFormat; the branches below that resolve a
                // font assign it to gcBarcode.TextFormat.Font.
                gcBarcode.TextFormat = qrCode.CaptionFormat;


                // First measurement, with only the shared options set; a branch that does not
                // measure again computes its scale from this size.
                var bs = GrapeCity.Documents.Barcode.EldeRaBarcodeExtension.MeasureBarcode(graphics, gcBarcode);

                // QR codes take their options first, are measured again, and scale by width
                // against the shorter box side, so the square code fits inside the box.
                if (gcBarcode.CodeType == GrapeCity.Documents.Barcode.CodeType.QRCode)
                {
                    gcBarcode.Options.QRCode = qrCode.Options.QRCode;
                    bs = GrapeCity.Documents.Barcode.EldeRaBarcodeExtension.MeasureBarcode(graphics, gcBarcode);
                    // Example: a 100 × 80 box with 5-point margins and a measured width of 35
                    // gives (80 − 10) / 35 = 2.
                    gcBarcode.ScaleFactor = GetSquareBarcodeScale(qrCode, bs.Width);
                }
                else if (gcBarcode.CodeType == GrapeCity.Documents.Barcode.CodeType.DataMatrix)
                {
                    gcBarcode.Options.DataMatrix = qrCode.Options.DataMatrix;
                    bs = GrapeCity.Documents.Barcode.EldeRaBarcodeExtension.MeasureBarcode(graphics, gcBarcode);
                    gcBarcode.ScaleFactor = GetSquareBarcodeScale(qrCode, bs.Height);
                }
                else if (gcBarcode.CodeType == GrapeCity.Documents.Barcode.CodeType.Pdf417)
                {
                    gcBarcode.Options.PDF417 = qrCode.Options.PDF417;
                    bs = GrapeCity.Documents.Barcode.EldeRaBarcodeExtension.MeasureBarcode(graphics, gcBarcode);
                    // Stacked and linear codes scale on whichever box side limits them, comparing
                    // the box's width-to-height ratio with the barcode's; see
                    // GetLinearBarcodeScale.
                    gcBarcode.ScaleFactor = GetLinearBarcodeScale(qrCode, bs.Width / bs.Height, bs.Height, bs.Width);
                }
                else if (gcBarcode.CodeType == GrapeCity.Documents.Barcode.CodeType.EAN_13)
                {
                    gcBarcode.TextFormat.Font = ResolveFont(this.fontCollection, qrCode.CaptionFormat.FontName, false, false);
                    gcBarcode.Options.SupplementNumber = qrCode.Supplement;
                    bs = GrapeCity.Documents.Barcode.EldeRaBarcodeExtension.MeasureBarcode(graphics, gcBarcode);
                    gcBarcode.ScaleFactor = GetLinearBarcodeScale(qrCode, bs.Width / bs.Height, bs.Height, bs.Width);
                }
                else if (gcBarcode.CodeType == GrapeCity.Documents.Barcode.CodeType.Codabar)
                {
                    gcBarcode.Options.CheckSumEnabled = qrCode.Options.CheckSumEnabled;
                    gcBarcode.TextFormat.Font = ResolveFont(this.fontCollection, qrCode.CaptionFormat.FontName, false, false);
                    gcBarcode.Options.SizeOptions.NarrowWideRatio = qrCode.Options.SizeOptions.NarrowWideRatio;
                    bs = GrapeCity.Documents.Barcode.EldeRaBarcodeExtension.MeasureBarcode(graphics, gcBarcode);
                    gcBarcode.ScaleFactor = GetLinearBarcodeScale(qrCode, bs.Width / bs.Height, bs.Height, bs.Width);
                }
                else if (gcBarcode.CodeType == GrapeCity.Documents.Barcode.CodeType.Code39 ||
                         gcBarcode.CodeType == GrapeCity.Documents.Barcode.CodeType.Code39x)
                {
                    gcBarcode.Options.CheckSumEnabled = qrCode.Options.CheckSumEnabled;
                    bs = GrapeCity.Documents.Barcode.EldeRaBarcodeExtension.MeasureBarcode(graphics, gcBarcode);
                    gcBarcode.TextFormat.Font = ResolveFont(this.fontCollection, qrCode.CaptionFormat.FontName, false, false);
                    gcBarcode.ScaleFactor = GetLinearBarcodeScale(qrCode, bs.Width / bs.Height, bs.Height, bs.Width);
                }
                else if (gcBarcode.CodeType == GrapeCity.Documents.Barcode.CodeType.EAN_8 ||
                         gcBarcode.CodeType == GrapeCity.Documents.Barcode.CodeType.Code_93 ||
                         gcBarcode.CodeType == GrapeCity.Documents.Barcode.CodeType.Code93x ||
                         gcBarcode.CodeType == GrapeCity.Documents.Barcode.CodeType.Code_128auto ||
                         gcBarcode.CodeType == GrapeCity.Documents.Barcode.CodeType.Code_128_A ||
                         gcBarcode.CodeType == GrapeCity.Documents.Barcode.CodeType.Code_128_B ||
                         gcBarcode.CodeType == GrapeCity.Documents.Barcode.CodeType.Code_128_C ||
                         gcBarcode.CodeType == GrapeCity.Documents.Barcode.CodeType.UCCEAN128)
                {
                    gcBarcode.TextFormat.Font = ResolveFont(this.fontCollection, qrCode.CaptionFormat.FontName, false, false);
                    gcBarcode.ScaleFactor = GetLinearBarcodeScale(qrCode, bs.Width / bs.Height, bs.Height, bs.Width);
                }
                else if (gcBarcode.CodeType == GrapeCity.Documents.Barcode.CodeType.Code49)
                {
                    gcBarcode.TextFormat.Font = ResolveFont(this.fontCollection, qrCode.CaptionFormat.FontName, false, false);
                    bs = GrapeCity.Documents.Barcode.EldeRaBarcodeExtension.MeasureBarcode(graphics, gcBarcode);
                    gcBarcode.ScaleFactor = GetLinearBarcodeScale(qrCode, bs.Width / bs.Height, bs.Height, bs.Width);
                }

                // Final measurement with the chosen options and scale. A zero or negative size
                // means the code cannot be drawn, and the method returns without drawing anything.
                bs = GrapeCity.Documents.Barcode.EldeRaBarcodeExtension.MeasureBarcode(graphics, gcBarcode);

                // Nothing, not even the background, is drawn for an empty measurement.
                if (bs.Width <= 0 || bs.Height <= 0)
                    return;

                var anchor = new PointF((float)qrCode.Box.X, (float)qrCode.Box.Y);
                var margH = qrCode.MarginLeft;
                var margV = qrCode.MarginBottom;
                var bounds = new RectangleF(anchor, new SizeF((float)qrCode.Box.Width, (float)qrCode.Box.Height));

                var ct = graphics.Transform;

                // Every symbology except QR and DataMatrix is stretched so its measured size fills
                // the box; the square codes keep the size their ScaleFactor gives them.
                if (gcBarcode.CodeType != GrapeCity.Documents.Barcode.CodeType.QRCode
                    && gcBarcode.CodeType != GrapeCity.Documents.Barcode.CodeType.DataMatrix)
                {
                    // The scale is anchored at the box's top-left; a 200 × 50 box with a 100 × 25
                    // measured code gives a factor of 2 on each axis.
                    var scale = Matrix3x2.CreateScale(
                        bounds.Width / bs.Width,
                        bounds.Height / bs.Height,
                        new Vector2(bounds.Left, bounds.Top));
                    // Multiplying on the left applies the scale in the shape's local coordinates,
                    // before the saved transform.
                    graphics.Transform = scale * ct;
                }

                // draw background
                graphics.FillRectangle(new RectangleF(
                    bounds.Left,
                    bounds.Top,
                    bs.Width + margH * 2,
                    bs.Height + margV * 2
                ), new SolidBrush(qrCode.Background));

                // A second stretch replaces the first, now fitting the measured code into the box
                // less its margins, anchored at the inner corner. With a box 200 wide, margH 10
                // and a measured width of 90, the horizontal factor is (200 − 20) / 90 = 2.
                if (gcBarcode.CodeType != GrapeCity.Documents.Barcode.CodeType.QRCode
                    && gcBarcode.CodeType != GrapeCity.Documents.Barcode.CodeType.DataMatrix)
                {
                    var scale =
                        Matrix3x2.CreateScale((bounds.Width - 2 * margH) / bs.Width, (bounds.Height - 2 * margV) / bs.Height, new Vector2(bounds.Left + margH, bounds.Top + margV));
                    graphics.Transform = scale * ct;
                }

                // Draw barcode.
                GrapeCity.Documents.Barcode.EldeRaBarcodeExtension.DrawBarcode(graphics, gcBarcode, new RectangleF(bounds.Left + margH, bounds.Top + margV, bs.Width, bs.Height));

                // Restores the transform that the stretches replaced.
                graphics.Transform = ct;
            }
            catch
            {
                // Unsupported code types, invalid text for a symbology, and measuring or drawing
                // errors all end here, and the caption text is drawn instead of the code.
                this.DrawTextShape(qrCode.FallbackRun);
            }
        }

        /// <summary>
        /// When the box is wider for its height than the barcode (box width/height &gt; ratio), the
        /// height limits: the scale is the height less the top and bottom margins over vsize.
        /// Otherwise the width less the side margins over hsize. Example: a 300 × 50 box (aspect
        /// 6), ratio 4, vsize 20 and 5-point margins give (50 − 10) / 20 = 2.
        /// </summary>
        static float GetLinearBarcodeScale(BarcodeShape qrCode, double ratio, double vsize, double hsize)
        {
            if (qrCode.Box.Width / qrCode.Box.Height > ratio)
            {
                return (float)((qrCode.Box.Height - qrCode.MarginTop - qrCode.MarginBottom) / vsize);
            }
            return (float)((qrCode.Box.Width - qrCode.MarginLeft - qrCode.MarginRight) / hsize);
        }

        /// <summary>
        /// Uses the shorter side of the box less that side's margins, divided by the measured size;
        /// a box 80 wide and 100 high with 5-point side margins and size 35 gives (80 − 10) / 35 =
        /// 2.
        /// </summary>
        static float GetSquareBarcodeScale(BarcodeShape qrCode, double size)
        {
            if (qrCode.Box.Height > qrCode.Box.Width)
            {
                return (float)((qrCode.Box.Width - qrCode.MarginLeft - qrCode.MarginRight) / size);
            }
            return (float)((qrCode.Box.Height - qrCode.MarginTop - qrCode.MarginBottom) / size);
        }

        /// <summary>
        /// Draws the freeform geometry first and then the group's text on top of it. The text goes
        /// through DrawTextCell with ausStandardFeatures false, which sends even one paragraph down
        /// the multi-paragraph path. The transform is saved here and restored after the text as
        /// well.
        /// </summary>
        protected virtual void DrawGroupShape(GroupShape group)
        {
            var transform = this.graphics.Transform;
            this.DrawFreeformShape(group);
            this.DrawTextCell(group.gl, false);
            this.graphics.Transform = transform;
        }

        /// <summary>
        /// Like FillSolidRectangle, except the brush comes from CreateFillBrush with the norm shade
        /// (no lightening or darkening) and the box size. Flip, first clip path and ItemClip are
        /// applied in that order and undone in reverse.
        /// </summary>
        private void FillPatternRectangle(PatternRectangleShape shape)
        {
            if (this.graphics == null)
                return;
            var fillRect = new RectangleF((float)shape.Box.X, (float)shape.Box.Y, (float)shape.Box.Width, (float)shape.Box.Height);
            // CreateFillBrush gives a hatch, solid or gradient brush, and null for textured,
            // picture and group fills.
            var brush = this.CreateFillBrush(shape.aj, FillModes.norm, shape.Box.Width, shape.Box.Height,
                false);

            var currentTransform = this.graphics.Transform;
            this.ApplyFlipSequence(shape.Transforms, currentTransform);

            IClipRegion clip = null;
            if (shape.ClipPaths.Count > 0)
            {
                var path = this.CreateGeometryPath(shape.ClipPaths[0]);
                clip = this.DrawingGraphics.CreateClipRegion(path);
                this.DrawingGraphics.PushClip(clip);
            }

            if (shape.ItemClip.HasValue)
            {
                var clipBounds = shape.ItemClip.Value;

                var clipRegion = this.graphics.CreateClipRegion(new RectangleF((float)clipBounds.X, (float)clipBounds.Y, (float)clipBounds.Width, (float)clipBounds.Height));
                this.graphics.PushClip(clipRegion);
                this.graphics.FillRectangle(fillRect, brush);
                this.graphics.PopClip(clipRegion);
            }
            else
            {
                this.graphics.FillRectangle(fillRect, brush);
            }

            if (clip != null)
            {
                this.DrawingGraphics.PopClip(clip);
            }

            this.graphics.Transform = currentTransform;
        }


        /// <summary>
        /// Loads the picture from fa or ez, applies grayscale when ey is set, and draws it into Box
        /// with an alignment that depends on fj. ICO pictures use their largest frame. SVG pictures
        /// are rasterized, or drawn as vectors when fj is Stretch. The flip sequence and the first
        /// clip path wrap the drawing. A box with zero or negative width or height draws nothing.
        /// </summary>
        protected virtual void DrawPictureShape(PictureFillData pic)
        {
            if (this.graphics == null || pic.Box.Width <= 0 || pic.Box.Height <= 0)
                return;
            RectangleF destRect;
            RectangleF? srcRect = null;
            ImageAlign imageAlign;
            bool flag1 = true, stretch = false, tile = false, flag2 = true;

            // Layout table: None gives top-left placement with no centering or stretch; Center
            // centers without the keep-center flags; Zoom and ZoomToFill stretch; Tile stretches
            // and tiles without keep-center. Stretch and any unlisted value keep the defaults:
            // centered, keep-center set, no stretch.
            switch (pic.fj)
            {
                case ImageLayout.None:
                    flag2 = false;
                    flag1 = false;
                    break;
                case ImageLayout.Center:
                    flag1 = false;
                    break;
                case ImageLayout.Zoom:
                    stretch = true;
                    break;
                case ImageLayout.ZoomToFill:
                    stretch = true;
                    break;
                case ImageLayout.Tile:
                    flag1 = false;
                    stretch = true;
                    tile = true;
                    break;
            }

            destRect = new RectangleF((float)pic.Box.X, (float)pic.Box.Y, (float)pic.Box.Width, (float)pic.Box.Height);

            // flag2 picks centered against top-left placement; flag1 feeds both keep-center
            // options.
            if (flag2)
                imageAlign = new ImageAlign(horizontalAlignment: ImageAlignHorz.Center,
                    verticalAlignment: ImageAlignVert.Center, keepHorizontalCenter: flag1, keepVerticalCenter: flag1,
                    stretchImage: stretch, tileHorizontalLeft: tile, tileVerticalTop: tile);
            else
                imageAlign = new ImageAlign(horizontalAlignment: ImageAlignHorz.Left,
                    verticalAlignment: ImageAlignVert.Top, keepHorizontalCenter: flag1, keepVerticalCenter: flag1,
                    stretchImage: stretch, tileHorizontalLeft: tile, tileVerticalTop: tile);

            // The optional ew rectangle is the source rectangle passed to DrawImage; the
            // background fill and the SVG clip below also use it.
            if (pic.ew.HasValue)
            {
                var rect = new RectangleF((float)pic.ew.Value.X, (float)pic.ew.Value.Y, (float)pic.ew.Value.Width, (float)pic.ew.Value.Height);
                srcRect = rect;
            }

            IImage img = null;

            // A stream in fa takes priority over the bytes in ez. ICO and SVG bytes are not
            // decoded as a plain image, since they are handled by LoadLargestIconFrame,
            // RenderSvgToBitmap or the vector branch.
            if (pic.fa != null)
                img = Image.FromStream(pic.fa, false, 0);
            else
            {
                if (pic.fk != ImageType.ICO && pic.fk != ImageType.SVG)
                    if (pic.ez != null)
                        img = Image.FromBytes(pic.ez);
            }

            GcBitmap bitmap = null;

            // With ey set and an image loaded, a grayscale copy is made with the BT.709 weights,
            // and DrawImage then draws that bitmap instead of img.
            if (pic.ey && img != null)
            {
                bool clip;
                bitmap = img.ToGcBitmap(out clip);
                bitmap.ApplyLicenseKey(PictureData.LicenseKey);
                bitmap.ApplyEffect(GrayscaleEffect.Get(GrayscaleStandard.BT709), null);
            }
            else
            {
                if (pic.fk == ImageType.ICO && pic.ez != null)
                {
                    bitmap = this.LoadLargestIconFrame(pic);
                }
                else if (pic.fk == ImageType.SVG && pic.ez != null)
                {
                    bitmap = this.RenderSvgToBitmap(pic);
                }
            }

            // The transform is saved before the flips so the restore at the end also undoes them;
            // the first clip path is pushed after the flips and so works in the flipped
            // coordinates.
            var transform = this.graphics.Transform;
            this.ApplyFlipSequence(pic.Transforms, transform);
            IClipRegion clip1 = null;
            if (pic.ClipPaths.Count > 0)
            {
                var path = this.CreateGeometryPath(pic.ClipPaths[0]);
                clip1 = this.DrawingGraphics.CreateClipRegion(path);
                this.DrawingGraphics.PushClip(clip1);
            }

            //draw backColor
            if (pic.aj != null && pic.fk != ImageType.SVG)
            {
                // The background is sized by ex and filled over the source rectangle, under the
                // picture. Passing ey makes CreateFillBrush turn its colors gray. SVG pictures get
                // no background here.
                var brush = this.CreateFillBrush(pic.aj, FillModes.norm, pic.ex.Width, pic.ex.Height, pic.ey);
                if (brush != null)
                {
                    this.graphics.FillRectangle(srcRect.Value, brush);
                }
            }

            //ZoomToFill
            if (pic.fj == ImageLayout.ZoomToFill && (img != null || bitmap != null))
            {
                // ZoomToFill keeps the aspect ratio and covers the box: the axis with the larger
                // scale wins, and the other side is lengthened to match. A 200 × 100 box with a
                // 100 × 100 image gives scales 2 and 1, so destRect becomes 200 × 200.
                var scale1 = destRect.Width / (img != null ? img.Width : bitmap.Width);
                var scale2 = destRect.Height / (img != null ? img.Height : bitmap.Height);
                if (scale1 > scale2)
                {
                    destRect = new RectangleF(destRect.X, destRect.Y, destRect.Width, destRect.Height * scale1 / scale2);
                }
                else
                {
                    destRect = new RectangleF(destRect.X, destRect.Y, destRect.Width * scale2 / scale1, destRect.Height);
                }
            }

            // A stretched SVG is drawn as vectors, not as the 3x bitmap. Its view box, or
            // intrinsic size, becomes the coordinate space for the clip rectangle built from
            // srcRect.
            if (pic.fk == ImageType.SVG && pic.fj == ImageLayout.Stretch)
            {
                var svgDocument = GcSvgDocument.FromStream(new MemoryStream(pic.ez));
                var svg = svgDocument.RootSvg;

                System.Drawing.RectangleF targetBounds;

                {
                    if (svg.ViewBox.HasValue)
                    {
                        targetBounds = svg.ViewBox.Value.ToRectangleF();
                    }
                    else
                    {
                        // A document with no intrinsic size is given a 0 0 500 500 view box, and
                        // its size is read again after that change.
                        if (svgDocument.GetIntrinsicSize(SvgLengthUnits.Pixels) ==
                            System.Drawing.SizeF.Empty)
                        {
                            svg.ViewBox = new SvgViewBox(0, 0, 500, 500);
                        }

                        var us = svgDocument.GetIntrinsicSize(SvgLengthUnits.Pixels);
                        targetBounds = new RectangleF(0, 0, us.Width, us.Height);
                    }
                }

                // None lets the SVG stretch to destRect without keeping its aspect ratio.
                svg.PreserveAspectRatio = SvgPreserveAspectRatio.None;

                // The clip rectangle adds the offset of srcRect from destRect to the target
                // origin, unscaled. Its size is the srcRect/destRect ratio times the target
                // extent: a target 500 wide with a srcRect 100 wide inside a destRect 200 wide
                // gives a clip 250 wide. Equal sizes keep the full target extent.
                if (srcRect.HasValue)
                {
                    SvgElement clipPath = new SvgClipPathElement();
                    // A fresh GUID id keeps this clipPath from matching any id already in the
                    // document.
                    clipPath.ID = Guid.NewGuid().ToString();
                    var rect = new SvgRectElement();
                    rect.X = srcRect.Value.X - destRect.X != 0
                        ? new SvgLength(targetBounds.X + srcRect.Value.X - destRect.X)
                        : new SvgLength(targetBounds.X);
                    rect.Y = srcRect.Value.Y - destRect.Y != 0
                        ? new SvgLength(targetBounds.Y + srcRect.Value.Y - destRect.Y)
                        : new SvgLength(targetBounds.Y);
                    rect.Width = srcRect.Value.Width - destRect.Width != 0
                        ? new SvgLength(srcRect.Value.Width / destRect.Width *
                                        targetBounds.Width)
                        : new SvgLength(targetBounds.Width);
                    rect.Height = srcRect.Value.Height - destRect.Height != 0
                        ? new SvgLength(srcRect.Value.Height / destRect.Height *
                                        targetBounds.Height)
                        : new SvgLength(targetBounds.Height);
                    clipPath.Children.Add(rect);
                    svg.Children.Add(clipPath);
                    svg.ClipPath = new SvgReference(clipPath.ID);
                }

                // Grayscale is applied by rewriting colors and embedded images in the SVG tree
                // before drawing.
                if (pic.ey)
                {
                    this.ConvertSvgToGrayscale(svg.Children);
                }

                this.graphics.DrawSvg(svgDocument, destRect, 1);
            }
            else
            {
                // Raster pictures are drawn with opacity 1 − fb, so an fb of 0.3 draws at 0.7. The
                // grayscale or decoded bitmap is used when there is one.
                if (bitmap == null)
                {
                    this.graphics.DrawImage(img, destRect, srcRect, imageAlign, 1 - (float)pic.fb);
                }
                else
                {
                    this.graphics.DrawImage(bitmap, destRect, srcRect, imageAlign, 1 - (float)pic.fb);
                }
            }

            // The clip path is popped before the transform is restored, the reverse of the order
            // they were set.
            if (clip1 != null)
            {
                this.graphics.PopClip(clip1);
            }

            this.graphics.Transform = transform;
        }

        /// <summary>
        /// Finds the frame with the largest pixel area (width × height); the comparison is strict,
        /// so the first of equally large frames wins. The returned bitmap is decoded from a second
        /// GcIco built from the same bytes, which is not disposed here, and has the license key
        /// applied.
        /// </summary>
        protected GcBitmap LoadLargestIconFrame(PictureFillData pic)
        {
            using (var icon = new GcIco(pic.ez))
            {
                var maxSizeIndex = 0;
                for (var i = 0; i < icon.Frames.Count; i++)
                {
                    if (icon.Frames[i].ToGcBitmap(true).Width * icon.Frames[i].ToGcBitmap(true)
                            .Height >
                        icon.Frames[maxSizeIndex].ToGcBitmap(true).Width * icon.Frames[maxSizeIndex]
                            .ToGcBitmap(true).Height)
                        maxSizeIndex = i;
                }

                var image = new GcIco(pic.ez).Frames[maxSizeIndex].ToGcBitmap(true);
                image.ApplyLicenseKey(PictureData.LicenseKey);
                return image;
            }
        }

        /// <summary>
        /// Rasterizes the SVG at three times its intrinsic pixel size, at 288 DPI, onto a white
        /// background. A document with no intrinsic size first gets a 500 × 500 view box, giving a
        /// 1500 × 1500 bitmap.
        /// </summary>
        protected GcBitmap RenderSvgToBitmap(PictureFillData pic)
        {
            var svg = GcSvgDocument.FromStream(new MemoryStream(pic.ez));

            var root = svg.RootSvg;

            if (svg.GetIntrinsicSize(SvgLengthUnits.Pixels) == System.Drawing.SizeF.Empty)
            {
                root.ViewBox = new SvgViewBox(0, 0, 500, 500);
            }

            var size = svg.GetIntrinsicSize(SvgLengthUnits.Pixels);

            float scale = 3f;

            // Adding 0.95 before truncation rounds most fractions up: 100.1 × 3 = 300.3 gives 301,
            // while an exact 300 stays 300.
            var bitmap = new GcBitmap(
                (int)(size.Width * scale + 0.95f),
                (int)(size.Height * scale + 0.95f),
                true,
                (float)(scale * 96F),
                (float)(scale * 96F),
                false
            );

            bitmap.ApplyLicenseKey(PictureData.LicenseKey);

            // White is the background color for transparent parts of the SVG.
            using (var g = bitmap.CreateGraphics(Color.White))
            {
                g.DrawSvg(svg, new PointF(0f, 0f), 1);
            }

            return bitmap;
        }

        /// <summary>
        /// Only data URIs whose part before the first ';' holds an "image/" type are processed.
        /// Percent-encoded text is unescaped, the base64 after the last comma is decoded, and the
        /// result is replaced by a grayscale bitmap reference. Any other href is left as it is.
        /// Invalid base64 makes Convert.FromBase64String throw a FormatException, which reaches the
        /// caller.
        /// </summary>
        private void ConvertSvgImageToGrayscale(SvgImageElement svgImage)
        {
            var str = svgImage.Href.ToString();
            if (string.IsNullOrEmpty(str))
                return;

            var data = new byte[] { };
            if ((!string.IsNullOrEmpty(str) && MatchImageMimeType(str)?.Success == true))
            {
                if (str.Contains("%"))
                    str = Uri.UnescapeDataString(str);
                // With no comma, LastIndexOf gives −1 and the whole string is decoded as base64.
                var length = str.LastIndexOf(",", StringComparison.Ordinal);
                data = Convert.FromBase64String(str.Substring(length + 1));
            }

            // Image副本将图片变成灰度
            if (data.Length == 0)
                return;
            var image = Image.FromBytes(data).ToGcBitmap();
            image.ApplyEffect(GrayscaleEffect.Get(GrayscaleStandard.BT709), null);

            // The new href holds the grayscale bitmap itself in place of the original encoded
            // data.
            svgImage.Href = new SvgReference(image, true);
        }

        /// <summary>
        /// Returns null when the value has no ';'. Otherwise the text before the first ';' is
        /// matched against "image/" plus letters: "data:image/png;base64,..." matches with "png",
        /// and "image/svg+xml" matches with just "svg".
        /// </summary>
        private static Match MatchImageMimeType(string value)
        {
            var endIndex = value.IndexOf(";", StringComparison.Ordinal);
            if (endIndex == -1)
                return null;
            value = value.Substring(0, endIndex);
            return Regex.Match(value, "image/([a-zA-Z]+)", RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// Placeholder shapes produce no output here; derived renderers may override this.
        /// </summary>
        protected virtual void DrawPlaceholderShape(PlaceholderShape shape)
        {
        }

        /// <summary>
        /// When gn is set the flip sequence is applied once for all subpaths. Each subpath in gi is
        /// rebuilt as a path from its commands, filled if it is closed and has a fill mode, and
        /// then stroked if it has an outline. The command handling matches CreateGeometryPath, so a
        /// change to one usually needs the same change in the other.
        /// </summary>
        protected virtual void DrawFreeformShape(GroupShape group)
        {
            var oldTransform = this.DrawingGraphics.Transform;
            if (group.gn)
            {
                this.ApplyFlipSequence(group.Transforms, oldTransform);
            }

            foreach (var subPath in group.gi)
            {
                var p = this.graphics.CreatePath();

                // Tracks the current point, because ArcTo gives only radii and angles and its end
                // point is computed from where the previous command ended. It starts at (0,0).
                var lastPoint = PointF.Empty;
                foreach (var cmd in subPath.e)
                {
                    switch (cmd.a)
                    {
                        case PathCommand.MoveTo:
                        {
                            var cur = (PathMoveSegment)cmd;
                            // Path coordinates are stored in EMU and converted to points.
                            lastPoint = new PointF((float)FontMetrics.EmuToPoints((long)cur.b), (float)FontMetrics.EmuToPoints((long)cur.c));
                            p.BeginFigure(lastPoint);
                            break;
                        }
                        case PathCommand.ArcTo:
                        {
                            var cur = (ArcPathCommand)cmd;
                            // Both angles are divided by 60000 to get degrees, which are converted
                            // to radians below.
                            var sa = cur.g / 60000d;
                            var swingAngle = cur.h / 60000d;

                            // A sweep of exactly ±360 would put the arc's end point on its start
                            // point; 359.9 keeps them apart.
                            if (swingAngle == 360)
                                swingAngle = 359.9;

                            if (swingAngle == -360)
                                swingAngle = -359.9;

                            var startAngle = FontMetrics.DegreesToRadians(sa);
                            var swingAngle1 = FontMetrics.DegreesToRadians(swingAngle);

                            //with current point update
                            var w = FontMetrics.EmuToPoints((long)cur.e);
                            var h = FontMetrics.EmuToPoints((long)cur.f);
                            // An arc with a zero radius adds nothing and leaves the current point
                            // where it was.
                            if (w != 0 && h != 0)
                            {
                                // Large arc is chosen for sweeps over 180 degrees and the
                                // direction follows the sign, which together pick one of the four
                                // arcs through the two end points.
                                var arc = new ArcSegment
                                {
                                    RotationAngle = ((float)cur.i),
                                    SweepDirection = swingAngle >= 0 ? SweepDirection.Clockwise : SweepDirection.CounterClockwise,
                                    Size = new SizeF((float)w, (float)h),
                                    ArcSize = Math.Abs(swingAngle) > 180 ? ArcSize.Large : ArcSize.Small
                                }; 
                                // The rotation i goes through DegreesToRadians, so it is taken as
                                // degrees.
                                var pt = this.ComputeArcEndPoint(lastPoint.X, lastPoint.Y, w, h, FontMetrics.DegreesToRadians(arc.RotationAngle), startAngle, swingAngle1);

                                arc.Point = pt;

                                p.AddArc(arc);
                                lastPoint = pt;
                            }

                            break;
                        }
                        case PathCommand.LnTo:
                        {
                            var cur = (PathMoveSegment)cmd;
                            lastPoint = new PointF((float)FontMetrics.EmuToPoints((long)cur.b), (float)FontMetrics.EmuToPoints((long)cur.c));
                            p.AddLine(lastPoint);
                            break;
                        }
                        case PathCommand.QuadBezTo:
                        {
                            var cur = (CurvePathCommand)cmd;
                            var ctrl1 = cur.d[0];
                            var ctrl = new PointF((float)FontMetrics.EmuToPoints((long)ctrl1.Item1), (float)FontMetrics.EmuToPoints((long)ctrl1.Item2));
                            var ctrl2 = cur.d[1];
                            var pt = new PointF((float)FontMetrics.EmuToPoints((long)ctrl2.Item1), (float)FontMetrics.EmuToPoints((long)ctrl2.Item2));
                            p.AddQuadraticBezier(ctrl, pt);
                            lastPoint = pt;
                            break;
                        }
                        case PathCommand.CubicBezTo:
                        {
                            var cur = (CurvePathCommand)cmd;
                            var ctrl1 = cur.d[0];
                            var ctrl = new PointF((float)FontMetrics.EmuToPoints((long)ctrl1.Item1), (float)FontMetrics.EmuToPoints((long)ctrl1.Item2));
                            var ctrl2 = cur.d[1];
                            var ctrl3 = new PointF((float)FontMetrics.EmuToPoints((long)ctrl2.Item1), (float)FontMetrics.EmuToPoints((long)ctrl2.Item2));
                            var ctrl4 = cur.d[2];
                            var pt = new PointF((float)FontMetrics.EmuToPoints((long)ctrl4.Item1), (float)FontMetrics.EmuToPoints((long)ctrl4.Item2));
                            p.AddBezier(ctrl, ctrl3, pt);
                            lastPoint = pt;
                            break;
                        }
                        case PathCommand.Close:
                            // Close marks the figure closed; IsClosed, checked below, decides
                            // whether this subpath can be filled.
                            p.EndFigure(FigureEnd.Closed);
                            p.Close();
                            break;
                    }
                }

                // Only closed subpaths whose fill mode d is not none are filled; the fill also
                // needs a visible aj.
                if (subPath.d != FillModes.none)
                {
                    if (p.IsClosed)
                    {
                        // fill backColor
                        if (group.aj != null && group.aj.Visible)
                        {
                            // A picture or texture fill with a ClippedPicture is drawn as an image
                            // clipped to this path. Other fills use a brush shaded by the
                            // subpath's d mode and sized by the group box.
                            if (group.ClippedPicture != null && (group.aj.Type == FillType.Textured ||
                                                 group.aj.Type == FillType.Picture))
                            {
                                this.FillClipWithImage(group, p);
                            }
                            else
                            {
                                var brush = this.CreateFillBrush(group.aj, subPath.d, group.Box.Width, group.Box.Height);
                                if (brush != null)
                                {
                                    this.graphics.FillPath(p, brush);
                                }
                            }
                        }
                    }
                }

                //outer line
                if (subPath.b && group.gj.Visible)
                {
                    // Stroked only when the subpath's b flag is set and the line gj is visible.
                    // CreatePen returns null for a visible line with no color, and then nothing is
                    // stroked.
                    var pen = this.CreatePen(group.gj, group.gk, subPath.c);
                    if (pen != null)
                    {
                        this.graphics.DrawPath(p, pen);
                    }
                }
            }

            // Restores the transform saved before the optional flips.
            this.DrawingGraphics.Transform = oldTransform;
        }

        /// <summary>
        /// Renders a chart with the DataVisualization engine into the shape's box. The engine draws
        /// relative to the box's top-left through a ChartRenderSurface. Plugins are registered
        /// before the FlexDV is created, waterfall totals and deleted legend items are marked on
        /// its model, and then it is laid out and rendered. Afterwards the chart's own plugins are
        /// unregistered, the FlexDV is disposed and the transform is restored.
        /// </summary>
        private void DrawChart(ViewModel.ChartShape chart)
        {
            GrapeCity.DataVisualization.Chart.ISize size = DrawingFactory.buildSize(chart.Box.Width,
                chart.Box.Height);

            var oldTransform = this.graphics.Transform;
            // The translation goes first, so the chart engine's origin is the top-left of the box.
            this.graphics.Transform = Matrix3x2.CreateTranslation((float)chart.Box.Left, (float)chart.Box.Top) * oldTransform;


            var pc = new GrapeCity.DataVisualization.Chart.PluginCollection();
            var lv = new GrapeCity.DataVisualization.Chart.SjsLegendViewManagerPlugin();
            // These four plugins come from the chart shape; they are unregistered after rendering.
            pc.register(chart.TextStylesPlugin);
            pc.register(chart.ExtraOptionsPlugin);
            pc.register(chart.RuleActionsPlugin);
            pc.register(chart.SheetPlugin);

            // The second argument true is passed for the built-in plugins but not for the chart's
            // own.
            pc.register(new GrapeCity.DataVisualization.Chart.TrendlineExpressionPlugin(), true);
            pc.register(GrapeCity.DataVisualization.Chart.ExcelIntervalHiddenAxisPlugin.defaultPlugin, true);

            // The legend initializer is registered only when SeriesCollection.b exceeds 1.
            if (chart.fz.SeriesCollection.b > 1)
            {
                pc.register(new GrapeCity.DataVisualization.Chart._ExcelLegendInitializerBuilder(), true);
            }

            if (chart.fz.ChartType == GrapeCity.Documents.Excel.Drawing.ChartType.Waterfall)
            {
                pc.register(GrapeCity.DataVisualization.Chart.ExcelWaterfallOverlayPlugin.defaultPlugin);
            }

            // The surface gets the renderer's graphics and fonts, so chart text resolves through
            // the same font collection as cell text.
            var re = new ChartRenderSurface(this.graphics, this.fontCollection, chart.Box);

            var flex = new GrapeCity.DataVisualization.Chart.FlexDV(chart.fy, size, re, pc, null);

            //add marker according to excel rule
            if (chart.fz.ChartType == GrapeCity.Documents.Excel.Drawing.ChartType.Waterfall)
            {
                // Must run after the FlexDV is built, because it writes into the model that the
                // FlexDV creates.
                MarkWaterfallTotals(chart, flex);
            }

            var chartModel = chart.fz;
            if (chartModel.HasLegend)
            {
                // Each step of this test makes sure the index used next exists: at least one plot
                // area, one legend, and a legend with items.
                if (flex.Model.plotAreas.Count > 0 &&
                    flex.Model.plotAreas[0].legends.Count > 0 &&
                    flex.Model.plotAreas[0].legends[0] is
                        GrapeCity.DataVisualization.Chart.IItemizedLegendModel ilmodel)
                {
                    // Only indexes present in both lists are visited; items beyond the shorter
                    // list keep their visibility.
                    var n = Math.Min(chartModel.Legend.c.Items.Count, ilmodel.items.Count);
                    {
                        for (var i = 0; i < n; ++i)
                        {
                            if (chartModel.Legend.c.Items[i].IsDeleted)
                                ilmodel.items[i].visible = false;
                        }
                    }
                }
            }

            // Layout comes before Render; the changes made to the model above take effect in this
            // pass.
            flex.Layout();
            flex.Render();

            pc.unregister(chart.TextStylesPlugin);
            pc.unregister(chart.ExtraOptionsPlugin);
            pc.unregister(chart.RuleActionsPlugin);
            pc.unregister(chart.SheetPlugin);
            pc.unregister(lv);

            // Disposed only after the plugins are removed from the collection.
            flex.Dispose();

            this.graphics.Transform = oldTransform;
        }


        /// <summary>
        /// Flags data points marked IsTotal in the first series as "Total" points in the first plot
        /// of the first pane of the first plot area. Data point j is matched to model point j by
        /// position. Nothing happens when the series collection is null or SeriesCollection.b is 0.
        /// </summary>
        private static void MarkWaterfallTotals(ViewModel.ChartShape chart, GrapeCity.DataVisualization.Chart.FlexDV flex)
        {
            if (chart.fz.SeriesCollection == null || chart.fz.SeriesCollection.b == 0)
            {
                return;
            }

            var plot = flex.Model.plotAreas[0].plotsPanes[0].plots[0];
            var points = plot.points;

            var dataPoints = chart.fz.SeriesCollection[0].DataPoints;
            for (var j = 0; j < dataPoints.PointCount; j++)
            {
                if (dataPoints[j].IsTotal)
                {
                    var ip = points[j] as GrapeCity.DataVisualization.Chart.IWaterfallPointModel;
                    // Points that do not implement IWaterfallPointModel are skipped.
                    if (ip != null)
                        ip.waterfallType = "Total";
                }
            }
        }

        /// <summary>
        /// Draws a picture or texture clipped to a path. The clip is pushed before the flip
        /// transform and popped after it is restored. In tile mode (Tiled) the image repeats across
        /// the tile rectangles.
        /// </summary>
        protected void FillClipWithImage(GroupShape group, IPath clipPath)
        {
            // The picture's box, in page units, is the destination of the non-tiled draw and the
            // reference for the SVG clip offsets.
            var block = group.ClippedPicture;
            var rcBlock = new RectangleF((float)block.Box.X, (float)block.Box.Y, (float)block.Box.Width, (float)block.Box.Height);
            IImage img = null;
            // A stream takes priority over bytes. For SVG bytes img stays null, since SVG is drawn
            // as a document below.
            if (block.fa != null)
            {
                img = Image.FromStream(block.fa, false, 0);
            }
            else
            {
                if (block.fk != ImageType.SVG)
                    img = Image.FromBytes(block.ez);
            }

            //灰階処理
            if (block.ey && img != null)
            {
                // A grayscale copy replaces img, so the tiled and non-tiled raster draws both use
                // it.
                bool clip;
                var grayImage = img.ToGcBitmap(out clip);
                grayImage.ApplyEffect(GrayscaleEffect.Get(GrayscaleStandard.BT709), null);
                img = grayImage;
            }

            // Top-left placement with no stretch or tiling; tiled output places each tile
            // rectangle itself.
            var imgAlign = new ImageAlign(horizontalAlignment: ImageAlignHorz.Left,
                verticalAlignment: ImageAlignVert.Top, keepHorizontalCenter: true, keepVerticalCenter: true,
                stretchImage: false, tileHorizontalLeft: false, tileVerticalTop: false);

            RectangleF? rect = null;
            if (block.ew.HasValue)
            {
                var rectSrc =
                    new RectangleF((float)block.ew.Value.X, (float)block.ew.Value.Y, (float)block.ew.Value.Width, (float)block.ew.Value.Height);
                rect = rectSrc;
            }

            // The clip is pushed under the transform in force before the flips, so the path
            // outline is not flipped even though the image inside it is.
            var clip1 = this.graphics.CreateClipRegion(clipPath);
            this.graphics.PushClip(clip1);
            var transform = this.graphics.Transform;
            this.ApplyFlipSequence(block.Transforms, transform);
            if (!block.Tiled)
            {
                if (block.fk == ImageType.SVG)
                {
                    var svgDocument = GcSvgDocument.FromStream(new MemoryStream(block.ez));
                    var svg = svgDocument.RootSvg;
                    svg.PreserveAspectRatio = SvgPreserveAspectRatio.None;
                    if (svgDocument.GetIntrinsicSize(SvgLengthUnits.Pixels) == System.Drawing.SizeF.Empty)
                    {
                        svg.ViewBox = new SvgViewBox(0, 0, 500, 500);
                    }

                    var range1 = svgDocument.GetIntrinsicSize(SvgLengthUnits.Pixels);

                    // The clip rectangle sits at the offset of rect from the block. Its width is
                    // (rect.Width − block width) / block width times the intrinsic width, so a
                    // rect 120 wide on a block 100 wide with a 500-wide document gives 100. Equal
                    // sizes keep the full intrinsic extent.
                    if (rect.HasValue)
                    {
                        SvgElement svgClipPath = new SvgClipPathElement();
                        svgClipPath.ID = Guid.NewGuid().ToString();
                        var rect1 = new SvgRectElement();
                        rect1.X = rect.Value.X - rcBlock.X != 0
                            ? new SvgLength(rect.Value.X - rcBlock.X)
                            : new SvgLength(0);
                        rect1.Y = rect.Value.Y - rcBlock.Y != 0
                            ? new SvgLength(rect.Value.Y - rcBlock.Y)
                            : new SvgLength(0);
                        rect1.Width = rect.Value.Width - rcBlock.Width != 0
                            ? new SvgLength((rect.Value.Width - rcBlock.Width) / rcBlock.Width * range1.Width)
                            : new SvgLength(range1.Width);
                        rect1.Height = rect.Value.Height - rcBlock.Height != 0
                            ? new SvgLength((rect.Value.Height - rcBlock.Height) / rcBlock.Height * range1.Height)
                            : new SvgLength(range1.Height);
                        svgClipPath.Children.Add(rect1);
                        svg.Children.Add(svgClipPath);
                        svg.ClipPath = new SvgReference(svgClipPath.ID);
                    }

                    if (block.ey)
                    {
                        this.ConvertSvgToGrayscale(svg.Children);
                    }

                    this.graphics.DrawSvg(svgDocument, rcBlock, 1);
                }
                else
                {
                    this.graphics.DrawImage(img, rcBlock, rect, imgAlign, 1 - (float)block.fb);
                }
            }
            else
            {
                // The bitmap is decoded only to read its pixel size and is disposed at once; the
                // tiles themselves are drawn from img.
                var destBitmap = new GcBitmap(block.ez, 0, null, false);
                double w = FontMetrics.PointsToPixels(destBitmap.PixelWidth);
                double num2 = FontMetrics.PointsToPixels(destBitmap.PixelHeight);
                destBitmap.Dispose();

                // Each tile rectangle comes from the image size, tile scale, offset and alignment;
                // see ComputeTileRectangles.
                var rectDest = this.ComputeTileRectangles(block, w, num2);
                foreach (var destRect in rectDest)
                {
                    // Every tile uses the same source rectangle and opacity 1 − fb.
                    this.graphics.DrawImage(img, destRect, rect, imgAlign, 1 - (float)block.fb);
                }
            }

            // The transform is restored before the clip is popped, the reverse of the order they
            // were set.
            this.graphics.Transform = transform;
            this.graphics.PopClip(clip1);
        }

        /// <summary>
        /// Walks the SVG tree depth first and rewrites colors in place. Images in graphics elements
        /// are rasterized to gray, solid stroke and fill paints become gray, and the color of each
        /// stop element becomes gray. Every element's children are visited, whatever its type.
        /// </summary>
        private void ConvertSvgToGrayscale(SvgElementCollection svgEs)
        {
            foreach (var svge in svgEs)
            {
                var gs = (svge as SvgGraphicsElement);
                if (gs != null)
                {
                    var si = (svge as SvgImageElement);
                    if (si != null)
                    {
                        this.ConvertSvgImageToGrayscale(si);
                    }

                    // Paints with an Href (gradient or pattern references) are kept; their colors
                    // turn gray when the walk reaches the referenced stop elements.
                    if (gs.Stroke != null && gs.Stroke.Href == null)
                    {
                        gs.Stroke = this.ToGrayscalePaint(gs.Stroke);
                    }

                    if (gs.Fill != null && gs.Fill.Href == null)
                    {
                        gs.Fill = this.ToGrayscalePaint(gs.Fill);
                    }
                }
                else
                {
                    var svgStopElement = (svge as SvgStopElement);
                    {
                        if (svgStopElement != null)
                        {
                            if (svgStopElement.StopColor.HasValue)
                            {
                                svgStopElement.StopColor =
                                    this.ToGrayscaleColor(svgStopElement.StopColor.Value);
                            }
                        }
                    }
                }

                ConvertSvgToGrayscale(svge.Children);
            }
        }


        /// <summary>
        /// Gray level 0.299·R + 0.587·G + 0.114·B, rounded; pure red (255,0,0) gives 76. The result
        /// is opaque, so any alpha in the input color is dropped.
        /// </summary>
        private SvgColor ToGrayscaleColor(SvgColor color)
        {
            var c = color.Rgb;
            int g = (int)Math.Round(0.299 * c.R + 0.587 * c.G + 0.114 * c.B);
            return new SvgColor(Color.FromArgb(g, g, g));
        }

        /// <summary>
        /// A Color paint becomes the same weighted gray as ToGrayscaleColor; any other paint type
        /// is replaced by plain Color.Gray.
        /// </summary>
        private SvgPaint ToGrayscalePaint(SvgPaint paint)
        {
            if (paint == null)
                return null;
            if (paint.PaintType == SvgPaintType.Color)
            {
                var c = paint.Color.Rgb;
                int g = (int)Math.Round(0.299 * c.R + 0.587 * c.G + 0.114 * c.B);
                return new SvgPaint(Color.FromArgb(g, g, g));
            }
            return new SvgPaint(Color.Gray);
        }

        /// <summary>
        /// Returns the tile rectangles in row-major order. Tile size is scale (TileScaleX, TileScaleY) times the
        /// image size. Counts are rounded up, for example 100 wide with 30-wide tiles gives 4
        /// columns. A nonzero offset adds one row or column. The offset is taken modulo the tile
        /// size, so TileOffsetX = 45 with 30-wide tiles gives 15.
        /// </summary>
        private RectangleF[] ComputeTileRectangles(PictureFillData pic, double width, double height)
        {
            // Tiles are TileScaleX × width by TileScaleY × height, and the counts cover the ex
            // rectangle.
            var imgWidth = pic.TileScaleX * width;
            var imgHeight = pic.TileScaleY * height;
            var columnCount = (int)Math.Ceiling(pic.ex.Width / imgWidth);
            var rowCount = (int)Math.Ceiling(pic.ex.Height / imgHeight);
            var left = pic.ex.Left;
            var top = pic.ex.Top;

            // calc shiftG
            var offsetX = pic.TileOffsetX - (int)(pic.TileOffsetX / imgWidth) * imgWidth;
            var offsetY = pic.TileOffsetY - (int)(pic.TileOffsetY / imgHeight) * imgHeight;

            //defalut value repeat
            if (pic.TileOffsetX != 0)
            {
                columnCount++;
            }

            if (pic.TileOffsetY != 0)
            {
                rowCount++;
            }

            // Horizontal start. For left alignments a positive offset moves the start left by tile
            // − offset (tile 30, offset 15 gives −15), so a partial tile covers the left edge; a
            // negative offset moves it left by its size. Center alignments center the columns
            // about the box. Right alignments put the last column's right edge at the box's right
            // edge plus the offset.
            switch (pic.TileAlignment)
            {
                case TextureAlignment.TopLeft:
                case TextureAlignment.Left:
                case TextureAlignment.BottomLeft:
                    if (offsetX > 0)
                    {
                        left -= imgWidth - offsetX ;
                    }
                    else
                    {
                        left += offsetX ;
                    }

                    break;
                case TextureAlignment.Top:
                case TextureAlignment.Center:
                case TextureAlignment.Bottom:
                    // columnCount / 2 is integer division. With a box 100 wide, 30-wide tiles and
                    // 4 columns, the start moves left by 2·30 − (100 − 30)/2 = 25.
                    left -= (columnCount / 2 * imgWidth - (pic.ex.Width - imgWidth) / 2 - offsetX);
                    break;
                case TextureAlignment.TopRight:
                case TextureAlignment.Right:
                case TextureAlignment.BottomRight:
                    // Example: 4 columns of 30 in a 100-wide box with no offset move the start
                    // left by 120 − 100 = 20.
                    left -= (columnCount * imgWidth - pic.ex.Width - offsetX);
                    break;
            }

            // The vertical start uses the same three rules on the rows, grouped by top, middle and
            // bottom alignments.
            switch (pic.TileAlignment)
            {
                case TextureAlignment.TopLeft:
                case TextureAlignment.Top:
                case TextureAlignment.TopRight:
                    if (offsetY > 0)
                    {
                        top -= imgHeight - offsetY;
                    }
                    else
                    {
                        top += offsetY;
                    }

                    break;
                case TextureAlignment.Left:
                case TextureAlignment.Center:
                case TextureAlignment.Right:
                    top -= (rowCount / 2 * imgHeight - (pic.ex.Height - imgHeight) / 2 - offsetY);
                    break;
                case TextureAlignment.BottomLeft:
                case TextureAlignment.Bottom:
                case TextureAlignment.BottomRight:
                    top -= (rowCount * imgHeight - pic.ex.Height - offsetY);
                    break;
            }

            // Row-major: tile (row, column) is at index row × columnCount + column.
            var borderList = new RectangleF[columnCount * rowCount];
            for (var rowNo = 0; rowNo < rowCount; rowNo++)
            {
                for (var columnNo = 0; columnNo < columnCount; columnNo++)
                {
                    var rect =
                        new RectangleF((float)(left + columnNo * imgWidth), (float)(top + rowNo * imgHeight),
                            (float)imgWidth, (float)imgHeight);
                    borderList[rowNo * columnCount + columnNo] = rect;
                }
            }

            return borderList;
        }

        /// <summary>
        /// Turns a freeform path into a graphics path, mainly for clip regions. MoveTo starts a
        /// figure, LnTo adds lines, ArcTo adds arcs from radii and angles, the two Bézier commands
        /// add curves, and Close ends the figure. Coordinates are EMU converted to points. The
        /// command handling matches DrawFreeformShape, so keep the two in step.
        /// </summary>
        public IPath CreateGeometryPath(FreeformPath figure)
        {
            var p = this.DrawingGraphics.CreatePath();

            // The current point starts at (0,0), so an ArcTo before any MoveTo is computed from
            // the origin.
            var lastPoint = PointF.Empty;
            foreach (var cmd in figure.e)
            {
                switch (cmd.a)
                {
                    case PathCommand.MoveTo:
                    {
                        var cur = (PathMoveSegment)cmd;
                        lastPoint = new PointF((float)FontMetrics.EmuToPoints((long)cur.b), (float)FontMetrics.EmuToPoints((long)cur.c));
                        p.BeginFigure(lastPoint);
                        break;
                    }
                    case PathCommand.ArcTo:
                    {
                        var cur = (ArcPathCommand)cmd;
                        // Angles are divided by 60000 to get degrees; a full ±360 sweep is clamped
                        // to ±359.9 so the end point differs from the start.
                        var sa = cur.g / 60000d;
                        var swingAngle = cur.h / 60000d;

                        if (swingAngle == 360)
                            swingAngle = 359.9;

                        if (swingAngle == -360)
                            swingAngle = -359.9;

                        var startAngle = FontMetrics.DegreesToRadians(sa);
                        var swingAngle1 = FontMetrics.DegreesToRadians(swingAngle);

                        //with current point update
                        var w = FontMetrics.EmuToPoints((long)cur.e);
                        var h = FontMetrics.EmuToPoints((long)cur.f);
                        // An arc with a zero radius adds nothing and the current point stays where
                        // it was.
                        if (w != 0 && h != 0)
                        {
                            var arc = new ArcSegment
                            {
                                RotationAngle = ((float)cur.i),
                                SweepDirection = swingAngle >= 0 ? SweepDirection.Clockwise : SweepDirection.CounterClockwise,
                                Size = new SizeF((float)w, (float)h),
                                ArcSize = Math.Abs(swingAngle) > 180 ? ArcSize.Large : ArcSize.Small
                            }; 
                            var pt = this.ComputeArcEndPoint(lastPoint.X, lastPoint.Y, w, h, FontMetrics.DegreesToRadians(arc.RotationAngle), startAngle, swingAngle1);

                            arc.Point = pt;

                            p.AddArc(arc); 
                            lastPoint = pt;
                        }

                        break;
                    }
                    case PathCommand.LnTo:
                    {
                        var cur = (PathMoveSegment)cmd;
                        lastPoint = new PointF((float)FontMetrics.EmuToPoints((long)cur.b), (float)FontMetrics.EmuToPoints((long)cur.c));
                        p.AddLine(lastPoint);
                        break;
                    }
                    case PathCommand.QuadBezTo:
                    {
                        var cur = (CurvePathCommand)cmd;
                        var ctrl1 = cur.d[0];
                        var ctrl = new PointF((float)FontMetrics.EmuToPoints((long)ctrl1.Item1), (float)FontMetrics.EmuToPoints((long)ctrl1.Item2));
                        var ctrl2 = cur.d[1];
                        var pt = new PointF((float)FontMetrics.EmuToPoints((long)ctrl2.Item1), (float)FontMetrics.EmuToPoints((long)ctrl2.Item2));
                        p.AddQuadraticBezier(ctrl, pt);
                        lastPoint = pt;
                        break;
                    }
                    case PathCommand.CubicBezTo:
                    {
                        var cur = (CurvePathCommand)cmd;
                        var ctrl1 = cur.d[0];
                        var ctrl = new PointF((float)FontMetrics.EmuToPoints((long)ctrl1.Item1), (float)FontMetrics.EmuToPoints((long)ctrl1.Item2));
                        var ctrl2 = cur.d[1];
                        var ctrl3 = new PointF((float)FontMetrics.EmuToPoints((long)ctrl2.Item1), (float)FontMetrics.EmuToPoints((long)ctrl2.Item2));
                        var ctrl4 = cur.d[2];
                        var pt = new PointF((float)FontMetrics.EmuToPoints((long)ctrl4.Item1), (float)FontMetrics.EmuToPoints((long)ctrl4.Item2));
                        p.AddBezier(ctrl, ctrl3, pt);
                        lastPoint = pt;
                        break;
                    }
                    case PathCommand.Close:
                        p.EndFigure(FigureEnd.Closed);
                        p.Close();
                        break;
                }
            }

            return p;
        }

        /// <summary>
        /// Returns null for a visible line with no color. Otherwise the pen color has tint and
        /// brightness applied and alpha 255 × (1 − Transparency), so a transparency of 0.5 gives
        /// 127. Dash, cap and join map from the line format, ausStandardFeatures overrides all
        /// three, and the width comes from weight.
        /// </summary>
        protected Pen CreatePen(ILineFormat l, double weight, bool ausStandardFeatures)
        {
            if (l.Visible && l.Color.ColorType == SolidColorType.None)
            {
                return null;
            }

            var line = l;


            var lineColor = ChartConverter.ApplyTintAndBrightness(line.Color.TintAndShade, line.Color.Brightness, line.Color, false);

            var pen = new Pen(Color.FromArgb((int)(255 * (1 - line.Transparency)),
                (Color)lineColor));

            // Dash styles without a matching DashStyle get explicit patterns below; unlisted
            // styles keep the pen default.
            switch (line.DashStyle)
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
                // The long-dash styles use custom patterns: LongDash is 10 on, 4 off, and each
                // extra dot adds 1 on, 4 off.
                case LineDashStyle.LongDash:
                    var dash1 = new List<float>();
                    dash1.Add(10);
                    dash1.Add(4);
                    pen.DashPattern = dash1.ToArray();
                    break;
                case LineDashStyle.LongDashDot:
                    var dash2 = new List<float>();
                    dash2.Add(10);
                    dash2.Add(4);
                    dash2.Add(1);
                    dash2.Add(4);
                    pen.DashPattern = dash2.ToArray();
                    break;
                case LineDashStyle.LongDashDotDot:
                    var dash3 = new List<float>();
                    dash3.Add(10);
                    dash3.Add(4);
                    dash3.Add(1);
                    dash3.Add(4);
                    dash3.Add(1);
                    dash3.Add(4);
                    pen.DashPattern = dash3.ToArray();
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

            // Flat and Square caps both become PenLineCap.Square.
            switch (line.CapStyle)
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

            // A Round join becomes MiterClipped; Miter and Bevel map directly.
            switch (line.JoinStyle)
            {
                case LineJoinStyle.Round:
                    pen.LineJoin = PenLineJoin.MiterClipped;
                    break;
                case LineJoinStyle.Miter:
                    pen.LineJoin = PenLineJoin.Miter;
                    break;
                case LineJoinStyle.Bevel:
                    pen.LineJoin = PenLineJoin.Bevel;
                    break;
            }

            //for micro lines
            if (ausStandardFeatures)
            {
                // Forces round caps, miter joins and a solid line, whatever the format says.
                pen.LineCap = PenLineCap.Round;
                pen.LineJoin = PenLineJoin.Miter;
                pen.DashStyle = DashStyle.Solid;
            }

            // Set after all style changes, so weight always decides the width.
            pen.Width = (float)weight;

            return pen;
        }

        /// <summary>
        /// Treats (cx, cy) as the point on an ellipse with radii rx and ry at startAngle, finds the
        /// center, and returns the point reached after sweepAngle. For (10, 0), rx = ry = 10, a
        /// start of 0 and a sweep of 90°, the center is (0, 0) and the end is (0, 10). In y-down
        /// page coordinates a positive sweep turns clockwise, which matches the Clockwise direction
        /// chosen for positive sweeps.
        /// </summary>
        protected PointF ComputeArcEndPoint(double cx, double cy, double rx, double ry, double theta,
            double startAngle, double sweepAngle)
        {
            var (newCx, newCy) = ComputeArcCenter(cx, cy, rx, ry, startAngle);

            //get new point
            var newPointX = newCx + rx * Math.Cos(startAngle + sweepAngle);
            // The end point is found on the unrotated ellipse first; the rotation is applied
            // below.
            var newPointY = newCy + ry * Math.Sin(startAngle + sweepAngle);

            //rotate
            if (Math.Abs(theta) > double.Epsilon)
            {
                var cos = Math.Cos(theta);
                var sin = Math.Sin(theta);

                // The rotation turns the end point about the arc's start point (cx, cy), not about
                // the ellipse center.
                var originX = newPointX - cx;
                var originY = newPointY - cy;

                var newOriginX = originX * cos - originY * sin;
                var newOriginY = originX * sin + originY * cos;

                newPointX = cx + newOriginX;
                newPointY = cy + newOriginY;
            }

            return new PointF((float)newPointX, (float)newPointY);
        }

        /// <summary>
        /// Inverts point = center + (rx·cos θ, ry·sin θ) to find the center from a known point on
        /// the ellipse.
        /// </summary>
        private static (double, double) ComputeArcCenter(double pointX, double pointY, double rx, double ry, double theta)
        {
            var newCenterX = pointX - rx * Math.Cos(theta);
            var newCenterY = pointY - ry * Math.Sin(theta);

            return (newCenterX, newCenterY);
        }

        /// <summary>
        /// Builds a brush from a fill format, with colors lightened or darkened by the shade mode
        /// and made gray when ausStandardFeatures is set. Solid, patterned and gradient fills give
        /// a brush; textured, picture and group fills give null, as does a solid fill with an empty
        /// or None color. Width and height set the aspect ratio used for linear gradient angles.
        /// </summary>
        protected Brush CreateFillBrush(IFillFormat fv, FillModes shade, double width, double height,
            bool ausStandardFeatures = false)
        {
            var f = fv;

            // Group fills are unwrapped through ShapeFill.af.af until a fill of another type is
            // reached; this assumes each group fill is a ShapeFill.
            while (f.Type == FillType.Group)
            {
                f = ((ShapeFill)f).af.af;
            }

            double lighter = 0;
            // Lightness change per shade: lighten +0.15, lightenLess +0.1, darken −0.4, darkenLess
            // −0.2; none and norm leave colors unchanged.
            switch (shade)
            {
                case FillModes.lighten:
                    lighter = 0.15d;
                    break;
                case FillModes.lightenLess:
                    lighter = 0.1d;
                    break;
                case FillModes.darken:
                    lighter = -0.4d;
                    break;
                case FillModes.darkenLess:
                    lighter = -0.2d;
                    break;
                case FillModes.none:
                    break;
                case FillModes.norm:
                    break;
            }

            var patternColor = f.PatternColor.RGB;
            var bg = f.Color.RGB;
            // Only the pattern and background colors are shaded; gradient stop colors are not.
            if (lighter != 0d)
            {
                patternColor = (Color)this.AdjustLightness((ColorValue)patternColor, lighter);
                bg = (Color)this.AdjustLightness((ColorValue)bg, lighter);
            }

            Brush brush = null;

            switch (f.Type)
            {
                case FillType.Solid:

                    // Solid alpha is 255 × (1 − Transparency); the RGB comes from the shaded
                    // background.
                    if (!bg.IsEmpty && f.Color.ColorType != SolidColorType.None)
                        brush = new SolidBrush(Color.FromArgb(
                            (int)(255 * (1 - f.Transparency)),
                            ausStandardFeatures
                                ? ChartConverter.ToGray(bg)
                                : bg));
                    break;
                case FillType.Patterned:

                    // No brush only when both colors are empty; the hatch colors carry no
                    // Transparency.
                    if (!(bg.IsEmpty && patternColor.IsEmpty))
                        brush = new HatchBrush
                        {
                            ForeColor = ausStandardFeatures
                                ? ChartConverter.ToGray(patternColor)
                                : patternColor,
                            BackColor = ausStandardFeatures
                                ? ChartConverter.ToGray(bg)
                                : bg,
                            Style = MapPatternToHatchStyle(f.Pattern)
                        };
                    break;
                case FillType.Gradient:
                {
                    // The first and last stops set the two end colors, using raw RGB without tint
                    // or brightness; a stop at exactly position 0 or 1 then overrides them in the
                    // loop.
                    var start = ausStandardFeatures
                        ? ChartConverter.ToGray(f.GradientStops[0].Color.RGB)
                        : f.GradientStops[0].Color.RGB;
                    var end = ausStandardFeatures
                        ? ChartConverter.ToGray(f.GradientStops[f.GradientStops.Count - 1].Color.RGB)
                        : f.GradientStops[f.GradientStops.Count - 1].Color.RGB;

                    var c1 = Color.FromArgb(
                        (int)(255 * (1 - f.GradientStops[0].Transparency)), start.R, start.G,
                        start.B);
                    var c2 = Color.FromArgb(
                        (int)((1 - f.GradientStops[f.GradientStops.Count - 1].Transparency) * 255),
                        end.R, end.G, end.B);

                    var gradientStops = new List<GradientStop>();

                    foreach (var fv2 in f.GradientStops)
                    {
                        if (fv2.Position == 0)
                        {
                            start = ausStandardFeatures ? ChartConverter.ToGray(fv2.Color.RGB) : fv2.Color.RGB;
                            c1 = Color.FromArgb((int)(255 * (1 - fv2.Transparency)), start.R,
                                start.G, start.B);
                        }

                        if (fv2.Position == 1)
                        {
                            end = ausStandardFeatures ? ChartConverter.ToGray(fv2.Color.RGB) : fv2.Color.RGB;
                            c2 = Color.FromArgb((int)((1 - fv2.Transparency) * 255), end.R, end.G,
                                end.B);
                        }

                        // Unlike the end colors, each listed stop has tint and brightness applied.
                        var stop =
                            (Color)ChartConverter.ApplyTintAndBrightness(fv2.Color.TintAndShade,
                                fv2.Color.Brightness, fv2.Color, ausStandardFeatures);
                        var stop1 = new GradientStop(Color.FromArgb(
                            (int)((1 - fv2.Transparency) * 255), stop.R, stop.G, stop.B), (float)fv2.Position);
                        gradientStops.Add(stop1);
                    }

                    // A circle gradient path gives a radial brush; any other path gives the linear
                    // brush below.
                    if (((ShapeFill)f).GradientPath == GrapeCity.Documents.Excel.Drawing.OOModels.GradientPathType.circle)
                    {
                        var radialGradient = new RadialGradientBrush(c1, c2)
                        {
                            CoverRectangle = true,
                            GradientStops = gradientStops
                        }; 
                        // Variants 1 to 4 put the origin at the top-left, top-right, bottom-left
                        // and bottom-right corners; any other value centers it.
                        switch (f.GradientVariant)
                        {
                            case 1:
                                radialGradient.GradientOrigin = new PointF(0, 0);
                                break;
                            case 2:
                                radialGradient.GradientOrigin = new PointF(1, 0);
                                break;
                            case 3:
                                radialGradient.GradientOrigin = new PointF(0, 1);
                                break;
                            case 4:
                                radialGradient.GradientOrigin = new PointF(1, 1);
                                break;
                            default:
                                radialGradient.GradientOrigin = new PointF(0.5f, 0.5f);
                                break;
                        }

                        // FromCenter always centers the origin, overriding the variant.
                        if (f.GradientStyle == GrapeCity.Documents.Excel.Drawing.GradientStyle.FromCenter)
                            radialGradient.GradientOrigin = new PointF(0.5f, 0.5f);

                        brush = radialGradient; 
                    }
                    else
                    {
                        // The linear brush gets its own stop list, built the same way as the
                        // radial one.
                        var linearGradient = new LinearGradientBrush(c1, c2);

                        var stops = new List<GradientStop>();

                        foreach (var fv2 in f.GradientStops)
                        {
                            var stop =
                                (Color)ChartConverter.ApplyTintAndBrightness(fv2.Color.TintAndShade,
                                    fv2.Color.Brightness, fv2.Color, ausStandardFeatures);
                            var stop1 = new GradientStop(Color.FromArgb(
                                (int)((1 - fv2.Transparency) * 255), stop.R, stop.G, stop.B), (float)fv2.Position);
                            stops.Add(stop1);
                        }

                        linearGradient.GradientStops = stops;
                        double gradientAngle = 0;

                        // FromCenter and FromCorner styles use an angle of 0 here; other styles
                        // use GradientAngle.
                        if (f.GradientStyle != GrapeCity.Documents.Excel.Drawing.GradientStyle.FromCenter &&
                            f.GradientStyle != GrapeCity.Documents.Excel.Drawing.GradientStyle.FromCorner)
                        {
                            // only support linear
                            gradientAngle = f.GradientAngle;
                        }

                        // ratio is height/width, and borderAngle is the box diagonal's angle: a
                        // 200 × 100 box gives about 26.57°.
                        var ratio = height / width;

                        // Only the angle within its quadrant is used; the sector tests below
                        // decide which edge the gradient starts from.
                        var rAngle = FontMetrics.DegreesToRadians(gradientAngle % 90);
                        var borderAngle = FontMetrics.RadiansToDegrees(Math.Atan2(height, width));

                        var startPoint = new PointF();
                        float startPtX = 0, startPtY = 0;
                        // The circle is split into eight sectors at borderAngle, 90, 180 −
                        // borderAngle, 180, 180 + borderAngle, 270 and 360 − borderAngle. Each
                        // sector picks where the gradient axis meets an edge, then projects that
                        // point to where the gradient starts. In a square box, 0° gives a start of
                        // (0, 0.5) and 45° gives (0, 0).
                        if (gradientAngle >= 0 && gradientAngle < borderAngle)
                        {
                            startPoint.X = 0;
                            startPoint.Y = (float)(0.5 - 0.5 * Math.Tan(rAngle) / ratio);
                            startPtX = startPoint.X - startPoint.Y * (float)(Math.Cos(rAngle) * Math.Sin(rAngle) * ratio);
                            startPtY = startPoint.Y * (float)(Math.Cos(rAngle) * Math.Cos(rAngle));
                        }
                        else if (gradientAngle >= borderAngle && gradientAngle < 90)
                        {
                            startPoint.X = (float)(0.5 - 0.5 * Math.Tan(Math.PI / 2 - rAngle) * ratio);
                            startPoint.Y = 0;
                            startPtX = startPoint.X * (float)(Math.Sin(rAngle) * Math.Sin(rAngle));
                            startPtY = startPoint.Y - startPoint.X * (float)(Math.Sin(rAngle) * Math.Cos(rAngle) / ratio);
                        }
                        else if (gradientAngle >= 90 && gradientAngle < 180 - borderAngle)
                        {
                            startPoint.X = (float)(0.5 + 0.5 * Math.Tan(rAngle) * ratio);
                            startPoint.Y = 0;
                            startPtX = startPoint.X + (float)((1 - startPoint.X) * Math.Sin(rAngle) * Math.Sin(rAngle));
                            startPtY = startPoint.Y - (float)((1 - startPoint.X) * Math.Sin(rAngle) * Math.Cos(rAngle) / ratio);
                        }
                        else if (gradientAngle >= 180 - borderAngle && gradientAngle < 180)
                        {
                            startPoint.X = 1;
                            startPoint.Y = (float)(0.5 - 0.5 * Math.Tan(Math.PI / 2 - rAngle) / ratio);
                            startPtX = startPoint.X + (float)(startPoint.Y * Math.Sin(rAngle) * Math.Cos(rAngle) * ratio);
                            startPtY = (float)(startPoint.Y * Math.Sin(rAngle) * Math.Sin(rAngle));
                        }
                        else if (gradientAngle >= 180 && gradientAngle < 180 + borderAngle)
                        {
                            startPoint.X = 1;
                            startPoint.Y = (float)(0.5 + 0.5 * Math.Tan(rAngle) / ratio);
                            startPtX = startPoint.X + (float)((1 - startPoint.Y) * Math.Sin(rAngle) * Math.Cos(rAngle) * ratio);
                            startPtY = startPoint.Y + (float)((1 - startPoint.Y) * Math.Sin(rAngle) * Math.Sin(rAngle));
                        }
                        else if (gradientAngle >= 180 + borderAngle && gradientAngle < 270)
                        {
                            startPoint.X = (float)(0.5 + 0.5 * Math.Tan(Math.PI / 2 - rAngle) * ratio);
                            startPoint.Y = 1;
                            startPtX = startPoint.X + (float)((1 - startPoint.X) * Math.Cos(rAngle) * Math.Cos(rAngle));
                            startPtY = startPoint.Y + (float)((1 - startPoint.X) * Math.Cos(rAngle) * Math.Sin(rAngle) / ratio);
                        }
                        else if (gradientAngle >= 270 && gradientAngle < 360 - borderAngle)
                        {
                            startPoint.X = (float)(0.5 - 0.5 * Math.Tan(rAngle) * ratio);
                            startPoint.Y = 1;
                            startPtX = startPoint.X * (float)(Math.Cos(rAngle) * Math.Cos(rAngle));
                            startPtY = startPoint.Y + (float)(startPoint.X * Math.Cos(rAngle) * Math.Sin(rAngle) / ratio);
                        }
                        else
                        {
                            startPoint.X = 0;
                            startPoint.Y = (float)(0.5 + 0.5 * Math.Tan(Math.PI / 2 - rAngle) / ratio);
                            startPtX = startPoint.X - (float)((1 - startPoint.Y) * Math.Cos(rAngle) * Math.Sin(rAngle) * ratio);
                            startPtY = startPoint.Y + (float)((1 - startPoint.Y) * Math.Cos(rAngle) * Math.Cos(rAngle));
                        }

                        // The end point mirrors the start through the box center (0.5, 0.5), so a
                        // start of (0, 0.5) ends at (1, 0.5).
                        linearGradient.StartPoint = new PointF(startPtX, startPtY);
                        linearGradient.EndPoint = new PointF(1 - startPtX, 1 - startPtY);

                        brush = linearGradient;
                    }

                    break;
                }
                case FillType.Textured:
                    break;
                case FillType.Picture:
                    break;
                case FillType.Group:
                    break;
            }

            return brush;
        }

        /// <summary>
        /// Maps a fill pattern to a hatch style, mostly by name. Cross and DiagonalCross both give
        /// DiagonalCross, and DownwardDiagonal and UpwardDiagonal give the light diagonal styles.
        /// None, Mixed and any unlisted value give LightGrid.
        /// </summary>
        internal static HatchStyle MapPatternToHatchStyle(PatternType type)
        {
            switch (type)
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
                    return HatchStyle.DiagonalCross;
                case PatternType.DownwardDiagonal:
                    return HatchStyle.LightDownwardDiagonal;
                case PatternType.UpwardDiagonal:
                    return HatchStyle.LightUpwardDiagonal;
                case PatternType.DiagonalCross:
                    return HatchStyle.DiagonalCross;
                case PatternType.None:
                case PatternType.Mixed:
                default:

                    return HatchStyle.LightGrid;
            }
        }

        /// <summary>
        /// Follows a rotation angle through the shape's transforms: flip 1 negates it, flip 2 gives
        /// 180 − angle, flip 3 gives 180 + angle, and each tuple's rotation is added after its
        /// flip. The result is normalized to [0, 360). Transforms (30, no flip) then (0, flip 2)
        /// give 150. The defaultValue argument is not read.
        /// </summary>
        private double ComputeTotalRotation(GroupShape shape, double defaultValue)
        {
            double value = 0;

            foreach (var lt in shape.Transforms)
            {
                int flip = lt.Item2;
                double rot = lt.Item1;
                if (flip == 1)
                {
                    value = -value;
                }
                else if (flip == 2)
                {
                    value = 180 - value;
                }
                else if (flip == 3)
                {
                    value = 180 + value;
                }

                value += rot;
            }

            value = value % 360;

            // The % operator keeps the sign in C#, so −30 becomes 330 here.
            if (value < 0)
                value += 360;

            return value;
        }

        /// <summary>
        /// Returns the color unchanged when diff is 0 or fh is set. A positive diff raises k by the
        /// ceiling of (240 − k) × diff; a negative one lowers k by the truncated k × |diff|. With k
        /// = 120, +0.15 gives 138 and −0.4 gives 72; l and m are passed through unchanged.
        /// </summary>
        private ColorValue AdjustLightness(ColorValue bg, double diff)
        {
            if (diff == 0 || bg.fh)
                return bg;


            var color = new HslColor(bg);
            double oldL;

            if (diff > 0)
            {
                oldL = (240 - color.k) * diff;
                return HslColor.FromHls(color.l, color.k + (int)Math.Ceiling(oldL), color.m);
            }

            var newL = color.k * -diff;
            return HslColor.FromHls(color.l, color.k - (int)newL, color.m);
        }

        /// <summary>
        /// Outlines the box with alpha 255 × (1 − TransparencyAmount) and OutlineWidth. The long
        /// dash styles collapse into the standard Dash, DashDot and DashDotDot. The flip sequence
        /// is applied around the draw; no clip is used.
        /// </summary>
        protected virtual void DrawStrokedRectangle(RectangleShape2 shape)
        {
            if (this.graphics == null)
                return;
            var rect = new RectangleF((float)shape.Box.X, (float)shape.Box.Y, (float)shape.Box.Width, (float)shape.Box.Height);
            var p = new Pen(
                Color.FromArgb((int)((1 - shape.TransparencyAmount) * 255), shape.OutlineColor.fc, shape.OutlineColor.fd,
                    shape.OutlineColor.fe), (float)shape.OutlineWidth);
            switch (shape.ev)
            {
                case LineDashStyle.Solid:
                    p.DashStyle = DashStyle.Solid;
                    break;
                case LineDashStyle.SquareDot:
                    p.DashStyle = DashStyle.Dot;
                    break;
                case LineDashStyle.RoundDot:
                    p.DashStyle = DashStyle.Dot;
                    break;
                case LineDashStyle.Dash:
                    p.DashStyle = DashStyle.Dash;
                    break;
                case LineDashStyle.DashDot:
                    p.DashStyle = DashStyle.DashDot;
                    break;
                case LineDashStyle.DashDotDot:
                    p.DashStyle = DashStyle.DashDotDot;
                    break;
                case LineDashStyle.LongDash:
                    p.DashStyle = DashStyle.Dash;
                    break;
                case LineDashStyle.LongDashDot:
                    p.DashStyle = DashStyle.DashDot;
                    break;
                case LineDashStyle.LongDashDotDot:
                    p.DashStyle = DashStyle.DashDotDot;
                    break;
                case LineDashStyle.SysDash:
                    p.DashStyle = DashStyle.Dash;
                    break;
                case LineDashStyle.SysDot:
                    p.DashStyle = DashStyle.Dot;
                    break;
                case LineDashStyle.SysDashDot:
                    p.DashStyle = DashStyle.DashDot;
                    break;
            }

            // Round joins again become MiterClipped, and Flat caps become Square, as in CreatePen.
            switch (shape.eu)
            {
                case LineJoinStyle.Miter:
                    p.LineJoin = PenLineJoin.Miter;
                    break;
                case LineJoinStyle.Round:
                    p.LineJoin = PenLineJoin.MiterClipped;
                    break;
                case LineJoinStyle.Bevel:
                    p.LineJoin = PenLineJoin.Bevel;
                    break;
            }

            switch (shape.et)
            {
                case LineCapStyle.Flat:
                    p.LineCap = PenLineCap.Square;
                    break;
                case LineCapStyle.Square:
                    p.LineCap = PenLineCap.Square;
                    break;
                case LineCapStyle.Round:
                    p.LineCap = PenLineCap.Round;
                    break;
            }

            var oldTransform = this.graphics.Transform;
            this.ApplyFlipSequence(shape.Transforms, oldTransform);
            this.graphics.DrawRectangle(rect, p);

            this.graphics.Transform = oldTransform;
        }


        /// <summary>
        /// Outlines the box, then strokes and fills a triangle from the first three entries of
        /// Points, so Points needs at least three. The stroke is opaque; the fill uses the Color
        /// cast directly.
        /// </summary>
        protected virtual void DrawTriangleShape(TriangleShape shape)
        {
            if (this.graphics == null)
                return;
            var rect = new RectangleF((float)shape.Box.X, (float)shape.Box.Y, (float)shape.Box.Width, (float)shape.Box.Height);
            var p = new Pen(
                Color.FromArgb(255, shape.Color.fc, shape.Color.fd, shape.Color.fe),
                (float)shape.Width);
            this.graphics.DrawRectangle(rect, p);
            var poses = new PointF[3];
            for (var i = 0; i < 3; i++)
                poses[i] = new PointF((float)shape.Points[i].iuh, (float)shape.Points[i].iui);
            this.graphics.DrawPolygon(poses, p);
            this.graphics.FillPolygon(poses, (Color)shape.Color);
        }

        protected virtual void DrawEllipseShape(EllipseShape shape)
        {
            if (this.graphics == null)
                return;
            // Outlined false strokes the ellipse with Width; Outlined true fills it with no
            // stroke.
            if (!shape.Outlined)
                this.DrawEllipseOutline(shape);
            else
                this.FillEllipseShape(shape);
        }

        private void DrawEllipseOutline(EllipseShape shape)
        {
            var rc = new RectangleF((float)shape.Box.X, (float)shape.Box.Y, (float)shape.Box.Width, (float)shape.Box.Height);
            var p = new Pen(
                Color.FromArgb(255, shape.Color.fc, shape.Color.fd, shape.Color.fe),
                (float)shape.Width);
            this.graphics.DrawEllipse(rc, p);
        }

        private void FillEllipseShape(EllipseShape shape)
        {
            var rc = new RectangleF((float)shape.Box.X, (float)shape.Box.Y, (float)shape.Box.Width, (float)shape.Box.Height);
            this.graphics.FillEllipse(rc,
                Color.FromArgb(255, shape.Color.fc, shape.Color.fd, shape.Color.fe));
        }

        /// <summary>
        /// Outlines the marker box. When MarkerImage is set, it is drawn 12 × 12 just outside the
        /// chosen side. Otherwise a vector mark is drawn there: a circle of radius 6 and a
        /// twelve-point cross both centered 6 points in from startX, filled together as one path.
        /// </summary>
        protected virtual void DrawAxisMarker(AxisMarkerShape marker)
        {
            if (this.graphics == null)
                return;
            var rc = new RectangleF((float)marker.Box.X, (float)marker.Box.Y, (float)marker.Box.Width, (float)marker.Box.Height);
            var p = new Pen(
                Color.FromArgb(255, marker.Color.fc, marker.Color.fd, marker.Color.fe),
                (float)marker.OutlineWidth);
            this.graphics.DrawRectangle(rc, p);
            PointF lt;
            if (marker.MarkerImage != null)
            {
                RectangleF lcRect;
                if (marker.Side == AnchorPosition.OutsideLeft)
                {
                    // The image's right edge stops 1.5 points left of the box, and it is centered
                    // vertically: Y + height/2 − 6.
                    var x = (float)(marker.Box.X - 12 - 1.5);
                    var y = (float)(marker.Box.Y + marker.Box.Height / 2 - 6.0);
                    lcRect = new RectangleF(x, y, 12, 12);
                }
                else
                {
                    // On any side other than OutsideLeft the image starts 1.5 points right of the
                    // box.
                    var x = (float)(marker.Box.X + 1.5 + marker.Box.Width);
                    var y = (float)(marker.Box.Y + marker.Box.Height / 2 - 6.0);
                    lcRect = new RectangleF(x, y, 12, 12);
                }

                this.graphics.DrawImage(marker.MarkerImage, lcRect, null, ImageAlign.StretchImage);
            }
            else
            {
                float startX = 0;
                float startY = (float)(marker.Box.Y + marker.Box.Height / 2);
                if (marker.Side == AnchorPosition.OutsideLeft)
                {
                    // The circle spans startX to startX + 12, so on the left it ends 2 points
                    // before the box.
                    startX = (float)marker.Box.X - 14;
                }
                else if (marker.Side == AnchorPosition.OutsideRight)
                {
                    startX = (float)marker.Box.X + 2 + (float)marker.Box.Width;
                }
                else
                {
                    // Sides other than the two outside ones draw only the box outline.
                    return;
                }

                // A computed start of exactly 0 also draws nothing.
                if (startX == 0)
                    return;

                var fm = new PointF[12];
                fm[0] = new PointF(startX + 2.5f, startY - 2.5f);
                fm[1] = new PointF(startX + 3.5f, startY - 3.5f);
                fm[2] = new PointF(startX + 6f, startY - 1);
                fm[3] = new PointF(startX + 8.5f, startY - 3.5f);
                fm[4] = new PointF(startX + 9.5f, startY - 2.5f);
                fm[5] = new PointF(startX + 7, startY);
                fm[6] = new PointF(startX + 9.5f, startY + 2.5f);
                fm[7] = new PointF(startX + 8.5f, startY + 3.5f);
                fm[8] = new PointF(startX + 6f, startY + 1);
                fm[9] = new PointF(startX + 3.5f, startY + 3.5f);
                fm[10] = new PointF(startX + 2.5f, startY + 2.5f);
                fm[11] = new PointF(startX + 5, startY);
                // The circle figure starts at its leftmost point; the cross is added as a second
                // figure in the same path.
                var path = this.graphics.CreatePath();
                lt = PointF.Empty;
                lt = new PointF(startX, startY);
                path.BeginFigure(lt);
                for (var i = 0; i < 4; i++)
                {
                    // Starting angles 180, 270, 0 and 90 trace four quarter arcs clockwise around
                    // the center (startX + 6, startY) and end back at the leftmost point.
                    var start = (i * 90 + 180) % 360;
                    var run = 90d;

                    if (run == 360)
                        run = 359.9;

                    if (run == -360)
                        run = -359.9;

                    var startAngle = FontMetrics.DegreesToRadians(start);
                    var swingAngle = FontMetrics.DegreesToRadians(run);

                    //with current point update
                    var w = markerArcRadius;
                    var h = markerArcRadius;

                    var arc = new ArcSegment
                    {
                        RotationAngle = (float)0,
                        SweepDirection = run >= 0 ? SweepDirection.Clockwise : SweepDirection.CounterClockwise,
                        Size = new SizeF((float)w, (float)h),
                        ArcSize = Math.Abs(run) > 180 ? ArcSize.Large : ArcSize.Small
                    }; 
                    var pt = this.ComputeArcEndPoint(lt.X, lt.Y, w, h, FontMetrics.DegreesToRadians(arc.RotationAngle), startAngle, swingAngle);

                    arc.Point = pt;

                    path.AddArc(arc);

                    lt = pt;
                }

                path.EndFigure(FigureEnd.Closed);
                // The cross starts at fm[0], passes through all twelve points and returns to
                // fm[0].
                path.BeginFigure(fm[0]);
                for (var i = 0; i < 12; i++)
                {
                    path.AddLine(fm[i]);
                }

                path.AddLine(fm[0]);

                path.EndFigure(FigureEnd.Closed);

                path.Close();
                this.graphics.FillPath(path, (Color)marker.Color);
            }
        }

        /// <summary>
        /// When ItemClip is set, the whole run, rotated or not, is drawn inside that rectangle.
        /// </summary>
        protected virtual void DrawTextShape(ViewModel.RichTextRun text)
        {
            if (text.ItemClip.HasValue)
            {
                var clipBounds = text.ItemClip.Value;
                var clipRegion = this.graphics.CreateClipRegion(new RectangleF((float)clipBounds.X, (float)clipBounds.Y, (float)clipBounds.Width, (float)clipBounds.Height));
                this.graphics.PushClip(clipRegion);
                this.DrawTextContent(text);
                this.graphics.PopClip(clipRegion);
            }
            else
            {
                this.DrawTextContent(text);
            }
        }

        /// <summary>
        /// Builds one TextFormat from the run's font with kerning off and the size in graphic
        /// units. Angles strictly between 0 and 180, except 90, go to DrawRotatedText. Every other
        /// rotation goes through a TextLayout that may be turned, trimmed with an ellipsis, shrunk
        /// to fit or shifted for overflow before drawing. The graphics transform is restored after
        /// the layout is drawn.
        /// </summary>
        private void DrawTextContent(ViewModel.RichTextRun text)
        {
            var tf = new TextFormat
            {
                    RecalcFontSizeForFallbackFonts = false,
                    UseTypoMetrics = true,
                    FontSizeInGraphicUnits = true,
                    SkipNormalization = true,
                    FontFeatures = new[]
                    {
                        new FontFeature(FeatureTag.KerningEnabled, false),
                        new FontFeature(FeatureTag.VerticalKerningEnabled, false),
                    }
                };

            var standardFontWithFullFontName = false;
            var fontName = text.Font.Name;
            // Leading '@' characters are stripped ("@Name" becomes "Name"), and their presence
            // selects the vertical-flow branch below.
            while (fontName != null && fontName.StartsWith("@", StringComparison.Ordinal))
            {
                standardFontWithFullFontName = true;
                fontName = fontName.Substring(1);
            }

            tf.Font = ResolveFont(this.fontCollection, fontName, text.Font.Bold, text.Font.Italic);
            if (text.Font.Bold && text.Font.Italic)
            {
                tf.FontStyle = FontStyle.Bold | FontStyle.Italic;
            }
            else if (text.Font.Bold)
            {
                tf.FontStyle = FontStyle.Bold;
            }
            else if (text.Font.Italic)
            {
                tf.FontStyle = FontStyle.Italic;
            }

            // Text with rotation 255 and '@' fonts get no underline; strikethrough is still
            // applied.
            if (!standardFontWithFullFontName && text.Rotation != 255)
            {
                if (text.Font.Underline == UnderlineType.Single ||
                    text.Font.Underline == UnderlineType.SingleAccounting)
                {
                    tf.Underline = true;
                }
                else if (text.Font.Underline == UnderlineType.Double ||
                         text.Font.Underline == UnderlineType.DoubleAccounting)
                {
                    tf.DoubleUnderline = true;
                }
            }

            tf.Strikethrough = text.Font.Strikethrough;
            tf.FontSize = (float)text.FontSize;
            // Only fc, fd and fe are used, with alpha fixed at 255.
            tf.ForeColor = Color.FromArgb(255, text.Color.fc, text.Color.fd, text.Color.fe);

            var align = this.ToTextAlignment(text.HorizontalAlign);
            var paraAlign = this.ToParagraphAlignment(text.VerticalAlign);

            // Justified or distributed alignment in either direction forces wrapping even when
            // Wrap is false.
            var wordWrap = text.Wrap || align == TextAlignment.Justified ||
                           align == TextAlignment.Distributed ||
                           paraAlign == ParagraphAlignment.Justified ||
                           paraAlign == ParagraphAlignment.Distributed;
            // Angles of 0, 90, 180, 255 and any value outside these ranges go through the
            // TextLayout below.
            if ((text.Rotation > 0 && text.Rotation < 90) || (text.Rotation > 90 && text.Rotation < 180))
            {
                this.DrawRotatedText(text.Text, text.LayoutBox, tf, text.Rotation, align, paraAlign, wordWrap);
            }
            else
            {
                var tl = this.DrawingGraphics.CreateTextLayout();

                if (this.fontCollection is FontCollection)
                {
                    tl.FontCollection = this.fontCollection as FontCollection;
                }

                tl.TextAlignment = align;
                tl.ParagraphAlignment = paraAlign;
                // No extra spacing between characters for justification.
                tl.JustifiedTextExtension = 0;
                tl.MaxWidth = (float)text.LayoutBox.Width;
                tl.MaxHeight = (float)text.LayoutBox.Height;
                tl.LineBreakingRules = LineBreakingRules.Simplified;
                // EastAsianExcel when text extension is enabled, Excel otherwise.
                tl.TextExtensionStrategy = this.GetTextExtensionStrategy();
                if (text.JustifyLastLine)
                {
                    tl.JustifyLastLine = true;
                }

                if (text.TrimByCharacter)
                {
                    tl.TrimmingGranularity = TrimmingGranularity.Character;
                }

                tl.WrapMode = wordWrap ? WrapMode.WordWrap : WrapMode.NoWrap;

                // Wrapped text takes its line spacing from FontScaleTable for the resolved font,
                // or 1.15 when no font was found.
                if (wordWrap)
                {
                    if (tf.Font != null)
                        tl.LineSpacingScaleFactor = (float)FontScaleTable.GetFontScale(tf.Font.FullFontName);
                    else
                        tl.LineSpacingScaleFactor = 1.15f;
                }

                // Saved because the rotation branches below change Transform; it is restored after
                // drawing.
                var t = this.graphics.Transform;

                var anchor = new PointF((float)text.LayoutBox.X, (float)text.LayoutBox.Y);

                // Rotation 255 flows vertically: right to left when the text contains East Asian
                // characters, left to right otherwise. Alignment is remapped for vertical flow and
                // glyphs are spaced with verticalGlyphAdvance.
                if (text.Rotation == 255)
                {
                    var isEa = this.ContainsEastAsianText(text.Text);

                    tl.FlowDirection = isEa ? FlowDirection.VerticalRightToLeft : FlowDirection.VerticalLeftToRight;

                    tl.TextAlignment = this.ToVerticalTextAlignment(text.VerticalAlign, text.Rotation);
                    tl.ParagraphAlignment = this.ToVerticalParagraphAlignment(text.HorizontalAlign, text.Rotation, tl.FlowDirection);

                    tl.LineSpacingScaleFactor = 1.2f;
                    tf.GlyphAdvanceFactor = this.verticalGlyphAdvance;
                }
                else if (standardFontWithFullFontName)
                {
                    // An '@' font flows vertically right to left whatever the rotation.
                    tl.FlowDirection = FlowDirection.VerticalRightToLeft;
                    tl.LineSpacingScaleFactor = 1.2f;
                    // Rotation 90 turns the layout 180 degrees about the box center; rotation 180
                    // adds no turn; any other rotation swaps the box sides and turns −90 degrees.
                    if (text.Rotation == 90)
                    {
                        var rotatedAnchor = new PointF(anchor.X + tl.MaxWidth.Value / 2,
                            anchor.Y + tl.MaxHeight.Value / 2);

                        tl.TextAlignment = this.ToVerticalTextAlignment(text.VerticalAlign, text.Rotation);
                        tl.ParagraphAlignment = this.ToVerticalParagraphAlignment(text.HorizontalAlign, text.Rotation, tl.FlowDirection);

                        graphics.Transform = Matrix3x2.CreateTranslation(-rotatedAnchor.X, -rotatedAnchor.Y) *
                                        Matrix3x2.CreateRotation((float)Math.PI) *
                                        Matrix3x2.CreateTranslation(rotatedAnchor.X,
                                            rotatedAnchor.Y) *
                                        this.graphics.Transform
                            ;
                    }
                    else if (text.Rotation == 180)
                    {
                        tl.TextAlignment = this.ToVerticalTextAlignment(text.VerticalAlign, text.Rotation);
                        tl.ParagraphAlignment = this.ToVerticalParagraphAlignment(text.HorizontalAlign, text.Rotation, tl.FlowDirection);
                    }
                    else
                    {
                        // Both side margins become the width of "0" at the run's size.
                        tl.MarginRight = tl.MarginLeft =
                                (float)(this.MeasureText(fontName, text.FontSize, text.Font.Bold,
                                    text.Font.Italic)).Width;
                        var tmp = tl.MaxWidth;
                        tl.MaxWidth = tl.MaxHeight;
                        tl.MaxHeight = tmp;

                        var rotatedAnchor = new PointF(anchor.X + tl.MaxWidth.Value / 2,
                            anchor.Y + tl.MaxHeight.Value / 2);

                        // For a box 100 wide and 40 high, the swapped layout is 40 × 100 and delta
                        // is 20 − 50 = −30; the translation shifts by −delta so the turned box
                        // covers the original one.
                        var delta = (tl.MaxWidth / 2 - tl.MaxHeight / 2).Value;

                        graphics.Transform = Matrix3x2.CreateTranslation(-rotatedAnchor.X - delta,
                                -rotatedAnchor.Y - delta) *
                            Matrix3x2.CreateRotation((float)(-(Math.PI / 2))) *
                            Matrix3x2.CreateTranslation(rotatedAnchor.X, rotatedAnchor.Y) *
                            this.graphics.Transform;
                    }
                }
                else if (text.Rotation == 90 || text.Rotation == 180)
                {
                    // Rotations 90 and 180 without an '@' font swap the box sides and turn the
                    // layout ±90 degrees; see ApplyVerticalRotation.
                    this.ApplyVerticalRotation(text, tl, tf);
                }

                var txt = text.Text;

                // The character ellipsis needs a clip rectangle, whose width is the limit.
                if (text.Overflow == TextOverflowMode.CharacterEllipsis && text.ItemClip.HasValue)
                {
                    txt = this.ApplyCharacterEllipsis(text.ItemClip.Value.Width, tf, txt);
                }

                // Rotation 255 text is split at brackets so they are laid sideways; other text is
                // appended as one run.
                this.AppendText(tl, text.Rotation, txt, tf);

                // Text that ends in a newline gets one more empty line when wrapping.
                if (this.EndsWithLineBreak(wordWrap, txt))
                {
                    tl.AppendLine(tf);
                }

                // The first layout measures the content; the shrink and overflow steps below lay
                // it out again when they change it.
                tl.PerformLayout(true);

                var shrunk = false;
                // Shrinks unwrapped text, and wrapped text only when the settings allow it, and
                // only if the content overflows either side.
                if (text.ShrinkToFit)
                {
                    if (!text.Wrap ||
                        (text.Wrap && this.shrinkToFitSettings != null && this.shrinkToFitSettings.CanShrinkToFitWrappedText))
                    {
                        if (tl.ContentHeight > tl.MaxHeight.Value ||
                            tl.ContentWidth > tl.MaxWidth.Value)
                        {
                            this.ShrinkTextToFit(tl, text, tf);
                            shrunk = true;
                        }
                    }
                }

                // Multi-line wrapped text that was not shrunk may still overflow, so the anchor is
                // moved by the alignment-based excess and the limit is raised to the content size,
                // keeping all lines laid out.
                if (!shrunk && wordWrap && tl.Lines.Count > 1)
                {
                    if (text.Rotation == 0 && tl.MaxHeight != null &&
                        tl.ContentHeight > tl.MaxHeight.Value)
                    {
                        // Skipped when the box is no taller than the first line.
                        if (tl.MaxHeight.Value > tl.Lines[0].Height)
                        {
                            var delta = this.ComputeVerticalOverflow(tl);

                            anchor.Y -= delta;

                            tl.MaxHeight = tl.ContentHeight;
                            tl.PerformLayout(true);
                        }
                    }

                    // workaround for drawingML
                    if (text.Rotation == 255 && tl.MaxWidth != null &&
                        tl.ContentWidth > tl.MaxWidth.Value)
                    {
                        // The same correction along X for rotation 255, where lines stack across
                        // the box.
                        if (tl.MaxWidth.Value > tl.Lines[0].Width)
                        {
                            var delta = this.ComputeHorizontalOverflow(tl);

                            anchor.X -= delta;

                            tl.MaxWidth = tl.ContentWidth;
                            tl.PerformLayout(true);
                        }
                    }
                }

                // Set after any shrink, so it records the size actually drawn.
                this.LastFontSize = tf.FontSize;
                this.graphics.DrawTextLayout(tl, anchor);
                this.graphics.Transform = t;
            }
        }

        /// <summary>
        /// True only when wrapping and the last character is '\n'; empty or null text gives false.
        /// </summary>
        private bool EndsWithLineBreak(bool verWrap, string txt)
        {
            if (!verWrap || string.IsNullOrEmpty(txt))
                return false;

            return txt[txt.Length - 1] == '\n';
        }

        private static bool IsBracketChar(char c)
        {
            return Array.IndexOf(bracketChars, c) >= 0;
        }

        /// <summary>
        /// 符号
        /// </summary>
        private static List<string> SplitBrackets(string str)
        {
            // Splits text so each bracket stands alone: "a(bc)" gives "a", "(", "bc", ")". Empty
            // or null input gives an empty list.
            var chunks = new List<string>();

            if (string.IsNullOrEmpty(str))
                return chunks;

            var buf = new StringBuilder();
            for (var i = 0; i < str.Length; i++)
            {
                var c = str[i];
                if (IsBracketChar(c))
                {
                    if (buf.Length > 0)
                    {
                        chunks.Add(buf.ToString());
                        buf.Clear();
                    }
                    chunks.Add(c.ToString());
                }
                else
                {
                    buf.Append(c);
                }
            }

            if (buf.Length > 0) chunks.Add(buf.ToString());
            return chunks;
        }

        /// <summary>
        /// Copies the listed properties into a new TextFormat. FontFeatures is an array reference,
        /// so both formats share it. Properties not listed, such as UprightInVerticalText and
        /// SidewaysInVerticalText, keep their defaults in the copy.
        /// </summary>
        private static TextFormat CloneFormat(TextFormat format)
        {
            return new TextFormat
            {
                RecalcFontSizeForFallbackFonts = format.RecalcFontSizeForFallbackFonts,
                UseTypoMetrics = format.UseTypoMetrics,
                FontSizeInGraphicUnits = format.FontSizeInGraphicUnits,
                SkipNormalization = format.SkipNormalization,
                FontFeatures = format.FontFeatures,
                Font = format.Font,
                FontStyle = format.FontStyle,
                Strikethrough = format.Strikethrough,
                Underline = format.Underline,
                DoubleUnderline = format.DoubleUnderline,
                Subscript = format.Subscript,
                Superscript = format.Superscript,
                ForeColor = format.ForeColor,
                FontSize = format.FontSize,
                GlyphAdvanceFactor = format.GlyphAdvanceFactor,
            };
        }

        private TextExtensionStrategy GetTextExtensionStrategy()
        {
            if (!this.enableTextExtension)
                return TextExtensionStrategy.Excel;
            return TextExtensionStrategy.EastAsianExcel;
        }

        /// <summary>
        /// Draws text at an oblique angle by laying it out line by line. It rotates about the box's
        /// top-left, fits the line length to the box with the sine and cosine of the angle, shifts
        /// wrapped lines along the slant, then moves the whole block by the alignment. Box width
        /// and height swap roles: w is the height and h the width.
        /// </summary>
        private void DrawRotatedText(string text, RectD pos, TextFormat tf, double verticalMode,
            TextAlignment align, ParagraphAlignment paraAlign, bool verWrap)
        {
            var t = this.graphics.Transform;
            var anchor = new PointF((float)pos.X, (float)pos.Y);
            var w = (float)pos.Height;
            var h = (float)pos.Width;

            // Angles between 90 and 180 rotate by angle − 90 (positive); angles between 0 and 90
            // rotate by −angle. So 30 gives −30° and 120 gives +30°.
            var isReverse = verticalMode > 90 && verticalMode < 180;
            var rv = isReverse ? verticalMode - 90 : -verticalMode;
            var degree = (float)(rv * Math.PI / 180);

            var radian = Math.Abs(rv * Math.PI / 180);
            var cos = (float)Math.Cos(radian);
            var sin = (float)Math.Sin(radian);
            this.graphics.Transform = Matrix3x2.CreateRotation(degree, new Vector2(anchor.X, anchor.Y)) * this.graphics.Transform;

            // fontHeight is the "0" height from MeasureText, not a full line height.
            var fontHeight = (float)this.MeasureText(tf.Font.FullFontName, tf.FontSize, tf.Font.FontBold,
                tf.Font.FontItalic).Height;

            var ha = fontHeight * cos;
            // Length available to a line along the slant: with w = 100, fontHeight 12 and 30°, ha
            // is 10.39 and the length is (100 − 10.39) / 0.5 ≈ 179.2. The angle is never 0 here,
            // so the sine is not 0.
            var actualWidth = (w - ha) / sin;

            var totalHeight = 0f;
            var totalWidth = 0f;
            var lines = new List<Tuple<string, PointF>>();
            // Wrapped text is laid out once to find the line breaks; each line is then drawn
            // separately with DrawString.
            if (verWrap)
            {
                var tl = this.DrawingGraphics.CreateTextLayout();
                if (this.fontCollection is FontCollection)
                {
                    tl.FontCollection = this.fontCollection as FontCollection;
                }

                tl.DefaultFormat.Font = tf.Font;
                tl.DefaultFormat.FontSize = tf.FontSize;
                tl.JustifiedTextExtension = 0;
                tl.MaxWidth = actualWidth;
                tl.WrapMode = WrapMode.WordWrap;
                tl.LineSpacingScaleFactor = 1.15f;

                tl.LineBreakingRules = LineBreakingRules.Simplified;
                tl.Append(text);
                tl.PerformLayout(true);

                totalWidth = tl.ContentWidth;
                totalHeight = tl.ContentHeight;
                var tag = (float)Math.Tan(radian);
                var offsetX = 0f;
                var noFirst = true;
                foreach (var line in tl.Lines)
                {
                    if (line.GlyphRuns != null)
                    {
                        var sb = new StringBuilder();
                        foreach (var glyph in line.GlyphRuns)
                        {
                            // Rebuilds each line's text from the code point ranges of its glyph
                            // runs.
                            sb.Append(text, glyph.CodePointIndex, glyph.CodePointCount);
                        }

                        var s = sb.ToString();

                        // The first line stays at X offset 0. Each later line moves by its Y
                        // position × tan(angle), negated for reversed angles, so the lines follow
                        // the slant.
                        if (noFirst)
                            noFirst = false;
                        else
                            offsetX = (isReverse ? -line.Position : line.Position) * tag;

                        lines.Add(new Tuple<string, PointF>(s, new PointF(offsetX, line.Position)));
                    }
                }
            }
            else
            {
                // Unwrapped text is a single line measured with MeasureString.
                lines.Add(new Tuple<string, PointF>(text, new PointF(0, 0)));

                totalWidth = this.graphics.MeasureString(text, tf).Width;
                totalHeight = fontHeight;
            }


            // Rotated extents: extraX is the block's height projected on the sine, plus one font
            // height for multi-line text; extraY is the width projected plus ha.
            var extraX = lines.Count > 1 ? totalHeight * sin + fontHeight * sin : totalHeight * sin;
            var extraY = totalWidth * sin + ha;

            var actualHeight = totalWidth * cos + extraX;

            var transfromX = 0f;
            var transfromY = 0f;

            // Horizontal shift by alignment within the box width h; reversed angles start extraX
            // further in for leading and trailing text.
            switch (align)
            {
                case TextAlignment.Leading:
                case TextAlignment.Justified:
                case TextAlignment.Distributed:

                    if (isReverse)
                        transfromX = extraX;
                    else
                    {
                        transfromX = 0;
                    }

                    break;

                case TextAlignment.Trailing:
                    if (isReverse)
                        transfromX = h - actualHeight + extraX;
                    else
                    {
                        transfromX = h - actualHeight;
                    }

                    break;

                case TextAlignment.Center:
                    if (isReverse)
                        transfromX = (h - actualHeight) / 2;
                    else
                    {
                        transfromX = (h - actualHeight) / 2 + extraX;
                    }

                    break;
            }

            // Vertical shift within w; Justified and Distributed align like Far.
            switch (paraAlign)
            {
                case ParagraphAlignment.Near:
                    if (isReverse)
                        transfromY = 0;
                    else
                    {
                        transfromY = extraY - ha;
                    }

                    break;
                case ParagraphAlignment.Far:
                case ParagraphAlignment.Justified:
                case ParagraphAlignment.Distributed:
                    if (isReverse)
                        transfromY = w - extraY;
                    else
                    {
                        transfromY = w - ha;
                    }

                    break;
                case ParagraphAlignment.Center:
                    if (isReverse)
                        transfromY = (w - extraY) / 2;
                    else
                    {
                        transfromY = (w - extraY) / 2 + extraY - ha;
                    }

                    break;
            }

            // Multiplying on the right applies the shift after the rotation, so transfromX and
            // transfromY are measured along the page axes, not along the text.
            this.graphics.Transform *= Matrix3x2.CreateTranslation(transfromX, transfromY);

            foreach (var t1 in lines)
            {
                this.graphics.DrawString(t1.Item1, tf,
                    new PointF(anchor.X + t1.Item2.X, anchor.Y + t1.Item2.Y));
            }

            // Restores the transform saved on entry, removing both the rotation and the shift.
            this.graphics.Transform = t;
        }

        /// <summary>
        /// Searches by halving for the largest font size at which the layout fits, for up to 21
        /// passes. The first guess scales the size by the overflow ratio; after that, each guess is
        /// the midpoint between the largest size that fits and the smallest that does not. Below
        /// the minimum size, the text is set at the minimum and cut with an ellipsis. The format's
        /// FontSize is changed in place, so callers see the final size.
        /// </summary>
        private void ShrinkTextToFit(TextLayout layout, ViewModel.RichTextRun text, TextFormat format)
        {
            var fontSize = format.FontSize;
            var fontSize1 = 0f;
            var fontSize2 = 0f;

            var i = 0;
            // i records the overflowing side: 1 height only, 2 width only, 0 both; the fit test
            // below checks only the sides recorded here.
            if (layout.ContentHeight > layout.MaxHeight.Value)
            {
                fontSize2 =
                    layout.MaxHeight.Value / layout.ContentHeight * format.FontSize;
                i = 1;
                if (layout.ContentWidth > layout.MaxWidth.Value)
                {
                    i = 0;
                }
            }
            else if (layout.ContentWidth > layout.MaxWidth.Value)
            {
                // Example: 11-point text 150 wide in a 100-wide box starts at 100/150 × 11 ≈ 7.33.
                fontSize2 =
                    layout.MaxWidth.Value / layout.ContentWidth * format.FontSize;
                i = 2;
            }

            var iteration = 0;
            double shrinkMinSize = 1.0d;

            if (this.shrinkToFitSettings != null)
            {
                shrinkMinSize = this.shrinkToFitSettings.MinimumFont;
            }

            while (++iteration <= 21)
            {
                // After a fitting first guess of 7.33 for 11 points, the next guess is (7.33 + 11)
                // / 2 ≈ 9.17.
                if (iteration != 1)
                    fontSize2 = (fontSize1 + fontSize) / 2.0f;

                format.FontSize = fontSize2;
                layout.Clear();
                this.AppendText(layout, text.Rotation, text.Text, format);
                layout.PerformLayout(true);


                if ((i == 0 && (layout.ContentHeight > layout.MaxHeight.Value ||
                                layout.ContentWidth > layout.MaxWidth.Value))
                    || i == 1 && layout.ContentHeight > layout.MaxHeight.Value
                    || i == 2 && layout.ContentWidth > layout.MaxWidth.Value)
                {
                    // Too big: this size becomes the new upper bound.
                    fontSize = fontSize2;
                }
                else
                {
                    fontSize1 = fontSize2;

                    // Once the bounds are within 0.01 the layout already holds the last fitting
                    // size, so the method returns without laying it out again.
                    if (fontSize - fontSize1 < 0.01) // MinFontSize
                    {
                        if (format.FontSize < shrinkMinSize)
                        {
                            format.FontSize = (float)shrinkMinSize;
                            var newTxt = this.TruncateWithEllipsis(layout, format, text.Rotation, text.Text);

                            layout.Clear();
                            this.AppendText(layout, text.Rotation, newTxt, format);
                            layout.PerformLayout(true);
                        }

                        return;
                    }
                }
            }

            // If the passes run out, the layout is set at the largest size that fit; when none
            // fit, the layout keeps the last size tried.
            if (fontSize1 > 0)
            {
                format.FontSize = fontSize1;

                var txt = text.Text;
                if (format.FontSize < shrinkMinSize)
                {
                    format.FontSize = (float)shrinkMinSize;
                    txt = this.TruncateWithEllipsis(layout, format, text.Rotation, text.Text);
                }

                layout.Clear();
                this.AppendText(layout, text.Rotation, txt, format);
                layout.PerformLayout(true);
            }
        }

        /// <summary>
        /// Rotation 255 text is appended in bracket-split chunks; other text in one run.
        /// </summary>
        private void AppendText(TextLayout layout, double mode, string txt, TextFormat format)
        {
            if (mode == 255)
            {
                this.AppendVerticalText(layout, txt, format);
            }
            else
            {
                layout.Append(txt, format);
            }
        }

        /// <summary>
        /// Tries prefixes from longest to shortest, each followed by the ellipsis, until the layout
        /// fits both limits. "Hello" tries "Hell...", "Hel..." and so on. A low surrogate is never
        /// cut from its high surrogate. If no prefix fits, the result keeps all but the last
        /// character.
        /// </summary>
        private string TruncateWithEllipsis(TextLayout layout, TextFormat format, double verMode, string txt)
        {
            string ellipsis;

            // The configured ellipsis is used, or "..." when there are no settings or it is null.
            if (this.shrinkToFitSettings != null)
            {
                ellipsis = this.shrinkToFitSettings.Ellipsis ?? "...";
            }
            else
            {
                ellipsis = "...";
            }

            var shortest = ellipsis;
            var idx = txt.Length - 1;

            for (var i = txt.Length - 1; i >= 0; i--)
            {
                layout.Clear();

                // Moves the cut in front of a surrogate pair instead of splitting it.
                if (i >= 1 && char.IsLowSurrogate(txt, i) && char.IsHighSurrogate(txt, i - 1))
                {
                    i--;
                }

                this.AppendText(layout, verMode, txt.Substring(0, i) + shortest, format);

                layout.PerformLayout(true);

                if (layout.ContentHeight <= layout.MaxHeight.Value)
                {
                    if (layout.ContentWidth <= layout.MaxWidth.Value)
                    {
                        idx = i;
                        break;
                    }
                }
            }

            return txt.Substring(0, idx) + shortest;
        }

        /// <summary>
        /// Ellipsis
        /// </summary>
        private string ApplyCharacterEllipsis(double colWidth, TextFormat format, string text)
        {
            // Text that fits is returned as is. Otherwise a halving search gives an approximate
            // prefix length, and steps of one character then settle on the longest prefix that
            // fits with "..." appended.
            if (!this.ExceedsWidth(colWidth, format, text))
                return text;

            string flag = null;
            var low = this.FindEllipsisLength(colWidth, format, text, "...", ref flag);
            var need = this.ExceedsWidth(colWidth, format, flag);
            // If the first guess is too wide, shorten until it fits or the prefix is empty;
            // otherwise lengthen while the next prefix still fits.
            if (need)
            {
                while (need && low > 0)
                {
                    flag = text.Substring(0, --low) +
                           "...";
                    need = this.ExceedsWidth(colWidth, format, flag);
                }
            }
            else
            {
                while (true)
                {
                    var candidate = text.Substring(0, ++low) +
                              "...";
                    if (this.ExceedsWidth(colWidth, format, candidate))
                        break;
                    flag = candidate;
                }
            }

            return flag;
        }

        /// <summary>
        /// Halves the range of prefix lengths from 0 to length − 1. It returns the last midpoint
        /// tried and leaves the last candidate in result. The returned length may be one off, which
        /// the caller's single-character steps correct. Strings of length 0 or 1 return 0 with
        /// result unchanged.
        /// </summary>
        private int FindEllipsisLength(double w, TextFormat format, string str, string suffix, ref string result)
        {
            var mid = 0;
            var first = 0;
            var last = str.Length - 1;

            while (first < last)
            {
                mid = (first + last) / 2;
                result = str.Substring(0, mid) + suffix;
                if (this.ExceedsWidth(w, format, result))
                    last = mid - 1;
                else
                    first = mid + 1;
            }

            return mid;
        }

        /// <summary>
        /// Strictly greater: text exactly as wide as the column still fits.
        /// </summary>
        private bool ExceedsWidth(double colWidth, TextFormat format, string newText)
        {
            var size = this.graphics.MeasureString(newText, format);
            return colWidth < size.Width;
        }

        /// <summary>
        /// True when every character is printable ASCII from '!' to '~', or '£' or '¥'; spaces and
        /// control characters make it false. Empty text gives true.
        /// </summary>
        private bool IsAsciiText(string v)
        {
            for (var j = 0; j < v.Length; j++)
            {
                var c = v[j];
                if (c <= 32 || c > 126)
                {
                    switch (c)
                    {
                        case '£':
                        case '¥':
                            continue;
                        default:
                            return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Swaps the layout's width and height limits and turns it about the center of the box: −90
        /// degrees for rotation 90, +90 degrees for rotation 180. Alignment and line spacing are
        /// remapped for the turned layout.
        /// </summary>
        private void ApplyVerticalRotation(ViewModel.RichTextRun ioData, TextLayout tl, TextFormat tf)
        {
            var anchor = new PointF((float)ioData.LayoutBox.X, (float)ioData.LayoutBox.Y);

            tl.TextAlignment = this.ToVerticalTextAlignment(ioData.VerticalAlign, ioData.Rotation);
            tl.ParagraphAlignment = this.ToVerticalParagraphAlignment(ioData.HorizontalAlign, ioData.Rotation, tl.FlowDirection);

            tl.LineSpacingScaleFactor = 1.2f;

            var tmp = tl.MaxWidth;
            tl.MaxWidth = tl.MaxHeight;
            tl.MaxHeight = tmp;


            var rotatedAnchor = new PointF(anchor.X + tl.MaxWidth.Value / 2,
                anchor.Y + tl.MaxHeight.Value / 2);
            // Half the difference of the swapped sides; the ±delta in the translations keeps the
            // turned box on the original one.
            var delta = (tl.MaxWidth / 2 - tl.MaxHeight / 2).Value;


            if (ioData.Rotation == 90)
            {
                this.graphics.Transform = Matrix3x2.CreateTranslation(-rotatedAnchor.X - delta,
                        -rotatedAnchor.Y - delta) *
                        Matrix3x2.CreateRotation((float)(-Math.PI / 2)) *
                        Matrix3x2.CreateTranslation(rotatedAnchor.X, rotatedAnchor.Y) *
                        this.graphics.Transform
                    ;
            }
            else
            {
                this.graphics.Transform = Matrix3x2.CreateTranslation(-rotatedAnchor.X + delta,
                        -rotatedAnchor.Y + delta) *
                        Matrix3x2.CreateRotation((float)(Math.PI / 2)) *
                        Matrix3x2.CreateTranslation(rotatedAnchor.X, rotatedAnchor.Y) *
                        this.graphics.Transform
                    ;
            }
        }

        /// <summary>
        /// Maps a cell's vertical alignment to text alignment along the turned line direction. Top
        /// and Bottom swap for mode 90: Top gives Trailing and Bottom gives Leading there. Any
        /// unlisted value gives Trailing.
        /// </summary>
        private TextAlignment ToVerticalTextAlignment(VerticalAlignment v, double verticalMode)
        {
            switch (v)
            {
                case VerticalAlignment.Top:
                    if (verticalMode == 90)
                        return TextAlignment.Trailing;

                    return TextAlignment.Leading;
                case VerticalAlignment.Center:
                    return TextAlignment.Center;
                case VerticalAlignment.Bottom:
                    if (verticalMode == 90)
                        return TextAlignment.Leading;
                    return TextAlignment.Trailing;
                case VerticalAlignment.Justify:
                    return TextAlignment.Justified;
                case VerticalAlignment.Distributed:
                    return TextAlignment.Distributed;
                default:
                    return TextAlignment.Trailing;
            }
        }

        /// <summary>
        /// Maps a cell's horizontal alignment to paragraph alignment across turned lines. General
        /// gives Far. Left gives Near for modes 0 and 90 or left-to-right flow, and Far otherwise;
        /// Right does the opposite.
        /// </summary>
        private ParagraphAlignment ToVerticalParagraphAlignment(HorizontalAlignment h, double verticalMode, FlowDirection flow)
        {
            switch (h)
            {
                case HorizontalAlignment.General:
                    return ParagraphAlignment.Far;
                case HorizontalAlignment.Left:
                    if (verticalMode == 90 || (verticalMode == 0) || flow == FlowDirection.VerticalLeftToRight)
                        return ParagraphAlignment.Near;
                    return ParagraphAlignment.Far;
                case HorizontalAlignment.Center:
                case HorizontalAlignment.CenterContinuous:
                    return ParagraphAlignment.Center;
                case HorizontalAlignment.Right:
                    if (verticalMode == 90 || (verticalMode == 0) || flow == FlowDirection.VerticalLeftToRight)
                        return ParagraphAlignment.Far;
                    return ParagraphAlignment.Near;
                case HorizontalAlignment.Justify:
                    return ParagraphAlignment.Justified;
                case HorizontalAlignment.Distributed:
                    return ParagraphAlignment.Distributed;
                default:

                    return ParagraphAlignment.Far;
            }
        }

        /// <summary>
        /// True when any run's b text holds an East Asian character.
        /// </summary>
        private bool ContainsEastAsianRuns(List<RunData> cells)
        {
            foreach (var t in cells)
            {
                if (this.ContainsEastAsianText(t.b))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Tests each UTF-16 code unit against Hangul, kana, CJK and fullwidth ranges. U+3042
        /// matches, while U+3000, the ideographic space, does not.
        /// </summary>
        private bool ContainsEastAsianText(string txt)
        {
            var text = txt;
            for (var i = 0; i < text.Length; i++)
            {
                uint p = text[i];
                if (p >= 0x1100 && p <= 0x11ff ||
                    p >= 0x3040 && p <= 0x319f ||
                    p >= 0x3200 && p <= 0x33ff ||
                    p >= 0x4e00 && p <= 0x9fff ||
                    p >= 0xac00 && p <= 0xd7af ||
                    p >= 0xf900 && p <= 0xfaff ||
                    p >= 0xfe30 && p <= 0xfe4f ||
                    p >= 0xff00 && p <= 0xffef ||
                    p >= 0x20000 && p <= 0x2ceaf ||
                    p >= 0xf2800 && p <= 0x2fa1f)
                {
                    return true;
                }
            }

            return false;
        }

        protected RectangleF ToRectangleF(RectD rect)
        {
            return new RectangleF((float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height);
        }

        private TextAlignment ToTextAlignment(HorizontalAlignment h)
        {
            switch (h)
            {
                case HorizontalAlignment.Center:
                case HorizontalAlignment.CenterContinuous:
                    return TextAlignment.Center;
                case HorizontalAlignment.Right:
                    return TextAlignment.Trailing;
                case HorizontalAlignment.Justify:
                    return TextAlignment.Justified;
                case HorizontalAlignment.Distributed:
                    return TextAlignment.Distributed;
                default:
                    return TextAlignment.Leading;
            }
        }

        private ParagraphAlignment ToParagraphAlignment(VerticalAlignment v)
        {
            switch (v)
            {
                case VerticalAlignment.Center:
                    return ParagraphAlignment.Center;
                case VerticalAlignment.Bottom:
                    return ParagraphAlignment.Far;
                case VerticalAlignment.Justify:
                    return ParagraphAlignment.Justified;
                case VerticalAlignment.Distributed:
                    return ParagraphAlignment.Distributed;
                default:
                    return ParagraphAlignment.Near;
            }
        }

        /// <summary>
        /// Null cells are ignored.
        /// </summary>
        protected virtual void DrawTextCell(TextCell param, bool ausStandardFeatures)
        {
            if (param == null)
                return;

            this.DrawTextCellCore(param, ausStandardFeatures);
        }

        /// <summary>
        /// Cells with several paragraphs always use the multi-paragraph path. A single paragraph
        /// uses the simpler path, inside its ItemClip, only when ausStandardFeatures is set.
        /// </summary>
        private void DrawTextCellCore(TextCell cell, bool ausStandardFeatures)
        {
            if (cell == null)
                return;

            if (cell.eg.Count > 1)
            {
                this.DrawMultiParagraphCell(cell);
            }
            else
            {
                if (ausStandardFeatures)
                {
                    if (cell.ItemClip.HasValue)
                    {
                        var clipBounds = cell.ItemClip.Value;
                        var clipRegion = this.graphics.CreateClipRegion(new RectangleF((float)clipBounds.X, (float)clipBounds.Y, (float)clipBounds.Width, (float)clipBounds.Height));
                        this.graphics.PushClip(clipRegion);
                        this.DrawSingleParagraphCell(cell, cell.eg[0]);
                        this.graphics.PopClip(clipRegion);
                    }
                    else
                    {
                        this.DrawSingleParagraphCell(cell, cell.eg[0]);
                    }
                }
                else
                {
                    this.DrawMultiParagraphCell(cell);
                }
            }
        }

        /// <summary>
        /// Drops empty paragraphs and runs after the last run with non-empty text and no newline;
        /// runs holding a '\n' count as empty. Paragraphs [["A","B"],["",""]] become [["A","B"]].
        /// The cell's own lists are changed, so later draws of this cell see the trimmed data.
        /// </summary>
        private void TrimTrailingEmptyRuns(TextCell cell)
        {
            var lineIndex = -1;
            var cellIndex = -1;
            var hasText = false;

            // Scans paragraphs and their runs backward and stops at the first run that has text.
            for (var i = cell.eg.Count - 1; i >= 0; i--)
            {
                if (hasText)
                    break;

                lineIndex = i;
                var partLine = cell.eg[i];


                for (var j = partLine.b.Count - 1; j >= 0; j--)
                {
                    cellIndex = j;
                    var c = partLine.b[j];
                    if (!string.IsNullOrEmpty(c.b) && !c.b.Contains("\n"))
                    {
                        hasText = true;
                        break;
                    }
                }
            }

            if (lineIndex == cell.eg.Count - 1)
            {
                var bound = cell.eg[cell.eg.Count - 1].b.Count;
                if (cellIndex < bound - 1)
                    cell.eg[cell.eg.Count - 1].b.RemoveRange(cellIndex + 1,
                        bound - cellIndex - 1);
            }
            else
            {
                cell.eg.RemoveRange(lineIndex + 1, cell.eg.Count - lineIndex - 1);
                var bound = cell.eg[cell.eg.Count - 1].b.Count;
                if (cellIndex < bound - 1)
                    cell.eg[cell.eg.Count - 1].b.RemoveRange(cellIndex + 1,
                        bound - cellIndex - 1);
            }
        }

        /// <summary>
        /// Lays out each paragraph separately and stacks them: downward for horizontal text, and
        /// across for rotations 90, 180, 255 and 270 (leftward for right-to-left reading order).
        /// The cell's transforms and clip are then applied, and the whole stack is shifted by the
        /// cell's alignment. Each layout gets its overflow correction and anchor adjustment before
        /// drawing, and the transform and clip are undone at the end.
        /// </summary>
        private void DrawMultiParagraphCell(TextCell cell)
        {
            double top = 0;

            var layoutDict = new Dictionary<TextLayout, PointF>();

            // This value is compared with 90, 180, 255 and 270 to choose the stacking direction.
            var verticalMode = cell.ef.b.ndf.g;

            var widthMax = 0.0;

            // Trimming first keeps empty trailing paragraphs out of the stacked extent used for
            // alignment.
            this.TrimTrailingEmptyRuns(cell);

            // clip
            IClipRegion clipRegion = null;

            var currentTransform = this.graphics.Transform;

            for (var i = 0; i < cell.eg.Count; i++)
            {
                var part = cell.eg[i];
                // The first paragraph sits at the box origin, and top starts at the box edge plus
                // its extent, so after the loop top is the far coordinate of the stack.
                if (i == 0)
                {
                    var layout = this.CreateParagraphLayout(cell, cell.eg[0]);
                    if (verticalMode == 255 || verticalMode == 270 || verticalMode == 180 ||
                        verticalMode == 90)
                    {
                        if (cell.ef.b.ndf.h == ReadingOrder.RightToLeft)
                            top += cell.Box.X - layout.ContentWidth - layout.MarginRight -
                                   layout.MarginLeft;
                        else
                            top += cell.Box.X + layout.ContentWidth + layout.MarginRight +
                                   layout.MarginLeft;
                    }
                    else
                    {
                        top += cell.Box.Y + layout.ContentHeight + layout.MarginTop +
                               layout.MarginBottom;
                        double currXMaxWidth = layout.ContentWidth + layout.MarginRight +
                                               layout.MarginLeft;
                        if (widthMax < currXMaxWidth)
                            widthMax = currXMaxWidth;
                    }

                    // Later paragraphs are placed at the current top, which then advances by their
                    // extent including margins.
                    layoutDict.Add(layout,
                        new PointF((float)cell.Box.X, (float)cell.Box.Y));
                }
                else if (verticalMode == 255 || verticalMode == 270 || verticalMode == 180 ||
                         verticalMode == 90)
                {
                    var layout = this.CreateParagraphLayout(cell, cell.eg[i]);
                    layoutDict.Add(layout, new PointF((float)top, (float)cell.Box.Y));
                    if (cell.ef.b.ndf.h == ReadingOrder.RightToLeft)
                        top -= layout.ContentWidth + layout.MarginRight + layout.MarginLeft;
                    else
                        top += layout.ContentWidth + layout.MarginRight + layout.MarginLeft;
                }
                else
                {
                    var layout = this.CreateParagraphLayout(cell, part);
                    layoutDict.Add(layout, new PointF((float)cell.Box.X, (float)top));
                    top += layout.ContentHeight + layout.MarginTop + layout.MarginBottom;
                    double currXWdth = layout.ContentWidth + layout.MarginRight +
                                       layout.MarginLeft;
                    if (widthMax < currXWdth)
                        widthMax = currXWdth;
                }
            }

            // Applied after the layouts are measured, so measurement is not affected by the
            // rotation.
            if (cell.Transforms.Count > 0)
            {
                this.ApplyRotationSequence(cell.Transforms, cell.eh, currentTransform);
            }

            if (cell.ItemClip.HasValue)
            {
                var clipBounds = cell.ItemClip.Value;
                clipRegion = this.graphics.CreateClipRegion(new RectangleF((float)clipBounds.X, (float)clipBounds.Y, (float)clipBounds.Width, (float)clipBounds.Height));
                this.graphics.PushClip(clipRegion);
            }


            // Horizontal centering offset for the widest paragraph: a box 200 wide with a widest
            // paragraph of 120 gives 40.
            var d = 0.0;
            if ((cell.ef.b.ndf.nat & AlignmentProperties.HAlignment) == AlignmentProperties.HAlignment &&
                cell.ef.b.ndf.nau == HorizontalAlignment.Center)
                d = (cell.Box.Width - widthMax) / 2;


            // The shift is chosen by reading order: right-to-left and left-to-right move along X
            // by the stack's overrun past the box edge, the whole amount or half of it. Any other
            // reading order moves along Y for bottom or center alignment, plus the centering
            // offset d.
            if (cell.ef.b.ndf.h == ReadingOrder.RightToLeft)
            {
                var delta = top - cell.Box.Left + cell.Box.Width;
                if (cell.ef.b.ndf.nau == HorizontalAlignment.Left)
                    this.graphics.Transform = new Matrix3x2(1, 0, 0, 1, (float)-delta, 0) *
                                         this.graphics.Transform;
                else if (cell.ef.b.ndf.nau == HorizontalAlignment.Center)
                    this.graphics.Transform = new Matrix3x2(1, 0, 0, 1, (float)-delta / 2, 0) *
                                         this.graphics.Transform;
            }
            else if (cell.ef.b.ndf.h == ReadingOrder.LeftToRight)
            {
                var delta = top - cell.Box.Right;
                if (cell.ef.b.ndf.nau == HorizontalAlignment.Right)
                    this.graphics.Transform = new Matrix3x2(1, 0, 0, 1, (float)-delta, 0) *
                                         this.graphics.Transform;
                else if (cell.ef.b.ndf.nau == HorizontalAlignment.Center)
                    this.graphics.Transform = new Matrix3x2(1, 0, 0, 1, (float)-delta / 2, 0) *
                                         this.graphics.Transform;
            }
            else
            {
                var delta = top - cell.Box.Bottom;
                if (cell.ef.b.ndf.nav == VerticalAlignment.Bottom)
                    this.graphics.Transform = new Matrix3x2(1, 0, 0, 1, (float)d, (float)-delta) *
                                         this.graphics.Transform;
                else if (cell.ef.b.ndf.nav == VerticalAlignment.Center)
                    this.graphics.Transform = new Matrix3x2(1, 0, 0, 1, (float)d, (float)-delta / 2) *
                                         this.graphics.Transform;
                else if (cell.ef.b.ndf.nav == VerticalAlignment.Top && d != 0)
                    this.graphics.Transform = new Matrix3x2(1, 0, 0, 1, (float)d, 1) *
                                         this.graphics.Transform;
            }

            // Each paragraph is drawn at its own stacked position.
            foreach (var item in layoutDict)
            {
                var layout = item.Key;

                var pos = item.Value;

                if (layout.WrapMode == WrapMode.WordWrap)
                {
                    if (layout.MaxHeight != null && layout.Lines.Count > 1)
                    {
                        if (layout.ContentHeight + layout.MarginTop + layout.MarginBottom >
                            layout.MaxHeight.Value)
                        {
                            // The overflow shift applies only when the box is taller than the
                            // first line.
                            if (layout.MaxHeight.Value > layout.Lines[0].Height)
                            {
                                var delta = this.ComputeVerticalOverflow(layout);

                                pos.Y -= delta;

                                layout.MaxHeight = layout.ContentHeight + layout.ContentHeight + layout.MarginTop + layout.MarginBottom;
                                layout.PerformLayout(true);
                            }
                        }
                    }
                }

                // Auto-sized cells move the anchor relative to ek and el; see
                // AdjustAnchorPosition.
                pos = this.AdjustAnchorPosition(cell, layout, pos);

                this.graphics.DrawTextLayout(layout, pos);
            }


            // The transform is restored before the clip is popped.
            this.graphics.Transform = currentTransform;

            if (cell.ItemClip.HasValue)
            {
                this.graphics.PopClip(clipRegion);
            }
        }

        /// <summary>
        /// With ei set, X is placed relative to pos.X + ek by text alignment: centered alignments
        /// subtract half the width, trailing subtracts the whole width. The width is ContentWidth,
        /// or MaxWidth when the cell's nax flag is set. With ej set, Y works the same way with el
        /// and ContentHeight. pos.X 10, ek 50, width 40 and center alignment give 40.
        /// </summary>
        private PointF AdjustAnchorPosition(TextCell data, TextLayout layout, PointF pos)
        {
            if (data.ei)
            {
                var width = layout.ContentWidth;

                if (data.ef.b.ndf.nax)
                    width = layout.MaxWidth.Value;

                if (layout.TextAlignment == TextAlignment.Center ||
                    layout.TextAlignment == TextAlignment.Distributed ||
                    layout.TextAlignment == TextAlignment.Justified)
                    pos.X = ((float)(pos.X + data.ek - (width / 2)));
                else if (layout.TextAlignment == TextAlignment.Trailing)
                    pos.X = ((float)(pos.X + data.ek - width));
                else if (layout.TextAlignment == TextAlignment.Leading)
                    pos.X = ((float)(pos.X + data.ek));
            }

            if (data.ej)
            {
                if (layout.ParagraphAlignment == ParagraphAlignment.Center ||
                    layout.ParagraphAlignment == ParagraphAlignment.Distributed ||
                    layout.ParagraphAlignment == ParagraphAlignment.Justified)
                    pos.Y = ((float)(pos.Y + data.el - (layout.ContentHeight / 2)));
                else if (layout.ParagraphAlignment == ParagraphAlignment.Far)
                    pos.Y = ((float)(pos.Y + data.el - (layout.ContentHeight)));
                else if (layout.ParagraphAlignment == ParagraphAlignment.Near)
                    pos.Y = ((float)(pos.Y + data.el));
            }

            return pos;
        }

        /// <summary>
        /// Draws a one-paragraph cell with a single layout sized to the box. Its rotation handling
        /// mirrors DrawTextContent: 255 flows vertically, '@' fonts flow right to left, and 90 or
        /// 180 swap the sides and turn. After layout, a cell with ef.c set shrinks along one side,
        /// and an unshrunk wrapped cell gets the overflow shift.
        /// </summary>
        private void DrawSingleParagraphCell(TextCell data, ParagraphData partData)
        {
            // A missing alignment is replaced with a default AlignmentInfo stored on the cell
            // itself.
            if (data.ef.b.ndf == null)
                data.ef.b.ndf = new AlignmentInfo();

            var align = this.ToTextAlignment(data.ef.b.ndf.nau);
            var paraAlign = this.ToParagraphAlignment(data.ef.b.ndf.nav);

            // nax, or justified or distributed alignment, turns on word wrap.
            var wordWrap = data.ef.b.ndf.nax || align == TextAlignment.Justified ||
                           align == TextAlignment.Distributed ||
                           paraAlign == ParagraphAlignment.Justified ||
                           paraAlign == ParagraphAlignment.Distributed;
            var tl = this.graphics.CreateTextLayout();

            if (this.fontCollection is FontCollection)
            {
                tl.FontCollection = this.fontCollection as FontCollection;
            }

            tl.TextAlignment = align;
            tl.ParagraphAlignment = paraAlign;
            tl.JustifiedTextExtension = 0;
            tl.MaxHeight = (float)data.Box.Height;
            tl.MaxWidth = (float)data.Box.Width;
            tl.WrapMode = wordWrap ? WrapMode.WordWrap : WrapMode.NoWrap;
            if (wordWrap)
            {
                tl.LineSpacingScaleFactor = 1.15f;
            }

            tl.LineBreakingRules = LineBreakingRules.Simplified;
            tl.TextExtensionStrategy = this.GetTextExtensionStrategy();

            var t = this.graphics.Transform;

            var anchor = new PointF((float)data.Box.X, (float)data.Box.Y);

            var rotation = data.ef.b.ndf.g;
            var alignment = data.ef.b.ndf;

            var standardFontWithFullFontName = false;
            // Glyph advance factor for the runs: 1 normally, verticalGlyphAdvance for rotation
            // 255.
            double verValue = 1;
            var fontName = data.ef.b.ndc.ncu;
            while (fontName != null && fontName.StartsWith("@", StringComparison.Ordinal))
            {
                standardFontWithFullFontName = true;
                fontName = fontName.Substring(1);
            }

            // Rotation 255 flows right to left when the first paragraph holds East Asian text and
            // left to right otherwise.
            if (rotation == 255)
            {
                var isEa = this.ContainsEastAsianRuns(data.eg[0].b);

                tl.FlowDirection = isEa ? FlowDirection.VerticalRightToLeft : FlowDirection.VerticalLeftToRight;

                tl.TextAlignment = this.ToVerticalTextAlignment(alignment.nav, rotation);
                tl.ParagraphAlignment = this.ToVerticalParagraphAlignment(alignment.nau, rotation, tl.FlowDirection);

                tl.LineSpacingScaleFactor = 1.2f;
                verValue = this.verticalGlyphAdvance;
            }
            else
            {
                if (standardFontWithFullFontName)
                {
                    tl.FlowDirection = FlowDirection.VerticalRightToLeft;
                    tl.LineSpacingScaleFactor = 1.2f;
                    // With an '@' font: 90 turns 180 degrees about the center, 180 adds no turn,
                    // and other rotations swap the sides and turn −90 degrees.
                    if (rotation == 90)
                    {
                        var rotatedAnchor = new PointF(anchor.X + tl.MaxWidth.Value / 2,
                            anchor.Y + tl.MaxHeight.Value / 2);

                        tl.TextAlignment = this.ToVerticalTextAlignment(alignment.nav, rotation);
                        tl.ParagraphAlignment = this.ToVerticalParagraphAlignment(alignment.nau, rotation, tl.FlowDirection);

                        this.graphics.Transform = Matrix3x2.CreateTranslation(-rotatedAnchor.X, -rotatedAnchor.Y) *
                            Matrix3x2.CreateRotation((float)(Math.PI)) *
                            Matrix3x2.CreateTranslation(rotatedAnchor.X, rotatedAnchor.Y) * this.graphics.Transform;
                    }
                    else if (rotation == 180)
                    {
                        tl.TextAlignment = this.ToVerticalTextAlignment(alignment.nav, rotation);
                        tl.ParagraphAlignment = this.ToVerticalParagraphAlignment(alignment.nau, rotation, tl.FlowDirection);
                    }
                    else
                    {
                        tl.MarginRight = tl.MarginLeft =
                                (float)(this.MeasureText(fontName, data.ef.b.ndc.r, data.ef.b.ndc.h, data.ef.b.ndc.i)).Width;
                        var tmp = tl.MaxWidth;
                        tl.MaxWidth = tl.MaxHeight;
                        tl.MaxHeight = tmp;

                        var rotatedAnchor = new PointF(anchor.X + tl.MaxWidth.Value / 2,
                            anchor.Y + tl.MaxHeight.Value / 2);

                        var delta = (tl.MaxWidth / 2 - tl.MaxHeight / 2).Value;

                        this.graphics.Transform = Matrix3x2.CreateTranslation(-rotatedAnchor.X - delta,
                                -rotatedAnchor.Y - delta) *
                            Matrix3x2.CreateRotation((float)(-Math.PI / 2)) *
                            Matrix3x2.CreateTranslation(rotatedAnchor.X, rotatedAnchor.Y) *
                            this.graphics.Transform;
                    }
                }
                else if (rotation == 90 || rotation == 180)
                {
                    // Plain 90 and 180 swap the sides and turn −90 or +90 degrees about the box
                    // center, as ApplyVerticalRotation does.
                    tl.TextAlignment = this.ToVerticalTextAlignment(alignment.nav, rotation);
                    tl.ParagraphAlignment = this.ToVerticalParagraphAlignment(alignment.nau, rotation, tl.FlowDirection);

                    tl.LineSpacingScaleFactor = 1.2f;

                    var tmp = tl.MaxWidth;
                    tl.MaxWidth = tl.MaxHeight;
                    tl.MaxHeight = tmp;


                    var rotatedAnchor = new PointF(anchor.X + tl.MaxWidth.Value / 2,
                        anchor.Y + tl.MaxHeight.Value / 2);
                    var delta = (tl.MaxWidth / 2 - tl.MaxHeight / 2).Value;

                    if (rotation == 90)
                    {
                        this.graphics.Transform =
                            Matrix3x2.CreateTranslation(-rotatedAnchor.X - delta,
                                -rotatedAnchor.Y - delta) *
                            Matrix3x2.CreateRotation((float)(-Math.PI / 2)) *
                            Matrix3x2.CreateTranslation(rotatedAnchor.X, rotatedAnchor.Y) *
                            this.graphics.Transform;
                    }
                    else
                    {
                        this.graphics.Transform =
                            Matrix3x2.CreateTranslation(-rotatedAnchor.X + delta,
                                -rotatedAnchor.Y + delta) *
                            Matrix3x2.CreateRotation((float)(Math.PI / 2)) *
                            Matrix3x2.CreateTranslation(rotatedAnchor.X, rotatedAnchor.Y) *
                            this.graphics.Transform;
                    }
                }
            }

            //文字の列のformat
            this.AppendParagraphRuns(data, partData, tl, rotation, verValue, true);

            tl.PerformLayout(true);

            // When true, the width is the side checked for shrinking; otherwise the height. It is
            // true for wrapped text at 255, for '@' fonts that wrap and plain fonts that do not at
            // 90 and 180, and for unwrapped text at any other rotation.
            var needsFit = false;

            if (rotation == 255)
            {
                if (wordWrap)
                    needsFit = true;
            }
            else if (rotation == 90 || rotation == 180)
            {
                if (standardFontWithFullFontName)
                {
                    if (wordWrap)
                        needsFit = true;
                }
                else if (!wordWrap)
                {
                    needsFit = true;
                }
            }
            else if (!wordWrap)
            {
                needsFit = true;
            }

            // Shrinking happens only when the side chosen above overflows.
            if (data.ef.c)
            {
                if (needsFit)
                {
                    if (tl.ContentWidth > tl.MaxWidth.Value)
                    {
                        this.ShrinkParagraphToFit(data, partData, tl, rotation, verValue, needsFit);
                    }
                }
                else
                {
                    if (tl.ContentHeight > tl.MaxHeight.Value)
                    {
                        this.ShrinkParagraphToFit(data, partData, tl, rotation, verValue, needsFit);
                    }
                }
            }
            else if (wordWrap)
            {
                // Without shrinking, multi-line wrapped text taller than the box moves its anchor
                // by the alignment-based excess, and the height limit is raised so every line
                // stays laid out.
                if (tl.MaxHeight != null && tl.Lines.Count > 1)
                {
                    if (tl.ContentHeight > tl.MaxHeight.Value)
                    {
                        if (tl.MaxHeight.Value > tl.Lines[0].Height)
                        {
                            var delta = this.ComputeVerticalOverflow(tl);

                            anchor.Y -= delta;

                            tl.MaxHeight = tl.ContentHeight;
                            tl.PerformLayout(true);
                        }
                    }
                }
            }

            this.graphics.DrawTextLayout(tl, anchor);
            this.graphics.Transform = t;
        }

        /// <summary>
        /// How far to move a layout that is wider than its limit: the full excess for Near,
        /// Justified and Distributed, half for Center, and 0 for Far.
        /// </summary>
        public float ComputeHorizontalOverflow(TextLayout layout)
        {
            var width = layout.MaxWidth.Value;
            float alignDelta = 0;
            if (layout.ParagraphAlignment == ParagraphAlignment.Near ||
                layout.ParagraphAlignment == ParagraphAlignment.Justified ||
                layout.ParagraphAlignment == ParagraphAlignment.Distributed)
            {
                alignDelta = layout.ContentWidth - width;
            }
            else if (layout.ParagraphAlignment == ParagraphAlignment.Center)
            {
                alignDelta = (layout.ContentWidth - width) / 2;
            }

            return alignDelta;
        }

        /// <summary>
        /// Adds line heights plus spacing until the total passes MaxHeight; the spacing after that
        /// line is not added. Margins are added next, and the result is compared with the limit.
        /// With a 30 limit and 12-high lines spaced 2, the total stops at 40: Far gives 10, Center
        /// 5 and Near 0.
        /// </summary>
        public float ComputeVerticalOverflow(TextLayout layout)
        {
            var height = layout.MaxHeight.Value;


            float totalH = 0;
            foreach (var line in layout.Lines)
            {
                totalH += line.Height;
                if (height < totalH)
                    break;
                totalH += line.Spacing;
            }

            totalH += layout.MarginTop + layout.MarginBottom;


            //Far is default in Microsoft Word
            float alignDelta = 0;
            if (layout.ParagraphAlignment == ParagraphAlignment.Far)
            {
                alignDelta = totalH - height;
            }
            else if (layout.ParagraphAlignment == ParagraphAlignment.Center)
            {
                alignDelta = (totalH - height) / 2;
            }

            return alignDelta;
        }


        /// <summary>
        /// Searches by halving for the largest zoom scale at which all runs fit, for up to 11
        /// passes, checking the width when v is true and the height otherwise. min holds the last
        /// scale that failed (starting at 1) and max the last that fit (starting at 0). The search
        /// stops once a fitting scale is within 0.1 of the failing one. heightRotated is passed
        /// through as the glyph advance factor.
        /// </summary>
        private void ShrinkParagraphToFit(TextCell data, ParagraphData param, TextLayout layout, double verticalMode, double heightRotated,
            bool v)
        {
            var min = 1f;
            var max = 0f;
            float expectValue = 0;

            //二分法
            if (v)
                expectValue = layout.MaxWidth.Value / layout.ContentWidth;
            else
                expectValue = layout.MaxHeight.Value / layout.ContentHeight;

            // Example: content 160 wide in a 100-wide box starts at 0.625; if that fits, the next
            // guess is (0.625 + 1) / 2 = 0.8125.
            for(var index = 0; index <=10; index++ )
            {
                if (index != 0)
                    expectValue = (max + min) / 2f;

                layout.Clear();
                this.AppendParagraphRuns(data, param, layout, verticalMode, heightRotated, true, expectValue);
                layout.PerformLayout(true);


                var flag1 = false;
                if (v)
                {
                    var contentSize = layout.ContentWidth;
                    var maxSize = layout.MaxWidth;
                    // The non-short-circuit & still reads both operands; a layout with no limit
                    // counts as fitting.
                    flag1 = contentSize > maxSize.GetValueOrDefault() & maxSize.HasValue;
                }
                else
                {
                    var contentSize = layout.ContentHeight;
                    var maxSize = layout.MaxHeight;
                    flag1 = contentSize > maxSize.GetValueOrDefault() & maxSize.HasValue;
                }

                if (flag1)
                {
                    min = expectValue;
                }
                else
                {
                    max = expectValue;
                    // size is already small enough

                    if (min - max < 0.1f) // MinFontSizeScale
                    {
                        return;
                    }
                }
            }

            // If the passes run out, the layout is set at the last scale that fit.
            if (max > 0)
            {
                layout.Clear();
                this.AppendParagraphRuns(data, param, layout, verticalMode, heightRotated, true, max);
                layout.PerformLayout(true);
            }
        }

        /// <summary>
        /// Builds and lays out the TextLayout for one paragraph of a multi-paragraph cell.
        /// Alignment comes from the paragraph, and the paragraph alignment is always Near. Wrapping
        /// and the size limits come from the cell. Flow direction, margins and line spacing depend
        /// on the cell rotation, and extra margins come from the paragraph's largest font size.
        /// </summary>
        private TextLayout CreateParagraphLayout(TextCell data, ParagraphData partData)
        {
            float pt = 0;
            if (data.ef.b.ndf == null)
            {
                data.ef.b.ndf = new AlignmentInfo();
            }

            // Horizontal alignment comes from the paragraph's own k.nau, not the cell's.
            var align = this.ToTextAlignment(partData.a.k.nau);
            var paraAlign = ParagraphAlignment.Near;

            var wordWrap = data.ef.b.ndf.nax;

            var tl = this.graphics.CreateTextLayout();

            if (this.fontCollection is FontCollection)
            {
                tl.FontCollection = this.fontCollection as FontCollection;
            }

            tl.TextAlignment = align;
            tl.ParagraphAlignment = paraAlign;
            tl.JustifiedTextExtension = 0;
            tl.LineBreakingRules = LineBreakingRules.Simplified;
            tl.TextExtensionStrategy = this.GetTextExtensionStrategy();
            // When ej is set no height limit is given, so the layout can grow vertically.
            if (!data.ej)
            {
                tl.MaxHeight = (float)data.Box.Height;
            }

            if (!data.ei)
            {
                tl.MaxWidth = (float)data.Box.Width;
            }
            else if (data.ef.b.ndf.nax)
            {
                // An auto-sized wrapped cell wraps at the widest "0" among its runs.
                tl.MaxWidth = (float)this.GetMaxCharWidth(data);
            }

            tl.WrapMode = wordWrap ? WrapMode.WordWrap : WrapMode.NoWrap;

            if (wordWrap)
            {
                tl.LineSpacingScaleFactor = 1.15f;
            }

            // Rotations 90 and 180 flow right to left; 255 follows the reading order; 270 flows
            // left to right; anything else is horizontal. Each adds the paragraph's d and e as
            // margins on the matching sides.
            var x = data.ef.b.ndf.g;
            //文字の向き
            switch (x)
            {
                case 180:
                case 90:
                    tl.FlowDirection = FlowDirection.VerticalRightToLeft;
                    if (partData.a.f != 1)
                    {
                        tl.LineSpacingScaleFactor = partData.a.f;
                    }

                    tl.MarginRight += partData.a.d;
                    tl.MarginLeft += partData.a.e;
                    pt = this.AppendParagraphRuns(data, partData, tl, x, 1);
                    break;
                case 255:
                    if (data.ef.b.ndf.h == ReadingOrder.RightToLeft)
                    {
                        tl.FlowDirection = FlowDirection.VerticalRightToLeft;
                        tl.MarginRight += partData.a.d;
                        tl.MarginLeft += partData.a.e;
                    }
                    else
                    {
                        tl.FlowDirection = FlowDirection.VerticalLeftToRight;
                        tl.MarginLeft += partData.a.d;
                        tl.MarginRight += partData.a.e;
                    }

                    // Rotation 255 uses line spacing 1.4 unless the paragraph sets f, and glyph
                    // advance 1.2.
                    tl.LineSpacingScaleFactor = 1.4f;
                    if (partData.a.f != 1)
                    {
                        tl.LineSpacingScaleFactor = partData.a.f;
                    }

                    pt = this.AppendParagraphRuns(data, partData, tl, x, 1.2f);
                    break;
                case 270:
                    tl.FlowDirection = FlowDirection.VerticalLeftToRight;
                    if (partData.a.f != 1)
                    {
                        tl.LineSpacingScaleFactor = partData.a.f;
                    }

                    tl.MarginRight += partData.a.e;
                    tl.MarginLeft += partData.a.d;
                    pt = this.AppendParagraphRuns(data, partData, tl, x, 1);
                    break;
                default:
                    tl.MarginTop += partData.a.d;
                    tl.MarginBottom += partData.a.e;
                    if (partData.a.f != 1)
                    {
                        tl.LineSpacingScaleFactor = partData.a.f;
                    }

                    pt = this.AppendParagraphRuns(data, partData, tl, x, 1);
                    break;
            }


            // Vertical layouts get a margin of one fifth of the largest font size on each side (11
            // points gives 2.2); horizontal ones get 11/4.5 ≈ 2.44 extra top margin.
            if (x == 180 || x == 90 || x == 255 || x == 270)
            {
                // The alignment is always mapped as for rotation 180, so Top gives Leading and
                // Bottom Trailing.
                tl.TextAlignment = this.ToVerticalTextAlignment(partData.a.k.nav, 180d);
                tl.ParagraphAlignment = ParagraphAlignment.Near;

                tl.MarginRight += pt / 5.0f;
                tl.MarginLeft += pt / 5.0f;
            }
            else
            {
                tl.MarginTop += pt / 4.5f;
            }


            if (align == TextAlignment.Distributed)
            {
                // Distributed text spreads across the whole line using Unicode line and word rules
                // and the default extension strategy.
                tl.JustifiedTextExtension = 1000;
                tl.LineBreakingRules = LineBreakingRules.Unicode;
                tl.WordBoundaryRules = WordBoundaryRules.Unicode;
                tl.TextExtensionStrategy = TextExtensionStrategy.Default;
            }

            // Justification needs wrapping; without it, the text falls back to Leading.
            if (tl.TextAlignment == TextAlignment.Distributed ||
                tl.TextAlignment == TextAlignment.Justified)
            {
                if (!wordWrap)
                {
                    tl.TextAlignment = TextAlignment.Leading;
                }
            }

            // Laid out here so callers can read its content size straight away.
            tl.PerformLayout(true);

            return tl;
        }

        /// <summary>
        /// Largest "0" width, at each run's own size, over every run of every paragraph; 0 when
        /// there are no runs.
        /// </summary>
        private double GetMaxCharWidth(TextCell cell)
        {
            var max = 0d;

            foreach (var paragraph in cell.eg)
            {
                foreach (var run in paragraph.b)
                {
                    var font = run.a.c;
                    var w = this.MeasureText(font.ncu, font.r, font.h, font.i).Width;
                    if (max < w) max = w;
                }
            }

            return max;
        }

        /// <summary>
        /// Appends enough hair spaces (U+200A) to fill the given width, rounding the count half
        /// away from zero. A width of 5 with hair spaces 0.8 wide gives 6.25, so 6. Empty text or a
        /// non-positive width is returned unchanged.
        /// </summary>
        private string PadWithHairSpaces(string str, float width, TextFormat format)
        {
            const char delt = '\u200A';
            if (string.IsNullOrEmpty(str)) return str;
            if (width <= 0) return str;
            var g = graphics.MeasureString(delt.ToString(), format);
            // The measured width of the hair space may be 0; it is used as a divisor below.
            if (g.Width < 0.1f) g.Width = 0.1f;
            var n = (int)Math.Round(width / g.Width, MidpointRounding.AwayFromZero);
            n = Math.Max(0, n);
            if (n == 0) return str;
            var slash = new string(delt, n);
            return str + slash;
        }

        /// <summary>
        /// A horizontal layout indents through MarginLeft. A vertical one uses MarginTop when
        /// yExpand is true and MarginBottom otherwise. A level of 0 or a null layout changes
        /// nothing.
        /// </summary>
        private static void ApplyIndent(TextLayout layout, float level, bool vertical, bool yExpand)
        {
            if (layout == null || level == 0) return;
            if (!vertical) layout.MarginLeft += level;
            else
                if (yExpand)
                layout.MarginTop += level;
            else layout.MarginBottom += level;
        }

        /// <summary>
        /// Appends each run of a paragraph to the layout with its own format and returns the
        /// largest font size used. Indents are applied to the layout first. Font sizes are
        /// multiplied by zoomScale for shrinking, and a size of 0 becomes 11. Rotation 255 runs are
        /// split at brackets; 90 and 270 runs are marked sideways. With shrinkToFit set, the ASCII
        /// advance and the sideways marking are skipped.
        /// </summary>
        private float AppendParagraphRuns(TextCell cell, ParagraphData paragraph, TextLayout layout, double verticalMode, double heightRotated,
            bool shrinkToFit = false, double zoomScale = 1)
        {
            var paragraphFormat = paragraph.a;

            var indentAlignmentMode = paragraphFormat.i;

            var verticalArray = verticalMode == 90 || verticalMode == 180 ||
                                verticalMode == 270 || verticalMode == 255;

            // True for every mode except 270, so vertical indents go to MarginTop except at 270,
            // where they go to MarginBottom.
            var angle270 = verticalMode != 270;

            var rowIndent = (float)paragraphFormat.h;
            var rowEmphasizeIndent = (float)paragraphFormat.g;

            var totalIndent = rowIndent + rowEmphasizeIndent;
            
             // A negative h hangs the first line. h = −10 with g = 15 gives a first-line indent of
             // −10 and a margin of +5. h = −10 with g = 5 sums to −5, so only the first line is
             // indented. A non-negative h indents the first line by h and adds g as margin.
             if (rowIndent < 0)
             {
                if (totalIndent <= 0)
                {
                    layout.FirstLineIndent += rowIndent;
                }
                else
                {
                    layout.FirstLineIndent += rowIndent;

                    ApplyIndent(layout, totalIndent, verticalArray, angle270);
                }
             }
             else
             {
                layout.FirstLineIndent += rowIndent;
                ApplyIndent(layout, rowEmphasizeIndent, verticalArray, angle270);
             }
            
            float maximumFontSize = 0;

            for (var i = 0; i < paragraph.b.Count; i++)
            {
                var oCell = paragraph.b[i];
                var format = new TextFormat
                {
                    RecalcFontSizeForFallbackFonts = false,
                    UseTypoMetrics = true,
                    FontSizeInGraphicUnits = true,
                    SkipNormalization = true,
                    FontFeatures = new[]
                    {
                        new FontFeature(FeatureTag.KerningEnabled, false),
                        new FontFeature(FeatureTag.VerticalKerningEnabled, false),
                    }
                };
                var font = oCell.a.c;
                var standardFontWithFullFontName = false;
                var fontName = font.ncu;
                while (fontName != null && fontName.StartsWith("@", StringComparison.Ordinal))
                {
                    standardFontWithFullFontName = true;
                    fontName = fontName.Substring(1);
                }

                format.Font = ResolveFont(this.fontCollection, fontName, font.h, font.i);
                if (font.h && font.i)
                {
                    format.FontStyle = FontStyle.Bold | FontStyle.Italic;
                }
                else if (font.h)
                {
                    format.FontStyle = FontStyle.Bold;
                }
                else if (font.i)
                {
                    format.FontStyle = FontStyle.Italic;
                }

                format.Strikethrough = font.k;

                // Underline is skipped for '@' fonts and when cell.ef.a is 255.
                if (!standardFontWithFullFontName && cell.ef.a != 255)
                {
                    if (font.j == UnderlineType.Single ||
                        font.j == UnderlineType.SingleAccounting)
                    {
                        format.Underline = true;
                    }
                    else if (font.j == UnderlineType.Double ||
                             font.j == UnderlineType.DoubleAccounting)
                    {
                        format.DoubleUnderline = true;
                    }
                }

                format.FontSize = (float)(font.r * zoomScale);
                if (format.FontSize == 0)
                {
                    // A font size of 0 is invalid for the layout; fall back to the default size.
                    format.FontSize = 11;
                }

                // The returned maximum is taken after zoom and the 11-point fallback.
                maximumFontSize = maximumFontSize > format.FontSize ? maximumFontSize :
                    format.FontSize;
                format.ForeColor = (Color)ColorValue.b(font.ncs.nbi);

                format.Subscript = font.l == ScriptPosition.Subscript;
                format.Superscript = font.l == ScriptPosition.Superscript;

                // The advance factor passed in applies to every run; ASCII runs at 255 replace it
                // below.
                format.GlyphAdvanceFactor = (float)heightRotated;

                // In the case of first column, move ahead
                if (i == 0 & indentAlignmentMode && rowIndent < 0)
                {
                    // On the first run, when the paragraph's i flag is set and the first line
                    // hangs, the run is measured along the flow: height for rotation 255, width
                    // otherwise.
                    var size = graphics.MeasureString(oCell.b, format);
                    var s = verticalMode == 255 ? size.Height : size.Width;

                    // If the hang is larger than the run, horizontal text is padded with hair
                    // spaces for the difference, and 255 text gets one leading hair space. The
                    // padded text is written back into the run's b.
                    if (Math.Abs(rowIndent) > s)
                    {
                        if (verticalMode != 255)
                        {
                            oCell.b = PadWithHairSpaces(oCell.b, Math.Abs(rowIndent) - s, format);
                        }
                        else
                        {
                            oCell.b = "\u200A" + oCell.b;
                        }
                    }
                }

                if (verticalMode == 255)
                {
                    // Outside shrinking, ASCII-only vertical runs are spaced wider, at 1.49.
                    if (!shrinkToFit && this.IsAsciiText(oCell.b))
                    {
                        format.GlyphAdvanceFactor = 1.49f;
                    }

                    this.AppendVerticalText(layout, oCell.b, format);
                }
                else
                {
                    if (shrinkToFit)
                    {
                        layout.Append(oCell.b, format);
                    }
                    else
                    {
                        // 90 lays glyphs sideways; 270 also sets RotateSidewaysCounterclockwise, a
                        // flag on the whole layout.
                        if (verticalMode == 90)
                        {
                            format.SidewaysInVerticalText = true;
                        }
                        else if (verticalMode == 270)
                        {
                            format.SidewaysInVerticalText = true;
                            layout.RotateSidewaysCounterclockwise = true;
                        }

                        layout.Append(oCell.b, format);
                    }
                }
            }

            return maximumFontSize;
        }

        /// <summary>
        /// Each chunk gets its own copy of the format. A lone bracket is laid sideways and any
        /// other chunk upright, so "a(b)" gives upright "a", sideways "(", upright "b", sideways
        /// ")".
        /// </summary>
        private void AppendVerticalText(TextLayout layout, string str, TextFormat format)
        {
            var chunks = SplitBrackets(str);
            foreach (var chunk in chunks)
            {
                var f2 = CloneFormat(format);
                f2.UprightInVerticalText = chunk.Length != 1 || !IsBracketChar(chunk[0]);
                layout.Append(chunk, f2);
            }
        }

        /// <summary>
        /// Looks the family up with the requested style and falls back to Arial.
        /// PermissionToEmbedGranted is set on whichever font is found. Returns null when neither is
        /// in the collection.
        /// </summary>
        public static Font ResolveFont(IFontCollection fonts, string fontName, bool bold, bool italic)
        {
            var f = fonts.FindFamilyName(fontName, bold, italic);
            if (f == null)
            {
                f = fonts.FindFamilyName("Arial", bold, italic);
            }

            if (f != null)
            {
                f.PermissionToEmbedGranted = true;
            }

            return f;
        }

        /// <summary>
        /// Get size by font
        /// </summary>
        public SizeD MeasureText(string fontName, double size, bool fontBold, bool fontItalic)
        {
            // The size is not part of the key, so one measurement serves every size of a font.
            var key = new FontInfo { Name = fontName, Bold = fontBold, Italic = fontItalic };
            var exists = this.fontSizeCache.TryGetValue(key, out var ret);
            if (!exists)
            {
                var format = new TextFormat
                {
                    RecalcFontSizeForFallbackFonts = false,
                    UseTypoMetrics = true,
                    SkipNormalization = true,
                    FontFeatures = new[]
                    {
                        new FontFeature(FeatureTag.KerningEnabled, false),
                        new FontFeature(FeatureTag.VerticalKerningEnabled, false),
                    }
                };

                format.Font = ResolveFont(this.fontCollection, key.Name, key.Bold, key.Italic);
                // "0" is measured once at 10 points; this format has no FontSizeInGraphicUnits,
                // unlike the drawing formats.
                format.FontSize = 10;
                ret = this.graphics.MeasureString("0", format);
                this.fontSizeCache.Add(key, ret);
            }

            // Scales linearly: a cached 5.6 × 11.5 at 10 points gives 6.16 × 12.65 at 11.
            return new SizeD(ret.Width * size / 10, ret.Height * size / 10);
        }

        /// <summary>
        /// Measure text
        /// </summary>
        public SizeD MeasureTextWithOptions(string text, FontInfo2 font, object runs = null, bool useSimpleFormat = false, double zoom = 0)
        {
            // Measures either a list of rich runs, each of which may override the base font, or
            // one string in the base font. A positive zoom makes the layout wrap at zoom minus
            // half a "0" width. For a single string, zoom 0 measures with MeasureString; any other
            // zoom lays the text out and returns zoom as the width.
            var tl = this.graphics.CreateTextLayout();

            tl.LineBreakingRules = LineBreakingRules.Simplified;
            if (this.enableTextExtension)
            {
                tl.TextExtensionStrategy = TextExtensionStrategy.EastAsianExcel;
            }

            // Assigned without a type check, so another IFontCollection implementation gives null
            // here.
            tl.FontCollection = this.fontCollection as FontCollection;

            var size = this.MeasureText(font.ncu, font.r, font.h, font.i);
            if (zoom > 0)
            {
                // Wrapping width: a zoom of 100 with a "0" 6 wide wraps at 97.
                tl.MaxWidth = (float)(zoom - size.Width / 2);

                tl.LineSpacingScaleFactor = 1.15f;
                tl.WrapMode = WrapMode.WordWrap;
            }

            if (runs is List<RichTextRun>)
            {
                var format = new TextFormat
                {
                    RecalcFontSizeForFallbackFonts = false,
                    UseTypoMetrics = true,
                    SkipNormalization = true,
                    FontFeatures = new[]
                    {
                        new FontFeature(FeatureTag.KerningEnabled, false),
                        new FontFeature(FeatureTag.VerticalKerningEnabled, false),
                    }
                };

                foreach (var run in runs as List<RichTextRun>)
                {
                    // Each run uses its own name, bold, italic and size when nar is set, falling
                    // back to the base font when nar is null, its name is null or its size is 0.
                    var txt = run.nar != null && run.nar.ncu != null ? run.nar.ncu : font.ncu;
                    var isBold = run.nar != null ? run.nar.h : font.h;
                    var isItalic = run.nar != null ? run.nar.i : font.i;
                    var verValue = run.nar != null && run.nar.r != 0 ? run.nar.r : font.r;

                    format.Font =
                        ResolveFont(this.fontCollection,
                            txt, isBold, isItalic);
                    format.FontBold = isBold;
                    format.FontItalic = isItalic;

                    format.FontSize = (float)verValue;

                    tl.Append(run.naq, format);
                }

                tl.PerformLayout(true);
                // The run list's size is the layout's content rectangle after wrapping.
                var rectangleF = tl.ContentRectangle;
                var width = rectangleF.Width;
                rectangleF = tl.ContentRectangle;
                var height = rectangleF.Height;

                return new SizeD(width, height);
            }
            else
            {
                // useSimpleFormat leaves out typographic metrics and graphic-unit sizing, which
                // can change the measured height.
                var format = useSimpleFormat
                    ? new TextFormat { RecalcFontSizeForFallbackFonts = false, SkipNormalization = true }
                    : new TextFormat
                    {
                        RecalcFontSizeForFallbackFonts = false,
                        UseTypoMetrics = true,
                        FontSizeInGraphicUnits = true,
                        SkipNormalization = true,
                    };
                format.FontFeatures = new[]
                {
                    new FontFeature(FeatureTag.KerningEnabled, false),
                    new FontFeature(FeatureTag.VerticalKerningEnabled, false),
                };

                format.Font = ResolveFont(this.fontCollection, font.ncu, font.h, font.i);
                if (font.h && font.i)
                {
                    format.FontStyle = FontStyle.Bold | FontStyle.Italic;
                }
                else if (font.h)
                {
                    format.FontStyle = FontStyle.Bold;
                }
                else if (font.i)
                {
                    format.FontStyle = FontStyle.Italic;
                }

                format.Strikethrough = font.k;
                // Any non-zero underline type turns on Underline; double underlines are not told
                // apart here.
                format.Underline = font.j != 0;

                format.FontSize = (float)font.r;

                // optimized performance when DefaultZoom
                if (zoom == 0)
                {
                    // MeasureString is used directly here, without building a layout.
                    System.Drawing.SizeF size1 = this.graphics.MeasureString(text, format);
                    return new SizeD(size1.Width, size1.Height);
                }
                else
                {
                    tl.Append(text, format);
                    tl.PerformLayout(true);
                    // The width returned is the wrap width itself, not the measured content width.
                    return new SizeD(zoom, tl.ContentHeight);
                }
            }
        }
    }
}
