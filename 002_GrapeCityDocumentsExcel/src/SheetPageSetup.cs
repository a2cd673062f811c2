namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A sheet's page setup as its print setup keeps it (IPageSetup2.PaperSize): what a sheet
    /// part's pageSetup element and the JSON page setup give, under the letters both versions of
    /// the readers write (the paper is obq in one and nnw in the other): the paper (nnw) and a
    /// user paper's width and height in inches (b, c), the scale in percent (d), the first page
    /// number (e) and whether it is used (n), the pages to fit to across (f) and down (g), the
    /// page order (h) and orientation (i), printer defaults (j), black and white (k), draft (l),
    /// how comments (m) and errors (o) print, the print resolution across and down (p, q), the
    /// copies (r), the pages to print (s), the index of the sheet's printing image in the
    /// workbook's image list (t, ImageIndex; -1 for none), the page breaks taken from the sheet's
    /// column and row breaks (u, v), and the remaining flags and quality the JSON form keeps (w,
    /// x, y). A new one prints on letter paper at 100 percent, portrait, from page 1.
    /// </summary>
    internal class SheetPageSetup
    {
        public PaperSize nnw = PaperSize.Letter;

        public double b;

        public double c;

        public int d = 100;

        public int e = 1;

        public int f = 1;

        public int g = 1;

        public PageOrder h = PageOrder.DownThenOver;

        public PageOrientation2 i = PageOrientation2.Portrait;

        public bool j;

        public bool k;

        public bool l;

        public CommentPlacement m = CommentPlacement.None;

        public bool n;

        public ErrorDisplayMode o = ErrorDisplayMode.Displayed;

        public PrintDpi p = PrintDpi.Dpi600;

        public PrintDpi q = PrintDpi.Dpi600;

        public int r = 1;

        public string s;

        public int t = -1;

        public bool u;

        public bool v;

        public bool w;

        public bool x;

        public int y;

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
        public SheetPageSetup a()
        {
            return (SheetPageSetup)this.MemberwiseClone();
        }
    }
}
