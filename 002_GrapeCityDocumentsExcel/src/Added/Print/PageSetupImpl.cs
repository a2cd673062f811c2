using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The page setup of a worksheet (IWorksheet.PageSetup): margins in points, paper, scaling, the
    /// header and footer texts (with &amp;P, &amp;N, &amp;G codes) and pictures for odd, first and even
    /// pages, the rows and columns repeated on every page, and what else is printed. A new sheet
    /// starts with the spreadsheet defaults: letter paper, portrait, margins of 0.7 in left and
    /// right, 0.75 in top and bottom, 0.3 in for header and footer, 100 % scale.
    /// </summary>
    internal class PageSetupImpl : IPageSetup
    {
        private const double PointsPerInch = 72d;

        private readonly IWorksheet2 sheet;
        private readonly PageSetupPage oddPage = new PageSetupPage();
        private readonly PageSetupPage firstPage = new PageSetupPage();
        private readonly PageSetupPage evenPage = new PageSetupPage();
        private int zoom = 100;
        private int fitToPagesWide = 1;
        private int fitToPagesTall = 1;
        private int firstPageNumber = 1;

        public PageSetupImpl(IWorksheet2 sheet)
        {
            this.sheet = sheet;
            IPageSetup2 loaded = sheet?.PrintSetup;
            if (loaded != null)
            {
                this.Load(loaded);
            }
        }

        /// <summary>
        /// Takes what the sheet's print setup holds (the parts a loaded file brought): the page setup
        /// record (paper, orientation, order, scale, fit, first page, black and white, draft, errors),
        /// the margins (inches, kept here in points), the print options (gridlines, headings, centring)
        /// and the headers and footers of odd, even and first pages, each split into its left, center
        /// and right sections.
        /// </summary>
        private void Load(IPageSetup2 loaded)
        {
            SheetPageSetup setup = loaded.PaperSize;
            if (setup != null)
            {
                if (Enum.IsDefined(typeof(PaperSize), setup.nnw))
                {
                    this.PaperSize = setup.nnw;
                }
                this.Orientation = setup.i == PageOrientation2.Landscape ? PageOrientation.Landscape : PageOrientation.Portrait;
                this.Order = setup.h == PageOrder.OverThenDown ? Order.OverThenDown : Order.DownThenOver;
                if (setup.d >= 10 && setup.d <= 400)
                {
                    this.zoom = setup.d;
                }
                this.fitToPagesWide = Math.Max(0, setup.f);
                this.fitToPagesTall = Math.Max(0, setup.g);
                if (setup.n)
                {
                    this.FirstPageNumber = setup.e;
                }
                this.BlackAndWhite = setup.k;
                this.Draft = setup.l;
                this.PrintErrors = (PrintErrors)(int)setup.o;
            }
            PageMargins margins = loaded.Scaling;
            if (margins != null)
            {
                this.LeftMargin = margins.Left * PointsPerInch;
                this.RightMargin = margins.Right * PointsPerInch;
                this.TopMargin = margins.Top * PointsPerInch;
                this.BottomMargin = margins.Bottom * PointsPerInch;
                this.HeaderMargin = margins.Header * PointsPerInch;
                this.FooterMargin = margins.Footer * PointsPerInch;
            }
            GridPrintOptions options = loaded.Orientation;
            if (options != null)
            {
                this.PrintGridlines = options.PrintGridlines;
                this.PrintHeadings = options.PrintHeading;
                this.CenterHorizontally = options.HorizontalCentered;
                this.CenterVertically = options.VerticalCentered;
            }
            HeaderFooterOptions headerFooter = loaded.Margins;
            if (headerFooter != null)
            {
                SetSections(this.oddPage, headerFooter.e, headerFooter.f);
                SetSections(this.evenPage, headerFooter.g, headerFooter.h);
                SetSections(this.firstPage, headerFooter.i, headerFooter.j);
                this.DifferentFirstPageHeaderFooter = headerFooter.b;
                this.OddAndEvenPagesHeaderFooter = headerFooter.nnx;
                this.ScaleWithDocHeaderFooter = headerFooter.c;
                this.AlignMarginsHeaderFooter = headerFooter.d;
            }
            Drawing.DrawingData drawings = loaded.Footer?.b;
            if (drawings?.e != null)
            {
                foreach (Drawing.DrawingLayer layer in drawings.e)
                {
                    if (layer?.i == null || layer.g != Drawing.DrawingKind.GraphicVmlDrawing)
                    {
                        continue;
                    }
                    foreach (Drawing.CommentShape shape in layer.i)
                    {
                        this.SetPicture(shape);
                    }
                }
            }
        }

        /// <summary>
        /// Takes a header or footer picture of the sheet's VML drawing (legacyDrawingHF). Its id says
        /// where it goes: LH, CH, RH, LF, CF or RF (left, center, right; header, footer), then
        /// nothing for odd pages, EVEN or FIRST. Its size is the width and height of its style.
        /// </summary>
        private void SetPicture(Drawing.CommentShape shape)
        {
            string id = shape?.aa;
            if (id == null || id.Length < 2)
            {
                return;
            }
            string suffix = id.Substring(2);
            PageSetupPage page = suffix.Length == 0 ? this.oddPage
                : string.Equals(suffix, "EVEN", StringComparison.OrdinalIgnoreCase) ? this.evenPage
                : string.Equals(suffix, "FIRST", StringComparison.OrdinalIgnoreCase) ? this.firstPage
                : null;
            if (page == null)
            {
                return;
            }
            IHeaderFooter section;
            switch (id.Substring(0, 2).ToUpperInvariant())
            {
                case "LH": section = page.LeftHeader; break;
                case "CH": section = page.CenterHeader; break;
                case "RH": section = page.RightHeader; break;
                case "LF": section = page.LeftFooter; break;
                case "CF": section = page.CenterFooter; break;
                case "RF": section = page.RightFooter; break;
                default: return;
            }
            PageSetupGraphic graphic = section.Picture as PageSetupGraphic;
            if (graphic == null)
            {
                return;
            }
            graphic.Data = shape.al ?? shape.av?.k?.c;
            graphic.Width = ToPoints(shape.ao?.p);
            graphic.Height = ToPoints(shape.ao?.q);
        }

        /// <summary>A length of a VML style in points (PrintAreaText.ToPoints of its value and unit).</summary>
        internal static double ToPoints(Drawing.FontSizeParser length)
        {
            return length == null ? 0d : PrintAreaText.ToPoints(length.c, length.d);
        }


        /// <summary>Sets a kind of page's header and footer sections from their texts (null leaves them empty).</summary>
        private static void SetSections(PageSetupPage page, string header, string footer)
        {
            string[] headers = ViewModel.HeaderFooterText.SplitSections(header);
            page.LeftHeader.Text = headers[0];
            page.CenterHeader.Text = headers[1];
            page.RightHeader.Text = headers[2];
            string[] footers = ViewModel.HeaderFooterText.SplitSections(footer);
            page.LeftFooter.Text = footers[0];
            page.CenterFooter.Text = footers[1];
            page.RightFooter.Text = footers[2];
        }


        /// <summary>The worksheet this page setup belongs to.</summary>
        public IWorksheet2 Sheet => this.sheet;

        public double LeftMargin { get; set; } = 0.7 * PointsPerInch;

        public double TopMargin { get; set; } = 0.75 * PointsPerInch;

        public double RightMargin { get; set; } = 0.7 * PointsPerInch;

        public double BottomMargin { get; set; } = 0.75 * PointsPerInch;

        public double HeaderMargin { get; set; } = 0.3 * PointsPerInch;

        public double FooterMargin { get; set; } = 0.3 * PointsPerInch;

        public bool CenterHorizontally { get; set; }

        public bool CenterVertically { get; set; }

        public PageOrientation Orientation { get; set; } = PageOrientation.Portrait;

        public PaperSize PaperSize { get; set; } = PaperSize.Letter;

        /// <summary>The paper's width in inches (portrait).</summary>
        public double PaperWidth => GetPaperInches(this.PaperSize).Width;

        /// <summary>The paper's height in inches (portrait).</summary>
        public double PaperHeight => GetPaperInches(this.PaperSize).Height;

        public Order Order { get; set; } = Order.DownThenOver;

        public string LeftHeader
        {
            get { return this.oddPage.LeftHeader.Text; }
            set { this.oddPage.LeftHeader.Text = value; }
        }

        public string CenterHeader
        {
            get { return this.oddPage.CenterHeader.Text; }
            set { this.oddPage.CenterHeader.Text = value; }
        }

        public string RightHeader
        {
            get { return this.oddPage.RightHeader.Text; }
            set { this.oddPage.RightHeader.Text = value; }
        }

        public string LeftFooter
        {
            get { return this.oddPage.LeftFooter.Text; }
            set { this.oddPage.LeftFooter.Text = value; }
        }

        public string CenterFooter
        {
            get { return this.oddPage.CenterFooter.Text; }
            set { this.oddPage.CenterFooter.Text = value; }
        }

        public string RightFooter
        {
            get { return this.oddPage.RightFooter.Text; }
            set { this.oddPage.RightFooter.Text = value; }
        }

        public IGraphic LeftHeaderPicture => this.oddPage.LeftHeader.Picture;

        public IGraphic CenterHeaderPicture => this.oddPage.CenterHeader.Picture;

        public IGraphic RightHeaderPicture => this.oddPage.RightHeader.Picture;

        public IGraphic LeftFooterPicture => this.oddPage.LeftFooter.Picture;

        public IGraphic CenterFooterPicture => this.oddPage.CenterFooter.Picture;

        public IGraphic RightFooterPicture => this.oddPage.RightFooter.Picture;

        public bool DifferentFirstPageHeaderFooter { get; set; }

        public bool OddAndEvenPagesHeaderFooter { get; set; }

        /// <summary>The header and footer of the first page (used when DifferentFirstPageHeaderFooter is set).</summary>
        public IPage FirstPage => this.firstPage;

        /// <summary>The header and footer of even pages (used when OddAndEvenPagesHeaderFooter is set).</summary>
        public IPage EvenPage => this.evenPage;

        public bool ScaleWithDocHeaderFooter { get; set; } = true;

        public bool AlignMarginsHeaderFooter { get; set; } = true;

        private string printArea;
        private string printTitleRows;
        private string printTitleColumns;

        /// <summary>
        /// The range printed, such as "$A$1:$D$20"; until it is set, the sheet's defined name
        /// Print_Area (what a loaded file brought).
        /// </summary>
        public string PrintArea
        {
            get { return this.printArea ?? this.FromDefinedName("_xlnm.Print_Area", null); }
            set { this.printArea = value; }
        }

        /// <summary>
        /// The rows printed at the top of every page, such as "$1:$6"; until they are set, the row
        /// part of the sheet's defined name Print_Titles.
        /// </summary>
        public string PrintTitleRows
        {
            get { return this.printTitleRows ?? this.FromDefinedName("_xlnm.Print_Titles", true); }
            set { this.printTitleRows = value; }
        }

        /// <summary>
        /// The columns printed at the left of every page, such as "$A:$B"; until they are set, the
        /// column part of the sheet's defined name Print_Titles.
        /// </summary>
        public string PrintTitleColumns
        {
            get { return this.printTitleColumns ?? this.FromDefinedName("_xlnm.Print_Titles", false); }
            set { this.printTitleColumns = value; }
        }

        /// <summary>
        /// The areas of a sheet-level defined name without their sheet names: all of them (rows
        /// null), only the whole-row areas ("$1:$6", rows true) or only the whole-column areas
        /// ("$A:$B", rows false); null when the sheet has no such name or area.
        /// </summary>
        private string FromDefinedName(string name, bool? rows)
        {
            CellFormat5 defined = (this.sheet as Worksheet2)?.Formulas?.ex(name);
            return PrintAreaText.SelectAreas(defined?.Text, rows);
        }



        /// <summary>The rows printed at the bottom of every page.</summary>
        public string PrintTailRows { get; set; }

        /// <summary>The columns printed at the right of every page.</summary>
        public string PrintTailColumns { get; set; }

        public string PrintPageRange { get; set; }

        public bool PrintGridlines { get; set; }

        public bool PrintHeadings { get; set; }

        public bool BlackAndWhite { get; set; }

        public bool Draft { get; set; }

        public PrintErrors PrintErrors { get; set; } = PrintErrors.Displayed;

        /// <summary>The number of the first page; set, the sheet's page setup record takes it as its own (useFirstPageNumber), which the page numbering reads.</summary>
        public int FirstPageNumber
        {
            get { return this.firstPageNumber; }
            set
            {
                this.firstPageNumber = value;
                IPageSetup2 model = this.sheet?.PrintSetup;
                if (model != null)
                {
                    SheetPageSetup setup = model.PaperSize ?? (model.PaperSize = new SheetPageSetup());
                    setup.e = value;
                    setup.n = true;
                }
            }
        }

        /// <summary>Whether the sheet is scaled by Zoom (true) or fitted to FitToPagesWide by FitToPagesTall pages.</summary>
        public bool IsPercentScale { get; set; } = true;

        /// <summary>The scale in percent, 10 to 400.</summary>
        public int Zoom
        {
            get { return this.zoom; }
            set
            {
                if (value < 10 || value > 400)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "The zoom is a percentage from 10 to 400.");
                }
                this.zoom = value;
                this.IsPercentScale = true;
            }
        }

        /// <summary>How many pages wide the sheet is fitted to (0: as many as it takes).</summary>
        public int FitToPagesWide
        {
            get { return this.fitToPagesWide; }
            set
            {
                this.fitToPagesWide = Math.Max(0, value);
                this.IsPercentScale = false;
            }
        }

        /// <summary>How many pages tall the sheet is fitted to (0: as many as it takes).</summary>
        public int FitToPagesTall
        {
            get { return this.fitToPagesTall; }
            set
            {
                this.fitToPagesTall = Math.Max(0, value);
                this.IsPercentScale = false;
            }
        }

        /// <summary>
        /// When the column headings are printed: 0 as the sheet shows them, 1 never, 2 on every page,
        /// 3 on the first page only. A spreadsheet file prints them only through PrintHeadings: every
        /// page (2) when it is set, never (1) otherwise.
        /// </summary>
        public int ColumnHeaderPrintMode => this.PrintHeadings ? 2 : 1;

        /// <summary>When the row headings are printed (as ColumnHeaderPrintMode).</summary>
        public int RowHeaderPrintMode => this.PrintHeadings ? 2 : 1;

        /// <summary>The portrait size of a paper in inches (user sizes count as letter).</summary>
        internal static (double Width, double Height) GetPaperInches(PaperSize size)
        {
            switch (size)
            {
                case PaperSize.Tabloid:
                    return (11d, 17d);
                case PaperSize.Ledger:
                    return (17d, 11d);
                case PaperSize.Legal:
                    return (8.5, 14d);
                case PaperSize.Statement:
                    return (5.5, 8.5);
                case PaperSize.Executive:
                    return (7.25, 10.5);
                case PaperSize.A3:
                    return (297d / 25.4, 420d / 25.4);
                case PaperSize.A4:
                case PaperSize.A4Small:
                    return (210d / 25.4, 297d / 25.4);
                case PaperSize.A5:
                    return (148d / 25.4, 210d / 25.4);
                case PaperSize.B4:
                    return (250d / 25.4, 353d / 25.4);
                case PaperSize.B5:
                    return (176d / 25.4, 250d / 25.4);
                default:
                    return (8.5, 11d);
            }
        }
    }

    /// <summary>A picture of a header or footer (the &amp;G of its text): its file and its size in points.</summary>
    internal class PageSetupGraphic : IGraphic
    {
        public string Filename { get; set; }

        /// <summary>The picture's bytes when a loaded file brought it (its VML drawing); null for a picture set by file name.</summary>
        internal byte[] Data { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    /// <summary>One section of a header or footer: its text and its picture.</summary>
    internal class PageSetupHeaderFooter : IHeaderFooter
    {
        private readonly PageSetupGraphic picture = new PageSetupGraphic();

        public string Text { get; set; }

        public IGraphic Picture => this.picture;
    }

    /// <summary>The six header and footer sections of a kind of page.</summary>
    internal class PageSetupPage : IPage
    {
        public IHeaderFooter LeftHeader { get; } = new PageSetupHeaderFooter();

        public IHeaderFooter CenterHeader { get; } = new PageSetupHeaderFooter();

        public IHeaderFooter RightHeader { get; } = new PageSetupHeaderFooter();

        public IHeaderFooter LeftFooter { get; } = new PageSetupHeaderFooter();

        public IHeaderFooter CenterFooter { get; } = new PageSetupHeaderFooter();

        public IHeaderFooter RightFooter { get; } = new PageSetupHeaderFooter();
    }
}
