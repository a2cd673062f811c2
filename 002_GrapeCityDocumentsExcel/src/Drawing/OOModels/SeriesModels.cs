using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// The copy of a series model the series writes into when it must leave the loaded one as it
    /// is (a): a series of the same kind with its own lists of points, trendlines and error bars;
    /// the other parts are shared. It stands a level under SeriesBase, whose index field is 'a'
    /// as well.
    /// </summary>
    internal abstract class SeriesModel
    {
        public SeriesBase a()
        {
            SeriesBase copy = (SeriesBase)this.MemberwiseClone();
            SeriesBase source = (SeriesBase)this;
            copy.f = new List<DataPoint>(source.f);
            copy.r = new List<TrendlineElement>(source.r);
            copy.s = new List<ErrorBarsElement>(source.s);
            return copy;
        }
    }

    /// <summary>
    /// What every series of a chart part has (CT_SerShared and the common parts): index, order,
    /// name, shape properties, marker, data points, data labels, trendlines, error bars. A kind
    /// of series that gives one of these letters another meaning hides it; the writers reach the
    /// shared one through this type.
    /// </summary>
    internal class SeriesBase : SeriesModel
    {
        public UnsignedIntValue a;
        /// <summary>order</summary>
        public UnsignedIntValue b;
        public SeriesText2 c;
        public AxisStyle d;
        public MarkerElement e;
        public List<DataPoint> f = new List<DataPoint>();
        public DataLabels g;
        public List<TrendlineElement> r = new List<TrendlineElement>();
        public List<ErrorBarsElement> s = new List<ErrorBarsElement>();
        public ExtensionListWithFlag t;
    }

    /// <summary>A series with categories and values (cat, val).</summary>
    internal class CategoryData : SeriesBase
    {
        public new SeriesDataSource a;
        public new NumberSource b;

        /// <summary>A copy of the series; the parts it holds are shared.</summary>
        public CategoryData Clone()
        {
            var copy = (CategoryData)this.MemberwiseClone();
            copy.f = new List<DataPoint>(base.f);
            copy.r = new List<TrendlineElement>(this.r);
            copy.s = new List<ErrorBarsElement>(this.s);
            return copy;
        }
    }

    /// <summary>A series with x and y values (xVal, yVal).</summary>
    internal class ScatterData : SeriesBase
    {
        public new SeriesDataSource a;
        public new NumberSource b;
    }

    /// <summary>An area series (CT_AreaSer): how a picture fill is laid out.</summary>
    internal class PictureSeriesElement : CategoryData
    {
        /// <summary>pictureOptions</summary>
        public new PictureOptions a;
    }

    /// <summary>A bar series (CT_BarSer): invertIfNegative, how a picture fill is laid out, the bar shape.</summary>
    internal class BarSeriesElement : CategoryData
    {
        public new BooleanValue a;
        /// <summary>pictureOptions</summary>
        public new PictureOptions e;
        public new FlowEnumElement f;
    }

    /// <summary>A line series (CT_LineSer): smooth.</summary>
    internal class LineSeriesElement : CategoryData
    {
        public new BooleanValue b;
    }

    /// <summary>A scatter series (CT_ScatterSer): smooth.</summary>
    internal class ScatterSeriesElement : ScatterData
    {
        public new BooleanValue b;
    }

    /// <summary>A radar series (CT_RadarSer).</summary>
    internal class CategorySeriesElement : CategoryData
    {
    }

    /// <summary>A pie series (CT_PieSer): explosion.</summary>
    internal class PieSeriesElement : CategoryData
    {
        public new UnsignedIntValue a;
    }

    /// <summary>
    /// A bubble series (CT_BubbleSer): invertIfNegative, bubble sizes, 3-D bubbles.
    /// </summary>
    internal class BubbleSeriesElement : ScatterData
    {
        public new BooleanValue a;
        public new NumberSource c;
        public new BooleanValue d;
    }

    /// <summary>A surface series (CT_SurfaceSer).</summary>
    internal class RadarSeriesElement : CategoryData
    {
    }

    /// <summary>One data point's own format (CT_DPt).</summary>
    internal class DataPoint
    {
        public UnsignedIntValue i;
        /// <summary>invertIfNegative</summary>
        public BooleanValue j;
        public MarkerElement k;
        /// <summary>bubble3D</summary>
        public BooleanValue l;
        /// <summary>explosion</summary>
        public UnsignedIntValue m;
        public AxisStyle n;
        /// <summary>pictureOptions</summary>
        public PictureOptions o;
        public ExtensionListWithFlag p;

        /// <summary>A copy of the point's format; the parts it holds are shared.</summary>
        public DataPoint Clone() => (DataPoint)this.MemberwiseClone();
    }

    /// <summary>A marker (CT_Marker): symbol, size, shape properties.</summary>
    internal class MarkerElement
    {
        public MarkerSymbolElement e;
        public MarkerSizeElement f;
        public AxisStyle g;
        public ExtensionListWithFlag h;
    }

    /// <summary>A trendline (CT_Trendline).</summary>
    internal class TrendlineElement
    {
        public string m;
        public AxisStyle n;
        public TrendlineTypeElement o;
        public TrendlineOrderElement p;
        public TrendlinePeriodElement q;
        /// <summary>forward</summary>
        public DoubleValue r;
        /// <summary>backward</summary>
        public DoubleValue s;
        /// <summary>intercept</summary>
        public DoubleValue t;
        /// <summary>dispRSqr</summary>
        public BooleanValue u;
        /// <summary>dispEq</summary>
        public BooleanValue v;
        public TrendlineLabelElement w;
        public ExtensionListWithFlag x;
    }

    /// <summary>A trendline's label (CT_TrendlineLbl).</summary>
    internal class TrendlineLabelElement
    {
        public ChartLayout g;
        public SeriesText h;
        public ChartNumberFormat i;
        public AxisStyle j;
        public TextPropertiesModel k;
        public ExtensionListWithFlag l;
    }

    /// <summary>Error bars (CT_ErrBars).</summary>
    internal class ErrorBarsElement
    {
        public ErrorDirectionElement j;
        public ErrorBarTypeElement k;
        public ErrorValueTypeElement l;
        /// <summary>noEndCap</summary>
        public BooleanValue m;
        /// <summary>plus</summary>
        public NumberSource n;
        /// <summary>minus</summary>
        public NumberSource o;
        /// <summary>val</summary>
        public DoubleValue p;
        public AxisStyle q;
        public ExtensionListWithFlag r;
    }

    /// <summary>A series name (CT_SerTx): a string reference or the text itself.</summary>
    internal class SeriesText2
    {
        public StringReference c;
        public string d;
    }

    /// <summary>
    /// Categories or x values (CT_AxDataSource): a multi-level string, number or string
    /// reference, or literal numbers or strings.
    /// </summary>
    internal class SeriesDataSource
    {
        public MultiLevelStringReference f;
        public NumberReference g;
        public NumberCache h;
        public StringReference i;
        public StringCache j;
    }

    /// <summary>A multi-level string reference (CT_MultiLvlStrRef).</summary>
    internal class MultiLevelStringReference
    {
        public string d;
        public MultiLevelStringCache e;
        public ExtensionListWithFlag f;
    }

    /// <summary>A multi-level string cache (CT_MultiLvlStrData): point count and the levels.</summary>
    internal class MultiLevelStringCache
    {
        public UnsignedIntValue d;
        public List<StringCache> e = new List<StringCache>();
        public ExtensionListWithFlag f;
    }

    /// <summary>
    /// The data labels of a series or a chart group (CT_DLbls): single labels and what all show.
    /// </summary>
    internal class DataLabels
    {
        public List<ChartDataLabel> a = new List<ChartDataLabel>();
        /// <summary>showLeaderLines</summary>
        public BooleanValue b;
        /// <summary>leaderLines</summary>
        public ChartLines c;
        public DataLabelExtensionListModel d;
        /// <summary>delete</summary>
        public BooleanValue n;
        public ChartNumberFormat o;
        public AxisStyle p;
        public TextPropertiesModel q;
        public DataLabelPositionValue r;
        /// <summary>showLegendKey</summary>
        public BooleanValue s;
        /// <summary>showVal</summary>
        public BooleanValue t;
        /// <summary>showCatName</summary>
        public BooleanValue u;
        /// <summary>showSerName</summary>
        public BooleanValue v;
        /// <summary>showPercent</summary>
        public BooleanValue w;
        /// <summary>showBubbleSize</summary>
        public BooleanValue x;
        /// <summary>separator</summary>
        public string y;
        public ShapeFlags z;
    }

    /// <summary>One data label (CT_DLbl).</summary>
    internal class ChartDataLabel
    {
        public UnsignedIntValue a;
        public ChartLayout b;
        public SeriesText c;
        public ChartExtensionListModel d;
        /// <summary>delete</summary>
        public BooleanValue n;
        public ChartNumberFormat o;
        public AxisStyle p;
        public TextPropertiesModel q;
        public DataLabelPositionValue r;
        public BooleanValue s;
        public BooleanValue t;
        public BooleanValue u;
        public BooleanValue v;
        public BooleanValue w;
        public BooleanValue x;
        public string y;
    }

    /// <summary>dLblPos (CT_DLblPos: val).</summary>
    internal class DataLabelPositionValue
    {
        public DataLabelPosition2 b;
    }

    /// <summary>
    /// Where data labels stand (ST_DLblPos, in its order; the chart part reads and the chart
    /// style part writes the names, the workbook JSON the numbers).
    /// </summary>
    internal enum DataLabelPosition2
    {
        bestFit,
        b,
        ctr,
        inBase,
        inEnd,
        l,
        outEnd,
        r,
        t,
    }

    /// <summary>The extensions of a data label (extLst).</summary>
    internal class ChartExtensionListModel
    {
        public List<ChartExtensionModel> c = new List<ChartExtensionModel>();
        /// <summary>Whether the list was read from the file.</summary>
        public bool d;
    }

    /// <summary>
    /// One extension of a data label: its layout, whether its text comes from a cell range, its
    /// uri.
    /// </summary>
    internal class ChartExtensionModel
    {
        public ChartLayout e;
        /// <summary>dlblFieldTable</summary>
        public DataLabelFieldTable f;
        /// <summary>showDataLabelsRange</summary>
        public BooleanValue g;
        /// <summary>uri</summary>
        public string h;
    }

    /// <summary>The extensions of a series' data labels (extLst).</summary>
    internal class DataLabelExtensionListModel
    {
        public List<DataLabelExtensionModel> c = new List<DataLabelExtensionModel>();
        public bool d;
    }

    /// <summary>
    /// One extension of the data labels of a series: layout, whether the labels show a cell
    /// range, leader lines, uri.
    /// </summary>
    internal class DataLabelExtensionModel
    {
        public ChartLayout g;
        /// <summary>showDataLabelsRange</summary>
        public BooleanValue h;
        /// <summary>showLeaderLines</summary>
        public BooleanValue i;
        /// <summary>leaderLines</summary>
        public ChartLines j;
        public AxisStyle k;
        /// <summary>uri</summary>
        public string l;
    }
}
