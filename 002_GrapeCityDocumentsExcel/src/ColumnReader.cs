/*
 * Reads one col record, covering a 1-based min..max column span, and writes its settings into the
 * worksheet's RowSpans collections and into the ViewSettings styles. ReadAttribute only stores
 * values in fields, Apply turns them into span updates, and Reset puts the fields back to their
 * defaults, with -1 marking an absent style index. Width, hidden state, outline level, best fit
 * and collapsed state each go to their own RowSpans collection. Style indexes go through
 * ViewSettings.amt, and only when a.bs.IncludeStyles is true.
 */
namespace GrapeCity.Documents.Excel
{
    internal class ColumnReader : SheetPartBase
    {
        private readonly Worksheet worksheet;
        private readonly ViewSettings styles;
        private int firstColumn;
        private int lastColumn;
        private double width;
        private bool hidden;
        private bool bestFit;
        private bool customWidth;
        private int eStyle;
        private int tStyle;
        private int outlineLevel;
        private bool collapsed;

        public ColumnReader(Worksheet worksheet, ViewSettings styles)
            : base()
        {
            this.worksheet = worksheet;
            this.b = "col";
            c = 4;
            this.styles = styles;
        }
        public override void Reset()
        {
            this.firstColumn = 0;
            this.lastColumn = 0;
            // A width left at 0 also sends the span into the hidden branch of Apply.
            this.width = 0.0;
            this.hidden = false;
            this.bestFit = false;
            this.customWidth = false;
            // -1 means no style was given; Apply skips eStyle and tStyle when they are below 0.
            this.eStyle = -1;
            this.tStyle = -1;
            this.outlineLevel = 0;
            this.collapsed = false;
        }
        public override void ReadAttribute(JsonReader reader)
        {
            switch (reader.aao() as string)
            {
                case "min":
                    // min and max are 1-based in the input: min 3 and max 5 give firstColumn 2 and
                    // lastColumn 4.
                    this.firstColumn = reader.aak() - 1;
                    break;
                case "max":
                    this.lastColumn = reader.aak() - 1;
                    break;
                case "width":
                    this.width = reader.aal();
                    break;
                case "bestFit":
                    this.bestFit = reader.aaj();
                    break;
                case "hidden":
                    this.hidden = reader.aaj();
                    break;
                case "e":
                    this.eStyle = reader.aak();
                    break;
                case "t":
                    this.tStyle = reader.aak();
                    break;
                case "customWidth":
                    this.customWidth = reader.aaj();
                    break;
                case "outlineLevel":
                    // outlineLevel is taken only when IncludeStyles is true; otherwise it stays 0
                    // and Apply skips it.
                    if (!this.a.bs.IncludeStyles)
                    {
                        break;
                    }
                    this.outlineLevel = reader.aak();
                    break;
                case "collapsed":
                    this.collapsed = reader.aaj();
                    break;
                default:
                    break;
            }
        }
        public override void Apply()
        {
            // Columns 2 to 4 give a count of 3.
            int count = this.lastColumn - this.firstColumn + 1;
            bool mIsTheme = this.width != 0.0;
            if (mIsTheme)
            {
                AnchorCollection<double> mPr = this.worksheet.RowSpans.ap;
                // k is used when the collection is empty or its last entry's jbs is below
                // firstColumn, and w is used otherwise.
                bool mBl = (mPr.h == 0) || (mPr[mPr.h - 1].jbs < this.firstColumn);
                if (mBl)
                {
                    mPr.k(this.firstColumn, count, this.width, false);
                }
                else
                {
                    mPr.w(this.firstColumn, count, this.width);
                }
            }
            // A width of 0, whether read or left by Reset, is treated the same as hidden=true.
            bool mIsTheme1 = (this.hidden) || (this.width == 0.0);
            if (mIsTheme1)
            {
                FilterRangeCollection mPq = this.worksheet.RowSpans.ao;
                // Same choice as above, using g and jbq on this collection: f when it is empty or
                // firstColumn lies past the last entry, p otherwise.
                bool mBl1 = (mPq.g == 0) || (mPq[mPq.g - 1].jbq < this.firstColumn);
                if (mBl1)
                {
                    mPq.f(this.firstColumn, count, true);
                }
                else
                {
                    mPq.p(this.firstColumn, count);
                }
            }
            bool mIsTheme2 = this.outlineLevel > 0;
            if (mIsTheme2)
            {
                // Outline levels use the same k or w choice as widths; the last argument to k is
                // true here and false for widths.
                AnchorCollection<int> mPr1 = this.worksheet.RowSpans.at;
                bool mBl2 = (mPr1.h == 0) || (mPr1[mPr1.h - 1].jbs < this.firstColumn);
                if (mBl2)
                {
                    mPr1.k(this.firstColumn, count, this.outlineLevel, true);
                }
                else
                {
                    mPr1.w(this.firstColumn, count, this.outlineLevel);
                }
            }
            bool mIsTheme3 = this.bestFit;
            if (mIsTheme3)
            {
                this.worksheet.RowSpans.az.p(this.firstColumn, count);
            }
            bool mIsTheme4 = this.collapsed;
            if (mIsTheme4)
            {
                // Each column of the span is added to au separately, so a span of 3 columns adds 3
                // entries.
                for (int i = this.firstColumn; i <= this.lastColumn; i++)
                {
                    this.worksheet.RowSpans.au.Add(i);
                }
            }
            bool mIsTheme5 = this.a.bs.IncludeStyles;
            if (mIsTheme5)
            {
                bool mIsTheme6 = this.eStyle >= 0;
                if (mIsTheme6)
                {
                    this.styles.amt(this.firstColumn, this.eStyle, count);
                }
                bool mIsTheme7 = this.tStyle >= 0;
                if (mIsTheme7)
                {
                    // tStyle is passed as its bitwise complement, so 3 becomes -4 and reaches amt
                    // as a negative number, unlike eStyle. The field itself keeps the complemented
                    // value.
                    this.tStyle = ~this.tStyle;
                    this.styles.amt(this.firstColumn, this.tStyle, count);
                }
            }
        }
    }
}
