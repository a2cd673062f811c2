using System;
using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Excel.PDF;
using GrapeCity.Documents.Excel.ViewModel;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The page composer of the PDF export: builds the drawing list of one printed page of a sheet
    /// (Compose) and draws it on a page renderer (Draw). The page is the paper (PageWidth wide, PageHeight high, in points):
    /// the header and footer bands of its page settings (texts with their codes replaced, and the
    /// section's picture where a text has &amp;G, at the picture's own width and height), and inside
    /// the margins the cells it prints: the title rows and columns repeated before the page's own
    /// rows and columns, the tail rows and columns after them, with their fills, texts and borders,
    /// the gridlines when the page settings print them, the headings when the page shows them, the
    /// sheet's drawings that fall on the page's own cells (PageDrawingBuilder, with the form controls
    /// when the export draws them), and the sheet's background picture when the export prints it.
    /// Sizes are scaled by the page's
    /// zoom; the cell area is centred when the page settings say so.
    /// </summary>
    internal class PageComposer
    {
        private const string DefaultFontName = CellLayoutPass.DefaultFontName;

        private readonly PrintContext context;
        private readonly PageInfo page;
        private readonly int pageIndex;
        private readonly int pageCount;
        private readonly bool printBackgroundPicture;
        private readonly bool printTransparentCell;
        private readonly Dictionary<BorderLineStyle, CustomBorderStyle> borderOptions;
        private readonly bool formFields;
        private RichTextNode content;

        /// <summary>The width of the page (points).</summary>
        public double PageWidth;

        /// <summary>The height of the page (points).</summary>
        public double PageHeight;

        /// <summary>
        /// A page of the sheet's print model. pageIndex is where the page stands in the document (its
        /// number when the page was not numbered), pageCount the number &amp;N prints; the flags say
        /// whether the sheet's background picture is printed and whether cell fills that are partly
        /// transparent are printed; borderOptions gives border styles other widths; formFields draws
        /// the sheet's form controls as they are (the drawing layer's forms).
        /// </summary>
        public PageComposer(PrintContext context, bool includeAutoMergedCells, PageInfo page, int pageIndex, int pageCount,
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
            this.formFields = formFields;
            this.borderOptions = borderOptions;
            this.PageWidth = page.PageSettings.PaperWidth;
            this.PageHeight = page.PageSettings.PaperHeight;
        }

        /// <summary>The drawing list of the page, in page coordinates (built once).</summary>
        public RichTextNode Compose()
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
        public void Draw(ViewModelRenderer renderer)
        {
            RichTextNode node = this.Compose();
            node.ApplyPending();
            renderer.LastFontSize = -1;
            renderer.DrawItem(node);
        }

        #region Cells

        /// <summary>
        /// The cells inside the margins: a block of cells for each run of rows (title, body, tail) and
        /// each run of columns, the headings beside them when the page shows them, and the sheet's
        /// background picture under them when the export prints it.
        /// </summary>
        private void AddCells(List<RichTextNode> items)
        {
            PageSettings settings = this.page.PageSettings;
            PageContentInfo info = this.page.PageContent;
            IRange range = info.Range;
            double zoom = info.ZoomFactor > 0d ? info.ZoomFactor : 1d;

            List<int[]> rowRuns = Runs(info.TitleRowStart, info.TitleRowEnd, range.Row, range.LastRow, info.TailRowStart, info.TailRowEnd);
            List<int[]> columnRuns = Runs(info.TitleColumnStart, info.TitleColumnEnd, range.Column, range.LastColumn, info.TailColumnStart, info.TailColumnEnd);
            List<CellLayoutPass> blocks = new List<CellLayoutPass>();
            double y = 0d;
            double width = 0d;
            foreach (int[] rows in rowRuns)
            {
                double x = 0d;
                double height = 0d;
                foreach (int[] columns in columnRuns)
                {
                    CellLayoutPass block = new CellLayoutPass(this.context.f);
                    block.Zoom = zoom;
                    block.LayoutCells(this.context, rows[0], columns[0], rows[1], columns[1], settings, this.printTransparentCell, true, this.borderOptions, false);
                    block.Left = x;
                    block.Top = y;
                    x += block.Width;
                    height = block.Height;
                    blocks.Add(block);
                }
                width = x;
                y += height;
            }
            double cellsWidth = width;
            double cellsHeight = y;

            RowBand rowHeadings = null;
            ColumnBand columnHeadings = null;
            if (info.RowHeaderVisible && !settings.Draft)
            {
                rowHeadings = new RowBand();
                rowHeadings.Layout(this.context, this.Cells(rowRuns, true, zoom), Math.Max(0d, info.RowHeaderWidth) * zoom);
            }
            if (info.ColumnHeaderVisible)
            {
                columnHeadings = new ColumnBand();
                columnHeadings.a(this.context, this.Cells(columnRuns, false, zoom), this.context.Grid.ColumnHeaderHeight * zoom, settings.Draft);
            }
            double headingWidth = rowHeadings != null ? rowHeadings.Width : 0d;
            double headingHeight = columnHeadings != null ? columnHeadings.Height : 0d;

            double left = settings.LeftMargin;
            double top = settings.TopMargin;
            double printableWidth = settings.PaperWidth - settings.LeftMargin - settings.RightMargin;
            double printableHeight = settings.PaperHeight - settings.TopMargin - settings.BottomMargin;
            if (settings.CenterHorizontally && printableWidth > headingWidth + cellsWidth)
            {
                left += (printableWidth - headingWidth - cellsWidth) / 2d;
            }
            if (settings.CenterVertically && printableHeight > headingHeight + cellsHeight)
            {
                top += (printableHeight - headingHeight - cellsHeight) / 2d;
            }

            if (this.printBackgroundPicture && this.context.Worksheet.BackgroundPicture != null)
            {
                PictureFillData picture = new PictureFillData();
                picture.Box = new RectD(left + headingWidth, top + headingHeight, cellsWidth, cellsHeight);
                picture.ex = picture.Box;
                picture.ez = this.context.Worksheet.BackgroundPicture;
                picture.fj = Drawing.ImageLayout.Tile;
                picture.fk = Drawing.ImageType.Unknown;
                items.Add(picture);
            }
            CellLayoutPass body = null;
            foreach (CellLayoutPass block in blocks)
            {
                AddPart(items, block.Build(), left + headingWidth + block.Left, top + headingHeight + block.Top);
                if (block.Row == range.Row && block.Column == range.Column)
                {
                    body = block;
                }
            }
            if (body != null)
            {
                // The sheet's drawings (pictures, shapes, charts, controls) that fall on the page's
                // own cells, laid out from their top-left corner; they are drawn at the page's zoom.
                PageDrawingBuilder drawings = new PageDrawingBuilder(this.context,
                    new CellRange5(range.Row, range.Column, range.RowCount, range.ColumnCount), settings, this.formFields);
                // The layer clips its drawings to its own bounds: the page's cells, before the zoom.
                drawings.Width = body.Width / zoom;
                drawings.Height = body.Height / zoom;
                RichTextNode layer = drawings.Build();
                if (layer != null && zoom != 1d)
                {
                    layer.Scale(zoom, zoom);
                }
                AddPart(items, layer, left + headingWidth + body.Left, top + headingHeight + body.Top);
            }
            if (rowHeadings != null)
            {
                AddPart(items, rowHeadings.Build(), left, top + headingHeight);
            }
            if (columnHeadings != null)
            {
                AddPart(items, columnHeadings.Build(), left + headingWidth, top);
            }
            if (rowHeadings != null && columnHeadings != null)
            {
                CornerBand corner = new CornerBand();
                corner.Width = headingWidth;
                corner.Height = headingHeight;
                AddPart(items, corner.Build(), left, top);
            }
        }

        /// <summary>A part's drawing list moved to its place on the page (a part with nothing to draw gives null).</summary>
        private static void AddPart(List<RichTextNode> items, RichTextNode node, double x, double y)
        {
            if (node != null)
            {
                node.Offset(x, y);
                items.Add(node);
            }
        }

        /// <summary>The runs of rows (or columns) of the page: the titles (when it has them), its own, the tails (when it has them).</summary>
        private static List<int[]> Runs(int titleStart, int titleEnd, int start, int end, int tailStart, int tailEnd)
        {
            List<int[]> runs = new List<int[]>();
            if (titleStart >= 0 && titleEnd >= titleStart)
            {
                runs.Add(new[] { titleStart, titleEnd });
            }
            runs.Add(new[] { start, end });
            if (tailStart >= 0 && tailEnd >= tailStart)
            {
                runs.Add(new[] { tailStart, tailEnd });
            }
            return runs;
        }

        /// <summary>The rows (or columns) of the runs with their printed sizes, for the headings.</summary>
        private ColumnCell[] Cells(List<int[]> runs, bool isRow, double zoom)
        {
            List<ColumnCell> cells = new List<ColumnCell>();
            PrintGrid grid = this.context.Grid;
            ColumnCellList list = isRow ? grid.Rows : grid.Columns;
            IRangeProvider provider = this.context.Worksheet.Range;
            foreach (int[] run in runs)
            {
                for (int index = run[0]; index <= run[1]; index++)
                {
                    int position = list.IndexOf(index);
                    double size = position < list.Count && list[position].Index == index
                        ? list.GetSizeAt(position)
                        : (isRow ? provider[index, 0].Height : provider[0, index].Width);
                    cells.Add(new ColumnCell(index, size * zoom));
                }
            }
            return cells.ToArray();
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
            if (hasPicture && picture != null)
            {
                // A loaded file's picture comes with its bytes; one set by the API is read from its file.
                pictureBytes = (picture as PageSetupGraphic)?.Data;
                if (pictureBytes == null && !string.IsNullOrEmpty(picture.Filename) && File.Exists(picture.Filename))
                {
                    pictureBytes = File.ReadAllBytes(picture.Filename);
                }
                if (pictureBytes != null)
                {
                    pictureWidth = picture.Width;
                    pictureHeight = picture.Height;
                }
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
                image.Box = new RectD(pictureLeft, top, pictureWidth, pictureHeight);
                image.ex = image.Box;
                image.ez = pictureBytes;
                image.fj = Drawing.ImageLayout.Stretch;
                image.fk = PrintAreaText.GetImageType(picture.Filename, pictureBytes);
                image.ey = settings.BlackAndWhite;
                items.Add(image);
            }
            if (text.Text.Length > 0)
            {
                ViewModel.RichTextRun run = new ViewModel.RichTextRun();
                run.Text = text.Text;
                run.Font.Name = text.FontName ?? DefaultFontName;
                run.Font.Bold = text.Bold;
                run.Font.Italic = text.Italic;
                run.Font.Underline = text.Underline ? UnderlineType.Single : UnderlineType.None;
                run.FontSize = text.FontSize;
                run.Color = ColorValue.Black;
                run.LayoutBox = new RectD(textLeft, top, textWidth, height);
                run.Box = run.LayoutBox;
                run.HorizontalAlign = alignment;
                run.VerticalAlign = isHeader ? VerticalAlignment.Top : VerticalAlignment.Bottom;
                items.Add(run);
            }
        }


        #endregion
    }
}
