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
        private readonly IPageSetup2 model;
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
            this.model = sheet?.PrintSetup ?? new ControlContext(null);
            this.Load(this.model);
            foreach (PageSetupPage page in new[] { this.oddPage, this.evenPage, this.firstPage })
            {
                foreach (IHeaderFooter section in new[] { page.LeftHeader, page.CenterHeader, page.RightHeader, page.LeftFooter, page.CenterFooter, page.RightFooter })
                {
                    ((PageSetupHeaderFooter)section).Changed = this.StoreHeaderFooter;
                }
            }
        }

        /// <summary>The sheet's page setup record (made when a setting is first given to it), margins, print options and headers and footers: the settings are kept there, where the xlsx and JSON writers read them.</summary>
        private SheetPageSetup Setup => this.model.PaperSize ?? (this.model.PaperSize = new SheetPageSetup());

        private PageMargins MarginsRecord => this.model.Scaling ?? (this.model.Scaling = new PageMargins());

        private GridPrintOptions Options => this.model.Orientation ?? (this.model.Orientation = new GridPrintOptions());

        private HeaderFooterOptions HeaderFooter => this.model.Margins ?? (this.model.Margins = new HeaderFooterOptions());

        /// <summary>Gives the sheet's headers and footers (odd, even and first pages) the texts of their sections, joined by their &amp;L, &amp;C and &amp;R codes.</summary>
        private void StoreHeaderFooter()
        {
            HeaderFooterOptions record = this.HeaderFooter;
            record.OddHeader = Join(this.oddPage.LeftHeader, this.oddPage.CenterHeader, this.oddPage.RightHeader);
            record.OddFooter = Join(this.oddPage.LeftFooter, this.oddPage.CenterFooter, this.oddPage.RightFooter);
            record.EvenHeader = Join(this.evenPage.LeftHeader, this.evenPage.CenterHeader, this.evenPage.RightHeader);
            record.EvenFooter = Join(this.evenPage.LeftFooter, this.evenPage.CenterFooter, this.evenPage.RightFooter);
            record.FirstHeader = Join(this.firstPage.LeftHeader, this.firstPage.CenterHeader, this.firstPage.RightHeader);
            record.FirstFooter = Join(this.firstPage.LeftFooter, this.firstPage.CenterFooter, this.firstPage.RightFooter);
        }

        private static string Join(IHeaderFooter left, IHeaderFooter center, IHeaderFooter right)
        {
            string text = (left.Text == null ? "" : "&L" + left.Text) + (center.Text == null ? "" : "&C" + center.Text) + (right.Text == null ? "" : "&R" + right.Text);
            return text.Length == 0 ? null : text;
        }

        /// <summary>
        /// Takes what the sheet's print setup holds (the parts a loaded file brought) that is kept here
        /// too: the scale, fit and first page of the page setup record, and the headers and footers of
        /// odd, even and first pages, each split into its left, center and right sections (the other
        /// settings are read from the print setup itself).
        /// </summary>
        private void Load(IPageSetup2 loaded)
        {
            SheetPageSetup setup = loaded.PaperSize;
            if (setup != null)
            {
                if (setup.Scale >= 10 && setup.Scale <= 400)
                {
                    this.zoom = setup.Scale;
                }
                this.fitToPagesWide = Math.Max(0, setup.FitToPagesWide);
                this.fitToPagesTall = Math.Max(0, setup.FitToPagesTall);
                if (setup.UseFirstPageNumber)
                {
                    this.FirstPageNumber = setup.FirstPageNumber;
                }
            }
            HeaderFooterOptions headerFooter = loaded.Margins;
            if (headerFooter != null)
            {
                SetSections(this.oddPage, headerFooter.OddHeader, headerFooter.OddFooter);
                SetSections(this.evenPage, headerFooter.EvenHeader, headerFooter.EvenFooter);
                SetSections(this.firstPage, headerFooter.FirstHeader, headerFooter.FirstFooter);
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

        public double LeftMargin { get { return this.MarginsRecord.Left * PointsPerInch; } set { this.MarginsRecord.Left = value / PointsPerInch; } }

        public double TopMargin { get { return this.MarginsRecord.Top * PointsPerInch; } set { this.MarginsRecord.Top = value / PointsPerInch; } }

        public double RightMargin { get { return this.MarginsRecord.Right * PointsPerInch; } set { this.MarginsRecord.Right = value / PointsPerInch; } }

        public double BottomMargin { get { return this.MarginsRecord.Bottom * PointsPerInch; } set { this.MarginsRecord.Bottom = value / PointsPerInch; } }

        public double HeaderMargin { get { return this.MarginsRecord.Header * PointsPerInch; } set { this.MarginsRecord.Header = value / PointsPerInch; } }

        public double FooterMargin { get { return this.MarginsRecord.Footer * PointsPerInch; } set { this.MarginsRecord.Footer = value / PointsPerInch; } }

        public bool CenterHorizontally { get { return this.model.Orientation?.HorizontalCentered ?? false; } set { this.Options.HorizontalCentered = value; } }

        public bool CenterVertically { get { return this.model.Orientation?.VerticalCentered ?? false; } set { this.Options.VerticalCentered = value; } }

        public PageOrientation Orientation
        {
            get { return this.model.PaperSize?.Orientation == PageOrientation2.Landscape ? PageOrientation.Landscape : PageOrientation.Portrait; }
            set { this.Setup.Orientation = value == PageOrientation.Landscape ? PageOrientation2.Landscape : PageOrientation2.Portrait; }
        }

        public PaperSize PaperSize { get { return this.model.PaperSize?.nnw ?? PaperSize.Letter; } set { this.Setup.nnw = value; } }

        /// <summary>The paper's width in inches (portrait).</summary>
        public double PaperWidth => GetPaperInches(this.PaperSize).Width;

        /// <summary>The paper's height in inches (portrait).</summary>
        public double PaperHeight => GetPaperInches(this.PaperSize).Height;

        public Order Order
        {
            get { return this.model.PaperSize?.PageOrder == PageOrder.OverThenDown ? Order.OverThenDown : Order.DownThenOver; }
            set { this.Setup.PageOrder = value == Order.OverThenDown ? PageOrder.OverThenDown : PageOrder.DownThenOver; }
        }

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

        public bool DifferentFirstPageHeaderFooter { get { return this.model.Margins?.DifferentFirst ?? false; } set { this.HeaderFooter.DifferentFirst = value; } }

        public bool OddAndEvenPagesHeaderFooter { get { return this.model.Margins?.DifferentOddEven ?? false; } set { this.HeaderFooter.DifferentOddEven = value; } }

        /// <summary>The header and footer of the first page (used when DifferentFirstPageHeaderFooter is set).</summary>
        public IPage FirstPage => this.firstPage;

        /// <summary>The header and footer of even pages (used when OddAndEvenPagesHeaderFooter is set).</summary>
        public IPage EvenPage => this.evenPage;

        public bool ScaleWithDocHeaderFooter { get { return this.model.Margins?.ScaleWithDoc ?? true; } set { this.HeaderFooter.ScaleWithDoc = value; } }

        public bool AlignMarginsHeaderFooter { get { return this.model.Margins?.AlignWithMargins ?? true; } set { this.HeaderFooter.AlignWithMargins = value; } }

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

        public bool PrintGridlines { get { return this.model.Orientation?.PrintGridlines ?? false; } set { this.Options.PrintGridlines = value; } }

        public bool PrintHeadings { get { return this.model.Orientation?.PrintHeading ?? false; } set { this.Options.PrintHeading = value; } }

        public bool BlackAndWhite { get { return this.model.PaperSize?.BlackAndWhite ?? false; } set { this.Setup.BlackAndWhite = value; } }

        public bool Draft { get { return this.model.PaperSize?.Draft ?? false; } set { this.Setup.Draft = value; } }

        public PrintErrors PrintErrors { get { return this.model.PaperSize == null ? PrintErrors.Displayed : (PrintErrors)(int)this.model.PaperSize.PrintErrors; } set { this.Setup.PrintErrors = (ErrorDisplayMode)(int)value; } }

        /// <summary>The number of the first page; set, the sheet's page setup record takes it as its own (useFirstPageNumber), which the page numbering reads.</summary>
        public int FirstPageNumber
        {
            get { return this.firstPageNumber; }
            set
            {
                this.firstPageNumber = value;
                this.Setup.FirstPageNumber = value;
                this.Setup.UseFirstPageNumber = true;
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
                this.Setup.Scale = value;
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
                this.Setup.FitToPagesWide = this.fitToPagesWide;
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
                this.Setup.FitToPagesTall = this.fitToPagesTall;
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
        private string filename;

        /// <summary>Setting the file gives the picture its image's own size (pixels at the image's resolution, in points) until Width and Height are set.</summary>
        public string Filename
        {
            get { return this.filename; }
            set
            {
                this.filename = value;
                if (System.IO.File.Exists(value))
                {
                    using (GrapeCity.Documents.Drawing.Image image = GrapeCity.Documents.Drawing.Image.FromFile(value))
                    {
                        this.Width = image.Width * 72d / image.HorizontalResolution;
                        this.Height = image.Height * 72d / image.VerticalResolution;
                    }
                }
            }
        }

        /// <summary>The picture's bytes when a loaded file brought it (its VML drawing); null for a picture set by file name.</summary>
        internal byte[] Data { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    /// <summary>One section of a header or footer: its text and its picture.</summary>
    internal class PageSetupHeaderFooter : IHeaderFooter
    {
        private readonly PageSetupGraphic picture = new PageSetupGraphic();
        private string text;

        /// <summary>Told when the text changes (the page setup gives the sheet's headers and footers the new text).</summary>
        internal Action Changed;

        public string Text { get { return this.text; } set { this.text = value; this.Changed?.Invoke(); } }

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
