namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A sheet's page setup as its print setup keeps it (IPageSetup2.PaperSize): what a sheet
    /// part's pageSetup element and the JSON page setup give, under the letters both versions of
    /// the readers write (the paper is obq in one and nnw in the other): the paper (nnw) and a
    /// user paper's width and height in inches (PaperWidth, PaperHeight), the scale in percent (Scale), the first page
    /// number (FirstPageNumber) and whether it is used (UseFirstPageNumber), the pages to fit to across (FitToPagesWide) and down (FitToPagesTall), the
    /// page order (PageOrder) and orientation (Orientation), printer defaults (UsePrinterDefaults), black and white (BlackAndWhite), draft (Draft),
    /// how comments (PrintComments) and errors (PrintErrors) print, the print resolution across and down (HorizontalDpi, VerticalDpi), the
    /// copies (Copies), the pages to print (PageRange), the index of the sheet's printing image in the
    /// workbook's image list (t, ImageIndex; -1 for none), the page breaks taken from the sheet's
    /// column and row breaks (u, v), and the remaining flags and quality the JSON form keeps (UseMax,
    /// ShowBorder, QualityFactor). A new one prints on letter paper at 100 percent, portrait, from page 1.
    /// </summary>
    internal class SheetPageSetup
    {
        public PaperSize nnw = PaperSize.Letter;

        public double PaperWidth;

        public double PaperHeight;

        public int Scale = 100;

        public int FirstPageNumber = 1;

        public int FitToPagesWide = 1;

        public int FitToPagesTall = 1;

        public PageOrder PageOrder = PageOrder.DownThenOver;

        public PageOrientation2 Orientation = PageOrientation2.Portrait;

        public bool UsePrinterDefaults;

        public bool BlackAndWhite;

        public bool Draft;

        public CommentPlacement PrintComments = CommentPlacement.None;

        public bool UseFirstPageNumber;

        public ErrorDisplayMode PrintErrors = ErrorDisplayMode.Displayed;

        public PrintDpi HorizontalDpi = PrintDpi.Dpi600;

        public PrintDpi VerticalDpi = PrintDpi.Dpi600;

        public int Copies = 1;

        public string PageRange;

        public int t = -1;

        public bool u;

        public bool v;

        public bool UseMax;

        public bool ShowBorder;

        public int QualityFactor;

        /// <summary>
        /// The paper under the other version's letter.
        /// </summary>
        public PaperSize obq
        {
            get { return this.nnw; }
            set { this.nnw = value; }
        }

        public int ImageIndex
        {
            get { return this.t; }
            set { this.t = value; }
        }

        public bool SelectLockedCells
        {
            get { return this.v; }
            set { this.v = value; }
        }

        public bool SelectUnlockedCells
        {
            get { return this.u; }
            set { this.u = value; }
        }

        /// <summary>
        /// A copy (a sheet copied takes its own page setup).
        /// </summary>
        public SheetPageSetup Clone()
        {
            return (SheetPageSetup)this.MemberwiseClone();
        }
    }
}
