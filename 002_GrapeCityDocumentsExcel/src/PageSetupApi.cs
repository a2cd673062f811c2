namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The orientation of printed pages.
    /// </summary>
    public enum PageOrientation
    {
        Portrait,
        Landscape,
    }

    /// <summary>
    /// The order in which a sheet too large for one page is cut into pages: down the rows first,
    /// then over to the next columns, or the other way round.
    /// </summary>
    public enum Order
    {
        DownThenOver,
        OverThenDown,
    }

    /// <summary>
    /// The paper a sheet is printed on, by the paper codes of spreadsheet files; User is a size
    /// given by width and height.
    /// </summary>
    public enum PaperSize
    {
        Letter = 1,
        LetterSmall = 2,
        Tabloid = 3,
        Ledger = 4,
        Legal = 5,
        Statement = 6,
        Executive = 7,
        A3 = 8,
        A4 = 9,
        A4Small = 10,
        A5 = 11,
        B4 = 12,
        B5 = 13,
        User = 256,
    }

    /// <summary>
    /// Which header and footer a printed page takes: the first page's, an even page's or an odd
    /// page's.
    /// </summary>
    public enum PageType
    {
        FirstPage,
        EvenPage,
        OddPage,
    }

    /// <summary>
    /// A picture in a page header or footer, shown where the section's text has the code &amp;G.
    /// Width and height are in points.
    /// </summary>
    public interface IGraphic
    {
        /// <summary>The picture's file.</summary>
        string Filename { get; set; }

        /// <summary>The picture's width in points.</summary>
        double Width { get; set; }

        /// <summary>The picture's height in points.</summary>
        double Height { get; set; }
    }

    /// <summary>
    /// One section (left, center or right) of a page header or footer: its text with the codes
    /// &amp;P (page number), &amp;N (page count), &amp;G (picture) and the like, and its picture.
    /// </summary>
    public interface IHeaderFooter
    {
        string Text { get; set; }

        IGraphic Picture { get; }
    }

    /// <summary>
    /// The header and footer of a kind of page (the first page, or even pages) when the page setup
    /// gives such pages their own.
    /// </summary>
    public interface IPage
    {
        IHeaderFooter LeftHeader { get; }

        IHeaderFooter CenterHeader { get; }

        IHeaderFooter RightHeader { get; }

        IHeaderFooter LeftFooter { get; }

        IHeaderFooter CenterFooter { get; }

        IHeaderFooter RightFooter { get; }
    }

    /// <summary>
    /// How a worksheet is printed: margins and paper (in points and inches as noted), header and
    /// footer texts and pictures, titles repeated on every page (PrintTitleRows such as "$1:$6",
    /// PrintTitleColumns such as "$A:$B") and the tail rows and columns printed at the end of every
    /// page (PrintTailRows, PrintTailColumns), scaling and what else is printed.
    /// </summary>
    public interface IPageSetup
    {
        /// <summary>The left margin in points.</summary>
        double LeftMargin { get; set; }

        /// <summary>The top margin in points.</summary>
        double TopMargin { get; set; }

        /// <summary>The right margin in points.</summary>
        double RightMargin { get; set; }

        /// <summary>The bottom margin in points.</summary>
        double BottomMargin { get; set; }

        /// <summary>The distance of the header from the top of the page, in points.</summary>
        double HeaderMargin { get; set; }

        /// <summary>The distance of the footer from the bottom of the page, in points.</summary>
        double FooterMargin { get; set; }

        bool CenterHorizontally { get; set; }

        bool CenterVertically { get; set; }

        PageOrientation Orientation { get; set; }

        PaperSize PaperSize { get; set; }

        /// <summary>The paper's width in inches.</summary>
        double PaperWidth { get; }

        /// <summary>The paper's height in inches.</summary>
        double PaperHeight { get; }

        Order Order { get; set; }

        string LeftHeader { get; set; }

        string CenterHeader { get; set; }

        string RightHeader { get; set; }

        string LeftFooter { get; set; }

        string CenterFooter { get; set; }

        string RightFooter { get; set; }

        IGraphic LeftHeaderPicture { get; }

        IGraphic CenterHeaderPicture { get; }

        IGraphic RightHeaderPicture { get; }

        IGraphic LeftFooterPicture { get; }

        IGraphic CenterFooterPicture { get; }

        IGraphic RightFooterPicture { get; }

        bool DifferentFirstPageHeaderFooter { get; set; }

        bool OddAndEvenPagesHeaderFooter { get; set; }

        IPage FirstPage { get; }

        IPage EvenPage { get; }

        bool ScaleWithDocHeaderFooter { get; set; }

        bool AlignMarginsHeaderFooter { get; set; }

        string PrintArea { get; set; }

        string PrintTitleRows { get; set; }

        string PrintTitleColumns { get; set; }

        string PrintTailRows { get; set; }

        string PrintTailColumns { get; set; }

        /// <summary>The pages to print, such as "1,3-5"; empty for all.</summary>
        string PrintPageRange { get; set; }

        bool PrintGridlines { get; set; }

        bool PrintHeadings { get; set; }

        bool BlackAndWhite { get; set; }

        bool Draft { get; set; }

        PrintErrors PrintErrors { get; set; }

        /// <summary>The number of the first page.</summary>
        int FirstPageNumber { get; set; }

        /// <summary>Whether the sheet is scaled by Zoom rather than fitted to pages.</summary>
        bool IsPercentScale { get; set; }

        /// <summary>The scale in percent.</summary>
        int Zoom { get; set; }

        /// <summary>The pages wide the sheet is fitted to; 0 for no limit.</summary>
        int FitToPagesWide { get; set; }

        /// <summary>The pages tall the sheet is fitted to; 0 for no limit.</summary>
        int FitToPagesTall { get; set; }
    }
}
