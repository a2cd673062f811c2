/*
 * Builds the drawable content for one cell's text and stores it in fq_. BuildContent picks one of
 * three paths. A List<RichTextSegment> value goes through CreateRichTextContent and then
 * CreateCellBlock. A double value with Column set goes to BuildCellLayout. Anything else becomes a
 * TextShape, with its text coming from a NumberFormatter or from FormatCode. Every path resolves
 * alignment through GetHorizontalAlignment and GetVerticalAlignment and insets the cell area
 * through AdjustBoundsForAlignment. CellValue and Column are redeclared with new, so
 * this.CellValue and this.Column read this class's double and bool, while base.CellValue is the
 * cell's object value.
 */
namespace GrapeCity.Documents.Excel.ViewModel
{
    internal class CellTextElement : CellContentBase
    {
        private string formatCode;

        private RectF bounds;

        /// <summary>
        /// Starts as NaN and is read only by AdjustBoundsForAlignment, and only when Column is set,
        /// as a floor for jbf.
        /// </summary>
        private double cellValue = double.NaN;

        private bool column;

        public string FormatCode
        {
            get
            {
                return this.formatCode;
            }
            set
            {
                this.formatCode = value;
            }
        }

        public override RectF Bounds
        {
            get
            {
                return this.bounds;
            }
            set
            {
                this.bounds = value;
            }
        }

        /// <summary>
        /// Hides the base CellValue, so type checks on the cell value must use base.CellValue, as
        /// BuildContent and GetHorizontalAlignment do.
        /// </summary>
        public new double CellValue
        {
            get
            {
                return this.cellValue;
            }
            set
            {
                this.cellValue = value;
            }
        }

        public new bool Column
        {
            get
            {
                return this.column;
            }
            set
            {
                this.column = value;
            }
        }

        public CellTextElement()
        {
        }

        protected override void BuildContent()
        {
            // A rich-text value skips number formatting entirely; CreateRichTextContent may return
            // null, which then becomes fq_.
            if (base.CellValue is System.Collections.Generic.List<RichTextSegment>)
            {
                this.fq_ = this.CreateRichTextContent();
            }
            else
            {
                // A double with Column set is laid out by BuildCellLayout and translated by the
                // negated j and k; fq_ takes the result even when it is null.
                if (this.Column && base.CellValue is double)
                {
                    RenderItem layout = this.BuildCellLayout();
                    if (layout != null)
                    {
                        layout.Translate(-((LayoutBase)this).j, -((LayoutBase)this).k);
                    }
                    this.fq_ = layout;
                    return;
                }
                TextShape shape = new TextShape();
                CellFormat format = this.ResolveFormat(this);
                string text = null;
                int indent = 0;
                NumberFormatter formatter = null;
                // A non-empty nqz other than "General" (compared case-insensitively) is run
                // through the formatter, which also yields an indent. An empty formatted string
                // returns before fq_ is assigned.
                if (!string.IsNullOrEmpty(format.nqz) && string.Compare(format.nqz, "General", System.StringComparison.OrdinalIgnoreCase) != 0)
                {
                    formatter = Book.bx_.bi(format.nqz);
                    text = formatter.akr(base.CellValue);
                    indent = formatter.aks(base.CellValue);
                    if (string.IsNullOrEmpty(text))
                    {
                        return;
                    }
                }
                else
                {
                    // With nqz empty or "General", FormatCode is used as the text, and indent
                    // stays 0.
                    text = this.FormatCode;
                }
                // ExpandTabs takes indent by ref, so the indent passed to ApplyRichText can differ
                // from the formatter's value.
                text = CellContentBase.ExpandTabs(text, ref indent);
                shape.Text = text;
                shape.Body = CellContentBase.CreateFontSettings(this.Format.nqu);
                shape.FontSize = this.Format.nqu.r;
                shape.Color = this.ApplyBlackAndWhite(this.Owner.g.h.ag(this.Format.nqu.nqk));
                shape.FontName = this.FormatText;
                shape.HorizontalAlign = this.GetHorizontalAlignment(this.Format);
                shape.VerticalAlign = this.GetVerticalAlignment(this.Format);
                shape.Angle = this.Format.nqx != null ? this.Format.nqx.g : 0d;
                RectF area = new RectF(0d, 0d, ((LayoutBase)this).l, ((LayoutBase)this).m);
                // The frame is computed with angle 0 and the nqx.non indent whatever the shape's
                // Angle is; the indent worked out above reaches the shape only through
                // ApplyRichText.
                shape.Frame = this.AdjustBoundsForAlignment(area, this.CreateFontMetrics(this.Format.nqu), shape.HorizontalAlign, shape.VerticalAlign, 0d, this.Format.nqx == null ? 0 : this.Format.nqx.non, false);
                RectF clipBounds = this.Bounds;
                // The clip frame is Bounds moved by the negated j and k, the same shift given to
                // the column layout above.
                clipBounds.a(-((LayoutBase)this).j, -((LayoutBase)this).k);
                shape.AltFrame = new System.Nullable<RectF>(clipBounds);
                if (this.Column)
                {
                    BorderStyle alignment = this.Format.nqx;
                    if (alignment != null)
                    {
                        shape.IsBold = alignment.noo;
                        shape.IsItalic = alignment.f;
                    }
                }
                this.ApplyRichText(shape, indent, formatter, base.CellValue);
                this.fq_ = shape;
            }
        }

        /// <summary>
        /// Ends in CreateCellBlock or null. Wrapping text goes straight to a block. Text that fits
        /// its bounds gets an unscaled block. Shrink-to-fit (nqx.f, not Fill) gets a scale factor.
        /// Other overflowing text first has its bounds rebuilt around its measured size.
        /// </summary>
        private RenderItem CreateRichTextContent()
        {
            System.Collections.Generic.List<RichTextSegment> segments = base.CellValue as System.Collections.Generic.List<RichTextSegment>;
            CellFormat format = this.Format;
            string text = this.FormatCode;
            MeasuredSize metrics = this.CreateFontMetrics(format.nqu);
            double baseWidth = metrics.jbb;
            int indent = 0;
            double angle = 0d;
            if (format.nqx != null)
            {
                indent = format.nqx.non;
                angle = format.nqx.g;
            }
            HorizontalAlignment horizontalAlignment = this.GetHorizontalAlignment(this.Format);
            VerticalAlignment verticalAlignment = this.GetVerticalAlignment(this.Format);
            RectF area = new RectF(0d, 0d, ((LayoutBase)this).l, ((LayoutBase)this).m);
            RectF textBounds = this.AdjustBoundsForAlignment(area, metrics, horizontalAlignment, verticalAlignment, angle, indent, false);
            RectF clipBounds = this.Bounds;
            // Unlike BuildContent, this clip frame is shifted by the negated d.jbd and d.jbe
            // rather than j and k.
            clipBounds.a(-((LayoutBase)this).d.jbd, -((LayoutBase)this).d.jbe);
            bool wrap = false;
            // Fill never wraps, and it turns Distributed or Justify vertical alignment into
            // Bottom. Other horizontal alignments wrap when nqx.noo is set or when either
            // alignment is Distributed or Justify.
            if (horizontalAlignment == HorizontalAlignment.Fill)
            {
                if (verticalAlignment == VerticalAlignment.Distributed || verticalAlignment == VerticalAlignment.Justify)
                {
                    verticalAlignment = VerticalAlignment.Bottom;
                }
            }
            else
            {
                wrap = (format.nqx != null ? format.nqx.noo : false) || horizontalAlignment == HorizontalAlignment.Distributed || horizontalAlignment == HorizontalAlignment.Justify || verticalAlignment == VerticalAlignment.Distributed || verticalAlignment == VerticalAlignment.Justify;
            }
            if (wrap)
            {
                return this.CreateCellBlock(segments, format, clipBounds, textBounds, horizontalAlignment, verticalAlignment, this.FormatText, angle, wrap, 0d);
            }
            // Newlines are removed before measuring, so text made only of newlines returns null.
            text = text.Replace("\n", "");
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            MeasuredSize textSize = SheetModel.cu(text, format.nqu, base.CellValue, false, 0d, null);
            bool vertical = false;
            // When nqm starts with '@', the fit and shrink tests measure jbc per character times
            // the length instead of jbb.
            if (format.nqu.nqm.StartsWith("@", System.StringComparison.Ordinal))
            {
                vertical = true;
            }
            // Fit test by angle: 255 compares jbg with jbc*1.1 per character; [0,90) and (90,180)
            // compare jbf; exactly 90 or 180 compare jbg. Example: angle 0, no '@', jbf 100
            // against a measured jbb of 80 fits, so the block is built with scale 0 and fonts are
            // left unscaled.
            if (angle == 255d && textBounds.jbg > textSize.jbc * 1.1 * (double)text.Length || (!vertical && angle >= 0d && angle < 90d && textBounds.jbf > textSize.jbb || (!vertical && angle == 90d && textBounds.jbg > textSize.jbb || (!vertical && angle > 90d && angle < 180d && textBounds.jbf > textSize.jbb || (!vertical && angle == 180d && textBounds.jbg > textSize.jbb || (vertical && angle >= 0d && angle < 90d && textBounds.jbf > textSize.jbc * (double)text.Length || (vertical && angle == 90d && textBounds.jbg > textSize.jbc * (double)text.Length || (vertical && angle > 90d && angle < 180d && textBounds.jbf > textSize.jbc * (double)text.Length || vertical && angle == 180d && textBounds.jbg > textSize.jbc * (double)text.Length))))))))
            {
                return this.CreateCellBlock(segments, format, clipBounds, textBounds, horizontalAlignment, verticalAlignment, this.FormatText, angle, wrap, 0d);
            }
            // Shrink-to-fit scale is the available extent over the measured extent. For example,
            // jbf 60 over jbb 120 gives 0.5, which CreateCellBlock applies to every run and to the
            // layout. A zero available extent empties the text, which then returns null.
            if (format.nqx != null && format.nqx.f && horizontalAlignment != HorizontalAlignment.Fill)
            {
                double shrinkScale = 1d;
                if (format.nqx.g == 255d)
                {
                    if (textBounds.jbg == 0d)
                    {
                        text = string.Empty;
                    }
                    else
                    {
                        // For angle 255, and for 90 or 180, the available jbg is also multiplied
                        // by Owner.g.g before dividing.
                        shrinkScale = textBounds.jbg * this.Owner.g.g / (textSize.jbc * 1.1 * (double)text.Length);
                    }
                }
                else if (format.nqx.g == 90d || format.nqx.g == 180d)
                {
                    if (textBounds.jbf == 0d)
                    {
                        text = string.Empty;
                    }
                    else if (vertical)
                    {
                        shrinkScale = textBounds.jbg * this.Owner.g.g / (textSize.jbc * (double)text.Length);
                    }
                    else
                    {
                        shrinkScale = textBounds.jbg * this.Owner.g.g / textSize.jbb;
                    }
                }
                else if (textBounds.jbf == 0d)
                {
                    text = string.Empty;
                }
                else if (vertical)
                {
                    shrinkScale = textBounds.jbf / (textSize.jbc * (double)text.Length);
                }
                else
                {
                    shrinkScale = textBounds.jbf / textSize.jbb;
                }
                if (string.IsNullOrEmpty(text))
                {
                    return null;
                }
                return this.CreateCellBlock(segments, format, clipBounds, textBounds, horizontalAlignment, verticalAlignment, this.FormatText, angle, wrap, shrinkScale);
            }
            // Overflowing text that is not shrunk keeps its measured jbb as its span. When
            // textBounds.jbf is not positive, left and right are placed inside area, padded by a
            // quarter of baseWidth plus EmWidth per indent, and textBounds is rebuilt from them.
            double left = textBounds.e;
            double right = left + textSize.jbb;
            if (textBounds.jbf > 0d)
            {
                if (horizontalAlignment == HorizontalAlignment.Right)
                {
                    right = textBounds.f;
                    left = right - textSize.jbb;
                }
                else if (horizontalAlignment == HorizontalAlignment.Center || horizontalAlignment == HorizontalAlignment.CenterContinuous)
                {
                    left = (textBounds.e + textBounds.f) / 2d - textSize.jbb / 2d;
                    right = left + textSize.jbb;
                }
            }
            else
            {
                if (horizontalAlignment == HorizontalAlignment.Right)
                {
                    // Example: area.f 100, baseWidth 8 and indent 0 give right = 98 and left = 98
                    // - jbb.
                    right = area.f - baseWidth / 4d - EmWidth * (double)indent;
                    left = right - textSize.jbb;
                }
                else if (horizontalAlignment == HorizontalAlignment.Center || horizontalAlignment == HorizontalAlignment.CenterContinuous)
                {
                    left = (area.e + area.f) / 2d - textSize.jbb / 2d;
                    right = left + textSize.jbb;
                }
                else
                {
                    left = area.e + baseWidth / 4d + EmWidth * (double)indent;
                    right = left + textSize.jbb;
                }
                textBounds = new RectF(left, area.g, right - left, area.jbg);
            }
            return this.CreateCellBlock(segments, format, clipBounds, textBounds, horizontalAlignment, verticalAlignment, this.FormatText, angle, wrap, 0d);
        }

        /// <summary>
        /// Puts every segment into a single CellLine, one CellRun per segment, under settings that
        /// carry the angle and a clone of format with the resolved alignments and wrap flag. A
        /// missing nqx is created on the caller's format itself before cloning. A scale of 0 leaves
        /// font sizes alone.
        /// </summary>
        private CellBlock CreateCellBlock(System.Collections.Generic.List<RichTextSegment> segments, CellFormat format, RectF clipBounds, RectF textBounds, HorizontalAlignment horizontal, VerticalAlignment vertical, string formatText, double angle, bool wrap, double scale = 0d)
        {
            CellBlock block = new CellBlock();
            CellGroupSettings settings = new CellGroupSettings();
            settings.a = angle;
            if (format.nqx == null)
            {
                format.nqx = new BorderStyle();
            }
            settings.b = format.Clone();
            settings.b.nqx.nol = horizontal;
            settings.b.nqx.nom = vertical;
            settings.b.nqx.noo = wrap;
            // settings.c is set only when wrapping and nqx.f are both on.
            if (wrap && format.nqx != null && format.nqx.f)
            {
                settings.c = true;
            }
            System.Collections.Generic.List<CellLine> lines = new System.Collections.Generic.List<CellLine>();
            CellLine line = new CellLine();
            RunIndentInfo lineStyle = new RunIndentInfo(settings);
            line.a = lineStyle;
            line.b = new System.Collections.Generic.List<CellRun>();
            foreach (RichTextSegment segment in segments)
            {
                CellRun run = new CellRun();
                CellItemStyle runStyle = new CellItemStyle(line.a);
                CellFontInfo font = segment.noi.Clone();
                font.aqu();
                // A segment font with any nqj flag replaces the run's font. A missing Size takes r
                // from uh[0], and a missing Color becomes Auto with all ColorFlags; nqj is then
                // set to All. A font whose nqj is None keeps whatever CellItemStyle supplies.
                if (font.nqj != StyleFlags.None)
                {
                    if ((font.nqj & StyleFlags.Size) != StyleFlags.Size)
                    {
                        font.r = this.Owner.g.h.w_.kr.sy.uh[0].r;
                        font.nqj = font.nqj | StyleFlags.Size;
                    }
                    if ((font.nqj & StyleFlags.Color) != StyleFlags.Color)
                    {
                        font.nqk = default(ThemeColor2);
                        font.nqk.noz = ColorMode.Auto;
                        font.nqk.npc = ColorFlags.All;
                        font.nqj = font.nqj | StyleFlags.Color;
                    }
                    font.nqj = StyleFlags.All;
                    runStyle.c = font;
                }
                // The color is resolved for every run, including runs that keep the inherited
                // font.
                runStyle.c.nqk = this.ResolveColor(runStyle.c.nqk);
                if (scale != 0d)
                {
                    runStyle.c.r *= scale;
                }
                run.a = runStyle;
                run.b = segment.noh;
                line.b.Add(run);
            }
            lines.Add(line);
            block.eg = settings;
            block.eh = lines;
            block.AltFrame = new System.Nullable<RectF>(clipBounds);
            block.h = textBounds;
            block.FontName = formatText;
            // The layout from GetRichText gets the same scale as the run fonts, so both shrink
            // together.
            block.Layout = this.GetRichText();
            if (scale != 0d)
            {
                CellContentBase.ScaleFontSize(block.Layout, scale);
            }
            return block;
        }

        /// <summary>
        /// Adjusts bounds by angle. For 90 and 180 it only calls g with -jbb/4. For 255 it does the
        /// same and trims EmWidth*indent at the position picked by vertical alignment. For every
        /// other angle it optionally removes the indent width, applies the Column floor, calls h
        /// with -jbb/4 and -jbc/6, then adds EmWidth*indent to jbd for Left or subtracts it for
        /// Right.
        /// </summary>
        protected override RectF AdjustBoundsForAlignment(RectF bounds, MeasuredSize metrics, HorizontalAlignment horizontal, VerticalAlignment vertical, double angle, int indent, bool includeIndent)
        {
            // When kx exists with b set, jbb is forced to 4.5, so each jbb/4 term below becomes
            // 1.125.
            if (Book.bx_.w_.kx != null && Book.bx_.w_.kx.b)
            {
                metrics.jbb = 4.5;
            }
            if (angle == 90d || angle == 180d)
            {
                bounds.g(-metrics.jbb / 4d);
            }
            else if (angle == 255d)
            {
                bounds.g(-metrics.jbb / 4d);
                if (vertical == VerticalAlignment.Bottom)
                {
                    // Bottom trims at the fourth argument, Top at the second and Distributed at
                    // both; other vertical alignments keep the indent.
                    bounds.i(0d, 0d, 0d, -EmWidth * (double)indent);
                }
                else if (vertical == VerticalAlignment.Top)
                {
                    bounds.i(0d, -EmWidth * (double)indent, 0d, 0d);
                }
                else if (vertical == VerticalAlignment.Distributed)
                {
                    bounds.i(0d, -EmWidth * (double)indent, 0d, -EmWidth * (double)indent);
                }
            }
            else
            {
                if (includeIndent && angle == 0d)
                {
                    bounds.i(-CellContentBase.GetIndentWidth(this.ResolveFormat(this).nqu.r), 0d, 0d, 0d);
                }
                // Column raises jbf to at least this class's double CellValue, not the base object
                // value.
                if (this.Column)
                {
                    double minWidth = this.CellValue;
                    bounds.jbf = System.Math.Max(bounds.jbf, minWidth);
                }
                bounds.h(-metrics.jbb / 4d, -metrics.jbc / 6d);
                if (horizontal == HorizontalAlignment.Left)
                {
                    bounds.jbd += EmWidth * (double)indent;
                }
                else if (horizontal == HorizontalAlignment.Right)
                {
                    bounds.jbd -= EmWidth * (double)indent;
                }
            }
            return bounds;
        }

        /// <summary>
        /// General resolves to Right when nqx.g is strictly between 90 and 180, or when the angle
        /// is 0, the value is a double and yf is NumbersFitMode.Overflow; otherwise it resolves to
        /// Left. CenterContinuous is returned as Center. A format without nqx gets one created,
        /// which is why the later nqx.g reads need no null check.
        /// </summary>
        private HorizontalAlignment GetHorizontalAlignment(CellFormat format)
        {
            HorizontalAlignment horizontalAlignment = HorizontalAlignment.General;
            if (format != null)
            {
                if (format.nqx == null)
                {
                    format.nqx = new BorderStyle();
                }
                horizontalAlignment = format.nqx.nol;
            }
            if (horizontalAlignment == HorizontalAlignment.General)
            {
                if (format != null && format.nqx.g > 90d && format.nqx.g < 180d)
                {
                    horizontalAlignment = HorizontalAlignment.Right;
                }
                else if (format != null && format.nqx.g == 0d && base.CellValue is double && Book.bx_.w_.yf == NumbersFitMode.Overflow)
                {
                    horizontalAlignment = HorizontalAlignment.Right;
                }
                else
                {
                    horizontalAlignment = HorizontalAlignment.Left;
                }
            }
            else if (horizontalAlignment == HorizontalAlignment.CenterContinuous)
            {
                horizontalAlignment = HorizontalAlignment.Center;
            }
            return horizontalAlignment;
        }

        /// <summary>
        /// Returns Bottom when nqx is null.
        /// </summary>
        private VerticalAlignment GetVerticalAlignment(CellFormat format)
        {
            VerticalAlignment verticalAlignment = VerticalAlignment.Bottom;
            if (format.nqx != null)
            {
                verticalAlignment = format.nqx.nom;
            }
            return verticalAlignment;
        }
    }
}
