/*
 * Draws the parts of a cell that are not plain text in a PDF. These are the filter drop-down
 * button and cell text that may be clipped, rotated, set vertically or shrunk. LayoutAndDrawText
 * is the centre of the file: it builds a TextFormat and a TextLayout from a TextShape, reserves
 * room for an extra run line, and fits the text to the frame. It then draws the layout and
 * overlays the rich runs with DrawRichRuns. The graphics transform is saved before any rotation
 * and restored after drawing, so every path that changes it must return through the end of that
 * method.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Text;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Excel.ViewModel;
using Pen = GrapeCity.Documents.Drawing.Pen;
using FontStyle = GrapeCity.Documents.Text.FontStyle;

namespace GrapeCity.Documents.Excel.PDF
{
    internal abstract partial class PdfShapeRenderer : IFormElement, ICellPainter
    {
        /// <summary>
        /// Draws the button border and then one of two things: the rendered image when one exists,
        /// or a filled vector glyph. In both cases the glyph sits just outside the left or right
        /// edge of the button, as chosen by sortUpDownType. The method does nothing when no
        /// graphics target is attached.
        /// </summary>
        protected virtual void DrawDropButton(FilterButtonInfo a)
        {
            if (graphics == null) { return; }
            RectangleF r = new RectangleF((float)a.formatRect.x, (float)a.formatRect.y, (float)a.formatRect.width, (float)a.formatRect.height);
            // The brush's alpha is dropped and the border is always drawn opaque.
            var pen = new Pen(Color.FromArgb(255, a.brush.R, a.brush.G, a.brush.B), (float)a.borderWeight);
            graphics.DrawRectangle(r, pen);

            RectangleF rIcon;
            if (a.renderedImage != null)
            {
                // The image icon is 12x12 and centred vertically on the button. It is placed 1.5
                // units outside the edge. For example, with x=100 the left variant starts at 86.5.
                // Any anchor other than OutsideLeft falls through to the right-hand position.
                if (a.sortUpDownType == CornerAnchor.OutsideLeft)
                {
                    var x = (float)(a.formatRect.x - 12d - 1.5);
                    var y = (float)(a.formatRect.y + (a.formatRect.height / 2d) - 6d);
                    rIcon = new RectangleF(x, y, 12, 12);
                }
                else
                {
                    var x = (float)(a.formatRect.x + 1.5 + a.formatRect.width);
                    var y = (float)(a.formatRect.y + (a.formatRect.height / 2d) - 6d);
                    rIcon = new RectangleF(x, y, 12, 12);
                }

                // An image replaces the vector glyph completely, so the method returns here.
                graphics.DrawImage(a.renderedImage, rIcon, null, ImageAlign.StretchImage);
                return;
            }
            else
            {
                float Ax = 0;
                // Ay is the vertical centre of the button. Ax is the left edge of a box that is
                // about 12 units wide and sits outside the button: 14 units to the left, or 2
                // units past the right edge.
                float Ay = (float)(a.formatRect.y + (a.formatRect.height / 2d));
                if (a.sortUpDownType == CornerAnchor.OutsideLeft)
                {
                    Ax = (float)a.formatRect.x - 14;
                }
                else if (a.sortUpDownType == CornerAnchor.OutsideRight)
                {
                    Ax = (float)a.formatRect.x + 2 + (float)a.formatRect.width;
                }
                else
                {
                    // Unlike the image branch, the vector glyph is drawn only for the two outside
                    // anchors.
                    return;
                }

                if (Ax == 0) return;
                // Twelve outline points, all offset from Ax and Ay, with inner corners at Ax+5,
                // Ax+6 and Ax+7 around the centre line Ay. They are traced in order as one closed
                // polygon.
                PointF[] points = new PointF[12];
                points[0] = new PointF(Ax + 2.5f, Ay - 2.5f);
                points[1] = new PointF(Ax + 3.5f, Ay - 3.5f);
                points[2] = new PointF(Ax + 6, Ay - 1);
                points[3] = new PointF(Ax + 8.5f, Ay - 3.5f);
                points[4] = new PointF(Ax + 9.5f, Ay - 2.5f);
                points[5] = new PointF(Ax + 7, Ay);
                points[6] = new PointF(Ax + 9.5f, Ay + 2.5f);
                points[7] = new PointF(Ax + 8.5f, Ay + 3.5f);
                points[8] = new PointF(Ax + 6, Ay + 1);
                points[9] = new PointF(Ax + 3.5f, Ay + 3.5f);
                points[10] = new PointF(Ax + 2.5f, Ay + 2.5f);
                points[11] = new PointF(Ax + 5, Ay);

                // The path holds two figures: a closed chain of four arcs starting at (Ax, Ay),
                // then the twelve-point polygon. Both are filled together with the button brush.
                IPath path = graphics.CreatePath();

                PointF p = PointF.Empty;
                p = new PointF(Ax, Ay);
                path.BeginFigure(p);

                // The four quarter arcs start at 180, 270, 0 and 90 degrees in turn, because of
                // the modulo 360. Each ends where ComputeArcPoint places it, and that end point
                // becomes the start of the next arc.
                for (int i = 0; i < 4; i++)
                {
                    double start = ((i * 90) + 180) % 360;
                    double sweep = 90;
                    if (sweep == 360) sweep = 359.9;
                    if (sweep == -360) sweep = -359.9;

                    //拡大開始位置、拡大方向
                    var radStart = FontMetrics.DegreesToRadians(start);
                    var radSweep = FontMetrics.DegreesToRadians(sweep);

                    // 楕円(円)の左右の幅
                    var w = MinimumPadding;

                    // 楕円(円)の上下の幅
                    var h = MinimumPadding;

                    ArcSegment seg = new ArcSegment();
                    seg.RotationAngle = 0;
                    seg.SweepDirection = sweep >= 0 ? SweepDirection.Clockwise : SweepDirection.CounterClockwise;
                    seg.Size = new SizeF((float)w, (float)h);
                    // A 90-degree sweep is never above 180, so each segment here is marked Small.
                    seg.ArcSize = Math.Abs(sweep) > 180 ? ArcSize.Large : ArcSize.Small;
                    PointF endPoint = ComputeArcPoint(p.X, p.Y, w, h, FontMetrics.DegreesToRadians(seg.RotationAngle), radStart, radSweep);
                    seg.Point = endPoint;
                    path.AddArc(seg);
                    p = endPoint;
                }

                path.EndFigure(FigureEnd.Closed);

                path.BeginFigure(points[0]);
                for (int i = 0; i < 12; i++)
                {
                    path.AddLine(points[i]);

                }
                path.AddLine(points[0]);
                path.EndFigure(FigureEnd.Closed);

                path.Close();

                graphics.FillPath(path, (Color)a.brush);
            }
        }

        /// <summary>
        /// AltFrame, when present, is pushed as a clip region around the whole layout-and-draw
        /// step. It is popped afterwards, so anything drawn outside it is cut off and later drawing
        /// is unaffected.
        /// </summary>
        protected virtual void DrawClippedText(TextShape a)
        {
            if (a.AltFrame.HasValue)
            {
                var rr = a.AltFrame.Value;
                var cr = graphics.CreateClipRegion(new RectangleF((float)rr.x, (float)rr.y, (float)rr.width, (float)rr.height));
                graphics.PushClip(cr);
                this.LayoutAndDrawText(a);
                graphics.PopClip(cr);
            }
            else
            {
                LayoutAndDrawText(a);
            }
        }

        /// <summary>
        /// Builds the TextFormat and layout for one TextShape and chooses a path by angle. Angles
        /// 1–89 and 91–179 go to DrawRotatedText. All other angles use a TextLayout that may be
        /// rotated, fitted and shrunk before it is drawn at the computed origin.
        /// </summary>
        private void LayoutAndDrawText(TextShape a)
        {
            TextLayout2 c = a.Layout;

            // Kerning and ligatures are switched off, and the font size is taken in graphic units.
            TextFormat tf = new TextFormat()
            {
                RecalcFontSizeForFallbackFonts = false,
                UseTypoMetrics = true,
                FontSizeInGraphicUnits = true,
                SkipNormalization = true,
                FontFeatures = new FontFeature[] { new FontFeature(FeatureTag.kern, false), new FontFeature(FeatureTag.liga, false) },
            };

            // A leading '@' on the family name marks vertical text. Every leading '@' is stripped
            // before the font lookup, and atd records that at least one was present.
            bool atd = false;
            string family = a.Body.FontFamily;
            while (family != null && family.StartsWith("@", StringComparison.Ordinal))
            {
                atd = true;
                family = family.Substring(1);
            }

            tf.Font = FindFontOrFallback(fontCollection, family, a.Body.Bold, a.Body.Italic);
            tf.FontStyle = GetFontStyle(a.Body.Bold, a.Body.Italic);
            // Underlines are applied only to horizontal text. They are left off when the family
            // was '@'-prefixed or when the angle is the stacked-vertical value 255.
            if ((!atd) && a.Angle != 255)
            {
                if (a.Body.Underline == UnderlineType.Single ||
                    a.Body.Underline == UnderlineType.SingleAccounting)
                {
                    tf.Underline = true;
                }
                else if (a.Body.Underline == UnderlineType.Double ||
                  a.Body.Underline == UnderlineType.DoubleAccounting)
                {
                    tf.DoubleUnderline = true;
                }
            }

            tf.Strikethrough = a.Body.Strikethrough;
            tf.FontSize = (float)a.FontSize;
            // Text colour is forced to full opacity, as the button border is.
            tf.ForeColor = Color.FromArgb(255, a.Color.R, a.Color.G, a.Color.B);

            TextAlignment alignment = ToTextAlignmentFromHorizontal(a.HorizontalAlign);
            ParagraphAlignment vAlignment = ToParagraphAlignmentFromVertical(a.VerticalAlign);
            // Word wrapping is enabled when IsBold is set or when either alignment is justified or
            // distributed. Otherwise the layout uses NoWrap.
            var wrapMode = a.IsBold || alignment == TextAlignment.Justified ||
                           alignment == TextAlignment.Distributed ||
                           vAlignment == ParagraphAlignment.Justified ||
                           vAlignment == ParagraphAlignment.Distributed;

            // 90度以上180度以下は横書きでセルぎりぎりに表示されている場合に左端が欠けるため（175度で確認）、個別対応とする。
            if (a.Angle > 0 && a.Angle < 90 || a.Angle > 90 && a.Angle < 180)
            {
                this.DrawRotatedText(a.Text, a.Frame, tf, a.Angle, alignment, vAlignment, wrapMode, c);
            }
            else
            {
                // Angles 0, 90, 180 and 255, plus any other value outside the two rotated ranges,
                // are laid out here inside a box the size of Frame.
                TextLayout textLayout = Graphics.CreateTextLayout();
                if (fontCollection is FontCollection) textLayout.FontCollection = fontCollection as FontCollection;
                textLayout.TextAlignment = alignment;
                textLayout.ParagraphAlignment = vAlignment;
                textLayout.JustifiedTextExtension = 0f;
                textLayout.MaxWidth = (float)a.Frame.width;
                textLayout.MaxHeight = (float)a.Frame.height;
                textLayout.LineBreakingRules = LineBreakingRules.Simplified;
                textLayout.TextExtensionStrategy = GetExtensionStrategy();
                if (a.IsWrapped)
                    textLayout.JustifyLastLine = true;
                if (a.IsUnderlined)
                {
                    textLayout.TrimmingGranularity = TrimmingGranularity.Character;
                }

                textLayout.WrapMode = wrapMode ? WrapMode.WordWrap : WrapMode.NoWrap;

                if (wrapMode)
                {
                    // Wrapped text gets a line-spacing factor taken from the font's height rate.
                    // The fixed value 1.15 is used when no font was found.
                    if (tf.Font != null)
                        textLayout.LineSpacingScaleFactor = (float)FontMetrics.GetHeightRate(tf.Font.FullFontName);
                    else
                        textLayout.LineSpacingScaleFactor = 1.15f;
                }

                // The transform is saved here and restored after drawing, because the branches
                // below compose rotations onto it.
                var oldTransform = graphics.Transform;

                PointF origin = new PointF((float)a.Frame.x, (float)a.Frame.y);

                // Angle 255 lays the text out vertically: right-to-left columns when the text
                // contains CJK characters, left-to-right otherwise. The horizontal and vertical
                // alignments swap roles to match the new flow.
                if (a.Angle == 255)
                {
                    bool hasCjk = ContainsCjk(a.Text);
                    textLayout.FlowDirection = hasCjk
                        ? FlowDirection.VerticalRightToLeft
                        : FlowDirection.VerticalLeftToRight;

                    textLayout.TextAlignment = ToTextAlignmentFromVertical(a.VerticalAlign, a.Angle);
                    textLayout.ParagraphAlignment = ToParagraphAlignmentFromHorizontal(a.HorizontalAlign, a.Angle, textLayout.FlowDirection);

                    // セル方向縦書きはセルに入りきらない場合、LineSpacing に LineSpacingScaleFactor をかけてはみ出して表示する。
                    // テキストをセルからはみ出して描画するのを避けるために応急対応する。
                    textLayout.LineSpacingScaleFactor = 1.2f;
                    // The glyph advance factor comes from baseLineSpacing.
                    tf.GlyphAdvanceFactor = baseLineSpacing;
                }
                else if (atd)
                {
                    // 標準フォント縦書き
                    textLayout.FlowDirection = FlowDirection.VerticalRightToLeft;
                    textLayout.LineSpacingScaleFactor = 1.2f;
                    // For '@' fonts at 90 degrees, the vertical layout is turned 180 degrees about
                    // the centre of the frame.
                    if (a.Angle == 90)
                    {
                        var center = new PointF(origin.X + textLayout.MaxWidth.Value / 2, origin.Y + textLayout.MaxHeight.Value / 2);

                        textLayout.TextAlignment = ToTextAlignmentFromVertical(a.VerticalAlign, a.Angle);

                        textLayout.ParagraphAlignment = ToParagraphAlignmentFromHorizontal(a.HorizontalAlign, a.Angle, textLayout.FlowDirection);
                        graphics.Transform = Matrix3x2.CreateTranslation(-center.X, -center.Y) *
                                   Matrix3x2.CreateRotation((float)Math.PI) *
                                   Matrix3x2.CreateTranslation(center.X, center.Y) * graphics.Transform;
                    }
                    else if (a.Angle == 180)
                    {
                        textLayout.TextAlignment = ToTextAlignmentFromVertical(a.VerticalAlign, a.Angle);

                        textLayout.ParagraphAlignment = ToParagraphAlignmentFromHorizontal(a.HorizontalAlign, a.Angle, textLayout.FlowDirection);
                    }
                    else
                    {
                        // For '@' fonts at other angles (such as 0), the width and height limits
                        // are swapped and the layout is turned a quarter turn anticlockwise about
                        // the centre. For example, a 100x20 frame becomes MaxWidth 20 and
                        // MaxHeight 100, so diff = 10 − 50 = −40 shifts the rotated block back
                        // over the cell.
                        var margin = MeasureFontUnit(family, a.FontSize, a.Body.Bold, a.Body.Italic);

                        textLayout.MarginRight = textLayout.MarginLeft = (float)margin.leftMargin;
                        {
                            var tmp = textLayout.MaxWidth;
                            textLayout.MaxWidth = textLayout.MaxHeight;
                            textLayout.MaxHeight = tmp;
                        }

                        var center = new PointF(origin.X + textLayout.MaxWidth.Value / 2,
                            origin.Y + textLayout.MaxHeight.Value / 2);
                        var diff = (textLayout.MaxWidth / 2 - textLayout.MaxHeight / 2).Value;

                        // 原因不明だが見合った角度まで回転される挙動を修正している
                        // 逆方向回転しているだけだが修正による回転角度がより期待値へと近づくため修正。
                        graphics.Transform = Matrix3x2.CreateTranslation(-center.X - diff, -center.Y - diff) *
                                   Matrix3x2.CreateRotation(-(float)(Math.PI / 2)) *
                                   Matrix3x2.CreateTranslation(center.X, center.Y) * graphics.Transform;
                    }
                }
                else if (a.Angle == 90 || a.Angle == 180)
                {
                    // Non-'@' text at exactly 90 or 180 degrees is handled by ApplyTextRotation.
                    // It may change the layout limits and the format before the sizes are captured
                    // below.
                    this.ApplyTextRotation(a, textLayout, tf);
                }

                // These limits are read after any swap or rotation above. They are the reference
                // that fitting and shrinking restore to.
                var maxWidth = textLayout.MaxWidth.Value; // for auto-shrink
                var maxHeight = textLayout.MaxHeight.Value; // for auto-shrink

                var originalOrigin = origin;
                // '@' text uses angle −1 unless it is at 255. ReserveSpace and FitTextToBounds
                // treat −1 as an angle that needs no reserved space.
                var angle = !atd || a.Angle == 255 ? a.Angle : -1;
                // Reserves room for the extra run line and may move origin. The amount returned is
                // reused below as the extra line spacing and the fitting margin.
                var extension = ReserveSpace(c, tf.FontSize, angle, textLayout, ref origin);

                var displayString = a.Text;
                // Ellipsis trimming is applied only when a clip frame exists. It trims to that
                // frame's width, not to Frame.
                if (a.Spacing == TrimMode.CharacterEllipsis && a.AltFrame.HasValue)
                {
                    var r = a.AltFrame.Value;
                    displayString = TrimToWidth(r.width, tf, displayString);
                }

                this.AppendText(textLayout, a.Angle, displayString, tf);
                // Without this extra paragraph, a trailing newline in wrapped text would not add
                // an empty last line to the layout.
                if (ShouldAppendLine(wrapMode, displayString))
                {
                    // Append a new empty line and thus a new empty paragraph not to count linebreaking graphemes.
                    textLayout.AppendLine(tf);
                }

                textLayout.PerformLayout(true);
                // The average line pitch before any spacing change. FitFontSize and the shrink
                // step scale from this baseline.
                float oldLineSpacing = GetLineSpacing(textLayout);
                // If fitting reset the limits and laid the text out again, the baseline pitch is
                // measured again from the new layout.
                if (FitTextToBounds(textLayout, angle, maxWidth, maxHeight, originalOrigin, ref origin, extension))
                {
                    oldLineSpacing = GetLineSpacing(textLayout);
                }

                if (ApplyLineSpacing(textLayout, extension))
                {
                    textLayout.PerformLayout(true);
                }

                bool shrinkApplied = false;
                // Shrinking is gated on IsItalic. Bold text additionally needs the shrink-to-fit
                // settings to allow wrapped text.
                if (a.IsItalic)
                {
                    if (!a.IsBold || a.IsBold && shrinkToFitSettings != null && shrinkToFitSettings.CanShrinkToFitWrappedText)
                    {
                        bool needsShrinking = textLayout.ContentHeight > textLayout.MaxHeight.Value ||
                                              textLayout.ContentWidth > textLayout.MaxWidth.Value;

                        if (needsShrinking)
                        {
                            shrinkApplied = true;
                            // FitFontSize returns a scale factor. When c exists and the factor is
                            // not 1, c is replaced by a clone before ScaleFormat, so a.Layout
                            // itself is never scaled.
                            float shrink = FitFontSize(textLayout, a, tf, extension, maxWidth, maxHeight, oldLineSpacing);
                            if (c != null)
                            {
                                if (shrink != 1f)
                                {
                                    c = c.Clone();
                                    c.ScaleFormat(shrink);
                                }

                                // The limits and origin go back to their values before reservation
                                // so that space is reserved again for the scaled run. The uniform
                                // line spacing is then scaled by the same factor. For example, a
                                // pitch of 20 with shrink 0.8 gives 16.
                                textLayout.MaxWidth = maxWidth;
                                textLayout.MaxHeight = maxHeight;
                                origin = originalOrigin;
                                extension = ReserveSpace(c, tf.FontSize, angle, textLayout, ref origin);

                                textLayout.UniformLineSpacing = oldLineSpacing * shrink;
                                textLayout.PerformLayout(true);
                                FitTextToBounds(textLayout, angle, maxWidth, maxHeight, originalOrigin, ref origin, extension);
                                if (ApplyLineSpacing(textLayout, extension))
                                {
                                    textLayout.PerformLayout(true);
                                }
                            }
                        }
                    }
                }

                // This adjustment applies only when nothing was shrunk and the text wrapped onto
                // more than one line. Overflowing text is then moved back by the overflow amount
                // and its limit is grown to the content size, so the whole block is drawn.
                if (!shrinkApplied && wrapMode && textLayout.Lines.Count > 1)
                {
                    // 今までのチェック結果で、折り返されて複数行のテキストになる
                    if (a.Angle == 0)
                    {
                        // 横書の場合
                        if (textLayout.MaxHeight.HasValue && textLayout.ContentHeight > textLayout.MaxHeight.Value)
                        {
                            // ただし一行しか描画できない高さの場合は調整しない
                            if (textLayout.MaxHeight.Value > textLayout.Lines[0].Height)
                            {
                                // GetVerticalOverflow supplies how far to move the origin up
                                // before MaxHeight is grown to the content height.
                                var p = GetVerticalOverflow(textLayout);
                                origin.Y = origin.Y - p;



                                textLayout.MaxHeight = textLayout.ContentHeight;
                                textLayout.PerformLayout(true);
                            }
                        }
                    }
                    else if (a.Angle == 255)
                    {
                        // 縦書の場合

                        if (textLayout.MaxWidth.HasValue && textLayout.ContentWidth > textLayout.MaxWidth.Value)     //誤差を含む可能性があるのでContentWidthを使用する
                        {
                            // ただし一行しか描画できない高さの場合は調整しない
                            if (textLayout.MaxWidth.Value > textLayout.Lines[0].Width)
                            {
                                // The vertical-text counterpart: the origin moves left by the
                                // horizontal overflow, and MaxWidth grows to the content width.
                                var p = GetHorizontalOverflow(textLayout);
                                origin.X = origin.X - p;

                                textLayout.MaxWidth = textLayout.ContentWidth;
                                textLayout.PerformLayout(true);
                            }
                        }
                    }
                }
                // Scale is set to the final font size, which may have been shrunk, before both the
                // layout and the rich-run overlay are drawn.
                this.Scale = tf.FontSize;
                graphics.DrawTextLayout(textLayout, origin);
                // Rich runs are drawn over the main layout using the same origin. c may be the
                // scaled clone.
                this.DrawRichRuns(c, a.Text, tf, textLayout, origin);

                graphics.Transform = oldTransform;
            }
        }

        /// <summary>
        /// Returns true only in wrap mode for non-empty text whose last character is '\n'. Null or
        /// empty text returns false.
        /// </summary>
        private bool ShouldAppendLine(bool wrapMode, string text)
        {
            if (!wrapMode || string.IsNullOrEmpty(text))
                return false;
            return text[text.Length - 1] == '\n';
        }

        private static bool IsSplitChar(char ch)
        {
            // A character splits tokens when it appears in BracketChars.
            return Array.IndexOf(BracketChars, ch) >= 0;
        }

        /// <summary>
        /// Splits text into runs of ordinary characters, with each bracket character as its own
        /// token. For example, "a(bc)" gives "a", "(", "bc", ")". Null or empty input gives an
        /// empty list.
        /// </summary>
        private static List<string> SplitTokens(string text)
        {
            List<string> list = new List<string>();
            if (string.IsNullOrEmpty(text))
                return list;
            StringBuilder current = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (IsSplitChar(ch))
                {
                    if (current.Length > 0)
                    {
                        list.Add(current.ToString());
                        current.Clear();
                    }
                    list.Add(ch.ToString());
                }
                else
                {
                    current.Append(ch);
                }
            }
            if (current.Length > 0)
                list.Add(current.ToString());
            return list;
        }

        /// <summary>
        /// A field-by-field copy of the formatting flags used in this file. The FontFeatures array
        /// is assigned by reference, so the copy and the source share the same array.
        /// </summary>
        private static TextFormat CloneFormat(TextFormat textFormat)
        {
            return new TextFormat()
            {
                RecalcFontSizeForFallbackFonts = textFormat.RecalcFontSizeForFallbackFonts,
                UseTypoMetrics = textFormat.UseTypoMetrics,
                FontSizeInGraphicUnits = textFormat.FontSizeInGraphicUnits,
                SkipNormalization = textFormat.SkipNormalization,
                FontFeatures = textFormat.FontFeatures,
                Font = textFormat.Font,
                FontStyle = textFormat.FontStyle,
                Strikethrough = textFormat.Strikethrough,
                Underline = textFormat.Underline,
                DoubleUnderline = textFormat.DoubleUnderline,
                Subscript = textFormat.Subscript,
                Superscript = textFormat.Superscript,
                ForeColor = textFormat.ForeColor,
                FontSize = textFormat.FontSize,
                GlyphAdvanceFactor = textFormat.GlyphAdvanceFactor
            };
        }

        private static FontStyle GetFontStyle(bool bold, bool italic)
        {
            if (bold && italic) return FontStyle.BoldItalic;
            if (bold) return FontStyle.Bold;
            if (italic) return FontStyle.Italic;
            return FontStyle.Regular;
        }

        /// <summary>
        /// The line height is 1.5 times the run format's own Size, and fontSize does not enter the
        /// result. A null format gives 0.
        /// </summary>
        private static float GetFontLineHeight(FontFormat format, float fontSize)
        {
            if (format == null)
                return 0f;
            return (float)format.Size * 1.5f;
        }

        /// <summary>
        /// Takes one run-line height off the top of the layout. For example, with Size 10 the
        /// height is 15, so MaxHeight 40 becomes 25 and origin.Y moves down by 15. It returns 0 and
        /// changes nothing when there is no run layout, no height limit, or the limit is not larger
        /// than the line.
        /// </summary>
        private static float ReserveVerticalSpace(TextLayout2 tm, float fontSize, TextLayout textLayout, ref PointF origin)
        {
            if (tm == null || !textLayout.MaxHeight.HasValue)
                return 0;

            var indentOrWidth = GetFontLineHeight(tm.Format, fontSize);

            var prevHeight = textLayout.MaxHeight.Value;

            if (indentOrWidth <= 0 || prevHeight <= indentOrWidth)
                return 0; // overflow, ignore

            textLayout.MaxHeight = prevHeight - indentOrWidth;
            origin.Y += indentOrWidth;
            return indentOrWidth;
        }

        /// <summary>
        /// The vertical-text form takes the line height off MaxWidth only, leaving the origin
        /// unchanged. It has the same zero-return cases as ReserveVerticalSpace.
        /// </summary>
        private static float ReserveHorizontalSpace(TextLayout2 tm, float fontSize, TextLayout textLayout)
        {
            if (tm == null || !textLayout.MaxWidth.HasValue)
                return 0;

            var indentOrWidth = GetFontLineHeight(tm.Format, fontSize);

            var prevWidth = textLayout.MaxWidth.Value;

            if (indentOrWidth <= 0 || prevWidth <= indentOrWidth)
                return 0; // overflow, ignore

            textLayout.MaxWidth = prevWidth - indentOrWidth;
            return indentOrWidth;
        }

        /// <summary>
        /// Angle 255 reserves width. Angles 0, 90 and 180 reserve height and move the origin. Every
        /// other angle, including −1, reserves nothing and returns 0.
        /// </summary>
        private static float ReserveSpace(TextLayout2 tm, float fontSize, double rotationAngle,
            TextLayout textLayout, ref PointF origin)
        {
            if (rotationAngle == 255)
            {
                return ReserveHorizontalSpace(tm, fontSize, textLayout);
            }
            else if (rotationAngle == 0 || rotationAngle == 90 || rotationAngle == 180)
            {
                return ReserveVerticalSpace(tm, fontSize, textLayout, ref origin);
            }
            return 0;
        }

        /// <summary>
        /// Spreads lines apart by the reserved extension. For example, an average pitch of 15 with
        /// an extension of 15 sets UniformLineSpacing to 30. It returns false, leaving the layout
        /// untouched, for a single line, a non-positive extension or zero pitch. The caller must
        /// run PerformLayout again when it returns true.
        /// </summary>
        private static bool ApplyLineSpacing(TextLayout textLayout, float extension)
        {
            if (textLayout == null || extension <= 0 || textLayout.Lines.Count <= 1)
                return false;
            float lineSpacing = GetLineSpacing(textLayout);
            if (lineSpacing <= 0)
                return false;
            textLayout.UniformLineSpacing = lineSpacing + extension;
            return true;
        }

        /// <summary>
        /// Checks whether the content plus one extension per gap between lines plus one margin
        /// still fits the original limit. For example, an extension of 15 with 3 lines gives 30 +
        /// 15 = 45, so content 50 fits a limit of 100 but content 60 does not.
        /// </summary>
        private static bool FitTextToBounds(TextLayout textLayout, double rotationAngle, float maxWidth, float maxHeight,
            PointF originalOrigin, ref PointF origin, float extension)
        {
            if (textLayout == null || extension <= 0)
                return false;

            bool isVertical = rotationAngle == 255;
            float currentSize = isVertical ? textLayout.ContentWidth : textLayout.ContentHeight;
            float limit = isVertical ? maxWidth : maxHeight;
            var lineAdvance = extension * Math.Max(0, textLayout.Lines.Count - 1);
            var margin = extension;

            if (currentSize + lineAdvance + margin <= limit)
                return false;

            // On overflow the limits and origin are reset to their values before reservation, and
            // the layout is then narrowed by the leftover space.
            textLayout.MaxWidth = maxWidth;
            textLayout.MaxHeight = maxHeight;
            origin = originalOrigin;

            // With limit 100, content 60 and lineAdvance 30, the remaining space is 10. MaxHeight
            // becomes 90 and the origin moves down by 10. In vertical mode only MaxWidth shrinks.
            float remainingSpace = limit - currentSize - lineAdvance;

            if (remainingSpace > 0)
            {
                if (isVertical)
                {
                    textLayout.MaxWidth = maxWidth - remainingSpace;
                }
                else
                {
                    textLayout.MaxHeight = maxHeight - remainingSpace;
                    origin.Y = originalOrigin.Y + remainingSpace;
                }
            }

            textLayout.PerformLayout(true);

            return true;
        }

        /// <summary>
        /// Average pitch between lines: the distance from the first line's Position to the last,
        /// divided by the number of gaps. For example, positions 0 and 30 over 3 lines give 15. It
        /// returns 0 for fewer than two lines.
        /// </summary>
        private static float GetLineSpacing(TextLayout textLayout)
        {
            if (textLayout == null || textLayout.Lines.Count <= 1)
                return 0;
            var lines = textLayout.Lines;
            var positionDiff = Math.Abs(lines[lines.Count - 1].Position - lines[0].Position);
            return positionDiff / (lines.Count - 1);
        }

        /// <summary>
        /// Overlays the run text of a TextLayout2 on top of the drawn layout. When Alignment is 0
        /// the whole label is laid out as one plain string. Otherwise each item's character range,
        /// shifted by Level, is mapped to on-page rectangles, and the item's Value is split across
        /// them.
        /// </summary>
        private void DrawRichRuns(TextLayout2 area, string displayString, TextFormat textFormat, TextLayout textLayout, PointF offset)
        {
            if (area == null || area.Items == null || area.Items.Count == 0 || string.IsNullOrEmpty(displayString) || textFormat == null || textLayout == null)
                return;

            TextFormat direct = this.CreateRunFormat(area, textFormat);
            if (area.Alignment == 0)
            {
                this.DrawPlainRuns(area, direct, textLayout, offset);
            }
            else
            {
                int firstIndex = area.Level;
                foreach (TextItem item in area.Items)
                {
                    // Each item's Length is passed as the end of its range. Both ends are offset
                    // by Level to reach the matching characters in the main layout.
                    var rects = GetRunSegments(textLayout, item.StartIndex + firstIndex, item.Length + firstIndex, offset);
                    this.AssignSegmentText(item.Value, direct, rects);
                    foreach (var rect in rects)
                    {
                        if (!string.IsNullOrEmpty(rect.Text))
                        {
                            this.DrawSegment(rect.Text, direct, rect.Bounds, area.Alignment, rect.IsRotated);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts from the cell format with every decoration cleared. It then applies the run's own
        /// family (with '@' stripped), style, size, colour, underline and strikethrough.
        /// </summary>
        private TextFormat CreateRunFormat(TextLayout2 area, TextFormat textFormat)
        {
            TextFormat direct = CloneFormat(textFormat);
            direct.Underline = false;
            direct.DoubleUnderline = false;
            direct.Strikethrough = false;
            direct.Subscript = false;
            direct.Superscript = false;

            if (area.Format != null)
            {
                var clicked = area.Format;
                string family = clicked.FamilyName;
                while (family != null && family.StartsWith("@", StringComparison.Ordinal))
                {
                    family = family.Substring(1);
                }
                direct.Font = FindFontOrFallback(fontCollection, family, clicked.Bold, clicked.Italic);
                direct.FontStyle = GetFontStyle(clicked.Bold, clicked.Italic);
                // A run size that is zero or below falls back to half the cell size, with a
                // minimum of 1. For example, 11 becomes 5.5 and 1.5 becomes 1.
                direct.FontSize = clicked.Size > 0 ? (float)clicked.Size : Math.Max(1, direct.FontSize * 0.5f);
                direct.ForeColor = (Color)CellAddress.FromArgb(clicked.ForeColor.Argb);

                if (clicked.Underline == UnderlineType.Single || clicked.Underline == UnderlineType.SingleAccounting)
                {
                    direct.Underline = true;
                }
                else if (clicked.Underline == UnderlineType.Double || clicked.Underline == UnderlineType.DoubleAccounting)
                {
                    direct.DoubleUnderline = true;
                }
                direct.Strikethrough = clicked.Strikethrough;
            }
            else
            {
                direct.FontSize = Math.Max(1, textFormat.FontSize * 0.5f);
            }
            return direct;
        }

        /// <summary>
        /// Converts the character range to code points, asks the layout for their rectangles, and
        /// converts each rectangle's code points back to a character range. Zero-size rectangles,
        /// and ranges that fail either mapping, are skipped. Each bounds value is moved by the draw
        /// origin.
        /// </summary>
        private static List<SegmentRect> GetRunSegments(TextLayout textLayout, int start, int end, PointF origin)
        {
            List<SegmentRect> list = new List<SegmentRect>();
            int index = start;
            int count = end - start;
            if (!textLayout.MapCharRangeToCodePoints(ref index, ref count) || count <= 0)
                return list;
            var textRects = textLayout.GetTextRects(index, count, false, false);
            foreach (var textRect in textRects)
            {
                var rect = textRect.ToRectangleF();
                if (rect.Width <= 0 || rect.Height <= 0)
                    continue;
                rect.Offset(origin);
                var start2 = textRect.CodePointIndex;
                var count2 = textRect.CodePointCount;
                if (!textLayout.MapCodePointsToCharRange(ref start2, ref count2) || count2 <= 0)
                    continue;
                // A rectangle counts as rotated when its glyphs are vertical or sideways. Its
                // length is then measured along its height.
                list.Add(new SegmentRect() { Bounds = rect, IsRotated = textRect.Vertical || textRect.Sideways, StartIndex = start2, EndIndex = start2 + count2 });
            }
            return list;
        }

        /// <summary>
        /// Spreads text over the rectangles in order. Every rectangle except the last takes as much
        /// as fits its length, and the last takes whatever remains. Rectangles after the text runs
        /// out keep no text.
        /// </summary>
        private void AssignSegmentText(string text, TextFormat textFormat, List<SegmentRect> rects)
        {
            if (string.IsNullOrEmpty(text))
                return;
            TextFormat tf = textFormat;
            var chr = 0;
            foreach (SegmentRect item in rects)
            {
                if (chr >= text.Length)
                    break;
                string textSeg;
                if (rects.IndexOf(item) == rects.Count - 1)
                {
                    textSeg = text.Substring(chr);
                    chr = text.Length;
                }
                else
                {
                    textSeg = this.MeasureSegmentText(text, tf, item, ref chr);
                }

                if (!string.IsNullOrEmpty(textSeg))
                    item.Text = textSeg;
            }
        }

        /// <summary>
        /// Grows a prefix one character at a time until it exceeds the rectangle. The first
        /// character is always taken, even if it alone is too wide, so the loop always moves
        /// forward. For rotated segments each character counts as FontSize. For example, font 11 in
        /// a 30-high rectangle takes 2 characters (22), because 3 would need 33.
        /// </summary>
        private string MeasureSegmentText(string text, TextFormat tf, SegmentRect item, ref int chr)
        {
            var rectSize = item.IsRotated ? item.Bounds.Height : item.Bounds.Width;
            float charSize = Math.Max(1, tf.FontSize);

            string resultInner = null;
            int lastIndex = chr;

            for (int i = chr; i < text.Length; i++)
            {
                string strInner = text.Substring(chr, i - chr + 1);
                var fontSize = item.IsRotated ? charSize * (i - chr + 1) : this.graphics.MeasureString(strInner, tf).Width;

                if (fontSize > rectSize && i > chr)
                    break;
                resultInner = strInner;
                lastIndex = i + 1;
                if (fontSize > rectSize)
                    break;
            }

            chr = lastIndex;

            return resultInner;
        }

        /// <summary>
        /// Vertical segments are stacked character by character. Horizontal ones are drawn with
        /// their top at FontSize + 1 above the segment's top edge, either spread out (distributed,
        /// when shorter than the box) or offset by GetHalfGap.
        /// </summary>
        private void DrawSegment(string text, TextFormat textFormat, RectangleF rects, CellPlacement alignment, bool vertical)
        {
            if (vertical)
            {
                this.DrawVerticalText(text, textFormat, rects, alignment);
            }
            else
            {
                var strSize = this.graphics.MeasureString(text, textFormat).Width;
                var tempY = rects.Top - textFormat.FontSize - 1;

                if (alignment == CellPlacement.distributed && strSize < rects.Width)
                {
                    this.DrawJustifiedText(text, textFormat, rects, tempY);
                }
                else
                {
                    var tempX = rects.Left + GetHalfGap(rects.Width, strSize, alignment);
                    this.graphics.DrawString(text, textFormat, new PointF(tempX, tempY));
                }
            }
        }

        /// <summary>
        /// Stacks one text element per line just right of the rectangle. When distributed and
        /// shorter than the box, each element is centred in an equal slot. For example, height 60,
        /// 3 elements and font 10 give slots of 20 and tops at +5, +25 and +45.
        /// </summary>
        private void DrawVerticalText(string text, TextFormat textFormat, RectangleF rectF, CellPlacement alignment)
        {
            var lines = SplitTextElements(text);
            if (lines.Count == 0) return;
            // The line height is at least 1, so a zero font size still advances each element.
            float lineHeight = System.Math.Max(1f, textFormat.FontSize);
            float total = lineHeight * lines.Count;
            float x = rectF.Right + 1;
            if (alignment == CellPlacement.distributed && total < rectF.Height)
            {
                var gap = rectF.Height / lines.Count;
                for (int i = 0; i < lines.Count; i++)
                {
                    float y = rectF.Top + gap * i + (gap - lineHeight) / 2;
                    graphics.DrawString(lines[i], textFormat, new PointF(x, y));
                }
            }
            else
            {
                float y = rectF.Top + GetHalfGap(rectF.Height, total, alignment);
                foreach (string str in lines)
                {
                    graphics.DrawString(str, textFormat, new PointF(x, y));
                    y += lineHeight;
                }
            }
        }

        /// <summary>
        /// A single word is centred. Otherwise each word gets equal padding on both sides. For
        /// example, width 100 with words of 20 and 30 gives a padding of 50/4 = 12.5, so the words
        /// start at 12.5 and 57.5 and end flush at 100. The padding never drops below 0, so
        /// overlong text runs past the right edge.
        /// </summary>
        private void DrawJustifiedText(string text, TextFormat textFormat, RectangleF rectF, float y)
        {
            var strList = SplitWords(text);
            if (strList.Count <= 1)
            {
                var strSize = this.graphics.MeasureString(text, textFormat).Width;
                var x = rectF.Left + GetHalfGap(rectF.Width, strSize, CellPlacement.center);
                graphics.DrawString(text, textFormat, new PointF(x, y));
            }
            else
            {
                var sizeList = new List<float>(strList.Count);
                foreach (string str in strList)
                {
                    var sizeStr = this.graphics.MeasureString(str, textFormat).Width;
                    sizeList.Add(sizeStr);
                }

                var strTotalSize = 0f;
                foreach (var sizeValue in sizeList)
                    strTotalSize += sizeValue;

                var tempX = Math.Max(0, (rectF.Width - strTotalSize) / (strList.Count * 2));
                var x = rectF.Left + tempX;

                for (var i = 0; i < strList.Count; i++)
                {
                    graphics.DrawString(strList[i], textFormat, new PointF(x, y));
                    x = x + sizeList[i] + (tempX * 2);
                }
            }
        }

        /// <summary>
        /// Lays the whole visible label out as one left-aligned run. The items are sorted by
        /// StartIndex and their Values are spliced into the label, then the result is spread over
        /// the rectangles that cover the label's range in the main layout.
        /// </summary>
        private void DrawPlainRuns(TextLayout2 a, TextFormat textFormat, TextLayout textLayout, PointF origin)
        {
            string visibleText = a.Label;

            var originalRTM = a.Items.OrderBy(m => m.StartIndex).ToList();
            string originalText = BuildPlainText(originalRTM, visibleText);

            int firstIndex = a.Level;
            List<SegmentRect> rects = GetRunSegments(textLayout, firstIndex, visibleText.Length + firstIndex, origin);

            this.AssignSegmentText(originalText, textFormat, rects);
            foreach (var rect in rects)
            {
                if (!string.IsNullOrEmpty(rect.Text))
                {
                    this.DrawSegment(rect.Text, textFormat, rect.Bounds, CellPlacement.left, rect.IsRotated);
                }
            }
        }

        /// <summary>
        /// Rebuilds the text by copying label characters between items and inserting each item's
        /// Value. An item's Length acts as its end position, and items ending at or before the
        /// previous end are skipped. For example, "abcdef" with an item at 1 ending at 3 with Value
        /// "XY" gives "aXYdef".
        /// </summary>
        private static string BuildPlainText(IEnumerable<TextItem> originalRTM, string visibleText)
        {
            StringBuilder originalText = new StringBuilder();
            int previousEnd = 0;
            foreach (var tm in originalRTM)
            {
                if (tm.Length > previousEnd)
                {
                    if (tm.StartIndex > previousEnd)
                    {
                        originalText.Append(visibleText, previousEnd, tm.StartIndex - previousEnd);
                    }
                    originalText.Append(tm.Value);
                    previousEnd = tm.Length;
                }
            }
            if (previousEnd < visibleText.Length)
            {
                originalText.Append(visibleText, previousEnd, visibleText.Length - previousEnd);
            }
            return originalText.ToString();
        }

        /// <summary>
        /// Splits text into user-perceived characters through StringInfo, so surrogate pairs and
        /// combining marks stay in one element. Null or empty text gives an empty list.
        /// </summary>
        private static List<string> SplitTextElements(string text)
        {
            List<string> list = new List<string>();
            if (string.IsNullOrEmpty(text))
                return list;
            TextElementEnumerator enumerator = StringInfo.GetTextElementEnumerator(text);
            while (enumerator.MoveNext())
            {
                list.Add(enumerator.GetTextElement());
            }
            return list;
        }
    }
}
