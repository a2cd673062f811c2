using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// The chart of a chartSpace (CT_Chart): title, 3-D view, floor and walls, plot area, legend
    /// and how it plots. The readers fill the short fields in the schema's order; the chart
    /// object reads and writes them through the named properties.
    /// </summary>
    internal class ChartModel
    {
        public ChartTitleModel o;
        /// <summary>autoTitleDeleted</summary>
        public BooleanValue p;
        public List<PivotFormat> q = new List<PivotFormat>();
        public View3D r;
        /// <summary>floor</summary>
        public WallModel s;
        /// <summary>sideWall</summary>
        public WallModel t;
        /// <summary>backWall</summary>
        public WallModel u;
        public PlotArea v;
        public Legend w;
        /// <summary>plotVisOnly</summary>
        public BooleanValue x;
        public DisplayBlanksAs2 y;
        /// <summary>showDLblsOverMax</summary>
        public BooleanValue z;
        /// <summary>dispNaAsBlank (an extension of the chart)</summary>
        public BooleanValue aa;
        public ExtensionListWithFlag ab;

        public ChartTitleModel Title
        {
            get { return this.o; }
            set { this.o = value; }
        }

        public bool AutoTitleDeleted
        {
            get { return this.p != null && this.p.c; }
            set { this.p = new BooleanValue { c = value }; }
        }

        public List<PivotFormat> PivotFormats
        {
            get { return this.q; }
            set { this.q = value; }
        }

        public View3D View3D
        {
            get { return this.r; }
            set { this.r = value; }
        }

        public WallModel Floor
        {
            get { return this.s; }
            set { this.s = value; }
        }

        public WallModel SideWall
        {
            get { return this.t; }
            set { this.t = value; }
        }

        public WallModel BackWall
        {
            get { return this.u; }
            set { this.u = value; }
        }

        public PlotArea PlotArea
        {
            get { return this.v; }
            set { this.v = value; }
        }

        public Legend Legend
        {
            get { return this.w; }
            set { this.w = value; }
        }

        public bool? PlotVisibleOnly
        {
            get { return this.x?.c; }
            set { this.x = value.HasValue ? new BooleanValue { c = value.Value } : null; }
        }

        public BlanksAs? DisplayBlanksAs
        {
            get { return this.y?.b; }
            set { this.y = value.HasValue ? new DisplayBlanksAs2 { b = value.Value } : null; }
        }

        public bool? ShowLabelsOverMax
        {
            get { return this.z?.c; }
            set { this.z = value.HasValue ? new BooleanValue { c = value.Value } : null; }
        }

        public bool? DisplayNaAsBlank
        {
            get { return this.aa?.c; }
            set { this.aa = value.HasValue ? new BooleanValue { c = value.Value } : null; }
        }

        public ExtensionListWithFlag ExtensionList
        {
            get { return this.ab; }
            set { this.ab = value; }
        }

        /// <summary>A copy with its own list of pivot formats; the parts it holds are shared.</summary>
        public ChartModel Clone()
        {
            var copy = (ChartModel)this.MemberwiseClone();
            if (this.q != null)
            {
                copy.q = new List<PivotFormat>(this.q);
            }
            return copy;
        }
    }

    /// <summary>
    /// The plot area (CT_PlotArea): its layout, the chart groups (one per plot kind), the axes,
    /// the data table, its shape properties, and for an extended chart its region.
    /// </summary>
    internal class PlotArea
    {
        public ChartLayout h;
        public List<ChartGroup> i = new List<ChartGroup>();
        /// <summary>The category, value, date and series axes, in the order read.</summary>
        public List<Axis2> aa = new List<Axis2>();
        /// <summary>dTable: the chart's data table.</summary>
        public DataTableModel af;
        /// <summary>spPr</summary>
        public AxisStyle ag;
        public ExtensionListWithFlag ah;
        /// <summary>plotAreaRegion of an extended chart: its series.</summary>
        public DrawingCollection ai;

        public DrawingCollection Region
        {
            get { return this.ai; }
            set { this.ai = value; }
        }

        /// <summary>The series axes among the axes.</summary>
        public SeriesAxis[] ae
        {
            get
            {
                var list = new List<SeriesAxis>();
                foreach (Axis2 axis in this.aa)
                {
                    if (axis is SeriesAxis seriesAxis)
                    {
                        list.Add(seriesAxis);
                    }
                }
                return list.ToArray();
            }
        }
    }

    /// <summary>The legend (CT_Legend).</summary>
    internal class Legend
    {
        public LegendPosition2 j;
        public List<LegendEntry> k = new List<LegendEntry>();
        public ChartLayout l;
        /// <summary>overlay</summary>
        public BooleanValue m;
        public AxisStyle n;
        public TextPropertiesModel o;
        public ExtensionListWithFlag p;
        /// <summary>align: how an extended chart's legend lines up along its side (cx:legend)</summary>
        public AlignValue? Align;
    }

    /// <summary>How an extended chart's title or legend lines up along its side (cx: align).</summary>
    internal enum AlignValue
    {
        min,
        ctr,
        max,
    }

    /// <summary>One legend entry (CT_LegendEntry): its index, whether it is deleted, its text.</summary>
    internal class LegendEntry
    {
        public UnsignedIntValue e;
        /// <summary>delete</summary>
        public BooleanValue f;
        public TextPropertiesModel g;
        public ExtensionListWithFlag h;
    }

    /// <summary>A title (CT_Title): text, layout, overlay, shape and text properties.</summary>
    internal class ChartTitleModel
    {
        public SeriesText i;
        public ChartLayout j;
        /// <summary>overlay</summary>
        public BooleanValue k;
        public AxisStyle l;
        public TextPropertiesModel m;
        public ExtensionListWithFlag n;
        /// <summary>pos: the side an extended chart's title stands at (cx:title)</summary>
        public AxisPosition2? o;
        /// <summary>align: how it lines up along that side</summary>
        public AlignValue? p;

        /// <summary>A copy of the title; the parts it holds are shared.</summary>
        public ChartTitleModel a() => (ChartTitleModel)this.MemberwiseClone();
    }

    /// <summary>A chart text (CT_Tx): a string reference or rich text.</summary>
    internal class SeriesText
    {
        public StringReference d;
        public TextPropertiesModel e;
        /// <summary>txData: the text of an extended series (its formula and its value).</summary>
        public ChartExTextData f;

        /// <summary>A copy of the text; its parts are shared.</summary>
        public SeriesText a() => (SeriesText)this.MemberwiseClone();

        /// <summary>The copy an extended series (DrawingElement) takes of its text.</summary>
        public SeriesText Clone() => this.a();

        /// <summary>The text data of an extended series' text (txData), as the extended chart's data formulas name it.</summary>
        public ChartExTextData TextSource
        {
            get { return this.f; }
            set { this.f = value; }
        }
    }

    /// <summary>A string reference (CT_StrRef): the formula and its cached strings.</summary>
    internal class StringReference
    {
        public string d;
        public StringCache e;
        public ExtensionListWithFlag f;
    }

    /// <summary>Cached strings (CT_StrData): the point count and the points (the readers name it fgm).</summary>
    internal class StringCache
    {
        public UnsignedIntValue d;
        public List<StringPoint> e = new List<StringPoint>();
        public ExtensionListWithFlag f;
    }

    /// <summary>A layout (CT_Layout): an optional manual layout.</summary>
    internal class ChartLayout
    {
        public ManualLayout c;
        public ExtensionListWithFlag d;
    }

    /// <summary>
    /// A manual layout (CT_ManualLayout): the target, how x, y, w and h are meant (edge or
    /// factor) and their values as fractions of the chart.
    /// </summary>
    internal class ManualLayout
    {
        public LayoutTargetElement l;
        public LayoutModeElement m;
        public LayoutModeElement n;
        public LayoutModeElement o;
        public LayoutModeElement p;
        public DoubleValue q;
        public DoubleValue r;
        public DoubleValue s;
        public DoubleValue t;
        public ExtensionListWithFlag u;
    }

    /// <summary>The 3-D view (CT_View3D): rotations, height and depth, right angles, perspective.</summary>
    internal class View3D
    {
        public RotationXElement h;
        public HeightPercentElement i;
        public RotationYElement j;
        public DepthPercentElement k;
        /// <summary>rAngAx</summary>
        public BooleanValue l;
        public PerspectiveElement m;
        public ExtensionListWithFlag n;
    }

    /// <summary>A floor or wall (CT_Surface): thickness, shape properties.</summary>
    internal class WallModel
    {
        public UnsignedIntValue e;
        public AxisStyle f;
        /// <summary>pictureOptions</summary>
        public PictureOptions g;
        public ExtensionListWithFlag h;

        public AxisStyle ShapeProperties
        {
            get { return this.f; }
            set { this.f = value; }
        }
    }
}
