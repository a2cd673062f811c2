using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// The formula of an extended chart's data dimension (cx:f, cx:nf): its text (d) and the
    /// direction its cells run in (c), when given. The formula node of the calculation engine is
    /// another class (GrapeCity.Documents.Excel.FormulaReference).
    /// </summary>
    internal class FormulaReference
    {
        /// <summary>dir</summary>
        public TextDirection2? c;
        /// <summary>the formula text</summary>
        public string d;

        public string Text
        {
            get { return this.d; }
            set { this.d = value; }
        }

        public TextDirection2? Direction
        {
            get { return this.c; }
            set { this.c = value; }
        }
    }

    /// <summary>The direction a data formula's cells run in (ST_FormulaDirection).</summary>
    internal enum TextDirection2
    {
        col,
        row,
    }

    /// <summary>
    /// A numeric dimension of an extended chart's data (cx:numDim): its kind (h), the formula of
    /// its cells (e), the levels of cached values (g) and the formula of its name (f).
    /// </summary>
    internal class NumericDimension
    {
        /// <summary>f: the cells' formula.</summary>
        public FormulaReference e;
        /// <summary>nf: the name's formula.</summary>
        public FormulaReference f;
        public List<Level> g;
        public DimensionType h;

        public FormulaReference Formula
        {
            get { return this.e; }
            set { this.e = value; }
        }

        public DimensionType Type
        {
            get { return this.h; }
            set { this.h = value; }
        }
    }

    /// <summary>The kinds of a numeric dimension (ST_NumericDimensionType).</summary>
    internal enum DimensionType
    {
        val,
        x,
        y,
        size,
        colorVal,
    }
}

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// The print settings of a chart sheet's chart (c:printSettings): its header and footer (e),
    /// page margins (f), page setup (g) and the id of its legacy header/footer drawing (h).
    /// </summary>
    internal class ChartPrintSettings
    {
        public HeaderFooter e;
        public PageMargins f;
        public ChartPageSetup g;
        /// <summary>legacyDrawingHF: its relationship id.</summary>
        public string h;
    }

    /// <summary>
    /// The page setup of a chart's print settings (c:pageSetup): paper size (j), first page number
    /// (k), orientation (l), black and white (m), draft (n), whether the first page number is used
    /// (o), horizontal (p) and vertical (q) resolution and the number of copies (r), with the
    /// schema's defaults.
    /// </summary>
    internal class ChartPageSetup
    {
        public uint j = 1;
        public uint k = 1;
        public ChartPageOrientation l;
        public bool m;
        public bool n;
        public bool o;
        public int p = 600;
        public int q = 600;
        public uint r = 1;
    }

    /// <summary>The orientation of a chart's printed page (ST_PageSetupOrientation).</summary>
    internal enum ChartPageOrientation
    {
        @default,
        portrait,
        landscape,
    }
}
