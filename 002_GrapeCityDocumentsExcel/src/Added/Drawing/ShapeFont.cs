namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The font of a run of shape text (IFontFormat, the letters' eyr): name, size, bold,
    /// italic, strikethrough, underline, colour, and the baseline shift that makes subscript and
    /// superscript (a run is one or the other: DrawingML's baseline, 30000 up, -25000 down).
    /// </summary>
    internal class eyr : IFontFormat
    {
        private const int SuperscriptBaseline = 30000;
        private const int SubscriptBaseline = -25000;

        private readonly IColorFormat color;
        private int baseline;

        public eyr(IColorFormat color)
        {
            this.color = color;
        }

        public string Name { get; set; }

        public double Size { get; set; }

        public bool Bold { get; set; }

        public bool Italic { get; set; }

        public bool Strikethrough { get; set; }

        public TextUnderlineType Underline { get; set; }

        public IColorFormat Color
        {
            get { return this.color; }
        }

        public bool Subscript
        {
            get { return this.baseline < 0; }
            set
            {
                if (value)
                {
                    this.baseline = SubscriptBaseline;
                }
                else if (this.baseline < 0)
                {
                    this.baseline = 0;
                }
            }
        }

        public bool Superscript
        {
            get { return this.baseline > 0; }
            set
            {
                if (value)
                {
                    this.baseline = SuperscriptBaseline;
                }
                else if (this.baseline > 0)
                {
                    this.baseline = 0;
                }
            }
        }
    }
}
