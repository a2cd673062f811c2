// The elements of a chart part (xl/charts/chartN.xml) as ChartStylePart builds them from the chart
// model for the automatic XML writer (AutoIoSettings, its Chart entry): one class per element of the
// chart part's schema, each field one attribute or child in schema order, named by the letters the
// writer's schema names them. Values are texts (booleans "1"/"0", numbers in invariant form), child
// elements or lists of them. The shape and text properties (spPr, txPr, rich text) are the drawing
// part's elements that DrawingXmlPart makes from the chart model's shape and text properties, so
// those fields take them as they come.
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.AutoIo.Drawing;

namespace GrapeCity.Documents.Excel.AutoIo.Chart
{
    /// <summary>
    /// The chart part as the writer takes it: the chart space (d), the chart's style (e, the
    /// style part's animation settings) and the relationships of its colour style part (f).
    /// </summary>
    internal class ChartModel
    {
        /// <summary>
        /// The class has no constructor or initializers, so all three fields start null until
        /// assigned. The three objects are independent of one another, so they can be filled in any
        /// order.
        /// </summary>
        public ChartSpaceXml d;
        public AnimationModel e;
        public RelationshipsXml f;
    }

    /// <summary>
    /// A list element whose items are made one by one from the chart model's items; b fills it
    /// and returns it.
    /// </summary>
    internal class ChartElementList<TItem> : List<TItem>
    {
        /// <summary>
        /// Appends one converted item per element of items, in enumeration order, to whatever the
        /// list already holds. It never clears the list, so calling it twice on the same list adds
        /// the items twice. If convert throws partway, the items added before the throw stay in the
        /// list. Returning this lets a new list be made, filled and assigned in one expression. The
        /// result is typed ChartElementList&lt;TItem&gt;, so assigning it to a field of a subclass
        /// type such as StringPointsXml needs a cast.
        /// </summary>
        public ChartElementList<TItem> b<T>(IEnumerable<T> items, Func<T, TItem> convert)
        {
            // A null source counts as an empty one, and the list comes back unchanged rather than
            // as null. A null convert goes unnoticed here as long as the source has no items, but
            // throws on the first item.
            if (items != null)
            {
                foreach (T item in items)
                {
                    // convert runs exactly once per item, and its result is added as it is. When
                    // TItem is a reference type, List<T>.Add also accepts null, so a null result
                    // becomes a null entry.
                    this.Add(convert(item));
                }
            }
            return this;
        }
    }

    /// <summary>The string points of a string cache (ChartStylePart.CreateStringCache).</summary>
    internal class StringPointsXml : ChartElementList<StringPointXml>
    {
    }

    /// <summary>The error bars of a series (ChartStylePart's series builders).</summary>
    internal class ErrorBarsListXml : ChartElementList<ErrorBarsXml>
    {
    }

    /// <summary>Made by ChartStylePart.CreateChartSpace.</summary>
    internal class ChartSpaceXml
    {
        /// <summary>
        /// n, o and p share the type ValueXml, so only their letters set them apart. Each one is
        /// set, or left null, on its own.
        /// </summary>
        public ValueXml n;
        public ValueXml o;
        public ValueXml p;
        public StyleXml q;
        public ColorMapOverrideXml r;
        public ProtectionXml s;
        public ChartXml t;
        /// <summary>
        /// Typed object, so the compiler accepts any element here. The same holds for every object
        /// field in this file, such as those in TitleXml, MarkerXml, DataLabelXml, LegendXml and
        /// the series classes.
        /// </summary>
        public object u;
        public object v;
        public ExternalDataXml w;
        public PrintSettingsXml x;
        public UserShapesXml y;
        public ExtensionListXml z;
    }

    /// <summary>Made by ChartStylePart.CreateRoundedCorners.</summary>
    internal class ValueXml
    {
        /// <summary>
        /// The class has a single string and no other member. It is the type of dozens of fields
        /// across this file (ChartXml n, u and w, the chart groups, the axes, the data labels), so
        /// any change to it reaches all of them.
        /// </summary>
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateStyle.</summary>
    internal class StyleXml
    {
        /// <summary>
        /// Same shape as ValueXml, but a distinct type, so neither can be stored in a field of the
        /// other's type.
        /// </summary>
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateColorMapOverride.</summary>
    internal class ColorMapOverrideXml
    {
        /// <summary>
        /// Twelve plain string fields, m through x, and no nested elements, unlike most classes
        /// here, whose fields are child elements.
        /// </summary>
        public string m;
        public string n;
        public string o;
        public string p;
        public string q;
        public string r;
        public string s;
        public string t;
        public string u;
        public string v;
        public string w;
        public string x;
    }

    /// <summary>Made by ChartStylePart.CreateProtection.</summary>
    internal class ProtectionXml
    {
        /// <summary>
        /// Five children, all ValueXml. None of them is a list or a nested structure, so each is
        /// set or left null independently.
        /// </summary>
        public ValueXml f;
        public ValueXml g;
        public ValueXml h;
        public ValueXml i;
        public ValueXml j;
    }

    /// <summary>Made by ChartStylePart.CreateChart.</summary>
    internal class ChartXml
    {
        /// <summary>
        /// p, q and r share SurfaceXml. Only the field letter decides which of the three a given
        /// SurfaceXml fills.
        /// </summary>
        public TitleXml m;
        public ValueXml n;
        public View3DXml o;
        public SurfaceXml p;
        public SurfaceXml q;
        public SurfaceXml r;
        public PlotAreaXml s;
        public LegendXml t;
        public ValueXml u;
        public DisplayBlanksAsXml v;
        public ValueXml w;
        public ExtensionListXml x;
    }

    /// <summary>Made by ChartStylePart.CreateTitle.</summary>
    internal class TitleXml
    {
        /// <summary>
        /// ChartTextXml is the text holder that TitleXml, DataLabelXml, TrendlineLabelXml and
        /// DisplayUnitsLabelXml all reuse.
        /// </summary>
        public ChartTextXml g;
        public LayoutXml h;
        public ValueXml i;
        public object j;
        public object k;
        public ExtensionListXml l;
    }

    /// <summary>Made by ChartStylePart.CreateText.</summary>
    internal class ChartTextXml
    {
        /// <summary>
        /// c and d can both be set, because nothing in the class keeps them mutually exclusive.
        /// Whatever builds the element decides which one to use.
        /// </summary>
        public StringReferenceXml c;
        public object d;
    }

    /// <summary>Made by ChartStylePart.CreateStringReference.</summary>
    internal class StringReferenceXml
    {
        /// <summary>
        /// The three-part shape used here (a TextContentXml, a cache, an extension list) recurs in
        /// NumberReferenceXml and MultiLevelStringReferenceXml, each with its own cache type.
        /// </summary>
        public TextContentXml d;
        public StringCacheXml e;
        public ExtensionListXml f;
    }

    /// <summary>Made by ChartStylePart.CreateStringPoint.</summary>
    internal class StringPointXml
    {
        /// <summary>
        /// c is a plain string sitting beside the element d. Points are collected either in a
        /// StringPointsXml (StringCacheXml e) or in a plain List (StringLevelXml b).
        /// </summary>
        public string c;
        public TextContentXml d;
    }

    /// <summary>Made by ChartStylePart.CreateStringCache.</summary>
    internal class StringCacheXml
    {
        /// <summary>
        /// d reuses the general IntegerValueXml type. e is a ChartElementList, so it can be filled
        /// with b, which turns a null source into an empty, non-null list.
        /// </summary>
        public IntegerValueXml d;
        public StringPointsXml e;
        public ExtensionListXml f;
    }

    /// <summary>Made by ChartStylePart.CreateAxisId.</summary>
    internal class IntegerValueXml
    {
        /// <summary>
        /// The value is held as a string, not an int, so nothing here checks that it parses as a
        /// whole number. This one class serves every IntegerValueXml field and list in the file.
        /// </summary>
        public string b;
    }

    /// <summary>
    /// Wraps a single FlagXml from the Drawing namespace. In this file it is held only by
    /// ExtensionXml f.
    /// </summary>
    internal class ExtensionFlagXml
    {
        public FlagXml b;
    }

    /// <summary>
    /// Wraps an ExtensionTextValueXml, which in turn holds one string, so the text set here sits
    /// two levels deep. In this file it is held only by ExtensionXml h.
    /// </summary>
    internal class ExtensionTextXml
    {
        public ExtensionTextValueXml b;
    }

    /// <summary>
    /// A single string, reached only through ExtensionTextXml b.
    /// </summary>
    internal class ExtensionTextValueXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateExtension.</summary>
    internal class ExtensionXml
    {
        /// <summary>
        /// e is a plain string, while f, h and g are elements of three different kinds: a flag
        /// wrapper, a nested text wrapper and a ValueXml. h is declared before g, out of letter
        /// order.
        /// </summary>
        public string e;
        public ExtensionFlagXml f;
        public ExtensionTextXml h;
        public ValueXml g;
    }

    /// <summary>Made by ChartStylePart.CreateExtensionList.</summary>
    internal class ExtensionListXml
    {
        /// <summary>
        /// The list itself lives one level down, in ExtensionItemsXml acx. So a non-null
        /// ExtensionListXml can still have a null b, or a b whose acx is null.
        /// </summary>
        public ExtensionItemsXml b;
    }

    /// <summary>
    /// The only field in this file named by three letters. Being a plain List&lt;ExtensionXml&gt;,
    /// it keeps items in the order they were added.
    /// </summary>
    internal class ExtensionItemsXml
    {
        public List<ExtensionXml> acx;
    }

    /// <summary>Made by ChartStylePart.CreateLayout.</summary>
    internal class LayoutXml
    {
        /// <summary>
        /// c holds the manual layout and d an extension list. Either can be null independently.
        /// </summary>
        public ManualLayoutXml c;
        public ExtensionListXml d;
    }

    /// <summary>Made by ChartStylePart.CreateManualLayout.</summary>
    internal class ManualLayoutXml
    {
        /// <summary>
        /// k is the only LayoutTargetXml. l through o are four LayoutModeXml fields and p through s
        /// four DoubleValueXml fields, and within each group only the letter tells the fields
        /// apart.
        /// </summary>
        public LayoutTargetXml k;
        public LayoutModeXml l;
        public LayoutModeXml m;
        public LayoutModeXml n;
        public LayoutModeXml o;
        public DoubleValueXml p;
        public DoubleValueXml q;
        public DoubleValueXml r;
        public DoubleValueXml s;
        public ExtensionListXml t;
    }

    /// <summary>Made by ChartStylePart.CreateLayoutTarget.</summary>
    internal class LayoutTargetXml
    {
        /// <summary>
        /// LayoutTargetXml and LayoutModeXml hold the same single string but are separate types. A
        /// mode therefore can't be stored in the target field by mistake.
        /// </summary>
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateLayoutMode.</summary>
    internal class LayoutModeXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateDoubleValue.</summary>
    internal class DoubleValueXml
    {
        /// <summary>
        /// Unlike most single-value classes here, b is a BoxSizeInfo rather than a string.
        /// MarkerSizeXml, LogBaseXml, AxisUnitXml and PageMarginsXml also use BoxSizeInfo, so their
        /// builders assign that type instead of formatting a text.
        /// </summary>
        public BoxSizeInfo b;
    }

    /// <summary>Made by ChartStylePart.CreateView3D.</summary>
    internal class View3DXml
    {
        /// <summary>
        /// Each rotation, percent and perspective value has its own one-string wrapper type. l is
        /// the only ValueXml among them.
        /// </summary>
        public RotationXXml h;
        public HeightPercentXml i;
        public RotationYXml j;
        public DepthPercentXml k;
        public ValueXml l;
        public PerspectiveXml m;
        public ExtensionListXml n;
    }

    /// <summary>Made by ChartStylePart.CreateRotationX.</summary>
    internal class RotationXXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateHeightPercent.</summary>
    internal class HeightPercentXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateRotationY.</summary>
    internal class RotationYXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateDepthPercent.</summary>
    internal class DepthPercentXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreatePerspective.</summary>
    internal class PerspectiveXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateSurface.</summary>
    internal class SurfaceXml
    {
        /// <summary>
        /// d is a ThicknessXml, whose value is a string. e is untyped and f an extension list.
        /// </summary>
        public ThicknessXml d;
        public object e;
        public ExtensionListXml f;
    }

    /// <summary>Made by ChartStylePart.CreateThickness.</summary>
    internal class ThicknessXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateValueAxis.</summary>
    internal class ValueAxisXml
    {
        /// <summary>
        /// All four axis classes share one run of fields in one order: ExtensionListXml,
        /// IntegerValueXml, ScalingXml, ValueXml, AxisPositionXml, two ChartLinesXml, TitleXml,
        /// NumberFormatXml, two TickMarkXml, TickLabelPositionXml, two object fields,
        /// IntegerValueXml, CrossesXml and DoubleValueXml. The run starts at i here, k in
        /// CategoryAxisXml, l in DateAxisXml and g in SeriesAxisXml. The fields before it (here a
        /// CrossBetweenXml, two AxisUnitXml and a DisplayUnitsXml) belong to each axis type alone.
        /// </summary>
        public CrossBetweenXml e;
        public AxisUnitXml f;
        public AxisUnitXml g;
        public DisplayUnitsXml h;
        public ExtensionListXml i;
        public IntegerValueXml j;
        public ScalingXml k;
        public ValueXml l;
        public AxisPositionXml m;
        public ChartLinesXml n;
        public ChartLinesXml o;
        public TitleXml p;
        public NumberFormatXml q;
        public TickMarkXml r;
        public TickMarkXml s;
        public TickLabelPositionXml t;
        public object u;
        public object v;
        public IntegerValueXml w;
        public CrossesXml x;
        public DoubleValueXml y;
    }

    /// <summary>Made by ChartStylePart.CreateCategoryAxis.</summary>
    internal class CategoryAxisXml
    {
        /// <summary>
        /// Before the shared run, which starts at k here, this axis has two ValueXml fields (e and
        /// j), a LabelAlignmentXml, a LabelOffsetXml and two SkipXml. The run adds a third ValueXml
        /// at n, so the letter is all that tells e, j and n apart.
        /// </summary>
        public ValueXml e;
        public LabelAlignmentXml f;
        public LabelOffsetXml g;
        public SkipXml h;
        public SkipXml i;
        public ValueXml j;
        public ExtensionListXml k;
        public IntegerValueXml l;
        public ScalingXml m;
        public ValueXml n;
        public AxisPositionXml o;
        public ChartLinesXml p;
        public ChartLinesXml q;
        public TitleXml r;
        public NumberFormatXml s;
        public TickMarkXml t;
        public TickMarkXml u;
        public TickLabelPositionXml v;
        public object w;
        public object x;
        public IntegerValueXml y;
        public CrossesXml z;
        public DoubleValueXml aa;
    }

    /// <summary>Made by ChartStylePart.CreateDateAxis.</summary>
    internal class DateAxisXml
    {
        /// <summary>
        /// Before the shared run, which starts at l here, TimeUnitXml and AxisUnitXml alternate
        /// from g to k: three time units and two axis units.
        /// </summary>
        public ValueXml e;
        public LabelOffsetXml f;
        public TimeUnitXml g;
        public AxisUnitXml h;
        public TimeUnitXml i;
        public AxisUnitXml j;
        public TimeUnitXml k;
        public ExtensionListXml l;
        public IntegerValueXml m;
        public ScalingXml n;
        public ValueXml o;
        public AxisPositionXml p;
        public ChartLinesXml q;
        public ChartLinesXml r;
        public TitleXml s;
        public NumberFormatXml t;
        public TickMarkXml u;
        public TickMarkXml v;
        public TickLabelPositionXml w;
        public object x;
        public object y;
        public IntegerValueXml z;
        public CrossesXml aa;
        public DoubleValueXml ab;
    }

    /// <summary>Made by ChartStylePart.CreateSeriesAxis.</summary>
    internal class SeriesAxisXml
    {
        /// <summary>
        /// This axis has only two fields of its own, the SkipXml pair e and f. The shared run
        /// starts right after them, at g.
        /// </summary>
        public SkipXml e;
        public SkipXml f;
        public ExtensionListXml g;
        public IntegerValueXml h;
        public ScalingXml i;
        public ValueXml j;
        public AxisPositionXml k;
        public ChartLinesXml l;
        public ChartLinesXml m;
        public TitleXml n;
        public NumberFormatXml o;
        public TickMarkXml p;
        public TickMarkXml q;
        public TickLabelPositionXml r;
        public object s;
        public object t;
        public IntegerValueXml u;
        public CrossesXml v;
        public DoubleValueXml w;
    }

    /// <summary>Made by ChartStylePart.CreatePlotArea.</summary>
    internal class PlotAreaXml
    {
        /// <summary>
        /// ba is a plain string beside the item list. bb is an IReadOnlyList, so nothing can be
        /// added through this field; the list is assigned as a whole, from a List or an array.
        /// </summary>
        public string ba;
        public IReadOnlyList<PlotAreaItemXml> bb;
    }

    internal class PlotAreaItemXml
    {
        public LayoutXml x;
        public object @as;
        public ExtensionListXml at;
        public AreaChartXml y;
        public Area3DChartXml z;
        public BarChartXml ai;
        public Bar3DChartXml aj;
        public LineChartXml aa;
        public Line3DChartXml ab;
        public StockChartXml ac;
        public RadarChartXml ad;
        public ScatterChartXml ae;
        public PieChartXml af;
        public OfPieChartXml ak;
        public DoughnutChartXml ah;
        public Pie3DChartXml ag;
        public SurfaceChartXml al;
        public Surface3DChartXml am;
        public BubbleChartXml an;
        public CategoryAxisXml ao;
        public DateAxisXml aq;
        public SeriesAxisXml ar;
        public ValueAxisXml ap;
    }

    /// <summary>Made by ChartStylePart.CreateDataPoint.</summary>
    internal class DataPointXml
    {
        /// <summary>
        /// h and l are both IntegerValueXml, and i and k both ValueXml. j holds a MarkerXml and m
        /// is untyped.
        /// </summary>
        public IntegerValueXml h;
        public ValueXml i;
        public MarkerXml j;
        public ValueXml k;
        public IntegerValueXml l;
        public object m;
        public ExtensionListXml n;
    }

    /// <summary>Made by ChartStylePart.CreateTrendline.</summary>
    internal class TrendlineXml
    {
        /// <summary>
        /// m holds a single text. o, p and q are trendline-specific one-string wrappers, r, s and t
        /// three DoubleValueXml, u and v two ValueXml, and w holds a TrendlineLabelXml.
        /// </summary>
        public TextContentXml m;
        public object n;
        public TrendlineTypeXml o;
        public TrendlineOrderXml p;
        public TrendlinePeriodXml q;
        public DoubleValueXml r;
        public DoubleValueXml s;
        public DoubleValueXml t;
        public ValueXml u;
        public ValueXml v;
        public TrendlineLabelXml w;
        public ExtensionListXml x;
    }

    /// <summary>Made by ChartStylePart.CreateErrorBars.</summary>
    internal class ErrorBarsXml
    {
        /// <summary>
        /// n and o share NumberDataSourceXml, so only the letter tells them apart. p is a
        /// DoubleValueXml and therefore holds a BoxSizeInfo.
        /// </summary>
        public ErrorBarDirectionXml j;
        public ErrorBarTypeXml k;
        public ErrorValueTypeXml l;
        public ValueXml m;
        public NumberDataSourceXml n;
        public NumberDataSourceXml o;
        public DoubleValueXml p;
        public object q;
        public ExtensionListXml r;
    }

    /// <summary>Made by ChartStylePart.CreateAreaSeries.</summary>
    internal class AreaSeriesXml
    {
        /// <summary>
        /// c and e are plain lists, while f is an ErrorBarsListXml and can be filled with
        /// ChartElementList.b. j and k are both IntegerValueXml.
        /// </summary>
        public List<DataPointXml> c;
        public DataLabelsXml d;
        public List<TrendlineXml> e;
        public ErrorBarsListXml f;
        public AxisDataSourceXml g;
        public NumberDataSourceXml h;
        public ExtensionListXml i;
        public IntegerValueXml j;
        public IntegerValueXml k;
        public ReferenceDataXml l;
        public object m;
    }

    /// <summary>Made by ChartStylePart.CreateAreaChart.</summary>
    internal class AreaChartXml
    {
        /// <summary>
        /// A list of IntegerValueXml. Every chart-group class here has one such list, under letter
        /// c, d, f, g, k, m or q.
        /// </summary>
        public List<IntegerValueXml> c;
        public ExtensionListXml d;
        public GroupingXml e;
        public ValueXml f;
        public List<AreaSeriesXml> g;
        public DataLabelsXml h;
        public ChartLinesXml i;
    }

    /// <summary>Made by ChartStylePart.CreateGrouping.</summary>
    internal class GroupingXml
    {
        /// <summary>
        /// GroupingXml and BarGroupingXml each hold one string but are distinct types. A bar
        /// grouping can't be stored in this field.
        /// </summary>
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateReferenceData.</summary>
    internal class ReferenceDataXml
    {
        /// <summary>
        /// c holds a string reference and d a direct text. Both can be set, because nothing here
        /// excludes one when the other is present.
        /// </summary>
        public StringReferenceXml c;
        public TextContentXml d;
    }

    /// <summary>Made by ChartStylePart.CreateMarker.</summary>
    internal class MarkerXml
    {
        /// <summary>
        /// e and f are one-value wrappers, the size holding a BoxSizeInfo rather than a string. g
        /// is untyped.
        /// </summary>
        public MarkerStyleXml e;
        public MarkerSizeXml f;
        public object g;
        public ExtensionListXml h;
    }

    /// <summary>Made by ChartStylePart.CreateMarkerStyle.</summary>
    internal class MarkerStyleXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateMarkerSize.</summary>
    internal class MarkerSizeXml
    {
        public BoxSizeInfo b;
    }

    /// <summary>Made by ChartStylePart.CreateDataLabel.</summary>
    internal class DataLabelXml
    {
        /// <summary>
        /// From j (NumberFormatXml) to t (TextContentXml) this class matches DataLabelsXml field
        /// for field, and f is an extension list in both. They differ only in e, g, h and i: a
        /// single label has an IntegerValueXml, a ValueXml, a layout and a text, while the
        /// collection has a list of labels, two ValueXml and a ChartLinesXml.
        /// </summary>
        public IntegerValueXml e;
        public ExtensionListXml f;
        public ValueXml g;
        public LayoutXml h;
        public ChartTextXml i;
        public NumberFormatXml j;
        public object k;
        public object l;
        public DataLabelPositionXml m;
        public ValueXml n;
        public ValueXml o;
        public ValueXml p;
        public ValueXml q;
        public ValueXml r;
        public ValueXml s;
        public TextContentXml t;
    }

    /// <summary>Made by ChartStylePart.CreateDataLabels.</summary>
    internal class DataLabelsXml
    {
        public List<DataLabelXml> e;
        public ExtensionListXml f;
        public ValueXml g;
        public ValueXml h;
        public ChartLinesXml i;
        public NumberFormatXml j;
        public object k;
        public object l;
        public DataLabelPositionXml m;
        public ValueXml n;
        public ValueXml o;
        public ValueXml p;
        public ValueXml q;
        public ValueXml r;
        public ValueXml s;
        public TextContentXml t;
    }

    /// <summary>Made by ChartStylePart.CreateNumberFormat.</summary>
    internal class NumberFormatXml
    {
        /// <summary>
        /// Both fields are plain strings with no nested elements.
        /// </summary>
        public string c;
        public string d;
    }

    /// <summary>Made by ChartStylePart.CreateDataLabelPosition.</summary>
    internal class DataLabelPositionXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateChartLines.</summary>
    internal class ChartLinesXml
    {
        /// <summary>
        /// The only field is untyped, so a ChartLinesXml simply wraps whatever element goes into b.
        /// UpDownBarXml has the same shape.
        /// </summary>
        public object b;
    }

    /// <summary>Made by ChartStylePart.CreateTrendlineType.</summary>
    internal class TrendlineTypeXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateTrendlineOrder.</summary>
    internal class TrendlineOrderXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateTrendlinePeriod.</summary>
    internal class TrendlinePeriodXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateTrendlineLabel.</summary>
    internal class TrendlineLabelXml
    {
        public LayoutXml g;
        public ChartTextXml h;
        public NumberFormatXml i;
        public object j;
        public object k;
        public ExtensionListXml l;
    }

    /// <summary>Made by ChartStylePart.CreateErrorBarDirection.</summary>
    internal class ErrorBarDirectionXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateErrorBarType.</summary>
    internal class ErrorBarTypeXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateErrorValueType.</summary>
    internal class ErrorValueTypeXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateNumberDataSource.</summary>
    internal class NumberDataSourceXml
    {
        /// <summary>
        /// c holds a reference and d literal data. The same NumberDataXml type also appears inside
        /// the reference, as NumberReferenceXml e, so the data can sit at either level.
        /// </summary>
        public NumberReferenceXml c;
        public NumberDataXml d;
    }

    /// <summary>Made by ChartStylePart.CreateNumberReference.</summary>
    internal class NumberReferenceXml
    {
        public TextContentXml d;
        public NumberDataXml e;
        public ExtensionListXml f;
    }

    /// <summary>Made by ChartStylePart.CreateNumberPoint.</summary>
    internal class NumberPointXml
    {
        /// <summary>
        /// d is a plain string, while e and f are two separate single-text elements.
        /// </summary>
        public string d;
        public TextContentXml e;
        public TextContentXml f;
    }

    /// <summary>Made by ChartStylePart.CreateNumberData.</summary>
    internal class NumberDataXml
    {
        /// <summary>
        /// g is a plain List&lt;NumberPointXml&gt;, so points keep the order they were added in. f,
        /// an IntegerValueXml, is a separate field that nothing here ties to the number of points
        /// in g.
        /// </summary>
        public TextContentXml e;
        public IntegerValueXml f;
        public List<NumberPointXml> g;
        public ExtensionListXml h;
    }

    /// <summary>Made by ChartStylePart.CreateAxisDataSource.</summary>
    internal class AxisDataSourceXml
    {
        /// <summary>
        /// Five fields of five different types: a multi-level string reference, a number reference,
        /// number data, a string reference and a string cache. Nothing here limits how many of them
        /// are set.
        /// </summary>
        public MultiLevelStringReferenceXml f;
        public NumberReferenceXml g;
        public NumberDataXml h;
        public StringReferenceXml i;
        public StringCacheXml j;
    }

    /// <summary>Made by ChartStylePart.CreateMultiLevelStringReference.</summary>
    internal class MultiLevelStringReferenceXml
    {
        public TextContentXml d;
        public MultiLevelStringCacheXml e;
        public ExtensionListXml f;
    }

    /// <summary>Made by ChartStylePart.CreateMultiLevelStringCache.</summary>
    internal class MultiLevelStringCacheXml
    {
        /// <summary>
        /// e is a list of levels, and each level is itself a List&lt;StringPointXml&gt;. Points
        /// therefore sit two lists deep, unlike StringCacheXml's single StringPointsXml.
        /// </summary>
        public IntegerValueXml d;
        public List<StringLevelXml> e;
        public ExtensionListXml f;
    }

    /// <summary>
    /// A level is a plain List&lt;StringPointXml&gt; rather than a StringPointsXml, so
    /// ChartElementList.b isn't available on it.
    /// </summary>
    internal class StringLevelXml
    {
        public List<StringPointXml> b;
    }

    /// <summary>Made by ChartStylePart.CreateArea3DChart.</summary>
    internal class Area3DChartXml
    {
        /// <summary>
        /// Same fields as AreaChartXml, shifted one letter along, with a GapAmountXml added first
        /// as c.
        /// </summary>
        public GapAmountXml c;
        public List<IntegerValueXml> d;
        public ExtensionListXml e;
        public GroupingXml f;
        public ValueXml g;
        public List<AreaSeriesXml> h;
        public DataLabelsXml i;
        public ChartLinesXml j;
    }

    /// <summary>Made by ChartStylePart.CreateGapAmount.</summary>
    internal class GapAmountXml
    {
        /// <summary>
        /// Reused by Area3DChartXml, Line3DChartXml, UpDownBarsXml, BarChartXml, Bar3DChartXml
        /// (twice, as c and d) and OfPieChartXml.
        /// </summary>
        public string b;
    }

    /// <summary>
    /// The elements a line series (c:ser of c:lineChart) and a scatter series (c:ser of
    /// c:scatterChart) share, as ChartStylePart fills them: c marker, d data points, e data
    /// labels, f trendlines, g error bars, h/i the two data sources (cat/val, xVal/yVal),
    /// j smooth, k extension list, l idx, m order, n tx, o spPr.
    /// </summary>
    internal abstract class MarkerSeriesElement
    {
        /// <summary>
        /// The class holds fields only. LineSeriesXml and ScatterSeriesXml add nothing to it, so
        /// the two series kinds differ only as types, and a change here changes both.
        /// </summary>
        public MarkerXml c;
        public List<DataPointXml> d;
        public DataLabelsXml e;
        public List<TrendlineXml> f;
        public ErrorBarsListXml g;
        public AxisDataSourceXml h;
        public NumberDataSourceXml i;
        public ValueXml j;
        public ExtensionListXml k;
        public IntegerValueXml l;
        public IntegerValueXml m;
        public ReferenceDataXml n;
        public object o;
    }

    /// <summary>Made by ChartStylePart.CreateLineSeries.</summary>
    internal class LineSeriesXml : MarkerSeriesElement
    {
    }

    /// <summary>Made by ChartStylePart.CreateLineChart.</summary>
    internal class LineChartXml
    {
        /// <summary>
        /// c and m are both ChartLinesXml, and e, f and j three ValueXml. k's element type,
        /// LineSeriesXml, is also the series type of Line3DChartXml h and StockChartXml h.
        /// </summary>
        public ChartLinesXml c;
        public UpDownBarsXml d;
        public ValueXml e;
        public ValueXml f;
        public List<IntegerValueXml> g;
        public ExtensionListXml h;
        public GroupingXml i;
        public ValueXml j;
        public List<LineSeriesXml> k;
        public DataLabelsXml l;
        public ChartLinesXml m;
    }

    /// <summary>Made by ChartStylePart.CreateUpDownBars.</summary>
    internal class UpDownBarsXml
    {
        /// <summary>
        /// f and g share UpDownBarXml, so only the letter tells them apart. e is a GapAmountXml.
        /// </summary>
        public GapAmountXml e;
        public UpDownBarXml f;
        public UpDownBarXml g;
        public ExtensionListXml h;
    }

    /// <summary>Made by ChartStylePart.CreateUpDownBar.</summary>
    internal class UpDownBarXml
    {
        public object b;
    }

    /// <summary>Made by ChartStylePart.CreateLine3DChart.</summary>
    internal class Line3DChartXml
    {
        /// <summary>
        /// Same layout as Area3DChartXml, letter for letter, with LineSeriesXml in place of
        /// AreaSeriesXml.
        /// </summary>
        public GapAmountXml c;
        public List<IntegerValueXml> d;
        public ExtensionListXml e;
        public GroupingXml f;
        public ValueXml g;
        public List<LineSeriesXml> h;
        public DataLabelsXml i;
        public ChartLinesXml j;
    }

    /// <summary>Made by ChartStylePart.CreateStockChart.</summary>
    internal class StockChartXml
    {
        /// <summary>
        /// Reuses LineSeriesXml for its series. Unlike the other line groups it has no GroupingXml
        /// field, and it has two ChartLinesXml, j and k.
        /// </summary>
        public List<LineSeriesXml> h;
        public DataLabelsXml i;
        public ChartLinesXml j;
        public ChartLinesXml k;
        public UpDownBarsXml l;
        public List<IntegerValueXml> m;
        public ExtensionListXml n;
    }

    /// <summary>Made by ChartStylePart.CreateRadarSeries.</summary>
    internal class RadarSeriesXml
    {
        /// <summary>
        /// Has a marker, but no trendline or error-bar fields, so it stands apart from
        /// MarkerSeriesElement rather than deriving from it.
        /// </summary>
        public MarkerXml c;
        public List<DataPointXml> d;
        public DataLabelsXml e;
        public AxisDataSourceXml f;
        public NumberDataSourceXml g;
        public ExtensionListXml h;
        public IntegerValueXml i;
        public IntegerValueXml j;
        public ReferenceDataXml k;
        public object l;
    }

    /// <summary>Made by ChartStylePart.CreateRadarChart.</summary>
    internal class RadarChartXml
    {
        /// <summary>
        /// g holds the radar style, and i the series list.
        /// </summary>
        public RadarStyleXml g;
        public ValueXml h;
        public List<RadarSeriesXml> i;
        public DataLabelsXml j;
        public List<IntegerValueXml> k;
        public ExtensionListXml l;
    }

    /// <summary>Made by ChartStylePart.CreateRadarStyle.</summary>
    internal class RadarStyleXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateScatterSeries.</summary>
    internal class ScatterSeriesXml : MarkerSeriesElement
    {
    }

    /// <summary>Made by ChartStylePart.CreateScatterChart.</summary>
    internal class ScatterChartXml
    {
        /// <summary>
        /// Same layout as RadarChartXml, letter for letter, with ScatterStyleXml and
        /// ScatterSeriesXml in place of the radar types.
        /// </summary>
        public ScatterStyleXml g;
        public ValueXml h;
        public List<ScatterSeriesXml> i;
        public DataLabelsXml j;
        public List<IntegerValueXml> k;
        public ExtensionListXml l;
    }

    /// <summary>Made by ChartStylePart.CreateScatterStyle.</summary>
    internal class ScatterStyleXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreatePieSeries.</summary>
    internal class PieSeriesXml
    {
        /// <summary>
        /// c is an IntegerValueXml. PieChartXml, Pie3DChartXml, DoughnutChartXml and OfPieChartXml
        /// all hold lists of this one series type.
        /// </summary>
        public IntegerValueXml c;
        public List<DataPointXml> d;
        public DataLabelsXml e;
        public AxisDataSourceXml f;
        public NumberDataSourceXml g;
        public ExtensionListXml h;
        public IntegerValueXml i;
        public IntegerValueXml j;
        public ReferenceDataXml k;
        public object l;
    }

    /// <summary>Made by ChartStylePart.CreatePieChart.</summary>
    internal class PieChartXml
    {
        /// <summary>
        /// c holds a FirstSliceAngleXml, a type that DoughnutChartXml c also uses.
        /// </summary>
        public FirstSliceAngleXml c;
        public ExtensionListXml d;
        public ValueXml e;
        public List<PieSeriesXml> f;
        public DataLabelsXml g;
    }

    /// <summary>Made by ChartStylePart.CreateFirstSliceAngle.</summary>
    internal class FirstSliceAngleXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreatePie3DChart.</summary>
    internal class Pie3DChartXml
    {
        /// <summary>
        /// Unlike PieChartXml and DoughnutChartXml, this class has no FirstSliceAngleXml field.
        /// </summary>
        public ExtensionListXml c;
        public ValueXml d;
        public List<PieSeriesXml> e;
        public DataLabelsXml f;
    }

    /// <summary>Made by ChartStylePart.CreateDoughnutChart.</summary>
    internal class DoughnutChartXml
    {
        /// <summary>
        /// Same as PieChartXml with a HoleSizeXml inserted at d, which moves the later letters one
        /// step on.
        /// </summary>
        public FirstSliceAngleXml c;
        public HoleSizeXml d;
        public ExtensionListXml e;
        public ValueXml f;
        public List<PieSeriesXml> g;
        public DataLabelsXml h;
    }

    /// <summary>Made by ChartStylePart.CreateHoleSize.</summary>
    internal class HoleSizeXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateBarSeries.</summary>
    internal class BarSeriesXml
    {
        /// <summary>
        /// g is declared last, after o, though its letter falls between f and h. j holds a
        /// ShapeXml, a type Bar3DChartXml e also uses.
        /// </summary>
        public ValueXml c;
        public List<DataPointXml> d;
        public DataLabelsXml e;
        public List<TrendlineXml> f;
        public AxisDataSourceXml h;
        public NumberDataSourceXml i;
        public ShapeXml j;
        public ExtensionListXml k;
        public IntegerValueXml l;
        public IntegerValueXml m;
        public ReferenceDataXml n;
        public object o;
        public ErrorBarsListXml g;
    }

    /// <summary>Made by ChartStylePart.CreateBarChart.</summary>
    internal class BarChartXml
    {
        /// <summary>
        /// e is a list of ChartLinesXml rather than a single one. d holds an OverlapXml, which
        /// appears only in this class.
        /// </summary>
        public GapAmountXml c;
        public OverlapXml d;
        public List<ChartLinesXml> e;
        public List<IntegerValueXml> f;
        public ExtensionListXml g;
        public BarDirectionXml h;
        public BarGroupingXml i;
        public ValueXml j;
        public List<BarSeriesXml> k;
        public DataLabelsXml l;
    }

    /// <summary>Made by ChartStylePart.CreateBarDirection.</summary>
    internal class BarDirectionXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateBarGrouping.</summary>
    internal class BarGroupingXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateShape.</summary>
    internal class ShapeXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateOverlap.</summary>
    internal class OverlapXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateBar3DChart.</summary>
    internal class Bar3DChartXml
    {
        /// <summary>
        /// In place of BarChartXml's overlap and lines list, this class has a second GapAmountXml
        /// (d) and a ShapeXml (e). From f on, the two classes match letter for letter.
        /// </summary>
        public GapAmountXml c;
        public GapAmountXml d;
        public ShapeXml e;
        public List<IntegerValueXml> f;
        public ExtensionListXml g;
        public BarDirectionXml h;
        public BarGroupingXml i;
        public ValueXml j;
        public List<BarSeriesXml> k;
        public DataLabelsXml l;
    }

    /// <summary>Made by ChartStylePart.CreateOfPieChart.</summary>
    internal class OfPieChartXml
    {
        /// <summary>
        /// i is a list of ChartLinesXml, as in BarChartXml e. g holds a CustomSplitXml, and f is a
        /// DoubleValueXml alongside it.
        /// </summary>
        public OfPieTypeXml c;
        public GapAmountXml d;
        public SplitTypeXml e;
        public DoubleValueXml f;
        public CustomSplitXml g;
        public SecondPieSizeXml h;
        public List<ChartLinesXml> i;
        public ExtensionListXml j;
        public ValueXml k;
        public List<PieSeriesXml> l;
        public DataLabelsXml m;
    }

    /// <summary>Made by ChartStylePart.CreateOfPieType.</summary>
    internal class OfPieTypeXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateSplitType.</summary>
    internal class SplitTypeXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateCustomSplit.</summary>
    internal class CustomSplitXml
    {
        /// <summary>
        /// A plain list of IntegerValueXml, kept in the order added.
        /// </summary>
        public List<IntegerValueXml> b;
    }

    /// <summary>Made by ChartStylePart.CreateSecondPieSize.</summary>
    internal class SecondPieSizeXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateSurfaceSeries.</summary>
    internal class SurfaceSeriesXml
    {
        /// <summary>
        /// The smallest series type here: two data sources, an extension list, two IntegerValueXml,
        /// a ReferenceDataXml and an object. It has no data points, labels or marker.
        /// </summary>
        public AxisDataSourceXml c;
        public NumberDataSourceXml d;
        public ExtensionListXml e;
        public IntegerValueXml f;
        public IntegerValueXml g;
        public ReferenceDataXml h;
        public object i;
    }

    /// <summary>Made by ChartStylePart.CreateSurfaceChart.</summary>
    internal class SurfaceChartXml
    {
        /// <summary>
        /// SurfaceChartXml and Surface3DChartXml match field for field and differ only as types.
        /// </summary>
        public List<IntegerValueXml> c;
        public ExtensionListXml d;
        public ValueXml e;
        public List<SurfaceSeriesXml> f;
        public BandFormatsXml g;
    }

    /// <summary>Made by ChartStylePart.CreateBandFormat.</summary>
    internal class BandFormatXml
    {
        /// <summary>
        /// c is an IntegerValueXml and d is untyped.
        /// </summary>
        public IntegerValueXml c;
        public object d;
    }

    /// <summary>Made by ChartStylePart.CreateBandFormats.</summary>
    internal class BandFormatsXml
    {
        /// <summary>
        /// A plain List&lt;BandFormatXml&gt;, so band formats keep the order they were added in.
        /// </summary>
        public List<BandFormatXml> b;
    }

    /// <summary>Made by ChartStylePart.CreateSurface3DChart.</summary>
    internal class Surface3DChartXml
    {
        public List<IntegerValueXml> c;
        public ExtensionListXml d;
        public ValueXml e;
        public List<SurfaceSeriesXml> f;
        public BandFormatsXml g;
    }

    /// <summary>Made by ChartStylePart.CreateBubbleSeries.</summary>
    internal class BubbleSeriesXml
    {
        /// <summary>
        /// i and j are both NumberDataSourceXml, which makes this the only series type with two
        /// number sources. c and k are both ValueXml.
        /// </summary>
        public ValueXml c;
        public List<DataPointXml> d;
        public DataLabelsXml e;
        public List<TrendlineXml> f;
        public ErrorBarsListXml g;
        public AxisDataSourceXml h;
        public NumberDataSourceXml i;
        public NumberDataSourceXml j;
        public ValueXml k;
        public ExtensionListXml l;
        public IntegerValueXml m;
        public IntegerValueXml n;
        public ReferenceDataXml o;
        public object p;
    }

    /// <summary>Made by ChartStylePart.CreateBubbleChart.</summary>
    internal class BubbleChartXml
    {
        /// <summary>
        /// j, m and o are three ValueXml fields, so only the letter tells them apart. The field
        /// letters here start at j.
        /// </summary>
        public ValueXml j;
        public List<BubbleSeriesXml> k;
        public DataLabelsXml l;
        public ValueXml m;
        public BubbleScaleXml n;
        public ValueXml o;
        public SizeRepresentsXml p;
        public List<IntegerValueXml> q;
        public ExtensionListXml r;
    }

    /// <summary>Made by ChartStylePart.CreateBubbleScale.</summary>
    internal class BubbleScaleXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateSizeRepresents.</summary>
    internal class SizeRepresentsXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateScaling.</summary>
    internal class ScalingXml
    {
        /// <summary>
        /// h and i share DoubleValueXml. f holds a LogBaseXml, whose value is a BoxSizeInfo as
        /// well.
        /// </summary>
        public LogBaseXml f;
        public OrientationXml g;
        public DoubleValueXml h;
        public DoubleValueXml i;
        public ExtensionListXml j;
    }

    /// <summary>Made by ChartStylePart.CreateLogBase.</summary>
    internal class LogBaseXml
    {
        public BoxSizeInfo b;
    }

    /// <summary>Made by ChartStylePart.CreateOrientation.</summary>
    internal class OrientationXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateAxisPosition.</summary>
    internal class AxisPositionXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateTickMark.</summary>
    internal class TickMarkXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateTickLabelPosition.</summary>
    internal class TickLabelPositionXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateCrosses.</summary>
    internal class CrossesXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateCrossBetween.</summary>
    internal class CrossBetweenXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateAxisUnit.</summary>
    internal class AxisUnitXml
    {
        public BoxSizeInfo b;
    }

    /// <summary>Made by ChartStylePart.CreateDisplayUnits.</summary>
    internal class DisplayUnitsXml
    {
        /// <summary>
        /// f (a DoubleValueXml) and g (a BuiltInUnitXml) sit side by side. Nothing here allows only
        /// one of them to be set.
        /// </summary>
        public DisplayUnitsLabelXml d;
        public ExtensionListXml e;
        public DoubleValueXml f;
        public BuiltInUnitXml g;
    }

    /// <summary>Made by ChartStylePart.CreateBuiltInUnit.</summary>
    internal class BuiltInUnitXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateDisplayUnitsLabel.</summary>
    internal class DisplayUnitsLabelXml
    {
        /// <summary>
        /// Layout comes before text here, the reverse of TitleXml's text-then-layout order. There
        /// is no extension list.
        /// </summary>
        public LayoutXml e;
        public ChartTextXml f;
        public object g;
        public object h;
    }

    /// <summary>Made by ChartStylePart.CreateLabelAlignment.</summary>
    internal class LabelAlignmentXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateLabelOffset.</summary>
    internal class LabelOffsetXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateSkip.</summary>
    internal class SkipXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateTimeUnit.</summary>
    internal class TimeUnitXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateLegendEntry.</summary>
    internal class LegendEntryXml
    {
        /// <summary>
        /// d is an IntegerValueXml, f a ValueXml and g untyped.
        /// </summary>
        public IntegerValueXml d;
        public ExtensionListXml e;
        public ValueXml f;
        public object g;
    }

    /// <summary>Made by ChartStylePart.CreateLegend.</summary>
    internal class LegendXml
    {
        /// <summary>
        /// i is a plain List&lt;LegendEntryXml&gt;. l and m are two untyped fields, as are TitleXml
        /// j and k.
        /// </summary>
        public LegendPositionXml h;
        public List<LegendEntryXml> i;
        public LayoutXml j;
        public ValueXml k;
        public object l;
        public object m;
        public ExtensionListXml n;
    }

    /// <summary>Made by ChartStylePart.CreateLegendPosition.</summary>
    internal class LegendPositionXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateDisplayBlanksAs.</summary>
    internal class DisplayBlanksAsXml
    {
        public string b;
    }

    /// <summary>Made by ChartStylePart.CreateExternalData.</summary>
    internal class ExternalDataXml
    {
        /// <summary>
        /// c is a plain string and d a ValueXml element.
        /// </summary>
        public string c;
        public ValueXml d;
    }

    /// <summary>Made by ChartStylePart.CreatePrintSettings.</summary>
    internal class PrintSettingsXml
    {
        /// <summary>
        /// Three independent children, each of which can be null on its own.
        /// </summary>
        public HeaderFooterXml d;
        public PageMarginsXml e;
        public PageSetupXml f;
    }

    /// <summary>Made by ChartStylePart.CreateHeaderFooter.</summary>
    internal class HeaderFooterXml
    {
        /// <summary>
        /// j, k and l are plain strings, and m through r are six TextContentXml elements. Each of
        /// those can be built in one step with TextContentXml's string constructor.
        /// </summary>
        public string j;
        public string k;
        public string l;
        public TextContentXml m;
        public TextContentXml n;
        public TextContentXml o;
        public TextContentXml p;
        public TextContentXml q;
        public TextContentXml r;
    }

    /// <summary>Made by ChartStylePart.CreatePageMargins.</summary>
    internal class PageMarginsXml
    {
        /// <summary>
        /// Six BoxSizeInfo fields, g through l, and no strings, unlike PageSetupXml, which holds
        /// only strings.
        /// </summary>
        public BoxSizeInfo g;
        public BoxSizeInfo h;
        public BoxSizeInfo i;
        public BoxSizeInfo j;
        public BoxSizeInfo k;
        public BoxSizeInfo l;
    }

    /// <summary>Made by ChartStylePart.CreatePageSetup.</summary>
    internal class PageSetupXml
    {
        /// <summary>
        /// Nine plain strings. The letters skip m and n, going straight from l to o.
        /// </summary>
        public string l;
        public string o;
        public string p;
        public string q;
        public string r;
        public string s;
        public string t;
        public string u;
        public string v;
    }

    /// <summary>Made by ChartStylePart.CreateUserShapes.</summary>
    internal class UserShapesXml
    {
        /// <summary>
        /// A single string and no nested element.
        /// </summary>
        public string b;
    }
}

namespace GrapeCity.Documents.Excel.AutoIo.Drawing
{
    /// <summary>The relationships of a part (Relationships: its name, namespace and entries), made by
    /// ChartStylePart.CreateColorStyleRelationships.</summary>
    internal class RelationshipsXml
    {
        /// <summary>
        /// d and e are plain strings. f is an array, so its length is fixed once it is assigned.
        /// </summary>
        public string d;
        public string e;
        public RelationshipXml[] f;
    }

    /// <summary>A relationship (Relationship: its element name, id, type and target).</summary>
    internal class RelationshipXml
    {
        /// <summary>
        /// Four plain strings and no nested elements.
        /// </summary>
        public string f;
        public string g;
        public string h;
        public string i;
    }

    /// <summary>An element holding one text (a formula, a value, a header or footer).</summary>
    internal class TextContentXml
    {
        /// <summary>
        /// Leaves b null, for building with an object initializer or setting b later.
        /// </summary>
        public TextContentXml()
        {
        }

        /// <summary>
        /// Stores value as given, null included, so a field can be filled in one expression such as
        /// new TextContentXml(text).
        /// </summary>
        public TextContentXml(string value)
        {
            this.b = value;
        }

        /// <summary>
        /// Every single-text child in both namespaces uses this field. TextContentXml is the only
        /// class in this file with constructors.
        /// </summary>
        public string b;
    }

    /// <summary>A flag element holding "1" or "0".</summary>
    internal class FlagXml
    {
        /// <summary>
        /// On the chart side, this flag is reached only through ExtensionFlagXml b.
        /// </summary>
        public string b;
    }
}
