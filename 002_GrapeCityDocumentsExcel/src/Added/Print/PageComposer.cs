using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GrapeCity.Documents.Excel.PDF;
using GrapeCity.Documents.Excel.ViewModel;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The page composer of the PDF export: builds the drawing list of one printed page of a sheet
    /// (a) and draws it on a page renderer (b). The page is the paper (l wide, m high, in points):
    /// the header and footer bands of its page settings (texts with their codes replaced, and the
    /// section's picture where a text has &amp;G, at the picture's own width and height), and inside
    /// the margins the cells it prints: the title rows and columns repeated before the page's own
    /// rows and columns, the tail rows and columns after them, with their fills, texts and borders,
    /// the gridlines when the page settings print them, the headings when the page shows them, and
    /// the sheet's background picture when the export prints it. Sizes are scaled by the page's
    /// zoom; the cell area is centred when the page settings say so.
    /// </summary>
    internal class chr
    {
        private const string DefaultFontName = "Calibri";
        private const double DefaultFontSize = 11d;
        private const double HeadingFontSize = 10d;

        private readonly PrintContext context;
        private readonly PageInfo page;
        private readonly int pageIndex;
        private readonly int pageCount;
        private readonly bool printBackgroundPicture;
        private readonly bool printTransparentCell;
        private readonly Dictionary<BorderLineStyle, CustomBorderStyle> borderOptions;
        private RichTextNode content;

        /// <summary>The width of the page (points).</summary>
        public double l;

        /// <summary>The height of the page (points).</summary>
        public double m;

        /// <summary>
        /// A page of the sheet's print model. pageIndex is where the page stands in the document (its
        /// number when the page was not numbered), pageCount the number &amp;N prints; the flags say
        /// whether the sheet's background picture is printed and whether cell fills that are partly
        /// transparent are printed; borderOptions gives border styles other widths. Form fields are
        /// not drawn on a printed sheet page (formFields).
        /// </summary>
        public chr(PrintContext context, bool includeAutoMergedCells, PageInfo page, int pageIndex, int pageCount,
            bool printBackgroundPicture, bool printTransparentCell, Dictionary<BorderLineStyle, CustomBorderStyle> borderOptions, bool formFields)
        {
            this.context = context;
            // The print model says whether merged cells made automatically print as merged.
            this.context.f = includeAutoMergedCells;
            this.page = page;
            this.pageIndex = pageIndex;
            this.pageCount = pageCount;
            this.printBackgroundPicture = printBackgroundPicture;
            this.printTransparentCell = printTransparentCell;
            this.borderOptions = borderOptions;
            this.l = page.PageSettings.PaperWidth;
            this.m = page.PageSettings.PaperHeight;
        }

        /// <summary>The drawing list of the page, in page coordinates (built once).</summary>
        public RichTextNode a()
        {
            if (this.content == null)
            {
                ClippedGroupShape group = new ClippedGroupShape();
                this.AddCells(group.f);
                this.AddHeaderFooter(group.f);
                this.content = group;
            }
            return this.content;
        }

        /// <summary>Draws the page with the renderer.</summary>
        public void b(ViewModelRenderer renderer)
        {
            RichTextNode node = this.a();
            node.c();
            renderer.LastFontSize = -1;
            renderer.DrawItem(node);
        }

        /// <summary>One run of rows or columns printed together: sheet indexes Start to End and where it starts on the page.</summary>
        private sealed class Band
        {
            public int Start;
            public int End;
            public double Offset;
            public double Size;
            public double[] Positions;
            public double[] Sizes;
        }

        #region Cells

        private void AddCells(List<RichTextNode> items)
        {
            PageSettings settings = this.page.PageSettings;
            PageContentInfo info = this.page.PageContent;
            IRange range = info.Range;
            IWorksheet sheet = range.Worksheet;
            double zoom = info.ZoomFactor > 0d ? info.ZoomFactor : 1d;

            List<Band> rows = this.BuildBands(info.TitleRowStart, info.TitleRowEnd, range.Row, range.LastRow, info.TailRowStart, info.TailRowEnd, true, zoom);
            List<Band> columns = this.BuildBands(info.TitleColumnStart, info.TitleColumnEnd, range.Column, range.LastColumn, info.TailColumnStart, info.TailColumnEnd, false, zoom);
            double headingWidth = info.RowHeaderVisible ? Math.Max(info.RowHeaderWidth, 0d) * zoom : 0d;
            double headingHeight = info.ColumnHeaderVisible ? this.context.Grid.ColumnHeaderHeight * zoom : 0d;
            double width = headingWidth + Total(columns);
            double height = headingHeight + Total(rows);

            double left = settings.LeftMargin;
            double top = settings.TopMargin;
            double printableWidth = settings.PaperWidth - settings.LeftMargin - settings.RightMargin;
            double printableHeight = settings.PaperHeight - settings.TopMargin - settings.BottomMargin;
            if (settings.CenterHorizontally && printableWidth > width)
            {
                left += (printableWidth - width) / 2d;
            }
            if (settings.CenterVertically && printableHeight > height)
            {
                top += (printableHeight - height) / 2d;
            }
            double cellsLeft = left + headingWidth;
            double cellsTop = top + headingHeight;
            Place(rows, cellsTop);
            Place(columns, cellsLeft);
            RectD area = new RectD(cellsLeft, cellsTop, width - headingWidth, height - headingHeight);

            if (this.printBackgroundPicture && sheet is WorksheetImpl impl && impl.BackgroundPicture != null)
            {
                PictureFillData picture = new PictureFillData();
                picture.h = area;
                picture.ex = area;
                picture.ez = impl.BackgroundPicture;
                picture.fj = ImageLayout.Tile;
                picture.fk = Drawing.ImageType.Unknown;
                items.Add(picture);
            }

            List<RichTextNode> fills = new List<RichTextNode>();
            List<RichTextNode> texts = new List<RichTextNode>();
            List<RichTextNode> borders = new List<RichTextNode>();
            List<RichTextNode> gridlines = new List<RichTextNode>();
            foreach (Band rowBand in rows)
            {
                foreach (Band columnBand in columns)
                {
                    this.AddBlock(sheet, rowBand, columnBand, settings, zoom, fills, texts, borders, gridlines);
                }
            }
            items.AddRange(fills);
            items.AddRange(gridlines);
            items.AddRange(texts);
            items.AddRange(borders);

            if (info.ColumnHeaderVisible || info.RowHeaderVisible)
            {
                this.AddHeadings(items, rows, columns, left, top, headingWidth, headingHeight, zoom);
            }
        }

        /// <summary>The title, body and tail runs of rows (or columns), each with its cells' sizes.</summary>
        private List<Band> BuildBands(int titleStart, int titleEnd, int start, int end, int tailStart, int tailEnd, bool isRow, double zoom)
        {
            List<Band> bands = new List<Band>();
            if (titleStart >= 0 && titleEnd >= titleStart)
            {
                bands.Add(this.MakeBand(titleStart, titleEnd, isRow, zoom));
            }
            bands.Add(this.MakeBand(start, end, isRow, zoom));
            if (tailStart >= 0 && tailEnd >= tailStart)
            {
                bands.Add(this.MakeBand(tailStart, tailEnd, isRow, zoom));
            }
            return bands;
        }

        private Band MakeBand(int start, int end, bool isRow, double zoom)
        {
            Band band = new Band { Start = start, End = end };
            int count = end - start + 1;
            band.Sizes = new double[count];
            band.Positions = new double[count];
            for (int index = 0; index < count; index++)
            {
                band.Sizes[index] = this.GetSize(start + index, isRow) * zoom;
                band.Size += band.Sizes[index];
            }
            return band;
        }

        /// <summary>The height of a row or the width of a column in points (0 when hidden).</summary>
        private double GetSize(int index, bool isRow)
        {
            PrintGrid grid = this.context.Grid;
            ColumnCellList cells = isRow ? grid.Rows : grid.Columns;
            int position = cells.IndexOf(index);
            if (position < cells.Count && cells[position].Index == index)
            {
                return cells.GetSizeAt(position);
            }
            IRangeProvider provider = this.context.Worksheet.Range;
            return isRow ? provider[index, 0].Height : provider[0, index].Width;
        }

        private static double Total(List<Band> bands)
        {
            double total = 0d;
            foreach (Band band in bands)
            {
                total += band.Size;
            }
            return total;
        }

        private static void Place(List<Band> bands, double start)
        {
            double position = start;
            foreach (Band band in bands)
            {
                band.Offset = position;
                for (int index = 0; index < band.Sizes.Length; index++)
                {
                    band.Positions[index] = position;
                    position += band.Sizes[index];
                }
            }
        }

        /// <summary>Where a row or column of the band starts; before the band for an index before it, after it for one after it.</summary>
        private double PositionOf(Band band, int index, bool isRow, double zoom)
        {
            if (index < band.Start)
            {
                double before = 0d;
                for (int i = index; i < band.Start; i++)
                {
                    before += this.GetSize(i, isRow) * zoom;
                }
                return band.Offset - before;
            }
            if (index > band.End)
            {
                double after = band.Offset + band.Size;
                for (int i = band.End + 1; i < index; i++)
                {
                    after += this.GetSize(i, isRow) * zoom;
                }
                return after;
            }
            return band.Positions[index - band.Start];
        }

        /// <summary>The cells where a run of rows meets a run of columns, clipped to that block.</summary>
        private void AddBlock(IWorksheet sheet, Band rowBand, Band columnBand, PageSettings settings, double zoom,
            List<RichTextNode> fills, List<RichTextNode> texts, List<RichTextNode> borders, List<RichTextNode> gridlines)
        {
            RectD block = new RectD(columnBand.Offset, rowBand.Offset, columnBand.Size, rowBand.Size);
            if (block.Width <= 0d || block.Height <= 0d)
            {
                return;
            }
            HashSet<string> mergesDone = new HashSet<string>();
            for (int r = rowBand.Start; r <= rowBand.End; r++)
            {
                double rowHeight = rowBand.Sizes[r - rowBand.Start];
                if (rowHeight <= 0d)
                {
                    continue;
                }
                for (int c = columnBand.Start; c <= columnBand.End; c++)
                {
                    double columnWidth = columnBand.Sizes[c - columnBand.Start];
                    if (columnWidth <= 0d)
                    {
                        continue;
                    }
                    IRange cell = sheet.Range[r, c];
                    RectD box = new RectD(columnBand.Positions[c - columnBand.Start], rowBand.Positions[r - rowBand.Start], columnWidth, rowHeight);
                    if (settings.PrintGridlines && !settings.Draft)
                    {
                        gridlines.Add(MakeLine(box.Right, box.Top, box.Right, box.Bottom, ColorValue.FromRgb(0xD9, 0xD9, 0xD9), 0.5d, null, block));
                        gridlines.Add(MakeLine(box.Left, box.Bottom, box.Right, box.Bottom, ColorValue.FromRgb(0xD9, 0xD9, 0xD9), 0.5d, null, block));
                    }
                    IRange target = cell;
                    RectD textBox = box;
                    if (cell.MergeCells)
                    {
                        // A merged area is drawn once, from its first cell, over its whole extent; the
                        // block clips what lies on other pages.
                        IRange merge = cell.MergeArea;
                        if (!mergesDone.Add(merge.Address))
                        {
                            this.AddBorders(cell, box, block, zoom, borders);
                            continue;
                        }
                        target = merge.Worksheet.Range[merge.Row, merge.Column];
                        double x = this.PositionOf(columnBand, merge.Column, false, zoom);
                        double y = this.PositionOf(rowBand, merge.Row, true, zoom);
                        double right = this.PositionOf(columnBand, merge.LastColumn + 1, false, zoom);
                        double bottom = this.PositionOf(rowBand, merge.LastRow + 1, true, zoom);
                        textBox = new RectD(x, y, right - x, bottom - y);
                    }
                    if (!settings.Draft)
                    {
                        this.AddFill(target, textBox, block, fills);
                    }
                    this.AddText(sheet, target, textBox, block, r, c, columnBand, zoom, settings, texts);
                    if (!settings.Draft)
                    {
                        this.AddBorders(cell, box, block, zoom, borders);
                    }
                }
            }
        }

        private void AddFill(IRange cell, RectD box, RectD clip, List<RichTextNode> fills)
        {
            IInterior interior = cell.Interior;
            if (interior == null || interior.Pattern == Pattern.None || interior.Pattern == Pattern.Automatic)
            {
                return;
            }
            System.Drawing.Color color = interior.Color;
            if (color.A == 0 || (color.A < 255 && !this.printTransparentCell))
            {
                return;
            }
            if (this.page.PageSettings.BlackAndWhite)
            {
                return;
            }
            RectangleShape fill = new RectangleShape(box, (ColorValue)color, clip);
            fill.o = true;
            fills.Add(fill);
        }

        /// <summary>
        /// The cell's formatted text in its font, aligned as the cell says (general: numbers to the
        /// right, logical values centred, text to the left). Text that is not wrapped runs on over
        /// the empty cells beside it within the block.
        /// </summary>
        private void AddText(IWorksheet sheet, IRange cell, RectD box, RectD clip, int row, int column, Band columnBand, double zoom,
            PageSettings settings, List<RichTextNode> texts)
        {
            string text = cell.Text;
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            object value = cell.Value;
            HorizontalAlignment alignment = cell.HorizontalAlignment;
            if (alignment == HorizontalAlignment.General)
            {
                if (value is bool || value is CalcError)
                {
                    alignment = HorizontalAlignment.Center;
                }
                else if (IsNumber(value))
                {
                    alignment = HorizontalAlignment.Right;
                }
                else
                {
                    alignment = HorizontalAlignment.Left;
                }
            }
            bool wrap = cell.WrapText;
            RectD textBox = box;
            if (!wrap && !cell.MergeCells)
            {
                textBox = this.ExtendOverEmptyCells(sheet, box, row, column, columnBand, alignment);
            }
            double indent = cell.IndentLevel * 3d * 2.5d * zoom;
            if (indent > 0d && (alignment == HorizontalAlignment.Left || alignment == HorizontalAlignment.Right))
            {
                if (alignment == HorizontalAlignment.Left)
                {
                    textBox.X += indent;
                }
                textBox.Width = Math.Max(0d, textBox.Width - indent);
            }
            // The text keeps a small padding inside its cell, as a sheet shows it.
            textBox.InflateBy(-1.5d * zoom, 0d, -1.5d * zoom, 0d);

            IFont font = cell.Font;
            ViewModel.RichTextRun run = new ViewModel.RichTextRun();
            run.w = text;
            run.x.a = string.IsNullOrEmpty(font?.Name) ? DefaultFontName : font.Name;
            run.x.b = font != null && font.Bold;
            run.x.c = font != null && font.Italic;
            run.x.d = font != null ? font.Underline : UnderlineType.None;
            run.x.e = font != null && font.Strikethrough;
            run.a = (font != null && font.Size > 0d ? font.Size : DefaultFontSize) * zoom;
            run.j = settings.BlackAndWhite || font == null ? ColorValue.Black : ColorValue.FromRgb(font.Color.R, font.Color.G, font.Color.B);
            run.z = textBox;
            run.h = textBox;
            run.i = ClipTo(box, clip, textBox);
            run.aa = wrap;
            run.ab = cell.ShrinkToFit;
            run.ad = alignment;
            run.ae = cell.VerticalAlignment;
            run.ag = cell.Orientation;
            texts.Add(run);
        }

        private static bool IsNumber(object value)
        {
            return value is double || value is int || value is long || value is float || value is decimal || value is DateTime || value is TimeSpan;
        }

        /// <summary>Where the text of a cell may be drawn: its run of cells, within the block.</summary>
        private static RectD? ClipTo(RectD box, RectD block, RectD textBox)
        {
            double leftEdge = Math.Max(block.X, Math.Min(box.X, textBox.X));
            double rightEdge = Math.Min(block.Right, Math.Max(box.Right, textBox.Right));
            double topEdge = Math.Max(block.Y, box.Y);
            double bottomEdge = Math.Min(block.Bottom, box.Bottom);
            if (rightEdge <= leftEdge || bottomEdge <= topEdge)
            {
                return new RectD(leftEdge, topEdge, 0d, 0d);
            }
            return new RectD(leftEdge, topEdge, rightEdge - leftEdge, bottomEdge - topEdge);
        }

        /// <summary>The cell's box widened over the empty cells its text runs into (right for left-aligned text, left for right-aligned, both for centred).</summary>
        private RectD ExtendOverEmptyCells(IWorksheet sheet, RectD box, int row, int column, Band columnBand, HorizontalAlignment alignment)
        {
            double leftEdge = box.X;
            double rightEdge = box.Right;
            bool toRight = alignment == HorizontalAlignment.Left || alignment == HorizontalAlignment.Center;
            bool toLeft = alignment == HorizontalAlignment.Right || alignment == HorizontalAlignment.Center;
            if (toRight)
            {
                for (int c = column + 1; c <= columnBand.End && IsEmptyCell(sheet, row, c); c++)
                {
                    rightEdge += columnBand.Sizes[c - columnBand.Start];
                }
            }
            if (toLeft)
            {
                for (int c = column - 1; c >= columnBand.Start && IsEmptyCell(sheet, row, c); c--)
                {
                    leftEdge -= columnBand.Sizes[c - columnBand.Start];
                }
            }
            if (alignment == HorizontalAlignment.Center)
            {
                // Centred text stays centred on its own cell: it runs out as far on both sides.
                double half = Math.Min(box.X - leftEdge, rightEdge - box.Right);
                leftEdge = box.X - half;
                rightEdge = box.Right + half;
            }
            return new RectD(leftEdge, box.Y, rightEdge - leftEdge, box.Height);
        }

        private static bool IsEmptyCell(IWorksheet sheet, int row, int column)
        {
            IRange cell = sheet.Range[row, column];
            return cell.Value == null && !cell.MergeCells;
        }

        private void AddBorders(IRange cell, RectD box, RectD clip, double zoom, List<RichTextNode> borders)
        {
            IBorders edges = cell.Borders;
            if (edges == null)
            {
                return;
            }
            this.AddEdge(edges[BordersIndex.EdgeTop], box.Left, box.Top, box.Right, box.Top, clip, zoom, borders);
            this.AddEdge(edges[BordersIndex.EdgeBottom], box.Left, box.Bottom, box.Right, box.Bottom, clip, zoom, borders);
            this.AddEdge(edges[BordersIndex.EdgeLeft], box.Left, box.Top, box.Left, box.Bottom, clip, zoom, borders);
            this.AddEdge(edges[BordersIndex.EdgeRight], box.Right, box.Top, box.Right, box.Bottom, clip, zoom, borders);
            this.AddEdge(edges[BordersIndex.DiagonalDown], box.Left, box.Top, box.Right, box.Bottom, clip, zoom, borders);
            this.AddEdge(edges[BordersIndex.DiagonalUp], box.Left, box.Bottom, box.Right, box.Top, clip, zoom, borders);
        }

        private void AddEdge(IBorder border, double x1, double y1, double x2, double y2, RectD clip, double zoom, List<RichTextNode> borders)
        {
            if (border == null || border.LineStyle == BorderLineStyle.None)
            {
                return;
            }
            BorderLineStyle style = border.LineStyle;
            double width = GetBorderWidth(style);
            CustomBorderStyle custom;
            if (this.borderOptions != null && this.borderOptions.TryGetValue(style, out custom) && custom != null)
            {
                width = custom.BorderWidth;
            }
            ColorValue color = this.page.PageSettings.BlackAndWhite
                ? ColorValue.Black
                : ColorValue.FromRgb(border.Color.R, border.Color.G, border.Color.B);
            // The clip is widened by the line's width so that a border on the block's edge is drawn whole.
            RectD lineClip = clip;
            lineClip.InflateBy(width, width, width, width);
            if (style == BorderLineStyle.Double)
            {
                // Two thin lines, one on each side of the edge.
                double dx = y1 == y2 ? 0d : width / 3d;
                double dy = y1 == y2 ? width / 3d : 0d;
                borders.Add(MakeLine(x1 - dx, y1 - dy, x2 - dx, y2 - dy, color, width / 3d, null, lineClip));
                borders.Add(MakeLine(x1 + dx, y1 + dy, x2 + dx, y2 + dy, color, width / 3d, null, lineClip));
                return;
            }
            borders.Add(MakeLine(x1, y1, x2, y2, color, width * Math.Max(zoom, 0.5d), GetDashes(style), lineClip));
        }

        /// <summary>The width of a border line of a style (points).</summary>
        private static double GetBorderWidth(BorderLineStyle style)
        {
            switch (style)
            {
                case BorderLineStyle.Hair:
                    return 0.25d;
                case BorderLineStyle.Medium:
                case BorderLineStyle.MediumDashed:
                case BorderLineStyle.MediumDashDot:
                case BorderLineStyle.MediumDashDotDot:
                case BorderLineStyle.SlantDashDot:
                    return 1.5d;
                case BorderLineStyle.Thick:
                case BorderLineStyle.Double:
                    return 2.25d;
                default:
                    return 0.75d;
            }
        }

        /// <summary>The dashes of a border style, in line widths (null for a solid line).</summary>
        private static List<double> GetDashes(BorderLineStyle style)
        {
            switch (style)
            {
                case BorderLineStyle.Dotted:
                case BorderLineStyle.Hair:
                    return new List<double> { 1d, 1d };
                case BorderLineStyle.Dashed:
                case BorderLineStyle.MediumDashed:
                    return new List<double> { 3d, 1d };
                case BorderLineStyle.DashDot:
                case BorderLineStyle.MediumDashDot:
                case BorderLineStyle.SlantDashDot:
                    return new List<double> { 3d, 1d, 1d, 1d };
                case BorderLineStyle.DashDotDot:
                case BorderLineStyle.MediumDashDotDot:
                    return new List<double> { 3d, 1d, 1d, 1d, 1d, 1d };
                default:
                    return null;
            }
        }

        private static LineShape MakeLine(double x1, double y1, double x2, double y2, ColorValue color, double width, List<double> dashes, RectD? clip)
        {
            LineShape line = new LineShape();
            line.em = new Point2D(x1, y1);
            line.en = new Point2D(x2, y2);
            line.eo = width;
            line.ep = dashes;
            line.j = color;
            line.i = clip;
            line.h = new RectD(Math.Min(x1, x2), Math.Min(y1, y2), Math.Abs(x2 - x1), Math.Abs(y2 - y1));
            return line;
        }

        /// <summary>The column letters above the cells and the row numbers beside them, in grey boxes.</summary>
        private void AddHeadings(List<RichTextNode> items, List<Band> rows, List<Band> columns, double left, double top, double headingWidth, double headingHeight, double zoom)
        {
            ColorValue lineColor = ColorValue.FromRgb(0x9B, 0x9B, 0x9B);
            if (headingHeight > 0d)
            {
                foreach (Band band in columns)
                {
                    for (int c = band.Start; c <= band.End; c++)
                    {
                        double size = band.Sizes[c - band.Start];
                        if (size > 0d)
                        {
                            RectD box = new RectD(band.Positions[c - band.Start], top, size, headingHeight);
                            this.AddHeading(items, ColumnName(c), box, lineColor, zoom);
                        }
                    }
                }
            }
            if (headingWidth > 0d)
            {
                foreach (Band band in rows)
                {
                    for (int r = band.Start; r <= band.End; r++)
                    {
                        double size = band.Sizes[r - band.Start];
                        if (size > 0d)
                        {
                            RectD box = new RectD(left, band.Positions[r - band.Start], headingWidth, size);
                            this.AddHeading(items, (r + 1).ToString(CultureInfo.InvariantCulture), box, lineColor, zoom);
                        }
                    }
                }
            }
            if (headingWidth > 0d && headingHeight > 0d)
            {
                items.Add(new RectangleShape2(new RectD(left, top, headingWidth, headingHeight), lineColor, 0.5d));
            }
        }

        private void AddHeading(List<RichTextNode> items, string text, RectD box, ColorValue lineColor, double zoom)
        {
            ViewModel.RichTextRun run = new ViewModel.RichTextRun();
            run.w = text;
            run.x.a = DefaultFontName;
            run.a = HeadingFontSize * zoom;
            run.j = ColorValue.Black;
            run.z = box;
            run.h = box;
            run.i = box;
            run.ad = HorizontalAlignment.Center;
            run.ae = VerticalAlignment.Center;
            items.Add(run);
            items.Add(new RectangleShape2(box, lineColor, 0.5d));
        }

        /// <summary>The letters of a column (0 is A, 26 is AA).</summary>
        private static string ColumnName(int column)
        {
            string name = string.Empty;
            int index = column + 1;
            while (index > 0)
            {
                int letter = (index - 1) % 26;
                name = (char)('A' + letter) + name;
                index = (index - 1) / 26;
            }
            return name;
        }

        #endregion

        #region Header and footer

        /// <summary>The three sections of the header (HeaderMargin below the top) and of the footer (FooterMargin above the bottom).</summary>
        private void AddHeaderFooter(List<RichTextNode> items)
        {
            PageSettings settings = this.page.PageSettings;
            double left = settings.LeftMargin;
            double width = Math.Max(0d, settings.PaperWidth - settings.LeftMargin - settings.RightMargin);
            this.AddSection(items, settings.LeftHeader, settings.LeftHeaderPicture, HorizontalAlignment.Left, left, width, true);
            this.AddSection(items, settings.CenterHeader, settings.CenterHeaderPicture, HorizontalAlignment.Center, left, width, true);
            this.AddSection(items, settings.RightHeader, settings.RightHeaderPicture, HorizontalAlignment.Right, left, width, true);
            this.AddSection(items, settings.LeftFooter, settings.LeftFooterPicture, HorizontalAlignment.Left, left, width, false);
            this.AddSection(items, settings.CenterFooter, settings.CenterFooterPicture, HorizontalAlignment.Center, left, width, false);
            this.AddSection(items, settings.RightFooter, settings.RightFooterPicture, HorizontalAlignment.Right, left, width, false);
        }

        /// <summary>One section: its text on its line, and its picture (&amp;G) beside the text at the picture's size.</summary>
        private void AddSection(List<RichTextNode> items, string code, IGraphic picture, HorizontalAlignment alignment, double left, double width, bool isHeader)
        {
            if (string.IsNullOrEmpty(code))
            {
                return;
            }
            PageSettings settings = this.page.PageSettings;
            int number = this.page.PageNumber > 0 ? this.page.PageNumber : this.pageIndex + 1;
            int count = this.pageCount > 0 ? this.pageCount : this.page.PageCount;
            bool hasPicture;
            HeaderFooterText text = HeaderFooterText.Parse(code, number, count, this.context.Worksheet?.Name, DateTime.Now, out hasPicture);
            byte[] pictureBytes = null;
            double pictureWidth = 0d;
            double pictureHeight = 0d;
            if (hasPicture && picture != null && !string.IsNullOrEmpty(picture.Filename) && File.Exists(picture.Filename))
            {
                pictureBytes = File.ReadAllBytes(picture.Filename);
                pictureWidth = picture.Width;
                pictureHeight = picture.Height;
            }
            double textHeight = text.Text.Length > 0 ? text.FontSize * 1.25d : 0d;
            double height = Math.Max(textHeight, pictureHeight);
            double top = isHeader ? settings.HeaderMargin : settings.PaperHeight - settings.FooterMargin - height;
            double pictureLeft;
            double textLeft = left;
            double textWidth = Math.Max(0d, width - pictureWidth);
            switch (alignment)
            {
                case HorizontalAlignment.Right:
                    pictureLeft = left + width - pictureWidth;
                    break;
                case HorizontalAlignment.Center:
                    pictureLeft = left + (width - pictureWidth) / 2d;
                    textWidth = width;
                    break;
                default:
                    pictureLeft = left;
                    textLeft = left + pictureWidth;
                    break;
            }
            if (pictureBytes != null && pictureWidth > 0d && pictureHeight > 0d)
            {
                PictureFillData image = new PictureFillData();
                image.h = new RectD(pictureLeft, top, pictureWidth, pictureHeight);
                image.ex = image.h;
                image.ez = pictureBytes;
                image.fj = ImageLayout.Stretch;
                image.fk = GetImageType(picture.Filename);
                image.ey = settings.BlackAndWhite;
                items.Add(image);
            }
            if (text.Text.Length > 0)
            {
                ViewModel.RichTextRun run = new ViewModel.RichTextRun();
                run.w = text.Text;
                run.x.a = text.FontName ?? DefaultFontName;
                run.x.b = text.Bold;
                run.x.c = text.Italic;
                run.x.d = text.Underline ? UnderlineType.Single : UnderlineType.None;
                run.a = text.FontSize;
                run.j = ColorValue.Black;
                run.z = new RectD(textLeft, top, textWidth, height);
                run.h = run.z;
                run.ad = alignment;
                run.ae = isHeader ? VerticalAlignment.Top : VerticalAlignment.Bottom;
                items.Add(run);
            }
        }

        private static Drawing.ImageType GetImageType(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".png":
                    return Drawing.ImageType.PNG;
                case ".jpg":
                case ".jpeg":
                    return Drawing.ImageType.JPG;
                case ".gif":
                    return Drawing.ImageType.GIF;
                case ".ico":
                    return Drawing.ImageType.ICO;
                case ".svg":
                    return Drawing.ImageType.SVG;
                default:
                    return Drawing.ImageType.Unknown;
            }
        }

        #endregion
    }
}
