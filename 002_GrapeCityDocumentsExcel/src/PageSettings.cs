namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents page settings.
    /// </summary>
    public class PageSettings
    {
        private bool _scaleWithDocHeaderFooter;
        private string _centerFooter;
        private string _leftFooter;
        private string _rightFooter;
        private string _leftHeader;
        private string _centerHeader;
        private string _rightHeader;
        private IGraphic _centerFooterPicture;
        private IGraphic _leftFooterPicture;
        private IGraphic _rightFooterPicture;
        private IGraphic _leftHeaderPicture;
        private IGraphic _centerHeaderPicture;
        private IGraphic _rightHeaderPicture;
        private bool _blackAndWhite;
        private bool _draft;
        private bool _printGridlines;
        private PrintErrors _printErrors;
        private bool _alignMarginsHeaderFooter;
        private bool _centerHorizontally;
        private bool _centerVertically;

        private double _leftMargin;
        private double _topMargin;
        private double _rightMargin;
        private double _bottomMargin;
        private double _headerMargin;
        private double _footerMargin;
        private double _paperWidth;
        private double _paperHeight;

        /// <summary>
        /// Specifies that the Excel Document Header and Footer text should be scaled
        /// proportionally with the Excel document text in the header/footer if it is
        /// scaled via zoom of number of pages.
        /// </summary>
        public bool ScaleWithDocHeaderFooter
        {
            get => _scaleWithDocHeaderFooter;
            set => _scaleWithDocHeaderFooter = value;
        }

        /// <summary>
        /// Gets or sets the center footer.
        /// </summary>
        public string CenterFooter
        {
            get => _centerFooter;
            set => _centerFooter = value;
        }

        /// <summary>
        /// Gets or sets the left footer.
        /// </summary>
        public string LeftFooter
        {
            get => _leftFooter;
            set => _leftFooter = value;
        }

        /// <summary>
        /// Gets or sets the right footer.
        /// </summary>
        public string RightFooter
        {
            get => _rightFooter;
            set => _rightFooter = value;
        }

        /// <summary>
        /// Gets or sets the left header.
        /// </summary>
        public string LeftHeader
        {
            get => _leftHeader;
            set => _leftHeader = value;
        }

        /// <summary>
        /// Gets or sets the center header.
        /// </summary>
        public string CenterHeader
        {
            get => _centerHeader;
            set => _centerHeader = value;
        }

        /// <summary>
        /// Gets or sets the right header.
        /// </summary>
        public string RightHeader
        {
            get => _rightHeader;
            set => _rightHeader = value;
        }

        /// <summary>
        /// Gets or sets the image set as the center footer picture when printing. Set to <c>null</c> if not use.
        /// </summary>
        public IGraphic CenterFooterPicture
        {
            get => _centerFooterPicture;
            set => _centerFooterPicture = value;
        }

        /// <summary>
        /// Gets or sets the image set as the left footer picture when printing. Set to <c>null</c> if not use.
        /// </summary>
        public IGraphic LeftFooterPicture
        {
            get => _leftFooterPicture;
            set => _leftFooterPicture = value;
        }

        /// <summary>
        /// Gets or sets the image set as the right footer picture when printing. Set to <c>null</c> if not use.
        /// </summary>
        public IGraphic RightFooterPicture
        {
            get => _rightFooterPicture;
            set => _rightFooterPicture = value;
        }

        /// <summary>
        /// Gets or sets the image set as the left header picture when printing. Set to <c>null</c> if not use.
        /// </summary>
        public IGraphic LeftHeaderPicture
        {
            get => _leftHeaderPicture;
            set => _leftHeaderPicture = value;
        }

        /// <summary>
        /// Gets or sets the image set as the center header picture when printing. Set to <c>null</c> if not use.
        /// </summary>
        public IGraphic CenterHeaderPicture
        {
            get => _centerHeaderPicture;
            set => _centerHeaderPicture = value;
        }

        /// <summary>
        /// Gets or sets the image set as the right header picture when printing. Set to <c>null</c> if not use.
        /// </summary>
        public IGraphic RightHeaderPicture
        {
            get => _rightHeaderPicture;
            set => _rightHeaderPicture = value;
        }

        /// <summary>
        /// Set it to <c>True</c> to print the sheet using only black or white.
        /// </summary>
        public bool BlackAndWhite
        {
            get => _blackAndWhite;
            set => _blackAndWhite = value;
        }

        /// <summary>
        /// Sets to true to print the page using only the text, without graphics.
        /// </summary>
        public bool Draft
        {
            get => _draft;
            set => _draft = value;
        }

        /// <summary>
        /// Set to <c>True</c> to print the gridlines of the Excel sheet.
        /// </summary>
        public bool PrintGridlines
        {
            get => _printGridlines;
            set => _printGridlines = value;
        }

        /// <summary>
        /// Gets or sets how to print error cells.
        /// </summary>
        public PrintErrors PrintErrors
        {
            get => _printErrors;
            set => _printErrors = value;
        }

        /// <summary>
        /// <c>True</c> to have the page align according to the left and right 
        /// margins if the headers or footers exceed the current margin widths.
        /// </summary>
        public bool AlignMarginsHeaderFooter
        {
            get => _alignMarginsHeaderFooter;
            set => _alignMarginsHeaderFooter = value;
        }

        /// <summary>
        /// Set to <c>true</c> if page is to be horizontally centered.
        /// </summary>
        public bool CenterHorizontally
        {
            get => _centerHorizontally;
            set => _centerHorizontally = value;
        }

        /// <summary>
        /// Set to <c>true</c> if page is to be vertically centered.
        /// </summary>
        public bool CenterVertically
        {
            get => _centerVertically;
            set => _centerVertically = value;
        }

        /// <summary>
        /// Get or set the size of the left page margin, in points. 
        /// </summary>
        public double LeftMargin
        {
            get => _leftMargin;
            set => _leftMargin = value;
        }

        /// <summary>
        /// Get or set the size of the top margin, in points. 
        /// </summary>
        public double TopMargin
        {
            get => _topMargin;
            set => _topMargin = value;
        }

        /// <summary>
        /// Get or set the size of the right margin, in points. 
        /// </summary>
        public double RightMargin
        {
            get => _rightMargin;
            set => _rightMargin = value;
        }

        /// <summary>
        /// Get or set the size of the bottom margin, in points. 
        /// </summary>
        public double BottomMargin
        {
            get => _bottomMargin;
            set => _bottomMargin = value;
        }

        /// <summary>
        /// Get or set the size of the header margin, in points. 
        /// </summary>
        public double HeaderMargin
        {
            get => _headerMargin;
            set => _headerMargin = value;
        }

        /// <summary>
        /// Get or set the size of the footer margin, in points. 
        /// </summary>
        public double FooterMargin
        {
            get => _footerMargin;
            set => _footerMargin = value;
        }

        /// <summary>
        /// Gets or sets the width of the output area of the sheet, in points.
        /// </summary>
        public double PaperWidth
        {
            get => _paperWidth;
            set => _paperWidth = value;
        }

        /// <summary>
        /// Gets or sets the height of the output area of the sheet, in points.
        /// </summary>
        public double PaperHeight
        {
            get => _paperHeight;
            set => _paperHeight = value;
        }

        internal RectD PrintableArea
        {
            get
            {
                // Printable area is the paper minus the margins, placed at the left and top
                // margin. For example, 612 x 792 paper with 54-point margins on all sides gives
                // (54, 54, 504, 684). Header and footer margins are not subtracted. Width or
                // height go negative when the margins exceed the paper.
                return new RectD(LeftMargin, TopMargin, PaperWidth - LeftMargin - RightMargin, PaperHeight - TopMargin - BottomMargin);
            }
        }

        /// <summary>
        /// Not copied by Clone, so every copy starts with its default value.
        /// </summary>
        internal bool IsModified { get; set; }

        /// <summary>
        /// A member-by-member copy. Strings and values are copied, but the header and footer
        /// pictures are the same IGraphic references as in this instance.
        /// </summary>
        internal PageSettings Clone()
        {
            return new PageSettings
            {
                AlignMarginsHeaderFooter = AlignMarginsHeaderFooter,
                BlackAndWhite = BlackAndWhite,
                BottomMargin = BottomMargin,
                CenterFooter = CenterFooter,
                CenterHeader = CenterHeader,
                CenterHorizontally = CenterHorizontally,
                CenterVertically = CenterVertically,
                Draft = Draft,
                FooterMargin = FooterMargin,
                HeaderMargin = HeaderMargin,
                LeftFooter = LeftFooter,
                LeftHeader = LeftHeader,
                LeftMargin = LeftMargin,
                PaperHeight = PaperHeight,
                PaperWidth = PaperWidth,
                PrintErrors = this.PrintErrors,
                PrintGridlines = PrintGridlines,
                RightFooter = RightFooter,
                RightHeader = RightHeader,
                RightMargin = RightMargin,
                ScaleWithDocHeaderFooter = ScaleWithDocHeaderFooter,
                TopMargin = TopMargin,

                CenterFooterPicture = CenterFooterPicture,
                CenterHeaderPicture = CenterHeaderPicture,
                LeftFooterPicture = LeftFooterPicture,
                LeftHeaderPicture = LeftHeaderPicture,
                RightFooterPicture = RightFooterPicture,
                RightHeaderPicture = RightHeaderPicture,
            };
        }
    }
}
