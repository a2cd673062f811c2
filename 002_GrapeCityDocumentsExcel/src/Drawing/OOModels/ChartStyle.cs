/*
 * Holds a chart's style settings. A byte style number is reachable through two properties. Thirty
 * shape styles and one marker layout, each named for a chart element, sit in fields ak to bo. The
 * style also keeps an extension list and a uint id. Clone copies the style shallowly and gives the
 * copy its own marker layout.
 */
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// A chart's style: the style number of the chart part (c:style) and the chart style part
    /// (cs:chartStyle), one shape style an element of the chart (axis title, chart area, data
    /// point, legend, wall ...), and the marker layout of data points.
    /// </summary>
    internal class ChartStyle
    {
        /// <summary>The style number (c:style val, 1 to 48).</summary>
        public byte aj = 2;
        /// <summary>
        /// Fields ak to bo back the element properties below in the same order, from AxisTitle on
        /// ak to Wall on bo; at is the one MarkerLayout, behind DataPointMarkerLayout.
        /// </summary>
        public ShapeStyle ak;
        public ShapeStyle al;
        public ShapeStyle am;
        public ShapeStyle an;
        public ShapeStyle ao;
        public ShapeStyle ap;
        public ShapeStyle aq;
        public ShapeStyle ar;
        public ShapeStyle @as;
        public MarkerLayout at;
        public ShapeStyle au;
        public ShapeStyle av;
        public ShapeStyle aw;
        public ShapeStyle ax;
        public ShapeStyle ay;
        public ShapeStyle az;
        public ShapeStyle ba;
        public ShapeStyle bb;
        public ShapeStyle bc;
        public ShapeStyle bd;
        public ShapeStyle be;
        public ShapeStyle bf;
        public ShapeStyle bg;
        public ShapeStyle bh;
        public ShapeStyle bi;
        public ShapeStyle bj;
        public ShapeStyle bk;
        public ShapeStyle bl;
        public ShapeStyle bm;
        public ShapeStyle bn;
        public ShapeStyle bo;
        /// <summary>extLst</summary>
        public ExtensionList bp;
        /// <summary>The chart style's id (cs:chartStyle id).</summary>
        public uint bq;

        /// <summary>
        /// StyleNumber and Style read and write the same byte aj, so a set through either one shows
        /// through the other.
        /// </summary>
        public int StyleNumber
        {
            get { return this.aj; }
            // The int is cast to byte. In an unchecked context, values outside 0 to 255 wrap: 300
            // is stored as 44 and -1 as 255.
            set { this.aj = (byte)value; }
        }

        /// <summary>The style number as the chart part's c:style reader sets it.</summary>
        public byte Style
        {
            get { return this.aj; }
            set { this.aj = value; }
        }

        public ExtensionList ExtensionList
        {
            get { return this.bp; }
            set { this.bp = value; }
        }

        public uint Id
        {
            get { return this.bq; }
            set { this.bq = value; }
        }

        public ShapeStyle AxisTitle { get { return this.ak; } set { this.ak = value; } }
        public ShapeStyle CategoryAxis { get { return this.al; } set { this.al = value; } }
        public ShapeStyle ChartArea { get { return this.am; } set { this.am = value; } }
        public ShapeStyle DataLabel { get { return this.an; } set { this.an = value; } }
        public ShapeStyle DataLabelCallout { get { return this.ao; } set { this.ao = value; } }
        public ShapeStyle DataPoint { get { return this.ap; } set { this.ap = value; } }
        public ShapeStyle DataPoint3D { get { return this.aq; } set { this.aq = value; } }
        public ShapeStyle DataPointLine { get { return this.ar; } set { this.ar = value; } }
        public ShapeStyle DataPointMarker { get { return this.@as; } set { this.@as = value; } }
        public MarkerLayout DataPointMarkerLayout { get { return this.at; } set { this.at = value; } }
        public ShapeStyle DataPointWireframe { get { return this.au; } set { this.au = value; } }
        public ShapeStyle DataTable { get { return this.av; } set { this.av = value; } }
        public ShapeStyle DownBar { get { return this.aw; } set { this.aw = value; } }
        public ShapeStyle DropLine { get { return this.ax; } set { this.ax = value; } }
        public ShapeStyle ErrorBar { get { return this.ay; } set { this.ay = value; } }
        public ShapeStyle Floor { get { return this.az; } set { this.az = value; } }
        public ShapeStyle GridlineMajor { get { return this.ba; } set { this.ba = value; } }
        public ShapeStyle GridlineMinor { get { return this.bb; } set { this.bb = value; } }
        public ShapeStyle HiLoLine { get { return this.bc; } set { this.bc = value; } }
        public ShapeStyle LeaderLine { get { return this.bd; } set { this.bd = value; } }
        public ShapeStyle Legend { get { return this.be; } set { this.be = value; } }
        public ShapeStyle PlotArea { get { return this.bf; } set { this.bf = value; } }
        public ShapeStyle PlotArea3D { get { return this.bg; } set { this.bg = value; } }
        public ShapeStyle SeriesAxis { get { return this.bh; } set { this.bh = value; } }
        public ShapeStyle SeriesLine { get { return this.bi; } set { this.bi = value; } }
        public ShapeStyle Title { get { return this.bj; } set { this.bj = value; } }
        public ShapeStyle Trendline { get { return this.bk; } set { this.bk = value; } }
        public ShapeStyle TrendlineLabel { get { return this.bl; } set { this.bl = value; } }
        public ShapeStyle UpBar { get { return this.bm; } set { this.bm = value; } }
        public ShapeStyle ValueAxis { get { return this.bn; } set { this.bn = value; } }
        public ShapeStyle Wall { get { return this.bo; } set { this.bo = value; } }

        /// <summary>A copy that shares the shape styles (the chart replaces them, never edits them).</summary>
        public ChartStyle Clone()
        {
            // MemberwiseClone copies every field, so the copy shares the ShapeStyle objects and
            // the extension list bp with this instance, and keeps the same id and style number.
            var copy = (ChartStyle)this.MemberwiseClone();
            // Only the marker layout is replaced by its own Clone result; a null layout stays null
            // through the ?. operator.
            copy.at = this.at?.Clone();
            return copy;
        }
    }
}
