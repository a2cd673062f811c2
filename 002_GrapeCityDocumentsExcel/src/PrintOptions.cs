namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// What a sheet prints besides its cells, as a sheet's print setup keeps it (its Orientation
    /// slot): gridlines (nnu, PrintGridlines; PrintGridlines_Set tells that they were set at all),
    /// centring on the page (e, HorizontalCentered; f, VerticalCentered), the headings (PrintHeading)
    /// and whether the row numbers (g, PrintRowHeading) and column letters (h, PrintColHeading) are
    /// shown, 1 or 0 as the files write them.
    /// </summary>
    internal sealed class GridPrintOptions
    {
        private bool printGridlines;
        private bool printGridlinesSet;

        public bool nnu
        {
            get { return this.printGridlines; }
            set
            {
                this.printGridlines = value;
                this.printGridlinesSet = true;
            }
        }

        public bool PrintGridlines
        {
            get { return this.nnu; }
            set { this.nnu = value; }
        }

        public bool PrintGridlines_Set
        {
            get { return this.printGridlinesSet; }
            set { this.printGridlinesSet = value; }
        }

        public bool e;

        public bool f;

        public bool HorizontalCentered
        {
            get { return this.e; }
            set { this.e = value; }
        }

        public bool VerticalCentered
        {
            get { return this.f; }
            set { this.f = value; }
        }

        public bool PrintHeading;

        public int g = 1;

        public int h = 1;

        public int PrintRowHeading
        {
            get { return this.g; }
            set { this.g = value; }
        }

        public int PrintColHeading
        {
            get { return this.h; }
            set { this.h = value; }
        }
    }

    /// <summary>
    /// The page headers and footers of a sheet, as its print setup keeps them (its Margins slot):
    /// each a text with its &amp;L, &amp;C and &amp;R sections and codes such as &amp;P, &amp;N
    /// and &amp;G: OddHeader and OddFooter the header and footer of odd pages (of all pages when the others are
    /// not used), EvenHeader and EvenFooter those of even pages, FirstHeader and FirstFooter those of the first page; DifferentFirst tells that the
    /// first page has its own, DifferentOddEven that odd and even pages differ, ScaleWithDoc that they scale with the sheet and
    /// AlignWithMargins that they line up with the margins.
    /// </summary>
    internal sealed class HeaderFooterOptions
    {
        public string OddHeader;

        public string OddFooter;

        public string EvenHeader;

        public string EvenFooter;

        public string FirstHeader;

        public string FirstFooter;

        public bool DifferentFirst;

        public bool DifferentOddEven;

        /// <summary>Whether the headers and footers scale with the sheet (scaleWithDoc; true unless a file says not).</summary>
        public bool ScaleWithDoc = true;

        /// <summary>Whether the headers and footers line up with the page margins (alignWithMargins; true unless a file says not).</summary>
        public bool AlignWithMargins = true;
    }

    /// <summary>
    /// The margins of a printed page in inches: left, right, top and bottom, and the distances of
    /// the header and the footer from the page's edge; a new one has the normal margins (0.7 left
    /// and right, 0.75 top and bottom, 0.3 header and footer). The parts of the code read them by
    /// name or by the letters of their versions: a sheet's print setup obp or nnv (left), b, c, d,
    /// e, f; a chart's h, i, j, k, l, m (left, right, top, bottom, header, footer).
    /// </summary>
    internal sealed class PageMargins
    {
        public double Left { get; set; } = 0.7;

        public double Right { get; set; } = 0.7;

        public double Top { get; set; } = 0.75;

        public double Bottom { get; set; } = 0.75;

        public double Header { get; set; } = 0.3;

        public double Footer { get; set; } = 0.3;

        public double obp { get { return this.Left; } set { this.Left = value; } }

        public double nnv { get { return this.Left; } set { this.Left = value; } }

        public double b { get { return this.Right; } set { this.Right = value; } }

        public double c { get { return this.Top; } set { this.Top = value; } }

        public double d { get { return this.Bottom; } set { this.Bottom = value; } }

        public double e { get { return this.Header; } set { this.Header = value; } }

        public double f { get { return this.Footer; } set { this.Footer = value; } }

        public double h { get { return this.Left; } set { this.Left = value; } }

        public double i { get { return this.Right; } set { this.Right = value; } }

        public double j { get { return this.Top; } set { this.Top = value; } }

        public double k { get { return this.Bottom; } set { this.Bottom = value; } }

        public double l { get { return this.Header; } set { this.Header = value; } }

        public double m { get { return this.Footer; } set { this.Footer = value; } }
    }
}
