/*
 * Lays out and draws cell and shape text for PDF output: it tokenizes text into words, maps Excel
 * alignments to text-layout alignments, draws rotated text line by line, and overlays per-run
 * formatting on those lines. Rotated drawing builds a list of line tuples (line text, starting
 * character index, offset from the origin), which DrawCellText and GetSegmentRects reuse, so they
 * place segments against the same origin and line height. Shrink-to-fit binary-searches a font
 * size on a shared TextLayout and falls back to ellipsis truncation below a minimum font.
 * DrawRotatedText restores the transform it changes, while ApplyTextRotation leaves its rotation
 * in place for the caller.
 */
using GrapeCity.Documents.Excel.ViewModel;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;
using System.Linq;
using System.Numerics;
using System.Text;

namespace GrapeCity.Documents.Excel.PDF
{
    internal abstract partial class PdfShapeRenderer : IFormElement, ICellPainter
    {
        #region Methods
        /// <summary>
        /// Splits text into tokens by grapheme cluster, not by UTF-16 char. Runs of letters, digits
        /// and marks form one token, whitespace ends a token and is dropped, and every other
        /// element becomes a token on its own. For example, "Hi, 世界" yields "Hi", ",", "世", "界",
        /// because CJK ideographs are OtherLetter and are not counted as word text. Null or empty
        /// input gives an empty list.
        /// </summary>
        private static List<string> SplitWords(string text)
        {
            var list = new List<string>();
            if (string.IsNullOrEmpty(text))
                return list;

            var sb = new StringBuilder();
            // Iterating text elements keeps a base letter and its combining marks, or a surrogate
            // pair, together in one element, so a word is never cut inside a cluster.
            var et = StringInfo.GetTextElementEnumerator(text);

            while (et.MoveNext())
            {
                var s = et.GetTextElement();
                if (string.IsNullOrWhiteSpace(s))
                {
                    FlushWord(list, sb);
                    continue;
                }

                if (IsWordText(s))
                {
                    sb.Append(s);
                    continue;
                }

                // A non-word element closes any pending word first, so that word's token comes
                // before the element in the list.
                FlushWord(list, sb);
                list.Add(s);
            }

            // Emits the trailing word when the text does not end in whitespace or punctuation.
            FlushWord(list, sb);

            return list;
        }

        /// <summary>
        /// Adds the accumulated word and resets the builder. It does nothing when the builder is
        /// empty, so consecutive separators produce no empty tokens.
        /// </summary>
        private static void FlushWord(List<string> list, StringBuilder sb)
        {
            if (sb.Length == 0)
                return;

            list.Add(sb.ToString());
            sb.Clear();
        }

        /// <summary>
        /// True only when every char of the element is a letter (except OtherLetter), a decimal
        /// digit or a combining mark. A supplementary character such as an emoji has Surrogate
        /// chars, so it returns false and becomes a separate token.
        /// </summary>
        private static bool IsWordText(string s)
        {
            foreach (var c in s)
            {
                var category = char.GetUnicodeCategory(c);
                switch (category)
                {
                    case UnicodeCategory.UppercaseLetter:
                    case UnicodeCategory.LowercaseLetter:
                    case UnicodeCategory.TitlecaseLetter:
                    case UnicodeCategory.ModifierLetter:
                    case UnicodeCategory.DecimalDigitNumber:
                    case UnicodeCategory.NonSpacingMark:
                    case UnicodeCategory.SpacingCombiningMark:
                        break;
                    default:
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns a half of the leftover space only for right, distributed and unknown placements.
        /// For example, g = 10 and h = 4 gives (10 - 4) / 2 = 3. Left and center always get 0, and
        /// so does any case where h is not smaller than g.
        /// </summary>
        private static float GetHalfGap(float g, float h, CellPlacement align)
        {
            switch (align)
            {
                case CellPlacement.left:
                case CellPlacement.center:
                    break;
                case CellPlacement.right:
                case CellPlacement.distributed:
                default:
                    if (h >= g)
                        return 0;

                    return (g - h) / 2f;
            }

            return 0;
        }

        private TextExtensionStrategy GetExtensionStrategy()
        {
            if (UseExtensionStrategy)
                return TextExtensionStrategy.EastAsianExcel;
            else
                return TextExtensionStrategy.Excel;
        }

        /// <summary>
        /// Draws text rotated about the top-left of bounds. Angles strictly between 90 and 180
        /// count as vertical and are rotated by rotation - 90 (135 becomes 45). Any other angle is
        /// rotated by -rotation. Lines are either word-wrapped to fit the rotated cell or drawn as
        /// one line. The block is then shifted to match the alignments, each line is drawn, and
        /// DrawCellText overlays the run formats. The previous transform is restored at the end.
        /// </summary>
        private void DrawRotatedText(string text, Box bounds, TextFormat format, double rotation,
            TextAlignment hAlign, ParagraphAlignment vAlign, bool isSplited, TextLayout2 cellData)
        {
            // Saved so the rotation and alignment translation apply only to this call.
            var oldTransform = graphics.Transform;

            // jbd and jbe serve as the rotation origin, jbg as the width along the cell and jbf as
            // the height used for horizontal placement.
            var org = new PointF((float)bounds.jbd, (float)bounds.jbe);
            float width = (float)bounds.jbg;
            float height = (float)bounds.jbf;

            bool isVertical = rotation > 90.0 && rotation < 180.0;
            var rot = isVertical ? rotation - 90.0 : -rotation;
            float rotRadians = (float)(rot * Math.PI / 180);

            // Uses the absolute angle, so cos and sin are non-negative for both rotation
            // directions and the extent formulas below apply to either one.
            double angle1 = Math.Abs(rot * Math.PI / 180);
            var cos = (float)Math.Cos(angle1);
            var sin = (float)Math.Sin(angle1);

            // Prepends the rotation about org, so later drawing coordinates are interpreted in the
            // rotated frame.
            graphics.Transform = Matrix3x2.CreateRotation(rotRadians, new Vector2(org.X, org.Y)) * graphics.Transform;

            float lineHeight = (float)MeasureFontUnit(format.Font.FullFontName, format.FontSize,
                format.Font.FontBold, format.Font.FontItalic).jbc;
            // offset is the horizontal room one rotated line takes, and w is the wrap width along
            // the rotated baseline that still fits in the cell width. For example, width 100, line
            // height 20 and a 30° angle give offset ≈ 17.3 and w ≈ (100 - 17.3) / 0.5 ≈ 165.4.
            float offset = lineHeight * cos;
            float w = (width - offset) / sin;
            float lineHeightY = 0;
            float maxLineWidth = 0;

            List<Tuple<string, int, PointF>> linesInfo = new List<Tuple<string, int, PointF>>();
            if (isSplited)
            {
                // A separate layout is used only to find the line breaks and line positions. The
                // actual glyphs are drawn later with DrawString.
                var textLayout = Graphics.CreateTextLayout();
                if (fontCollection is FontCollection collection)
                    textLayout.FontCollection = collection;
                textLayout.DefaultFormat.Font = format.Font;
                textLayout.DefaultFormat.FontSize = format.FontSize;
                textLayout.JustifiedTextExtension = 0;
                textLayout.MaxWidth = w;
                textLayout.WrapMode = WrapMode.WordWrap;
                textLayout.LineSpacingScaleFactor = 1.15f;
                textLayout.LineBreakingRules = LineBreakingRules.Simplified;
                textLayout.Append(text);
                // ApplyLineSpacing reports whether it changed the spacing. Only then is a second
                // layout pass needed to update line positions and content height.
                textLayout.PerformLayout(true);

                {
                    var fontsize = ApplyLineSpacing(textLayout, GetFontLineHeight(cellData?.Format, format.FontSize));
                    if (fontsize)
                        textLayout.PerformLayout(true);
                }

                maxLineWidth = textLayout.ContentWidth;
                lineHeightY = textLayout.ContentHeight;
                var tanTheta = (float)Math.Tan(angle1);
                var linesStartPoint = 0f;

                int lineNumber = 0;
                foreach (var line in textLayout.Lines)
                {
                    if (line.GlyphRuns != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        int start = -1;
                        foreach (var glyphRun in line.GlyphRuns)
                        {
                            if (start < 0)
                                start = glyphRun.CodePointIndex;
                            // Rebuilds each wrapped line from the original text by code point
                            // indices. start records the index of the line's first run, which
                            // GetSegmentRects later uses to map run ranges to lines.
                            sb.Append(text, glyphRun.CodePointIndex, glyphRun.CodePointCount);
                        }

                        var lineText = sb.ToString();
                        // The first line stays at x = 0. Each later line moves by its vertical
                        // position times tan(angle), so all lines start on the same slanted edge.
                        // The sign flips for vertical text.
                        if (lineNumber == 0)
                            lineNumber++;
                        else
                            linesStartPoint = isVertical ? -line.Position * tanTheta : line.Position * tanTheta;

                        linesInfo.Add(new Tuple<string, int, PointF>(lineText, Math.Max(0, start), new PointF(linesStartPoint, line.Position)));
                    }
                }
            }
            else
            {
                // Without splitting, the whole text is one line at the origin, starting at index
                // 0.
                linesInfo.Add(new Tuple<string, int, PointF>(text, 0, new PointF(0, 0)));
                maxLineWidth = graphics.MeasureString(text, format).Width;
                lineHeightY = lineHeight;
            }

            // Estimated horizontal room taken by the block's height after rotation. With more than
            // one line, one extra line height is added.
            float heightToRemove = linesInfo.Count > 1
                ? lineHeightY * sin + lineHeight * sin
                : lineHeightY * sin;

            // Bounding extents of the rotated text block, which the alignment switches below use
            // to center or push it to the far side.
            float maxTextTotalWidth = maxLineWidth * cos + heightToRemove;
            float maxTextTotalHeight = maxLineWidth * sin + offset;
            float xOffset = 0, yOffset = 0;

            switch (hAlign)
            {
                case TextAlignment.Leading:
                case TextAlignment.Justified:
                case TextAlignment.Distributed:
                    if (isVertical)
                        xOffset = heightToRemove;
                    else
                        xOffset = 0;
                    break;
                case TextAlignment.Trailing:
                    if (isVertical)
                        xOffset = height - maxTextTotalWidth + heightToRemove;
                    else
                        xOffset = height - maxTextTotalWidth;
                    break;
                case TextAlignment.Center:
                    if (isVertical)
                        xOffset = (height - maxTextTotalWidth) / 2 + heightToRemove;
                    else
                        xOffset = (height - maxTextTotalWidth) / 2;
                    break;
            }

            switch (vAlign)
            {
                case ParagraphAlignment.Near:
                    if (isVertical)
                        yOffset = 0;
                    else
                        yOffset = maxTextTotalHeight - offset;
                    break;
                case ParagraphAlignment.Far:
                case ParagraphAlignment.Justified:
                case ParagraphAlignment.Distributed:
                    if (isVertical)
                        yOffset = width - maxTextTotalHeight;
                    else
                        yOffset = width - offset;
                    break;
                case ParagraphAlignment.Center:
                    if (isVertical)
                        yOffset = (width - maxTextTotalHeight) / 2;
                    else
                        yOffset = (width - maxTextTotalHeight) / 2 + maxTextTotalHeight - offset;
                    break;
            }

            // Appends the alignment offset after the rotation. Every line is then drawn from org
            // plus its own line offset.
            graphics.Transform *= Matrix3x2.CreateTranslation(xOffset, yOffset);
            foreach (var info in linesInfo)
            {
                graphics.DrawString(info.Item1, format, new PointF(org.X + info.Item3.X, org.Y + info.Item3.Y));
            }
            // Runs after the plain lines so the formatted segments are drawn over them with the
            // same origin and line height.
            DrawCellText(cellData, text, format, linesInfo, org, lineHeight);
            graphics.Transform = oldTransform;
        }

        /// <summary>
        /// Overlays run formatting on text already laid out by DrawRotatedText. It returns early
        /// when there is no run data, no value or no format. Level is added to every run index to
        /// shift run ranges into the indexing used by linesInfo. Left placement handles all runs at
        /// once against Label. Every other placement draws each run on its own, and distributed is
        /// drawn as centered.
        /// </summary>
        private void DrawCellText(TextLayout2 cldata, string value, TextFormat format, List<Tuple<string, int, PointF>> linesInfo, PointF org, float lh)
        {
            if (cldata == null || cldata.Items == null || cldata.Items.Count == 0 || string.IsNullOrEmpty(value) || format == null)
                return;

            TextFormat normalFormat = CreateRunFormat(cldata, format);
            int start = cldata.Level;

            if (cldata.Alignment == CellPlacement.left)
            {
                var str = cldata.Label;
                // Runs are sorted by StartIndex so BuildPlainText receives them in text order,
                // whatever order Items holds.
                var runDatas = BuildPlainText(cldata.Items.OrderBy(r => r.StartIndex).ToList(), str);
                // The range covers the whole label, from Level to Level plus the label length.
                var lds = GetSegmentRects(start, str.Length + start, linesInfo, format, org, lh);

                AssignSegmentText(runDatas, normalFormat, lds);

                foreach (var ld in lds)
                {
                    if (!string.IsNullOrEmpty(ld.Text))
                        DrawSegment(ld.Text, normalFormat, ld.Bounds, CellPlacement.left, false);
                }
                return;
            }

            var aj = cldata.Alignment == CellPlacement.distributed ? CellPlacement.center : cldata.Alignment;
            foreach (var rd in cldata.Items)
            {
                var lds = GetSegmentRects(rd.StartIndex + start, rd.StartIndex + rd.Length + start, linesInfo, format, org, lh);

                AssignSegmentText(rd.Value, normalFormat, lds);

                foreach (var ld in lds)
                {
                    if (!string.IsNullOrEmpty(ld.Text))
                        DrawSegment(ld.Text, normalFormat, ld.Bounds, aj, false);
                }
            }
        }

        /// <summary>
        /// Turns a character range [startIndex, endIndex) into one rectangle per line that it
        /// overlaps. Each rectangle's x is the measured width of the line text before the range,
        /// its width is the measured width of the covered text, and its height is lh. Lines are
        /// expected in ascending index order, because the loop stops at the first line that starts
        /// at or after endIndex.
        /// </summary>
        private List<SegmentRect> GetSegmentRects(int startIndex, int endIndex, List<Tuple<string, int, PointF>> linesInfo, TextFormat format, PointF org, float lh)
        {
            var lds = new List<SegmentRect>();

            foreach (var item in linesInfo)
            {
                var text = item.Item1;
                var index = item.Item2;
                var nextIndex = index + text.Length;

                if (nextIndex <= startIndex)
                    continue;

                if (index >= endIndex)
                    break;

                var si = Math.Max(startIndex, index);
                var ei = Math.Min(endIndex, nextIndex);
                // For example, line text "hello world" at index 10 with range 14..18 gives si 14
                // and ei 18. The prefix is "hell" and the segment is "o wo", so x starts after the
                // width of "hell".
                if (ei <= si)
                    continue;

                var s1 = si > index ? text.Substring(0, si - index) : string.Empty;
                var s2 = text.Substring(si - index, ei - si);
                var x1 = string.IsNullOrEmpty(s1) ? 0 : graphics.MeasureString(s1, format).Width;
                var x2 = graphics.MeasureString(s2, format).Width;
                lds.Add(new SegmentRect
                {
                    Bounds = new RectangleF(org.X + item.Item3.X + x1, org.Y + item.Item3.Y, x2, lh),
                    StartIndex = si,
                    EndIndex = ei
                });
            }

            return lds;
        }

        /// <summary>
        /// Binary-searches a font size at which the text fits width and height, up to 21 layout
        /// passes. It returns the new size divided by the original size, or 1 when the original
        /// size is not positive. The search writes its result into format.FontSize and leaves
        /// textLayout laid out with the final text. Below the minimum font, the text is truncated
        /// with an ellipsis.
        /// </summary>
        private float FitFontSize(TextLayout textLayout, TextShape styleValues, TextFormat format, float size, float width,
                                            float height, float lineSpacingFactor)
        {
            float origFontSize = format.FontSize;
            float maxFontSize = format.FontSize;
            float minFontSize = 0;
            float calculatedSize = 0;
            int dimension = 0;
            // The first guess scales the font by the overflow ratio. For example, MaxHeight 50,
            // ContentHeight 100 and font 20 give 10. dimension decides which overflow is tested in
            // the loop: 0 for both width and height, 1 for height only, 2 for width only.
            if (textLayout.ContentHeight > textLayout.MaxHeight.Value)
            {
                calculatedSize = textLayout.MaxHeight.Value / textLayout.ContentHeight * format.FontSize;
                dimension = 1;
                if (textLayout.ContentWidth > textLayout.MaxWidth.Value)
                    dimension = 0;
            }
            else if (textLayout.ContentWidth > textLayout.MaxWidth.Value)
            {
                calculatedSize = textLayout.MaxWidth.Value / textLayout.ContentWidth * format.FontSize;
                dimension = 2;
            }

            int iter = 0;
            // Minimum font size defaults to 1 unless shrinkToFitSettings supplies one.
            double minFontWithMinSize = 1;
            if (shrinkToFitSettings != null)
                minFontWithMinSize = shrinkToFitSettings.MinimumFont;
            do
            {
                // Only the first pass uses the ratio guess. Later passes bisect between the
                // largest size known to fit and the smallest known to overflow.
                if (iter != 0)
                    calculatedSize = (minFontSize + maxFontSize) / 2f;
                format.FontSize = calculatedSize;
                textLayout.Clear();
                AppendText(textLayout, styleValues.Angle, styleValues.Text, format);

                // Line spacing and the per-line extension scale with the font, so a half-size font
                // also gets half the extra spacing.
                float scaleFactor = origFontSize > 0 ? (format.FontSize / origFontSize) : 1f;

                if (size > 0 && lineSpacingFactor > 0)
                {
                    textLayout.UniformLineSpacing = lineSpacingFactor * scaleFactor;
                }

                textLayout.PerformLayout(true);

                var adjExtension = size * scaleFactor;

                float contentWidth = textLayout.ContentWidth;
                float contentHeight = textLayout.ContentHeight;

                if (adjExtension > 0)
                {
                    // Angle 255 stacks text vertically, so the extra per-line space grows the
                    // width. Otherwise it grows the height.
                    if (styleValues.Angle == 255)
                        contentWidth += adjExtension * textLayout.Lines.Count;
                    else
                        contentHeight += adjExtension * textLayout.Lines.Count;
                }
                if ((dimension == 0 && (contentHeight > height || contentWidth > width))
                    || (dimension == 1 && contentHeight > height)
                    || (dimension == 2 && (contentWidth > width)))
                {
                    // Too big, so this size becomes the new upper bound.
                    maxFontSize = calculatedSize;
                }
                else
                {
                    minFontSize = calculatedSize;
                    // Stops once the fitting and overflowing sizes are within 0.01 points of each
                    // other.
                    if ((maxFontSize - minFontSize) < 0.01)
                    {
                        if (format.FontSize < minFontWithMinSize)
                        {
                            format.FontSize = (float)minFontWithMinSize;
                            string str = TruncateWithEllipsis(textLayout, format, styleValues.Angle, styleValues.Text);
                            textLayout.Clear();
                            AppendText(textLayout, styleValues.Angle, str, format);
                            textLayout.PerformLayout(true);
                        }
                        return !(origFontSize > 0) ? 1f : format.FontSize / origFontSize;
                    }
                }
                ++iter;
            }
            while (iter <= 20);
            // Reached when 21 passes did not converge. The largest size found to fit is applied,
            // with the same minimum-size clamp and ellipsis fallback.
            if (minFontSize > 0)
            {
                format.FontSize = minFontSize;
                string toFit = styleValues.Text;
                if (format.FontSize < minFontWithMinSize)
                {
                    format.FontSize = (float)minFontWithMinSize;
                    toFit = TruncateWithEllipsis(textLayout, format, styleValues.Angle, styleValues.Text);
                }
                textLayout.Clear();
                AppendText(textLayout, styleValues.Angle, toFit, format);
                textLayout.PerformLayout(true);
            }
            return !(origFontSize > 0) ? 1f : format.FontSize / origFontSize;
        }

        /// <summary>
        /// Angle 255 means stacked vertical text and goes through AppendVerticalText. Every other
        /// angle appends the value as a single run.
        /// </summary>
        private void AppendText(TextLayout textLayout, double rotation, string value, TextFormat format)
        {
            if (rotation == 255)
            {
                AppendVerticalText(textLayout, value, format);
                return;
            }

            textLayout.Append(value, format);
        }

        /// <summary>
        /// Tries ever shorter prefixes plus the ellipsis, starting from all but the last character,
        /// and returns the first one whose layout fits MaxHeight and MaxWidth. The ellipsis is
        /// "..." unless shrinkToFitSettings gives a non-null one. If no prefix fits, the result
        /// drops only the last character.
        /// </summary>
        private string TruncateWithEllipsis(TextLayout textLayout, TextFormat format, double ar, string value)
        {
            var ellipsis = shrinkToFitSettings != null ? shrinkToFitSettings.Ellipsis ?? "..." : "...";
            var index = value.Length - 1;
            for (var i = value.Length - 1; i >= 0; i--)
            {
                textLayout.Clear();
                
                // Steps over the low half of a surrogate pair, so a prefix never ends between the
                // two halves of one character.
                if (i >= 1 && char.IsLowSurrogate(value, i) && char.IsHighSurrogate(value, i - 1))
                    i--;

                AppendText(textLayout, ar, value.Substring(0, i) + ellipsis, format);
                textLayout.PerformLayout(true);
                if (textLayout.ContentHeight <= textLayout.MaxHeight.Value &&
                    textLayout.ContentWidth <= textLayout.MaxWidth.Value)
                {
                    index = i;
                    break;
                }
            }
            return value.Substring(0, index) + ellipsis;
        }

        /// <summary>
        /// Returns s unchanged when its measured width is not greater than width. Otherwise it
        /// returns the longest prefix plus "..." that is not wider than width. A binary search
        /// finds a starting prefix length. A linear walk then shortens the prefix while it is still
        /// too wide, or lengthens it while the next longer prefix still fits.
        /// </summary>
        private string TrimToWidth(double width, TextFormat format, string s)
        {
            if (!FitsWidth(width, format, s))
                return s;
            var retV = (string)null;
            var num1 = FindFitIndex(width, format, s, "...", ref retV);
            var flag = FitsWidth(width, format, retV);

            if (flag)
            {
                while (flag && num1 > 0)
                {
                    retV = s.Substring(0, --num1) + "...";
                    flag = FitsWidth(width, format, retV);
                }
            }
            else
            {
                // Grows the prefix one character at a time and keeps the last candidate that did
                // not exceed width.
                while (true)
                {
                    var upperBound = s.Substring(0, ++num1) + "...";
                    if (FitsWidth(width, format, upperBound))
                        break;

                    retV = upperBound;
                }
            }

            return retV;
        }

        /// <summary>
        /// Binary search over prefix lengths 0 to s.Length - 1. It leaves retV as the last
        /// prefix-plus-str tried and returns that prefix length, which TrimToWidth then adjusts by
        /// single steps.
        /// </summary>
        private int FindFitIndex(double width, TextFormat format, string s, string str, ref string retV)
        {
            var num1 = 0;
            var index = 0;
            var num2 = s.Length - 1;
            while (index < num2)
            {
                num1 = (index + num2) / 2;
                retV = s.Substring(0, num1) + str;
                if (FitsWidth(width, format, retV))
                    num2 = num1 - 1;
                else
                    index = num1 + 1;
            }

            return num1;
        }

        /// <summary>
        /// True when the measured text is wider than width, so callers treat true as an overflow.
        /// </summary>
        private bool FitsWidth(double width, TextFormat format, string text)
        {
            var sizeF = graphics.MeasureString(text, format);
            return width < sizeF.Width;
        }

        /// <summary>
        /// True when every char is a printable ASCII character other than space (U+0021 to U+007E)
        /// or one of the pound and yen signs (U+00A3, U+00A5). An empty string returns true.
        /// </summary>
        private bool IsPlainAsciiText(string value)
        {
            return value.All(c =>
                (c > '\u0020' && c <= '\u007e') ||
                c == '\u00a3' ||
                c == '\u00a5'
                );
        }

        /// <summary>
        /// Prepares a layout for text turned a quarter turn. It maps the shape's alignments to the
        /// rotated axes, swaps MaxWidth and MaxHeight, and rotates about the box center: -90° when
        /// Angle is 90, +90° otherwise. Both MaxWidth and MaxHeight must have values.
        /// </summary>
        private void ApplyTextRotation(TextShape shape, TextLayout textLayout, TextFormat format)
        {
            var org = new PointF((float)shape.Frame.jbd, (float)shape.Frame.jbe);
            textLayout.TextAlignment = ToTextAlignmentFromVertical(shape.VerticalAlign, shape.Angle);
            textLayout.ParagraphAlignment = ToParagraphAlignmentFromHorizontal(shape.HorizontalAlign, shape.Angle, textLayout.FlowDirection);
            textLayout.LineSpacingScaleFactor = 1.2f;
            var temp = textLayout.MaxWidth;
            textLayout.MaxWidth = textLayout.MaxHeight;
            textLayout.MaxHeight = temp;

            var center = new PointF(org.X + (float)textLayout.MaxWidth.Value / 2, org.Y + (float)textLayout.MaxHeight.Value / 2);
            // Half the difference between the swapped dimensions re-centers the rotated box. For
            // example, MaxWidth 100 and MaxHeight 40 give 30, which is subtracted or added
            // according to the turn direction.
            var textLayoutOffset = (float)(textLayout.MaxWidth / 2 - textLayout.MaxHeight / 2).Value;

            if (shape.Angle == 90)
            {
                graphics.Transform = Matrix3x2.CreateTranslation(-center.X - textLayoutOffset, -center.Y - textLayoutOffset) *
                    Matrix3x2.CreateRotation(-(float)Math.PI / 2) *
                    Matrix3x2.CreateTranslation(center.X, center.Y) * graphics.Transform;
            }
            else
            {
                graphics.Transform = Matrix3x2.CreateTranslation(-center.X + textLayoutOffset, -center.Y + textLayoutOffset) *
                    Matrix3x2.CreateRotation((float)Math.PI / 2) *
                    Matrix3x2.CreateTranslation(center.X, center.Y) * graphics.Transform;
            }
        }

        /// <summary>
        /// For text rotated a quarter turn, the cell's vertical alignment becomes the layout's text
        /// alignment. At exactly 90° Top and Bottom swap ends, because the text runs the other way.
        /// Unknown values map to Trailing.
        /// </summary>
        private TextAlignment ToTextAlignmentFromVertical(VerticalAlignment verticalAlign, double textRotation)
        {
            switch (verticalAlign)
            {
                case VerticalAlignment.Top:
                    if (textRotation == 90d)
                        return TextAlignment.Trailing;
                    else
                        return TextAlignment.Leading;

                case VerticalAlignment.Center:
                    return TextAlignment.Center;

                case VerticalAlignment.Bottom:
                    if (textRotation == 90d)
                        return TextAlignment.Leading;
                    else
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
        /// For rotated text, the cell's horizontal alignment becomes the layout's paragraph
        /// alignment. Left and Right map directly only at 0°, at 90° or with right-to-left vertical
        /// flow, and swap otherwise. General and unknown values map to Far.
        /// </summary>
        private ParagraphAlignment ToParagraphAlignmentFromHorizontal(HorizontalAlignment horizontalAlign, double textRotation, FlowDirection flowDir)
        {
            switch (horizontalAlign)
            {
                case HorizontalAlignment.General:
                    return ParagraphAlignment.Far;
                case HorizontalAlignment.Left:
                    if (textRotation == 90d || textRotation == 0 || flowDir == FlowDirection.VerticalRightToLeft)
                        return ParagraphAlignment.Near;
                    else
                        return ParagraphAlignment.Far;
                case HorizontalAlignment.Center:
                case HorizontalAlignment.CenterContinuous:
                    return ParagraphAlignment.Center;
                case HorizontalAlignment.Right:
                    if (textRotation == 90d || textRotation == 0 || flowDir == FlowDirection.VerticalRightToLeft)
                        return ParagraphAlignment.Far;
                    else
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
        /// True as soon as the b string of any run contains a CJK character. An empty list returns
        /// false.
        /// </summary>
        private bool HasAsianText(List<CellRun> runsToAdjust)
        {
            foreach (var clx1 in runsToAdjust)
            {
                if (ContainsCjk(clx1.b))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks each UTF-16 char against the listed ranges and returns on the first match.
        /// </summary>
        private bool ContainsCjk(string text)
        {
            foreach (var t in text)
            {
                var c = (uint)t;
                if ((c >= 0x1100u && c <= 0x11FFu) || //hangul jamo
                    (c >= 0x3040u && c <= 0x319Fu) || //hiragana/katakana/bopomofo/hangul compatibility jamo
                    (c >= 0x3200u && c <= 0x33FFu) || //enclosed cjk letters/cjk compatibility
                    (c >= 0x4E00u && c <= 0x9FFFu) || //cjk ideograph
                    (c >= 0xAC00u && c <= 0xD7AFu) || //hangul syllables
                    (c >= 0xF900u && c <= 0xFAFFu) || //cjk compatibility ideograph
                    (c >= 0xFE30u && c <= 0xFE4Fu) || //vertical form compatibility
                    (c >= 0xFF00u && c <= 0xFFEFu) || //halfwidth/fullwidth forms
                    (c >= 0x20000u && c <= 0x2CEAFu) || //cjk ideograph extB
                    (c >= 0xF2800u && c <= 0x2FA1Fu))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Uses jbf as the width and jbg as the height of the rectangle.
        /// </summary>
        protected RectangleF ToRectangleF(Box bounds)
        {
            return new RectangleF((float)bounds.jbd, (float)bounds.jbe, (float)bounds.jbf, (float)bounds.jbg);
        }

        /// <summary>
        /// Unrotated mapping: General and Left, as well as unknown values, map to Leading.
        /// </summary>
        private TextAlignment ToTextAlignmentFromHorizontal(HorizontalAlignment align)
        {
            switch (align)
            {
                case HorizontalAlignment.General:
                case HorizontalAlignment.Left:
                    return TextAlignment.Leading;
                case HorizontalAlignment.Center:
                case HorizontalAlignment.CenterContinuous:
                    return TextAlignment.Center;
                case HorizontalAlignment.Right:
                    return TextAlignment.Trailing;
                case HorizontalAlignment.Justify:
                    return TextAlignment.Justified;
                case HorizontalAlignment.Distributed:
                    return TextAlignment.Distributed;
            }

            return TextAlignment.Leading;
        }

        /// <summary>
        /// Unrotated mapping: Top and any unlisted value map to Near.
        /// </summary>
        private ParagraphAlignment ToParagraphAlignmentFromVertical(VerticalAlignment align)
        {
            switch (align)
            {
                case VerticalAlignment.Center:
                    return ParagraphAlignment.Center;
                case VerticalAlignment.Bottom:
                    return ParagraphAlignment.Far;
                case VerticalAlignment.Justify:
                    return ParagraphAlignment.Justified;
                case VerticalAlignment.Distributed:
                    return ParagraphAlignment.Distributed;
            }

            return ParagraphAlignment.Near;
        }

        /// <summary>
        /// Entry point for drawing a cell's text. A null block draws nothing, and the rest is
        /// delegated to DrawCellWithClip.
        /// </summary>
        protected virtual void DrawCell(CellBlock borderProps, bool clip)
        {
            if (borderProps == null)
                return;

            DrawCellWithClip(borderProps, clip);
        }

        /// <summary>
        /// With more than one entry in eh, or when clipping is off, the text goes to DrawTextLines.
        /// Otherwise only eh[0] is rendered, inside a clip of rectangle i when it is set, so eh
        /// must hold at least one entry in that path.
        /// </summary>
        private void DrawCellWithClip(CellBlock borderProps, bool clip)
        {
            if (borderProps == null)
                return;

            if (borderProps.eh.Count > 1)
            {
                DrawTextLines(borderProps);
                return;
            }

            if (clip)
            {
                if (borderProps.i is { } rect)
                {
                    var r = new RectangleF((float)rect.jbd, (float)rect.jbe, (float)rect.jbf, (float)rect.jbg);
                    // The clip is pushed only around RenderCellText and popped before returning,
                    // so later drawing is not clipped.
                    var clipRegion = graphics.CreateClipRegion(r);
                    graphics.PushClip(clipRegion);
                    RenderCellText(borderProps, borderProps.eh[0]);
                    graphics.PopClip(clipRegion);
                    return;
                }
                else
                {
                    RenderCellText(borderProps, borderProps.eh[0]);
                    return;
                }
            }
            else
            {
                DrawTextLines(borderProps);
                return;
            }
        }


        /// <summary>
        /// Trims trailing content from eh. It searches from the end for the last run whose b string
        /// is non-empty and has no newline, then removes every line after that run's line and every
        /// run after it on that line. For example, with lines [A, B] where B holds runs ["x",
        /// "\n"], the "\n" run is removed and A is kept.
        /// </summary>
        private void TrimCellRuns(CellBlock bp)
        {
            var outerIndex = -1;
            var innerIndex = -1;
            var found = false;
            for (var i = bp.eh.Count - 1; i >= 0; i--)
            {
                // Checked at the top of the outer loop, so outerIndex still holds the line where
                // the inner loop found the run.
                if (found) break;
                outerIndex = i;
                var l = bp.eh[i];
                for (var j = l.b.Count - 1; j >= 0; j--)
                {
                    innerIndex = j;
                    var r = l.b[j];
                    if (!string.IsNullOrEmpty(r.b) && !r.b.Contains("\n"))
                    {
                        found = true;
                        break;
                    }
                }
            }

            // When the run is on the last line, no lines are removed and only its trailing runs
            // are dropped.
            if (outerIndex == bp.eh.Count - 1)
            {
                var lastLineRunsCnt = bp.eh[bp.eh.Count - 1].b.Count;
                if (innerIndex < lastLineRunsCnt - 1)
                    bp.eh[bp.eh.Count - 1].b.RemoveRange(innerIndex + 1, lastLineRunsCnt - innerIndex - 1);
            }
            else
            {
                bp.eh.RemoveRange(outerIndex + 1, bp.eh.Count - outerIndex - 1);
                var lastLineRunsCnt = bp.eh[bp.eh.Count - 1].b.Count;
                if (innerIndex < lastLineRunsCnt - 1)
                    bp.eh[bp.eh.Count - 1].b.RemoveRange(innerIndex + 1, lastLineRunsCnt - innerIndex - 1);
            }
        }
        #endregion
    }
}
