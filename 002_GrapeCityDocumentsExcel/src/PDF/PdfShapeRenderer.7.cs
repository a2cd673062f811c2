/*
 * Draws a cell's text onto `graphics` in one of two ways. `DrawTextLines` builds one `TextLayout`
 * per entry of `vm.eh` through `CreateCellLayout`, stacks them along a running offset, shifts the
 * whole block by reading order and alignment, optionally clips, and draws each layout.
 * `RenderCellText` builds a single layout from the cell's alignment and font, rotates it through
 * the graphics transform, and, when `vm.eg.c` is set, shrinks the runs with the bisection in
 * `FitScaleToBounds`. Both methods save `graphics.Transform` before changing it and restore it
 * after drawing. `GetVerticalOverflow` and `GetHorizontalOverflow` give the shift applied when
 * wrapped text is larger than its maximum box.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Numerics;
using System.Drawing;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.ViewModel;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Excel.PDF
{
    internal abstract partial class PdfShapeRenderer : IFormElement, ICellPainter
    {
        #region draw text
        //=================================================================================
        private void DrawTextLines(CellBlock vm)
        {
            // z is the running position along the stacking axis: x for rotations 90, 180, 255 and
            // 270, y otherwise. After the loop it holds the far end of the stacked block, which
            // the alignment shift below compares against the cell bounds. scalar records the
            // widest unrotated line, margins included.
            double z = 0;
            var layoutLocationDic = new System.Collections.Generic.Dictionary<TextLayout, PointF>();
            var rotation = vm.eg.b.nqx.g;
            var scalar = 0.0;
            // Runs are trimmed before any layout is built, so every layout below measures the
            // trimmed text.
            this.TrimCellRuns(vm);

            for (var i = 0; i < vm.eh.Count; i++)
            {
                var runtext = vm.eh[i];
                // The first line is drawn at the block origin (vm.h.jbd, vm.h.jbe), and z is
                // seeded to the origin plus that line's full extent so the next line starts after
                // it. Example: origin y 10, content height 12, top margin 2, bottom margin 1 gives
                // z 25, so line two is placed at y 25.
                if (i == 0)
                {
                    var layout = this.CreateCellLayout(vm, vm.eh[0]);
                    // For rotated cells the lines stack horizontally, and with right-to-left
                    // reading order they stack leftwards, so z moves down from the origin instead
                    // of up.
                    if (rotation == 255 || rotation == 270 || rotation == 180 || rotation == 90)
                    {
                        if (vm.eg.b.nqx.h == ReadingOrder.RightToLeft)
                            z += vm.h.jbd - layout.ContentWidth - layout.MarginRight - layout.MarginLeft;
                        else
                            z += vm.h.jbd + layout.ContentWidth + layout.MarginRight + layout.MarginLeft;
                    }
                    else
                    {
                        z += vm.h.jbe + layout.ContentHeight + layout.MarginTop + layout.MarginBottom;
                        var length = layout.ContentWidth + layout.MarginRight + layout.MarginLeft;
                        if (scalar < length)
                        {
                            scalar = length;
                        }
                    }
                    layoutLocationDic.Add(layout, new PointF((float)vm.h.jbd, (float)vm.h.jbe));
                }
                else
                {
                    // Later rotated lines are placed at the current z, and z then advances by the
                    // line's width plus horizontal margins, in the direction set by reading order.
                    if (rotation == 255 || rotation == 270 || rotation == 180 || rotation == 90)
                    {
                        var layout = this.CreateCellLayout(vm, vm.eh[i]);
                        layoutLocationDic.Add(layout, new PointF((float)z, (float)vm.h.jbe));
                        if (vm.eg.b.nqx.h == ReadingOrder.RightToLeft)
                            z -= layout.ContentWidth + layout.MarginRight + layout.MarginLeft;
                        else
                            z += layout.ContentWidth + layout.MarginRight + layout.MarginLeft;
                    }
                    else
                    {
                        // Unrotated lines stack downwards by their height plus vertical margins,
                        // and the widest one is kept in scalar for horizontal centering.
                        var layout = this.CreateCellLayout(vm, runtext);
                        layoutLocationDic.Add(layout, new PointF((float)vm.h.jbd, (float)z));
                        z += layout.ContentHeight + layout.MarginTop + layout.MarginBottom;
                        var length = layout.ContentWidth + layout.MarginRight + layout.MarginLeft;
                        if (scalar < length)
                        {
                            scalar = length;
                        }
                    }
                }
            }

            IClipRegion region = null;
            // The transform is saved so it can be restored once all layouts are drawn. Every
            // translation below is premultiplied onto the current transform.
            var t = graphics.Transform;

            if (vm.m.Count > 0)
            {
                this.ApplyTransformChain(vm.m, vm.ei, t);
            }

            // When vm.i has a value, drawing is clipped to that rectangle, and the same region
            // object is popped at the end.
            if (vm.i != null)
            {
                var bgClipInfo = vm.i.Value;
                region = graphics.CreateClipRegion(new RectangleF((float)bgClipInfo.jbd, (float)bgClipInfo.jbe, (float)bgClipInfo.jbf, (float)bgClipInfo.jbg));
                graphics.PushClip(region);
            }

            double wrapOffset = 0;
            if ((vm.eg.b.nqx.nok & AlignmentFlags.HAlignment) == AlignmentFlags.HAlignment)
            {
                if (vm.eg.b.nqx.nol == HorizontalAlignment.Center)
                {
                    wrapOffset = (vm.h.jbf - scalar) / 2;
                }
            }
            // Right-to-left and left-to-right reading orders shift the block horizontally. Any
            // other reading order takes the vertical branch, which is also the only branch that
            // applies wrapOffset.
            if (vm.eg.b.nqx.h == ReadingOrder.RightToLeft)
            {
                // droptVal is how far z reaches past vm.h.e minus vm.h.jbf. Left alignment moves
                // the block back by all of it and Center by half. Example: z 40, e 100, jbf 80
                // gives 20, so the shift is -20 or -10.
                var droptVal = z - vm.h.e + vm.h.jbf;
                if (vm.eg.b.nqx.nol == HorizontalAlignment.Left)
                {
                    graphics.Transform = new System.Numerics.Matrix3x2(1, 0, 0, 1, (float)-droptVal, 0) * graphics.Transform;
                }
                else if (vm.eg.b.nqx.nol == HorizontalAlignment.Center)
                {
                    graphics.Transform = new System.Numerics.Matrix3x2(1, 0, 0, 1, (float)-droptVal / 2, 0) * graphics.Transform;
                }
            }
            else if (vm.eg.b.nqx.h == ReadingOrder.LeftToRight)
            {
                // droptVal is how far z runs past vm.h.f. Right alignment shifts the block back
                // fully and Center by half. Example: z 130, f 100 gives a shift of -30 or -15.
                var droptVal = z - vm.h.f;
                if (vm.eg.b.nqx.nol == HorizontalAlignment.Right)
                {
                    graphics.Transform = new System.Numerics.Matrix3x2(1, 0, 0, 1, (float)-droptVal, 0) * graphics.Transform;
                }
                else if (vm.eg.b.nqx.nol == HorizontalAlignment.Center)
                {
                    graphics.Transform = new System.Numerics.Matrix3x2(1, 0, 0, 1, (float)-droptVal / 2, 0) * graphics.Transform;
                }
            }
            else
            {
                // Vertical case: droptVal is how far z runs past vm.h.h. Bottom alignment lifts
                // the block by all of it and Center by half, and both also apply the centering
                // offset wrapOffset.
                var droptVal = z - vm.h.h;
                if (vm.eg.b.nqx.nom == VerticalAlignment.Bottom)
                {
                    graphics.Transform = new System.Numerics.Matrix3x2(1, 0, 0, 1, (float)wrapOffset, (float)-droptVal) * graphics.Transform;
                }
                else if (vm.eg.b.nqx.nom == VerticalAlignment.Center)
                {
                    graphics.Transform = new System.Numerics.Matrix3x2(1, 0, 0, 1, (float)wrapOffset, (float)-droptVal / 2) * graphics.Transform;
                }
                else if (vm.eg.b.nqx.nom == VerticalAlignment.Top && wrapOffset != 0)
                {
                    graphics.Transform = new System.Numerics.Matrix3x2(1, 0, 0, 1, (float)wrapOffset, 1) * graphics.Transform;
                }
            }

            // Each layout is drawn at the point recorded for it while stacking, after the overflow
            // and alignment adjustments below.
            foreach (var kv in layoutLocationDic)
            {
                var layout = kv.Key;
                var location = kv.Value;

                if (layout.WrapMode == WrapMode.WordWrap)
                {
                    // Only applies to a wrapped, multi-line layout whose height with margins
                    // exceeds MaxHeight, and only if at least its first line fits. The point is
                    // moved up by the overflow, and MaxHeight is raised above the content height
                    // so that the re-layout keeps every line.
                    if ((layout.MaxHeight != null && layout.Lines.Count > 1) && (layout.ContentHeight + layout.MarginTop + layout.MarginBottom > layout.MaxHeight))
                    {
                        if (layout.MaxHeight > layout.Lines[0].Height)
                        {
                            var val = this.GetVerticalOverflow(layout);
                            // location is a copy of the dictionary's PointF value, so this shift
                            // only affects the point used for drawing here.
                            location.Y = location.Y - val;
                            layout.MaxHeight = layout.ContentHeight + layout.ContentHeight + layout.MarginTop + layout.MarginBottom;
                            layout.PerformLayout();
                        }
                    }
                }

                location = this.OffsetByAlignment(vm, layout, location);
                graphics.DrawTextLayout(layout, location);
            }
            // The transform is restored before the clip is popped, undoing both the transform
            // chain and the alignment translations.
            graphics.Transform = t;

            if (vm.i != null)
            {
                graphics.PopClip(region);
            }
        }

        /// <summary>
        /// When vm.ej is set, x is anchored at location.X + vm.el and the layout is placed so that
        /// its centre, trailing edge or leading edge sits on that anchor. When vm.ek is set, y
        /// works the same way with vm.em and ContentHeight. Example: X 10, el 50, width 40,
        /// centered gives 40.
        /// </summary>
        private PointF OffsetByAlignment(CellBlock vm, TextLayout layout, PointF location)
        {
            if (vm.ej)
            {
                var width = layout.ContentWidth;
                // With wrapping on, the configured MaxWidth is used instead of the measured width.
                // CreateCellLayout sets MaxWidth in this case (vm.ej with wrapping) from
                // GetMaxRunWidth.
                if (vm.eg.b.nqx.noo)
                {
                    width = layout.MaxWidth.Value;
                }

                // Justified and Distributed text is anchored like centered text.
                if (layout.TextAlignment == TextAlignment.Center ||
                    layout.TextAlignment == TextAlignment.Justified ||
                    layout.TextAlignment == TextAlignment.Distributed)
                {
                    location.X = (location.X + (float)vm.el) - (width / 2);
                }
                else if (layout.TextAlignment == TextAlignment.Trailing)
                {
                    location.X = (location.X + (float)vm.el) - (width);
                }
                else if (layout.TextAlignment == TextAlignment.Leading)
                {
                    location.X = location.X + (float)vm.el;
                }
            }

            if (vm.ek)
            {
                if (layout.ParagraphAlignment == ParagraphAlignment.Center ||
                    layout.ParagraphAlignment == ParagraphAlignment.Justified ||
                    layout.ParagraphAlignment == ParagraphAlignment.Distributed)
                {
                    location.Y = location.Y + (float)vm.em - layout.ContentHeight / 2;
                }
                else if (layout.ParagraphAlignment == ParagraphAlignment.Far)
                {
                    location.Y = location.Y + (float)vm.em - layout.ContentHeight;
                }
                else if (layout.ParagraphAlignment == ParagraphAlignment.Near)
                {
                    location.Y = location.Y + (float)vm.em;
                }
            }

            return location;
        }

        /// <summary>
        /// Draws one CellLine as a single layout. Rotation is applied through graphics.Transform,
        /// and the final draw goes through ReserveSpace, FitTextToBounds and, optionally,
        /// FitScaleToBounds before the transform is restored.
        /// </summary>
        private void RenderCellText(CellBlock vm, CellLine runtext)
        {
            // mg holds rich-run formatting. When it is non-null, a TextFormat is built and
            // DrawRichRuns draws over the layout at the end.
            var mg = vm.aj;
            // A default AlignmentFormat is stored on the cell when none exists, so every alignment
            // read below has an object; this writes to vm.
            if (vm.eg.b.nqx == null)
                vm.eg.b.nqx = new AlignmentFormat();

            var hAlign = ToTextAlignmentFromHorizontal(vm.eg.b.nqx.nol);
            var vAlign = ToParagraphAlignmentFromVertical(vm.eg.b.nqx.nom);
            // Wrapping is turned on by the wrap flag, and also by any justified or distributed
            // alignment on either axis.
            var isWrappingModeWrap = vm.eg.b.nqx.noo ||
                hAlign == TextAlignment.Justified || hAlign == TextAlignment.Distributed ||
                vAlign == ParagraphAlignment.Distributed || vAlign == ParagraphAlignment.Justified;

            var layout = graphics.CreateTextLayout();
            if (fontCollection is FontCollection)
            {
                // for PdfExporter: CreateTextLayout must be called before setting the FontCollection(
                layout.FontCollection = fontCollection as FontCollection;
            }
            layout.TextAlignment = hAlign;
            layout.ParagraphAlignment = vAlign;
            layout.JustifiedTextExtension = 0;

            // The layout box starts as the cell size. The rotation branches below may swap it, and
            // the swapped size becomes the clip size.
            layout.MaxHeight = (float)vm.h.jbg;
            layout.MaxWidth = (float)vm.h.jbf;

            layout.WrapMode = isWrappingModeWrap ? WrapMode.WordWrap : WrapMode.NoWrap;
            if (isWrappingModeWrap)
                layout.LineSpacingScaleFactor = 1.15f; // to compensate a less line space when the text is embedded into pdf.

            layout.LineBreakingRules = LineBreakingRules.Simplified;
            layout.TextExtensionStrategy = GetExtensionStrategy();

            var t = graphics.Transform;

            PointF point = new PointF((float)vm.h.jbd, (float)vm.h.jbe);
            var rotation = vm.eg.b.nqx.g;
            var alignment = vm.eg.b.nqx;
            var format = mg == null ? null : CreateTextFormat(vm);
            bool shouldSkipResizedShape = false;


            float clipWidth, clipHeight;
            double scaleFactor = 1;

            var fontName = vm.eg.b.nqu.nqm;
            // Every leading '@' is stripped from the font name, and its presence selects the
            // separate vertical layout path through shouldSkipResizedShape.
            while (fontName != null && fontName.StartsWith("@", StringComparison.Ordinal))
            {
                shouldSkipResizedShape = true;
                fontName = fontName.Substring(1);
            }

            // Rotation 255 picks its flow direction from whether the first line contains Asian
            // text, and swaps the alignment axes. This branch reads vm.eh[0], so at least one line
            // is required.
            if (rotation == 255)
            {
                var hasAsianText = HasAsianText(vm.eh[0].b);
                layout.FlowDirection = hasAsianText ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
                layout.TextAlignment = ToTextAlignmentFromVertical(alignment.nom, rotation);
                layout.ParagraphAlignment = ToParagraphAlignmentFromHorizontal(alignment.nol, rotation, layout.FlowDirection);
                layout.LineSpacingScaleFactor = 1.2f;

                // scaleFactor is handed to AppendRuns for every pass. It differs from 1 only in
                // this branch.
                scaleFactor = this.baseLineSpacing;
            }
            else if (shouldSkipResizedShape)
            {
                layout.FlowDirection = FlowDirection.RightToLeft;
                layout.LineSpacingScaleFactor = 1.2f;

                // With an '@' font at rotation 90, the layout is turned by pi about the centre of
                // its box.
                if (rotation == 90)
                {
                    var oldRectMiddle = new PointF(point.X + (float)layout.MaxWidth / 2, point.Y + (float)layout.MaxHeight / 2);
                    layout.TextAlignment = ToTextAlignmentFromVertical(alignment.nom, rotation);
                    layout.ParagraphAlignment = ToParagraphAlignmentFromHorizontal(alignment.nol, rotation, layout.FlowDirection);
                    this.graphics.Transform =
                        Matrix3x2.CreateTranslation(-oldRectMiddle.X, -oldRectMiddle.Y) *
                        Matrix3x2.CreateRotation(3.14159265f) *
                        Matrix3x2.CreateTranslation(oldRectMiddle.X, oldRectMiddle.Y) *
                        this.graphics.Transform;

                }
                else if (rotation == 180)
                {
                    layout.TextAlignment = ToTextAlignmentFromVertical(alignment.nom, rotation);
                    layout.ParagraphAlignment = ToParagraphAlignmentFromHorizontal(alignment.nol, rotation, layout.FlowDirection);
                }
                else
                {
                    // For the other '@'-font rotations, both horizontal margins are set from the
                    // measured font unit, the box is swapped, and the text is turned by -pi/2
                    // about the box centre. textOffset realigns the swapped box; for example,
                    // MaxWidth 20 and MaxHeight 100 give -40.
                    layout.MarginRight = layout.MarginLeft = (float)MeasureFontUnit(fontName, vm.eg.b.nqu.r, vm.eg.b.nqu.h, vm.eg.b.nqu.i).jbb;
                    var maxWidth = layout.MaxWidth;
                    layout.MaxWidth = layout.MaxHeight;
                    layout.MaxHeight = maxWidth;

                    var oldRectMiddle = new PointF(point.X + (float)layout.MaxWidth / 2, point.Y + (float)layout.MaxHeight / 2);

                    var textOffset = (float)(layout.MaxWidth / 2f - layout.MaxHeight / 2f);
                    this.graphics.Transform =
                        Matrix3x2.CreateTranslation(-oldRectMiddle.X - textOffset, -oldRectMiddle.Y - textOffset) *
                        Matrix3x2.CreateRotation(-1.5707964f) *
                        Matrix3x2.CreateTranslation(oldRectMiddle.X, oldRectMiddle.Y) *
                        this.graphics.Transform;

                }
            }
            else
            {
                // Ordinary fonts at 90 or 180 swap width and height and rotate by -pi/2 or +pi/2
                // about the box middle. textCorrection, half the difference of the swapped sizes,
                // is subtracted for 90 and added for 180 so that the rotated box lands on the
                // cell.
                if (rotation == 90 || rotation == 180)
                {
                    layout.TextAlignment = ToTextAlignmentFromVertical(alignment.nom, rotation);
                    layout.ParagraphAlignment = ToParagraphAlignmentFromHorizontal(alignment.nol, rotation, layout.FlowDirection);
                    layout.LineSpacingScaleFactor = 1.2f;

                    var angle = rotation == 90 ? -(float)Math.PI / 2 : (float)Math.PI / 2;
                    var maxWidth = layout.MaxWidth;
                    layout.MaxWidth = layout.MaxHeight;
                    layout.MaxHeight = maxWidth;
                    var oldRectMiddle = new PointF(point.X + (float)layout.MaxWidth / 2, point.Y + (float)layout.MaxHeight / 2);
                    var textCorrection = (float)(layout.MaxWidth / 2f - layout.MaxHeight / 2f);
                    if (rotation == 90)
                    {
                        this.graphics.Transform =
                            Matrix3x2.CreateTranslation(-oldRectMiddle.X - textCorrection, -oldRectMiddle.Y - textCorrection) *
                            Matrix3x2.CreateRotation(angle) *
                            Matrix3x2.CreateTranslation(oldRectMiddle.X, oldRectMiddle.Y) *
                            this.graphics.Transform;
                    }
                    else // 180
                    {
                        this.graphics.Transform =
                            Matrix3x2.CreateTranslation(-oldRectMiddle.X + textCorrection, -oldRectMiddle.Y + textCorrection) *
                            Matrix3x2.CreateRotation(angle) *
                            Matrix3x2.CreateTranslation(oldRectMiddle.X, oldRectMiddle.Y) *
                            this.graphics.Transform;
                    }
                }
            }

            // The clip size is captured after any swap, so it is in the layout's own axes. It is
            // used to reset the bounds when rescaling.
            clipWidth = (float)layout.MaxWidth;
            clipHeight = (float)layout.MaxHeight;

            var locationBefore = point;
            var locationFixed = point;
            // '@' fonts at rotations other than 255 report -1 to ReserveSpace and the fitting
            // helpers, so those helpers see a case distinct from the real rotation.
            var rotationNew = shouldSkipResizedShape && rotation != 255 ? -1 : rotation;
            // ReserveSpace may move point through ref, and it returns the font size that the later
            // spacing and overlap calculations rely on.
            float fontsize = ReserveSpace(mg, format == null ? 0f : format.FontSize, rotationNew, layout, ref point);
            this.AppendRuns(vm, runtext, layout, rotation, scaleFactor, true, 1d);
            layout.PerformLayout();//预处理用来控制缩小自适应

            // ow is the line spacing of the first layout. If FitTextToBounds reports a change it
            // is re-read, and it becomes the base for UniformLineSpacing when shrinking.
            float ow = GetLineSpacing(layout);
            if (FitTextToBounds(layout, rotationNew, clipWidth, clipHeight, locationFixed, ref point, fontsize))
            {
                ow = GetLineSpacing(layout);
            }

            if (ApplyLineSpacing(layout, fontsize))
            {
                layout.PerformLayout();
            }

            // Chooses which dimension the shrink test measures. It is width for wrapped text at
            // 255 or with an '@' font at 90/180, and width for unwrapped text elsewhere; every
            // other case measures height.
            var isRowLengthControlNeeded = false;
            if (rotation == 255)
            {
                if (isWrappingModeWrap)
                {
                    isRowLengthControlNeeded = true;
                }
            }
            else if (rotation == 90 || rotation == 180)
            {
                if (shouldSkipResizedShape)
                {
                    if (isWrappingModeWrap)
                    {
                        isRowLengthControlNeeded = true;
                    }
                }
                else
                {
                    if (!isWrappingModeWrap)
                    {
                        isRowLengthControlNeeded = true;
                    }
                }
            }
            else
            {
                if (!isWrappingModeWrap)
                {
                    isRowLengthControlNeeded = true;
                }
            }

            float scale = 1f;

            // vm.eg.c enables shrinking. FitScaleToBounds is only called when the chosen dimension
            // actually overflows, and it leaves the layout filled at the scale it returns.
            if (vm.eg.c)
            {
                if (isRowLengthControlNeeded)
                {
                    if (layout.ContentWidth > layout.MaxWidth)
                    {
                        scale = this.FitScaleToBounds(vm, runtext, layout, rotation, scaleFactor, isRowLengthControlNeeded, fontsize, clipWidth, clipHeight, ow, rotationNew == 255);
                    }
                }
                else
                {
                    if (layout.ContentHeight > layout.MaxHeight)
                    {
                        scale = this.FitScaleToBounds(vm, runtext, layout, rotation, scaleFactor, isRowLengthControlNeeded, fontsize, clipWidth, clipHeight, ow, rotationNew == 255);
                    }
                }
                // For rich runs, the scaled format comes from mg.Clone(), not from vm.aj itself.
                // The bounds and point go back to their pre-ReserveSpace values, and the reserve,
                // spacing and fit steps are repeated at the new scale.
                if (mg != null && scale < 1)
                {
                    mg = mg.Clone();
                    mg.ScaleFormat(scale);
                    layout.MaxWidth = clipWidth;
                    layout.MaxHeight = clipHeight;
                    point = locationBefore;
                    fontsize = ReserveSpace(mg, format == null ? 0f : format.FontSize, rotationNew, layout, ref point);
                    layout.UniformLineSpacing = ow * scale;
                    layout.PerformLayout();
                    FitTextToBounds(layout, rotationNew, clipWidth, clipHeight, locationFixed, ref point, fontsize);
                    if (ApplyLineSpacing(layout, fontsize))
                    {
                        layout.PerformLayout();
                    }
                }
            }
            else
            {
                // Without shrinking, an overflowing wrapped layout is shifted instead, provided
                // the first line still fits. The shift is vertical for most rotations and
                // horizontal for 255, and the box is widened to the content before re-layout.
                if (isWrappingModeWrap && layout.Lines.Count > 1)
                {
                    if (rotation != 255)
                    {
                        if (layout.MaxHeight.HasValue && layout.ContentHeight > layout.MaxHeight)
                        {
                            if (layout.MaxHeight > layout.Lines[0].Height)
                            {
                                var val = this.GetVerticalOverflow(layout);
                                point.Y -= val;
                                layout.MaxHeight = layout.ContentHeight;
                                layout.PerformLayout();
                            }
                        }
                    }

                    if (rotation == 255)
                    {
                        if (layout.MaxWidth.HasValue && layout.ContentWidth > layout.MaxWidth)
                        {
                            if (layout.MaxWidth > layout.Lines[0].Width)
                            {
                                var shiftHorizontal = this.GetHorizontalOverflow(layout);
                                point.X -= shiftHorizontal;
                                layout.MaxWidth = layout.ContentWidth;
                                layout.PerformLayout();
                            }
                        }
                    }
                }
            }

            // Rich runs are drawn with the joined text at the same point and under the same
            // rotated transform, before that transform is restored.
            graphics.DrawTextLayout(layout, point);
            if (mg != null)
                DrawRichRuns(mg, JoinRunText(runtext), format, layout, point);
            graphics.Transform = t;
        }

        /// <summary>
        /// Returns null for a null line, a null run list or an empty run list; otherwise it returns
        /// the concatenated text of the runs.
        /// </summary>
        private static string JoinRunText(CellLine line)
        {
            if (line == null || line.b == null || line.b.Count == 0)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            foreach (var run in line.b)
            {
                sb.Append(run.b);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds the rich-run TextFormat from the cell font nqu. A font size of 0 falls back to
        /// 11, and the colour is converted from nqk.npa.
        /// </summary>
        private TextFormat CreateTextFormat(CellBlock vm)
        {
            FontFormat font = vm.eg.b.nqu;
            TextFormat text = new TextFormat();
            text.RecalcFontSizeForFallbackFonts = false;
            text.UseTypoMetrics = true;
            text.FontSizeInGraphicUnits = true;
            text.SkipNormalization = true;

            text.FontFeatures = new GrapeCity.Documents.Text.FontFeature[]
                {
                    new GrapeCity.Documents.Text.FontFeature((GrapeCity.Documents.Text.FeatureTag)150, false),
                    new GrapeCity.Documents.Text.FontFeature((GrapeCity.Documents.Text.FeatureTag)152, false),
                };
            text.Font = FindFontOrFallback(this.fontCollection, font.nqm, font.h, font.i);
            text.FontStyle = GetFontStyle(font.h, font.i);
            text.FontSize = (float)font.r;
            if (text.FontSize == 0)
            {
                text.FontSize = 11;
            }
            text.ForeColor = (System.Drawing.Color)CellAddress.b(font.nqk.npa);
            

            return text;
        }

        /// <summary>
        /// Used for rotation 255, where paragraph alignment runs horizontally. Near, Justified and
        /// Distributed return the full overflow, Center returns half, and Far returns 0. Example:
        /// content 120 and max 100 give 20 or 10. MaxWidth must be set, since .Value is read.
        /// </summary>
        public float GetHorizontalOverflow(TextLayout layout)
        {
            var maxWidth = layout.MaxWidth.Value;
            float result = 0;
            if (layout.ParagraphAlignment == ParagraphAlignment.Near ||
                layout.ParagraphAlignment == ParagraphAlignment.Justified ||
                layout.ParagraphAlignment == ParagraphAlignment.Distributed)
            {
                result = layout.ContentWidth - maxWidth;
            }

            else if (layout.ParagraphAlignment == ParagraphAlignment.Center)
            {
                result = (layout.ContentWidth - maxWidth) / 2;
            }

            return result;
        }

        /// <summary>
        /// Adds up the line heights, plus the spacing after each line that still fits. The first
        /// line that crosses MaxHeight is included without its spacing, and the loop stops there.
        /// Example: max 30, lines of 12 with spacing 2 gives 14, 28, 40 and a stop; Far returns 10,
        /// Center 5, Near 0.
        /// </summary>
        public float GetVerticalOverflow(TextLayout layout)
        {
            var maxHeight = layout.MaxHeight.Value;
            float allContentHeight = 0;
            foreach (var line in layout.Lines)
            {
                allContentHeight += line.Height;
                if (maxHeight < allContentHeight)
                    break;
                allContentHeight += line.Spacing;
            }
            allContentHeight = allContentHeight + layout.MarginTop + layout.MarginBottom;
            float result = 0;

            if (layout.ParagraphAlignment == ParagraphAlignment.Far)
            {
                result = allContentHeight - maxHeight;
            }
            else if (layout.ParagraphAlignment == ParagraphAlignment.Center)
            {
                result = (allContentHeight - maxHeight) / 2;
            }

            return result;
        }

        /// <summary>
        /// Bisection on the run scale over [0, 1]. The first pass uses the ratio of the bound to
        /// the content; later passes use the midpoint. There are at most eleven passes (count 0 to
        /// 10). The search returns early once a scale fits and the interval is narrower than 0.1.
        /// </summary>
        private float FitScaleToBounds(CellBlock vm, CellLine runtext, TextLayout layout, double rotation, double scaleFactor, bool isRowLengthControlNeeded, float fontsize, float clipWidth, float clipHeight, float ow, bool skipScale)
        {
            var scale = 1.0f;

            var max = 1f;
            var min = 0f;

            if (isRowLengthControlNeeded)
            {
                scale = layout.MaxWidth.Value / layout.ContentWidth;
            }
            else
            {
                scale = layout.MaxHeight.Value / layout.ContentHeight;
            }

            int count = 0;
            do
            {
                if (count != 0)
                {
                    scale = (min + max) / 2;
                }

                layout.Clear();

                this.AppendRuns(vm, runtext, layout, rotation, scaleFactor, true, scale);

                if (fontsize > 0 && ow > 0)
                {
                    layout.UniformLineSpacing = ow * scale;
                }
                layout.PerformLayout();
                // The overlap allowance of fontsize * scale per line is added to the width for 255
                // layouts (skipScale) and to the height otherwise, before comparing against the
                // clip size.
                float offsetForOverlap = fontsize * scale;
                var lineWidth = layout.ContentWidth;
                var lineHeight = layout.ContentHeight;
                if (offsetForOverlap > 0)
                {
                    if (skipScale)
                        lineWidth += offsetForOverlap * layout.Lines.Count;
                    else
                        lineHeight += offsetForOverlap * layout.Lines.Count;
                }

                bool isLarge = false;
                if (isRowLengthControlNeeded)
                {
                    isLarge = lineWidth > clipWidth;
                }
                else
                {
                    isLarge = lineHeight > clipHeight;
                }

                if (isLarge)
                {
                    max = scale;
                }
                else
                {
                    min = scale;
                    if ((max - min) < 0.1)
                        return Math.Min(1, scale);
                }
                count++;
            }
            while (count <= 10);

            // After the loop, the layout is rebuilt at min, the largest scale known to fit,
            // because the last pass may have been too large. If nothing fitted, min stays 0 and
            // the last tried scale remains.
            if (min > 0)
            {
                layout.Clear();
                this.AppendRuns(vm, runtext, layout, rotation, scaleFactor, true, min);

                layout.PerformLayout();
                scale = min;
            }
            return Math.Min(1, scale);
        }

        /// <summary>
        /// Builds and lays out one line for DrawTextLines. Horizontal alignment comes from the
        /// line's own format, vertical alignment is always Near, and margins come from runtext.a.d
        /// and runtext.a.e on the sides chosen by rotation. PerformLayout runs at the end so the
        /// content sizes can be read straight away.
        /// </summary>
        private TextLayout CreateCellLayout(CellBlock vm, CellLine runtext)
        {
            var fontsize = 0f;
            if (vm.eg.b.nqx == null)
                vm.eg.b.nqx = new AlignmentFormat();
            var hAlign = ToTextAlignmentFromHorizontal(runtext.a.k.nol);
            var vAlign = ParagraphAlignment.Near;

            bool isWrappingModeWrap = vm.eg.b.nqx.noo;
            var layout = graphics.CreateTextLayout();
            if (fontCollection is FontCollection)
            {
                // for PdfExporter: CreateTextLayout must be called before setting the FontCollection
                layout.FontCollection = fontCollection as FontCollection;
            }
            layout.TextAlignment = hAlign;
            layout.ParagraphAlignment = vAlign;
            layout.JustifiedTextExtension = 0;

            layout.LineBreakingRules = LineBreakingRules.Simplified;
            layout.TextExtensionStrategy = GetExtensionStrategy();

            // A box dimension is only bounded when the cell is not anchored on that axis. Anchored
            // cells are positioned later by OffsetByAlignment.
            if (!vm.ek)
            {
                layout.MaxHeight = (float)vm.h.jbg;
            }

            if (!vm.ej)
            {
                layout.MaxWidth = (float)vm.h.jbf;
            }
            else if (vm.eg.b.nqx.noo)
            {
                layout.MaxWidth = (float)GetMaxRunWidth(vm);
            }

            layout.WrapMode = isWrappingModeWrap ? WrapMode.WordWrap : WrapMode.NoWrap;
            if (isWrappingModeWrap)
                layout.LineSpacingScaleFactor = 1.15f; // to compensate a less line space when the text is embedded into pdf.

            var rotation = vm.eg.b.nqx.g;

            if (rotation == 180 || rotation == 90)
            {
                layout.FlowDirection = FlowDirection.RightToLeft;
                if (runtext.a.f != 1)
                {
                    layout.LineSpacingScaleFactor = runtext.a.f;
                }
                layout.MarginRight += runtext.a.d;
                layout.MarginLeft += runtext.a.e;
                fontsize = this.AppendRuns(vm, runtext, layout, rotation, 1d, false, 1d);
            }
            else if (rotation == 255)
            {
                if (vm.eg.b.nqx.h == ReadingOrder.RightToLeft)
                {
                    layout.FlowDirection = FlowDirection.RightToLeft;
                    layout.MarginRight += runtext.a.d;
                    layout.MarginLeft += runtext.a.e;
                }
                else
                {
                    layout.FlowDirection = FlowDirection.LeftToRight;
                    layout.MarginLeft += runtext.a.d;
                    layout.MarginRight += runtext.a.e;
                }
                // 1.4 is the default line spacing for 255, and runtext.a.f overrides it whenever
                // it is not 1.
                layout.LineSpacingScaleFactor = 1.4f;

                if (runtext.a.f != 1)
                {
                    layout.LineSpacingScaleFactor = runtext.a.f;
                }

                fontsize = this.AppendRuns(vm, runtext, layout, rotation, 1.2f, false, 1d);
            }
            else if (rotation == 270)
            {
                layout.FlowDirection = FlowDirection.LeftToRight;
                if (runtext.a.f != 1)
                {
                    layout.LineSpacingScaleFactor = runtext.a.f;
                }
                layout.MarginRight += runtext.a.e;
                layout.MarginLeft += runtext.a.d;
                fontsize = this.AppendRuns(vm, runtext, layout, rotation, 1d, false, 1d);
            }
            else
            {
                layout.MarginTop += runtext.a.d;
                layout.MarginBottom += runtext.a.e;

                if (runtext.a.f != 1)
                {
                    layout.LineSpacingScaleFactor = runtext.a.f;
                }

                fontsize = this.AppendRuns(vm, runtext, layout, rotation, 1d, false, 1d);
            }

            // Rotated lines take their text alignment from the run's vertical alignment, mapped
            // with rotation 180 whatever the actual angle. Padding comes from the font size
            // returned by AppendRuns: fontsize/5 on each side when rotated, fontsize/4.5 on top
            // otherwise. Example: size 10 gives 2 per side, or about 2.22 on top.
            if (rotation == 180 || rotation == 90 || rotation == 255 || rotation == 270)
            {
                layout.TextAlignment = ToTextAlignmentFromVertical(runtext.a.k.nom, 180);
                layout.ParagraphAlignment = ParagraphAlignment.Near;
                layout.MarginRight += (float)(fontsize / 5f);
                layout.MarginLeft += (float)(fontsize / 5f);
            }
            else
            {
                layout.MarginTop += (float)(fontsize / 4.5f);
            }
            

            if (hAlign == TextAlignment.Justified)
            {
                layout.JustifiedTextExtension = 1000f;
                layout.LineBreakingRules = LineBreakingRules.Unicode;
                layout.WordBoundaryRules = WordBoundaryRules.Unicode;
                layout.TextExtensionStrategy = TextExtensionStrategy.Default;
            }

            // Justified or distributed text that does not wrap falls back to Leading alignment.
            if (layout.TextAlignment == TextAlignment.Justified || layout.TextAlignment == TextAlignment.Distributed)
            {
                if (!isWrappingModeWrap)
                    layout.TextAlignment = TextAlignment.Leading;
            }

            layout.PerformLayout();
            return layout;
        }

        /// <summary>
        /// Returns the largest MeasureFontUnit(...).jbb over every run of every line, or 0 when
        /// there are no runs.
        /// </summary>
        private double GetMaxRunWidth(CellBlock vm)
        {
            double result = 0;
            foreach (var line in vm.eh)
            {
                foreach (var run in line.b)
                {
                    var font = run.a.c;
                    var width = this.MeasureFontUnit(font.nqm, font.r, font.h, font.i).jbb;
                    if (result < width)
                        result = width;
                }
            }
            return result;
        }

        /// <summary>
        /// Appends U+200A characters to approximate the requested width. Null or empty text and a
        /// width of 0 or less are returned unchanged. The measured width is floored at 0.1 to bound
        /// the count, and rounding is away from zero; example: width 3 and char width 0.8 give
        /// 3.75, so 4 spaces are added.
        /// </summary>
        private string PadWithHairSpaces(string oldValue, float width, TextFormat textFormat)
        {
            char spaceChar =  '\u200A';
            if (string.IsNullOrEmpty(oldValue))
                return oldValue;
            if (width <= 0)
                return oldValue;

            float charWidth = graphics.MeasureString(spaceChar.ToString(), textFormat).Width;
            if (charWidth < 0.1f)
                charWidth = 0.1f;
            int appendCount = (int)Math.Round(width / charWidth, MidpointRounding.AwayFromZero);
            appendCount = Math.Max(0, appendCount);
            if (appendCount == 0)
                return oldValue;

            string newValue = new string(spaceChar, appendCount);
            return oldValue + newValue;
        }


        /// <summary>
        /// A null layout or a zero offset does nothing. When isHorozontal is false, the offset
        /// always goes to MarginLeft and isFromStart is ignored; otherwise it goes to MarginTop or
        /// MarginBottom.
        /// </summary>
        private static void AddMarginOffset(TextLayout layout, float offset, bool isHorozontal, bool isFromStart)
        {
            if (layout == null || offset == 0)
            {
                return;
            }
            if (!isHorozontal)
            {
                layout.MarginLeft += offset;
                return;
            }

            if (isFromStart)
            {
                layout.MarginTop += offset;
            }
            else
            {
                layout.MarginBottom += offset;
            }
        }
        #endregion
    }
}
