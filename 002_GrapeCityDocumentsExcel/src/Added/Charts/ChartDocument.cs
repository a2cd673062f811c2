using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// A chart part's chartSpace (CT_ChartSpace): the chart, its data, style, colours and the
    /// space's own shape and text properties. The readers fill the short fields in the schema's
    /// order; the chart object reads and writes the same values through the named properties.
    /// </summary>
    internal class ChartDocument
    {
        /// <summary>date1904</summary>
        public BooleanValue v;
        /// <summary>lang</summary>
        public LanguageValue w;
        /// <summary>roundedCorners</summary>
        public BooleanValue x;
        /// <summary>style</summary>
        public ChartStyle y;
        /// <summary>Whether the alternate content of the style was read.</summary>
        public bool z;
        /// <summary>The alternate content (mc:AlternateContent) of the style, as written.</summary>
        public string aa;
        public bool ab;
        /// <summary>clrMapOvr</summary>
        public fnf ac;
        public PivotSource ad;
        public ChartProtection ae;
        public ChartModel af;
        /// <summary>spPr</summary>
        public ShapePropertiesModel ag;
        /// <summary>txPr</summary>
        public TextPropertiesModel ah;
        public ExternalData ai;
        public PrintSettings aj;
        public UserShapes ak;
        public ExtensionModel al;
        /// <summary>The data of an extended (chartex) chart.</summary>
        public ChartDataModel am;
        /// <summary>The colour style (colorsN.xml) of the chart.</summary>
        public DataLabelBlock ao;

        public bool Date1904
        {
            get { return this.v != null && this.v.c; }
            set { this.v = new BooleanValue { c = value }; }
        }

        public LanguageValue Language
        {
            get { return this.w; }
            set { this.w = value; }
        }

        public bool? RoundedCorners
        {
            get { return this.x?.c; }
            set { this.x = value.HasValue ? new BooleanValue { c = value.Value } : null; }
        }

        public ChartStyle ChartStyle
        {
            get { return this.y; }
            set { this.y = value; }
        }

        public string AlternateContent
        {
            get { return this.aa; }
            set { this.aa = value; }
        }

        public PivotSource PivotSource
        {
            get { return this.ad; }
            set { this.ad = value; }
        }

        public ChartModel Chart
        {
            get { return this.af; }
            set { this.af = value; }
        }

        public ShapePropertiesModel ShapeProperties
        {
            get { return this.ag; }
            set { this.ag = value; }
        }

        public TextPropertiesModel TextProperties
        {
            get { return this.ah; }
            set { this.ah = value; }
        }

        public UserShapes UserShapes
        {
            get { return this.ak; }
            set { this.ak = value; }
        }

        public ExtensionModel ExtensionList
        {
            get { return this.al; }
            set { this.al = value; }
        }

        public ChartDataModel ChartData
        {
            get { return this.am; }
            set { this.am = value; }
        }

        /// <summary>The legend entries' format overrides, by entry index.</summary>
        public AnchorPointList FormatOverrides { get; set; }

        public DataLabelBlock ColorStyle
        {
            get { return this.ao; }
            set { this.ao = value; }
        }

        /// <summary>
        /// A copy whose chart, style, colours and the other parts are copies too where they can
        /// copy themselves; the values of the space itself are copied.
        /// </summary>
        public ChartDocument Clone()
        {
            var copy = (ChartDocument)this.MemberwiseClone();
            copy.v = this.v?.Clone();
            copy.w = this.w?.Clone();
            copy.x = this.x?.Clone();
            copy.y = this.y?.Clone();
            copy.ae = this.ae?.Clone();
            copy.ai = this.ai?.Clone();
            return copy;
        }
    }

    /// <summary>
    /// A language element (CT_TextLanguageID: val), the culture tag of the chart's text. It
    /// converts from and to its tag.
    /// </summary>
    internal class LanguageValue
    {
        public string b;

        public string Value
        {
            get { return this.b; }
            set { this.b = value; }
        }

        public LanguageValue Clone() => (LanguageValue)this.MemberwiseClone();

        public static implicit operator LanguageValue(string tag) => new LanguageValue { b = tag };

        public static implicit operator string(LanguageValue value) => value?.b;
    }

    /// <summary>The chart's protection (CT_Protection): what a user may not change.</summary>
    internal class ChartProtection
    {
        /// <summary>chartObject</summary>
        public BooleanValue f;
        /// <summary>data</summary>
        public BooleanValue g;
        /// <summary>formatting</summary>
        public BooleanValue h;
        /// <summary>selection</summary>
        public BooleanValue i;
        /// <summary>userInterface</summary>
        public BooleanValue j;

        public ChartProtection Clone()
        {
            var copy = (ChartProtection)this.MemberwiseClone();
            copy.f = this.f?.Clone();
            copy.g = this.g?.Clone();
            copy.h = this.h?.Clone();
            copy.i = this.i?.Clone();
            copy.j = this.j?.Clone();
            return copy;
        }
    }

    /// <summary>
    /// The workbook that holds the chart's data (CT_ExternalData): the relationship id and
    /// whether the data are refreshed when the chart opens.
    /// </summary>
    internal class ExternalData
    {
        /// <summary>autoUpdate</summary>
        public BooleanValue c;
        /// <summary>r:id</summary>
        public string d;

        public ExternalData Clone()
        {
            var copy = (ExternalData)this.MemberwiseClone();
            copy.c = this.c?.Clone();
            return copy;
        }
    }

    /// <summary>The legend's position (CT_LegendPos: val).</summary>
    internal class LegendPosition2
    {
        public AxisPosition2 b = AxisPosition2.r;
    }

    /// <summary>How empty cells are plotted (CT_DispBlanksAs: val).</summary>
    internal class DisplayBlanksAs2
    {
        public BlanksAs b = BlanksAs.zero;
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A boolean element (CT_Boolean): its value, and whether it is written (an element that
    /// stands in the file without val means true).
    /// </summary>
    internal class BooleanValue
    {
        public bool c = true;
        public bool d = true;

        public bool Value
        {
            get { return this.c; }
            set { this.c = value; }
        }

        public BooleanValue Clone() => (BooleanValue)this.MemberwiseClone();
    }
}
