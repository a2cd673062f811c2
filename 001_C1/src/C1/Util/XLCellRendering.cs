/*
 * Draws one worksheet cell onto the sheet's rendering surface. Render fills the background from
 * the cell style and turns the value into display text, or into a shape for shapes and pictures.
 * It then places that text with padding, alignment, optional rotation and wrapping. String values
 * that start with an RTF header go through DrawTextRtf, which parses them with TextBlock and
 * passes plain text plus font-change offsets to DrawFormattedText. That method builds lines
 * through MeasureStringFont, sharing cursor and line state via a LayoutState passed by reference,
 * then shifts runs for alignment and draws them on the sheet's shared IRendering.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Drawing;
using System.Drawing;
using System.Linq;
using System.Numerics;
using C1.Excel;

namespace C1.Util
{
    /// <summary>
    /// Represents the <see cref="XLCell"/> rendering.
    /// </summary>
    public class XLCellRendering : IUsingRendering
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XLCellRendering"/> class.
        /// </summary>
        /// <param name="cell">The cell to render.</param>
        /// <param name="rendering">Parent rendering.</param>
        /// <param name="gridLineColor">Gridline color.</param>
        internal XLCellRendering(XLCell cell, XLSheetRendering rendering, Color gridLineColor)
        {
            // Stores the sheet rendering; Rendering, PageSize, Worksheet and Book are all read
            // through it.
            this.Sheet = rendering;
            this.Cell = cell;
            _gridLineColor = gridLineColor;
        }

        /// <summary>
        /// Colour painted behind a cell that has a value but a fully transparent back colour (see
        /// Render).
        /// </summary>
        private Color _gridLineColor;

        /// <summary>
        /// Gets the backing GcGraphics object.
        /// </summary>
        public IRendering Rendering => Sheet.Rendering;

        internal XLSheetRendering Sheet { get; private set; }

        internal SizeF PageSize => this.Sheet.PageSize;

        /// <summary>
        /// Reads the sheet rendering's _sheet field; Book, and so the default font and font table,
        /// come from this sheet.
        /// </summary>
        internal XLSheet Worksheet => Sheet._sheet;

        internal C1XLBook Book => Worksheet.Book;

        internal XLCell Cell { get; private set; }

        /// <summary>
        /// Renders the current cell.
        /// </summary>
        /// <param name="rc">The region to render into.</param>
        public void Render(RectangleF rc)
        {
            // Set only on the unformatted string path; it later decides whether the raw value is
            // drawn as RTF.
            bool isRTF = false;

            object val = Cell.Value;

            XLStyle style = Cell.Style;

            // Without a style the book's default font is used and no number format applies.
            XLFont font = style != null ? style.Font : Book.DefaultFont;
            string fmt = style != null ? style.Format : string.Empty;
            // The format is converted into its XL form, using the value's type when there is a
            // value, and converted back to .NET form before the value is formatted.
            if (!string.IsNullOrEmpty(fmt))
            {
                if (val != null)
                {
                    fmt = XLStyle.FormatDotNetToXL(fmt, val.GetType());
                }
                else
                {
                    fmt = XLStyle.FormatDotNetToXL(fmt);
                }
            }

            // A transparent stroke makes the DrawRect calls below fill the cell without an
            // outline.
            Rendering.SetStroke(Color.Transparent);

            // Fill background
            Color fillColor = style != null ? style.BackColor : Color.Transparent;
            // A non-null value with no visible back colour gets the gridline colour; an empty cell
            // with no back colour gets no fill at all.
            if (fillColor.A == 0 && val != null) // Default fill
            {
                fillColor = _gridLineColor;
            }
            // Any pattern other than None draws the rectangle; Gray patterns become one solid
            // colour from GetColorForPattern with the given percentage, and hatch patterns use a
            // HatchBrush with PatternColor over the fill colour.
            if (style != null && style.BackPattern != XLPattern.None)
            {
                switch (style.BackPattern)
                {
                    case XLPattern.Solid:
                        Rendering.SetFill(fillColor);
                        break;
                    case XLPattern.Gray06:
                        Rendering.SetFill(XLSheetRendering.GetColorForPattern(fillColor, 6));
                        break;
                    case XLPattern.Gray12:
                        Rendering.SetFill(XLSheetRendering.GetColorForPattern(fillColor, 12));
                        break;
                    case XLPattern.Gray25:
                        Rendering.SetFill(XLSheetRendering.GetColorForPattern(fillColor, 25));
                        break;
                    case XLPattern.Gray50:
                        Rendering.SetFill(XLSheetRendering.GetColorForPattern(fillColor, 50));
                        break;
                    case XLPattern.Gray75:
                        Rendering.SetFill(XLSheetRendering.GetColorForPattern(fillColor, 75));
                        break;
                    case XLPattern.DiagonalCrosshatch:
                        Rendering.SetFill(new HatchBrush(HatchStyle.DiagonalCross) { BackColor = fillColor, ForeColor = style.PatternColor });
                        break;
                    case XLPattern.DiagonalStripe:
                        Rendering.SetFill(new HatchBrush(HatchStyle.Percent40) { BackColor = fillColor, ForeColor = style.PatternColor });
                        break;
                    case XLPattern.HorizontalStripe:
                        Rendering.SetFill(new HatchBrush(HatchStyle.DarkHorizontal) { BackColor = fillColor, ForeColor = style.PatternColor });
                        break;
                    case XLPattern.ReverseDiagonalStripe:
                        Rendering.SetFill(new HatchBrush(HatchStyle.DarkDownwardDiagonal) { BackColor = fillColor, ForeColor = style.PatternColor });
                        break;
                    case XLPattern.ThickDiagonalCrosshatch:
                        Rendering.SetFill(new HatchBrush(HatchStyle.DarkDownwardDiagonal) { BackColor = fillColor, ForeColor = style.PatternColor });
                        break;
                    case XLPattern.ThinDiagonalCrosshatch:
                        Rendering.SetFill(new HatchBrush(HatchStyle.DiagonalCross) { BackColor = fillColor, ForeColor = style.PatternColor });
                        break;
                    case XLPattern.ThinHorizontalCrosshatch:
                        Rendering.SetFill(new HatchBrush(HatchStyle.SmallCheckerBoard) { BackColor = fillColor, ForeColor = style.PatternColor });
                        break;
                    case XLPattern.ThinHorizontalStripe:
                        Rendering.SetFill(new HatchBrush(HatchStyle.DarkHorizontal) { BackColor = fillColor, ForeColor = style.PatternColor });
                        break;
                    case XLPattern.ThinReverseDiagonalStripe:
                        Rendering.SetFill(new HatchBrush(HatchStyle.NarrowHorizontal) { BackColor = fillColor, ForeColor = style.PatternColor });
                        break;
                    case XLPattern.ThinVerticalStripe:
                        Rendering.SetFill(new HatchBrush(HatchStyle.LightVertical) { BackColor = fillColor, ForeColor = style.PatternColor });
                        break;
                    case XLPattern.VerticalStripe:
                        Rendering.SetFill(new HatchBrush(HatchStyle.Shingle) { BackColor = fillColor, ForeColor = style.PatternColor });
                        break;
                }
                Rendering.DrawRect(rc.Left, rc.Top, rc.Width, rc.Height);
            }
            else if (fillColor.A > 0)
            {
                // Without a pattern, only a colour with some opacity is filled.
                Rendering.SetFill(fillColor);
                Rendering.DrawRect(rc.Left, rc.Top, rc.Width, rc.Height);
            }

            // Set when the value is a shape or picture; such a cell draws the shape instead of
            // text.
            XLShape xlShape = null;

            // Numbers become right aligned only when the style's horizontal alignment falls to the
            // default case below.
            bool isRightAligned = false;
            string text = string.Empty;

            if (val != null)
            {
                if (!string.IsNullOrEmpty(fmt))
                {
                    string fmt2 = XLStyle.FormatXLToDotNet(fmt);
                    // Signed integers widen to Int64, unsigned ones to UInt64 and floating values
                    // to Double, so one ToString(format) per family covers every numeric type.
                    if (val is int || val is short || val is long)
                    {
                        text = Convert.ToInt64(val).ToString(fmt2);
                        isRightAligned = true;
                    }
                    else if (val is byte || val is uint || val is ushort || val is ulong)
                    {
                        text = Convert.ToUInt64(val).ToString(fmt2);
                        isRightAligned = true;
                    }
                    else if (val is float || val is double || val is decimal)
                    {
                        text = Convert.ToDouble(val).ToString(fmt2);
                        isRightAligned = true;
                    }
                    else if (val is string)
                    {
                        text = val.ToString();
                    }
                    else if (val is bool)
                    {
                        text = val.ToString();
                    }
                    else if (val is DateTime)
                    {
                        DateTime date = (DateTime)val;
                        // If the converted format is not valid for a date, ToString throws
                        // FormatException and the short date form is shown instead.
                        try
                        {
                            text = date.ToString(fmt2);
                        }
                        catch
                        {
                            text = date.ToShortDateString();
                        }
                    }
                    else if (val is Exception)
                    {
                        // Exception values display their message.
                        text = (val as Exception).Message;
                    }
                    else if (val is XLShape xlShape2)
                    {
                        // Shapes and images become drawable shapes only on this formatted path;
                        // without a format they fall through to ToString like any other object.
                        xlShape = xlShape2;
                    }
                    else if (val is Image image)
                    {
                        xlShape = new XLPictureShape(image);
                    }
                    else
                    {
                        text = val.ToString();
                    }
                }
                else
                {
                    // Without a format each value uses its own ToString under the current culture.
                    if (val is int || val is short || val is long)
                    {
                        text = val.ToString();
                        isRightAligned = true;
                    }
                    else if (val is byte || val is uint || val is ushort || val is ulong)
                    {
                        text = val.ToString();
                        isRightAligned = true;
                    }
                    else if (val is float)
                    {
                        text = val.ToString();
                        isRightAligned = true;
                    }
                    else if (val is double)
                    {
                        text = val.ToString();
                        isRightAligned = true;
                    }
                    else if (val is decimal)
                    {
                        text = ((decimal)val).ToString();
                        isRightAligned = true;
                    }
                    else if (val is DateTime)
                    {
                        text = ((DateTime)val).ToString();
                    }
                    else if (val is Exception)
                    {
                        text = (val as Exception).Message;
                    }
                    else if (val is string)
                    {
                        string str = (string)val;
                        // The lower-cased prefix check matches the RTF header in any letter case;
                        // the displayed text then comes from Cell.Text, while the raw RTF in val
                        // is what DrawTextRtf parses.
                        isRTF = str.ToLower().StartsWith("{\\rtf");
                        if (isRTF)
                        {
                            text = this.Cell.Text;
                        }
                        else
                        {
                            text = str;
                        }
                    }
                    else
                    {
                        text = val.ToString();
                    }
                }
            }

            // A shape is drawn only when there is no text.
            if (string.IsNullOrEmpty(text))
            {
                if (xlShape != null)
                {
                    // Each cell coordinate is multiplied by 20 into twips before conversion to
                    // pixels, so the shape's stored Rectangle matches the cell area;
                    // ShapeRendering still draws into rc.
                    int left = C1XLBook.TwipsToPixels(rc.Left * 20);
                    int top = C1XLBook.TwipsToPixels(rc.Top * 20);
                    int width = C1XLBook.TwipsToPixels(rc.Width * 20);
                    int height = C1XLBook.TwipsToPixels(rc.Height * 20);
                    xlShape.Rectangle = new Rectangle(left, top, width, height);
                    var xlShapeRendering = new ShapeRendering(xlShape, this.Sheet);
                    xlShapeRendering.Render(rc);
                }
            }
            else
            {
                int rotation = 0;
                float availableWidth = rc.Width;

                // Sheet.GetFont maps the XLFont to the font set on the rendering surface.
                Rendering.SetFont(this.Sheet.GetFont(font));

                TextAlignType hAlign = TextAlignType.Near;
                // With no style, text sits at the bottom left, numbers included, because
                // isRightAligned is read only in the style's default horizontal case.
                TextAlignType vAlign = TextAlignType.Far;

                float indent = 0;
                // Padding is an eighth of the font size on every side; an 11 pt font gives 1.375
                // per edge, so a 64-wide cell leaves 61.25 for text, less any indent.
                float padding = font.SizeInPoints / 8f;
                if (style != null)
                {
                    indent = style.Indent * indent;
                    switch (style.AlignHorz)
                    {
                        case XLAlignHorz.Left:
                            hAlign = TextAlignType.Near;
                            break;
                        case XLAlignHorz.Center:
                            hAlign = TextAlignType.Center;
                            break;
                        case XLAlignHorz.Right:
                            hAlign = TextAlignType.Far;
                            break;
                        case XLAlignHorz.Justify:
                            hAlign = TextAlignType.Justify;
                            break;
                        default:
                            // General alignment: numbers go right, everything else left.
                            hAlign = isRightAligned ? TextAlignType.Far : TextAlignType.Near;
                            break;
                    }
                    switch (style.AlignVert)
                    {
                        case XLAlignVert.Top:
                            vAlign = TextAlignType.Near;
                            break;
                        case XLAlignVert.Center:
                            vAlign = TextAlignType.Center;
                            break;
                        case XLAlignVert.Bottom:
                        // Unrecognised vertical values fall back to bottom.
                        default:
                            vAlign = TextAlignType.Far;
                            break;
                        case XLAlignVert.Justify:
                            vAlign = TextAlignType.Justify;
                            break;
                    }
                    rotation = style.Rotation;
                }

                RectangleF rect = new RectangleF(rc.X + padding + indent, rc.Y + padding, availableWidth - 2 * padding - indent, rc.Height - 2 * padding);

                // Rotate if necessary;
                if (rotation != 0)
                {
                    // The rotation is reduced to the range 1..180; its sign flips when that value
                    // exceeds 90. Example: rotation 45 gives an angle of -45 degrees; rotation 135
                    // gives 135 - 90 = 45, so the angle is +45 degrees. Values of 90 or 180 give
                    // -90 and +90 degrees.
                    int r = (rotation - 1) % 180 + 1;
                    float angle = (float)(((r > 90) ? (r - 90) : -r) * Math.PI / 180);

                    // The centre of the text box is converted to graphics units, because the
                    // transform works in those units rather than in the units of rect.
                    Vector2 center = new Vector2((GraphicsRendering.ToGraphicsUnits(rect.X + rect.Width / 2)), GraphicsRendering.ToGraphicsUnits(rect.Y + rect.Height / 2));
                    Matrix3x2 rot = Matrix3x2.CreateRotation(angle);
                    Matrix3x2 trans = Matrix3x2.CreateTranslation(center);

                    // Multiply(rot, trans) rotates first and then moves the origin to the box
                    // centre, so the text turns about its own centre; the matching PopTransform
                    // follows drawing.
                    Rendering.PushTransform((Matrix3x2.Multiply(rot, trans)));
                    // The box is re-centred on the origin in the transformed space, so its centre
                    // lands on the translated point.
                    rect = new RectangleF(-rect.Width / 2f, -rect.Height / 2f, rect.Width, rect.Height);
                }

                bool wrap = (style != null && style.WordWrap);

                // RTF takes precedence over the wrap and alignment branches; DrawFormattedText
                // applies wrap and alignment itself.
                if (isRTF)
                {
                    this.DrawTextRtf(font, (string)val, rect, hAlign, vAlign, wrap);
                }
                else if (wrap)
                {
                    // Wrapped text, and any non-left alignment below, let DrawString lay out
                    // inside the box using the alignment codes.
                    Rendering.DrawString(text, rect.X, rect.Y, rect.Width, rect.Height, (byte)hAlign, (byte)vAlign);
                }
                else if (hAlign != TextAlignType.Near)
                {
                    Rendering.DrawString(text, rect.X, rect.Y, rect.Width, rect.Height, (byte)hAlign, (byte)vAlign);
                }
                else if (vAlign != TextAlignType.Near)
                {
                    // Left-aligned text with a non-top vertical alignment is placed by hand:
                    // measured height is capped at the font size, then the gap is added. Example:
                    // box height 20, 11 pt font, bottom alignment moves y down 9. Justify has no
                    // case and stays at the top.
                    float y = rect.Y;
                    var measure = Rendering.MeasureString(text, 0);
                    float textHeight = (float)measure.Item2;
                    textHeight = Math.Min(textHeight, font.SizeInPoints);
                    if (rect.Height > textHeight)
                    {
                        switch (vAlign)
                        {
                            case TextAlignType.Center:
                                y += (rect.Height - textHeight) / 2;
                                break;
                            case TextAlignType.Far:
                                y += rect.Height - textHeight;
                                break;
                        }
                    }
                    Rendering.DrawString(text, rect.X, y);
                }
                else
                {
                    // Top-left alignment draws at the box origin with no layout box.
                    Rendering.DrawString(text, rect.X, rect.Y);
                }

                // Reset transform if necessary;
                if (rotation != 0)
                {
                    // Undoes the rotation pushed above so later drawing on the shared surface is
                    // not rotated.
                    Rendering.PopTransform();
                }
            }
        }

        private void DrawTextRtf(XLFont font, string rtf, RectangleF rect, TextAlignType hAlign, TextAlignType vAlign, bool wrap)
        {
            // TextBlock parses the RTF; _rawText holds the plain text and _formats maps character
            // offsets to indexes in the book's fontTable.
            var rh = new TextBlock(this.Book) { RtfFormText = rtf };

            this.DrawFormattedText(font, rh._rawText, rh._formats, rect, hAlign, vAlign, wrap);
        }

        /// <summary>
        /// One measured piece of text in one font at a fixed X; in wrap mode one word, otherwise
        /// one font run.
        /// </summary>
        private class TextSegment
        {
            private string strbuffer;
            private float widthbuffer;
            private XLFont fontbuffer;
            private float xbuffer;
            internal string Text { get => strbuffer; set => strbuffer = value; }
            internal float Width { get => widthbuffer; set => widthbuffer = value; }
            internal XLFont Font { get => fontbuffer; set => fontbuffer = value; }
            internal float X { get => xbuffer; set => xbuffer = value; }
        }

        /// <summary>
        /// Height is the tallest segment's height; Top is the cursor Y when segments were added,
        /// shifted later for vertical alignment.
        /// </summary>
        private class TextLine
        {
            private float heightbuffer;
            private float ybuffer;
            internal float Height { get => heightbuffer; set => heightbuffer = value; }
            internal float Top { get => ybuffer; set => ybuffer = value; }

            /// <summary>
            /// Width spans from the first segment's left edge to the last segment's right edge, so
            /// gaps between words count; an empty line is 0.
            /// </summary>
            internal float Width
            {
                get
                {
                    float width = 0;
                    if (Runs.Count > 0)
                    {
                        int index = this.Runs.Count - 1;
                        width = this.Runs[index].Width + this.Runs[index].X - this.Runs[0].X;
                    }
                    return width;
                }
            }
            internal List<TextSegment> Runs = new List<TextSegment>();
        }
        /// <summary>
        /// Passed by ref to MeasureStringFont so cursor moves and new lines persist across calls;
        /// CursorX and CursorY start at the top-left of Bounds.
        /// </summary>
        private struct LayoutState
        {
            public XLCellRendering Owner;
            public RectangleF Bounds;
            public float CursorX;
            public float CursorY;
            public TextLine CurrentLine;
            public List<TextLine> Lines;
        }
        private void DrawFormattedText(XLFont font, string text, Dictionary<int, int> ranges, RectangleF rc, TextAlignType hAlign, TextAlignType vAlign, bool textWrap)
        {
            LayoutState dth = new LayoutState
            {
                Owner = this,
                Bounds = rc,
                CursorX = rc.X,
                CursorY = rc.Y,
            };

            // Start of the text that still waits to be measured in the current font.
            int offset = 0;
            var fonts = this.Book.fontTable;
            dth.Lines = new List<TextLine>();
            dth.CurrentLine = new TextLine();
            dth.Lines.Add(dth.CurrentLine);

            // Each entry switches the font at its key offset; text before the first key uses the
            // font passed in. Example: keys 0→2 and 5→1 on "HelloWorld": nothing precedes 0,
            // "Hello" is measured in font 2, then "World" in font 1 after the loop.
            foreach (var range in ranges)
            {
                if (range.Key > offset)
                {
                    this.MeasureStringFont(text.Substring(offset, range.Key - offset), font, textWrap, ref dth);
                }
                offset = range.Key;
                font = fonts[range.Value];
            }
            // Measures the tail from the last switch to the end; with no ranges this is the whole
            // text in the given font.
            this.MeasureStringFont(text.Substring(offset, text.Length - offset), font, textWrap, ref dth);
            // Adjust horizonal align.
            float totalHeight = 0;
            // Heights are summed here for the vertical alignment step.
            for (int j = 0; j < dth.Lines.Count; j++)
            {
                dth.CurrentLine = dth.Lines[j];
                totalHeight += dth.CurrentLine.Height;
                var rowWidth = dth.CurrentLine.Width;
                switch (hAlign)
                {
                    case TextAlignType.Center:
                        foreach (var c in dth.CurrentLine.Runs)
                        {
                            c.X += (dth.Bounds.Width - rowWidth) / 2;
                        }
                        break;
                    case TextAlignType.Far:
                        foreach (var c in dth.CurrentLine.Runs)
                        {
                            c.X += dth.Bounds.Width - rowWidth;
                        }
                        break;
                    case TextAlignType.Justify:
                        float width = dth.Bounds.Width - rowWidth;
                        if (width > 0 && j < dth.Lines.Count - 1)
                        {
                            float dx = 0;
                            int count = dth.CurrentLine.Runs.Count - 1;
                            float dw = width / count;
                            foreach (var c in dth.CurrentLine.Runs)
                            {
                                c.X += dx;
                                dx += dw;
                            }
                        }
                        break;
                }
            }
            // Adjust vertical align.
            switch (vAlign)
            {
                // Center and Far move every line down by half or all of the leftover height.
                case TextAlignType.Center:
                    foreach (var r in dth.Lines)
                    {
                        r.Top += (dth.Bounds.Height - totalHeight) / 2;
                    }
                    break;
                case TextAlignType.Far:
                    foreach (var r in dth.Lines)
                    {
                        r.Top += dth.Bounds.Height - totalHeight;
                    }
                    break;
                // Justify spreads the leftover height over the gaps between lines only when count
                // > 1, that is with three or more lines.
                case TextAlignType.Justify:
                    float height = dth.Bounds.Height - totalHeight;
                    int count = dth.Lines.Count - 1;
                    if (height > 0 && count > 1)
                    {
                        float dy = 0;
                        float dh = height / count;
                        foreach (var r in dth.Lines)
                        {
                            r.Top += dy;
                            dy += dh;
                        }
                    }
                    break;
            }
            // Drawing.
            for (int i = 0; i < dth.Lines.Count; i++)
            {
                // Each run sets its own font before drawing at the line's top, so mixed fonts on
                // one line share a top edge.
                dth.CurrentLine = dth.Lines[i];
                foreach (var c in dth.CurrentLine.Runs)
                {
                    Rendering.SetFont(c.Font);
                    Rendering.DrawString(c.Text, c.X, dth.CurrentLine.Top);
                }
            }
        }

        private void MeasureStringFont(string text, XLFont font, bool textWrap, ref LayoutState dth)
        {
            // A null font leaves the surface's current font in place for measuring.
            if (font != null)
            {
                Rendering.SetFont(font);
            }
            if (textWrap)
            {
                // Split the string into an array of words.
                var spaceSize = Rendering.MeasureString(" ", 0);
                // The space width is kept in spaceH as the gap after each word; spaceWidth and
                // height are then reused for each word's measured size.
                double spaceWidth = spaceSize.Item1;
                double height = spaceSize.Item2;
                double spaceH = spaceWidth;
                // Right edge of the box in absolute coordinates, because CursorX is absolute.
                double maxWidth = dth.Bounds.Width + dth.Bounds.X;

                // Split() with no arguments breaks on any whitespace, so line breaks in the text
                // act as word gaps, and consecutive separators give empty words.
                string[] ay = text.Split();
                for (int k = 0; k < ay.Length; k++)
                {
                    var measure = Rendering.MeasureString(ay[k], 0);
                    spaceWidth = measure.Item1;
                    height = measure.Item2;

                    // Break when the word would pass the right edge: Y moves down by the current
                    // line's height and X returns to the left. Example: box 0 to 100, space 3,
                    // words 40 and 50 start at 0 and 43, the cursor reaches 96, and a following
                    // word of 10 starts a new line.
                    if ((maxWidth - dth.CursorX - spaceWidth) < 0)
                    {
                        dth.CursorY += dth.CurrentLine.Height;
                        dth.CursorX = dth.Bounds.X;
                        dth.CurrentLine = new TextLine();
                        dth.Lines.Add(dth.CurrentLine);
                    }
                    var c = new TextSegment
                    {
                        Width = (float)spaceWidth,
                        Text = ay[k],
                        Font = font,
                        X = dth.CursorX,
                    };
                    // Line height grows to the tallest word; Top follows the cursor Y of the line.
                    dth.CurrentLine.Height = Math.Max((float)height, dth.CurrentLine.Height);
                    dth.CurrentLine.Top = dth.CursorY;
                    dth.CurrentLine.Runs.Add(c);
                    // The cursor moves past the word and one space.
                    dth.CursorX += (float)(spaceWidth + spaceH);
                }

                return;
            }

            // Without wrapping the whole piece becomes one segment on the current line and is
            // never broken.
            var measure2 = Rendering.MeasureString(text, 0);
            double textWidth = measure2.Item1;
            double textHeight = measure2.Item2;
            var cell = new TextSegment
            {
                Width = (float)textWidth,
                Text = text,
                Font = font,
                X = dth.CursorX,
            };
            dth.CurrentLine.Height = Math.Max((float)textHeight, dth.CurrentLine.Height);
            dth.CurrentLine.Top = dth.CursorY;
            dth.CurrentLine.Runs.Add(cell);
            // No gap is added, so the next font run starts exactly where this one ends.
            dth.CursorX += (float)textWidth;
        }
    }
}
