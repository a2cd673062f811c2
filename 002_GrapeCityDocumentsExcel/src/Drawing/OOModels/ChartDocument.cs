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
        public ColorMapOverride ac;
        public PivotSource ad;
        public ChartProtection ae;
        public ChartModel af;
        /// <summary>spPr</summary>
        public AxisStyle ag;
        /// <summary>txPr</summary>
        public TextPropertiesModel ah;
        public ExternalData ai;
        public ChartPrintSettings aj;
        public UserShapes ak;
        public ExtensionListWithFlag al;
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

        public AxisStyle ShapeProperties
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

        public ExtensionListWithFlag ExtensionList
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
}

