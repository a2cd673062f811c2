using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// An axis id of an extended chart's series (cx:axisId: val), which ties the series to the
    /// axis it is plotted on (a pareto line to its percentage axis).
    /// </summary>
    internal class DataLabelItem
    {
        public uint? b;

        public DataLabelItem Clone() => (DataLabelItem)this.MemberwiseClone();
    }

    /// <summary>A point in 3-D space (a:anchor of a backdrop): x, y and z in EMUs.</summary>
    internal class Point3D
    {
        public long d;
        public long e;
        public long f;
    }

    /// <summary>A vector in 3-D space (a:norm, a:up of a backdrop): dx, dy and dz in EMUs.</summary>
    internal class Vector3D
    {
        public long d;
        public long e;
        public long f;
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

    /// <summary>One cached string (CT_StrVal): its index and its text.</summary>
    internal class StringPoint
    {
        public string c;
        public uint d;
    }

    /// <summary>An unsigned number element (CT_UnsignedInt: val): an index, a count, a thickness.</summary>
    internal class UnsignedIntValue
    {
        public uint b;

        public static explicit operator UnsignedIntValue(int value) => new UnsignedIntValue { b = (uint)value };

        public static explicit operator UnsignedIntValue(uint value) => new UnsignedIntValue { b = value };
    }

    /// <summary>An axis id (CT_UnsignedInt: val) that ties axes and chart groups together.</summary>
    internal class IndexedItem
    {
        public uint b;
    }

    /// <summary>A number element (CT_Double: val).</summary>
    internal class DoubleValue
    {
        public double b;

        public static explicit operator DoubleValue(double value) => new DoubleValue { b = value };
    }

    /// <summary>layoutTarget (CT_LayoutTarget: val).</summary>
    internal class LayoutTargetElement
    {
        public LayoutTarget b = LayoutTarget.outer;
    }

    /// <summary>xMode, yMode, wMode, hMode (CT_LayoutMode: val).</summary>
    internal class LayoutModeElement
    {
        public LayoutMode b = LayoutMode.factor;
    }

    internal enum LayoutTarget
    {
        inner,
        outer,
    }

    internal enum LayoutMode
    {
        edge,
        factor,
    }

    /// <summary>rotX (CT_RotX: val, -90 to 90 degrees).</summary>
    internal class RotationXElement
    {
        public sbyte b;
    }

    /// <summary>hPercent (CT_HPercent: val, 5 to 500).</summary>
    internal class HeightPercentElement
    {
        public ushort b = 100;
    }

    /// <summary>rotY (CT_RotY: val, 0 to 360 degrees).</summary>
    internal class RotationYElement
    {
        public ushort b;
    }

    /// <summary>depthPercent (CT_DepthPercent: val, 20 to 2000).</summary>
    internal class DepthPercentElement
    {
        public ushort b = 100;
    }

    /// <summary>perspective (CT_Perspective: val, 0 to 240).</summary>
    internal class PerspectiveElement
    {
        public byte b = 30;
    }

    /// <summary>logBase (CT_LogBase: val, 2 to 1000).</summary>
    internal class LogBaseElement
    {
        public double b = 10;
    }

    /// <summary>orientation (CT_Orientation: val).</summary>
    internal class OrientationElement
    {
        public AxisOrientation b = AxisOrientation.minMax;
    }

    /// <summary>axPos (CT_AxPos: val).</summary>
    internal class AxisPositionElement
    {
        public AxisSide b;
    }

    /// <summary>majorTickMark, minorTickMark (CT_TickMark: val).</summary>
    internal class TickMarkElement
    {
        public TickMark2 b = TickMark2.cross;
    }

    /// <summary>tickLblPos (CT_TickLblPos: val).</summary>
    internal class TickLabelPositionElement
    {
        public TickLabelPosition2 b = TickLabelPosition2.nextTo;
    }

    /// <summary>crosses (CT_Crosses: val).</summary>
    internal class CrossesElement
    {
        public CrossesValue b = CrossesValue.autoZero;
    }

    /// <summary>crossBetween (CT_CrossBetween: val).</summary>
    internal class CrossBetweenElement
    {
        public CrossBetween b = CrossBetween.between;
    }

    /// <summary>majorUnit, minorUnit (CT_AxisUnit: val).</summary>
    internal class AxisUnitElement
    {
        public double b;
    }

    /// <summary>builtInUnit (CT_BuiltInUnit: val).</summary>
    internal class BuiltInUnitElement
    {
        public BuiltInUnit c = BuiltInUnit.thousands;

        public static explicit operator BuiltInUnitElement(BuiltInUnit unit) => new BuiltInUnitElement { c = unit };
    }

    /// <summary>lblAlgn (CT_LblAlgn: val).</summary>
    internal class LabelAlignmentElement
    {
        public LabelAlignment b = LabelAlignment.ctr;
    }

    /// <summary>lblOffset (CT_LblOffset: val, 0 to 1000 percent).</summary>
    internal class LabelOffsetElement
    {
        public ushort b = 100;
    }

    /// <summary>tickLblSkip, tickMarkSkip (CT_Skip: val, at least 1).</summary>
    internal class SkipElement
    {
        public int b = 1;
    }

    /// <summary>baseTimeUnit, majorTimeUnit, minorTimeUnit (CT_TimeUnit: val).</summary>
    internal class TimeUnitElement
    {
        public TimeUnit2 b = TimeUnit2.days;
    }

    internal enum AxisOrientation
    {
        maxMin,
        minMax,
    }

    internal enum AxisSide
    {
        b,
        l,
        r,
        t,
    }

    internal enum TickMark2
    {
        cross,
        @in,
        none,
        @out,
    }

    internal enum TickLabelPosition2
    {
        high,
        low,
        nextTo,
        none,
    }

    internal enum CrossesValue
    {
        autoZero,
        max,
        min,
    }

    internal enum CrossBetween
    {
        between,
        midCat,
    }

    internal enum BuiltInUnit
    {
        hundreds,
        thousands,
        tenThousands,
        hundredThousands,
        millions,
        tenMillions,
        hundredMillions,
        billions,
        trillions,
    }

    internal enum LabelAlignment
    {
        ctr,
        l,
        r,
    }

    internal enum TimeUnit2
    {
        days,
        months,
        years,
    }

    /// <summary>The marker of data points in a chart style (cs:dataPointMarkerLayout).</summary>
    internal class MarkerLayout
    {
        public ChartSymbol e = ChartSymbol.circle;
        /// <summary>size (2 to 72 points)</summary>
        public byte g = 5;

        public ChartSymbol Symbol
        {
            get { return this.e; }
            set { this.e = value; }
        }

        public int Size
        {
            get { return this.g; }
            set { this.g = (byte)value; }
        }

        public MarkerLayout Clone() => (MarkerLayout)this.MemberwiseClone();
    }

    /// <summary>The marker symbols (ST_MarkerStyle), named as the file names them.</summary>
    internal enum ChartSymbol
    {
        circle,
        dash,
        diamond,
        dot,
        none,
        picture,
        plus,
        square,
        star,
        triangle,
        x,
        auto,
    }

    /// <summary>
    /// A colour map override (CT_ColorMapping): the theme colour each scheme slot of the chart
    /// takes (bg1, tx1, bg2, tx2, accent1 to accent6, hlink, folHlink).
    /// </summary>
    internal partial class ColorMapOverride
    {
        public OoThemeColorKind o = OoThemeColorKind.lt1;
        public OoThemeColorKind p = OoThemeColorKind.dk1;
        public OoThemeColorKind q = OoThemeColorKind.lt2;
        public OoThemeColorKind r = OoThemeColorKind.dk2;
        public OoThemeColorKind s = OoThemeColorKind.accent1;
        public OoThemeColorKind t = OoThemeColorKind.accent2;
        public OoThemeColorKind u = OoThemeColorKind.accent3;
        public OoThemeColorKind v = OoThemeColorKind.accent4;
        public OoThemeColorKind w = OoThemeColorKind.accent5;
        public OoThemeColorKind x = OoThemeColorKind.accent6;
        public OoThemeColorKind y = OoThemeColorKind.hlink;
        public OoThemeColorKind z = OoThemeColorKind.folHlink;
    }

    /// <summary>
    /// A level of cached values of a dimension (cx:lvl). The values are not kept: they are read
    /// again from the dimension's cells.
    /// </summary>
    internal class DimensionLevelModel
    {
    }

    /// <summary>
    /// A level of a multi-level string cache. Its values are passed over when read, as the
    /// categories are read again from their cells.
    /// </summary>
    internal class Level
    {
    }

    /// <summary>The kinds of a string dimension (ST_StringDimensionType).</summary>
    internal enum LevelType
    {
        cat,
        colorStr,
        entityId,
    }

    /// <summary>
    /// Which theme font a font reference takes (ST_FontCollectionIndex: the major or minor font,
    /// or none).
    /// </summary>
    internal enum SurfaceSeriesModel
    {
        major,
        minor,
        none,
    }

    /// <summary>symbol (CT_MarkerStyle: val).</summary>
    internal class MarkerSymbolElement
    {
        public ChartSymbol b = ChartSymbol.none;

        public static explicit operator MarkerSymbolElement(ChartSymbol value) => new MarkerSymbolElement { b = value };
    }

    /// <summary>size (CT_MarkerSize: val, 2 to 72).</summary>
    internal class MarkerSizeElement
    {
        public byte b = 5;

        public static explicit operator MarkerSizeElement(int value) => new MarkerSizeElement { b = (byte)value };
    }

    /// <summary>trendlineType (CT_TrendlineType: val).</summary>
    internal class TrendlineTypeElement
    {
        public TrendlineKind c = TrendlineKind.linear;
    }

    /// <summary>order of a polynomial trendline (CT_Order: val, 2 to 6).</summary>
    internal class TrendlineOrderElement
    {
        public byte b = 2;
    }

    /// <summary>period of a moving average (CT_Period: val, at least 2).</summary>
    internal class TrendlinePeriodElement
    {
        public uint c = 2;
    }

    /// <summary>errDir (CT_ErrDir: val).</summary>
    internal class ErrorDirectionElement
    {
        public ErrorDirection b = ErrorDirection.y;
    }

    /// <summary>errBarType (CT_ErrBarType: val).</summary>
    internal class ErrorBarTypeElement
    {
        public ErrorBarKind b = ErrorBarKind.both;
    }

    /// <summary>errValType (CT_ErrValType: val).</summary>
    internal class ErrorValueTypeElement
    {
        public ErrorValueKind b = ErrorValueKind.fixedVal;
    }

    internal enum TrendlineKind
    {
        exp,
        linear,
        log,
        movingAvg,
        poly,
        power,
    }

    internal enum ErrorDirection
    {
        x,
        y,
    }

    internal enum ErrorBarKind
    {
        both,
        minus,
        plus,
    }

    internal enum ErrorValueKind
    {
        cust,
        fixedVal,
        percentage,
        stdDev,
        stdErr,
    }

    /// <summary>grouping of area and line charts (CT_Grouping: val).</summary>
    internal class GroupingElement
    {
        public ChartGrouping b = ChartGrouping.standard;
    }

    /// <summary>grouping of bar charts (CT_BarGrouping: val).</summary>
    internal class BarGroupingElement
    {
        public BarGrouping c = BarGrouping.clustered;
    }

    /// <summary>barDir (CT_BarDir: val).</summary>
    internal class BarDirectionElement
    {
        public BarDirection c = BarDirection.col;
    }

    /// <summary>gapWidth, gapDepth (CT_GapAmount: val, 0 to 500 percent).</summary>
    internal class GapAmountElement
    {
        public ushort b = 150;
    }

    /// <summary>overlap (CT_Overlap: val, -100 to 100 percent).</summary>
    internal class OverlapElement
    {
        public sbyte b;
    }

    /// <summary>shape of 3-D bars (CT_Shape: val).</summary>
    internal class FlowEnumElement
    {
        public BarShapeKind b = BarShapeKind.box;

        public static explicit operator FlowEnumElement(BarShapeKind value) => new FlowEnumElement { b = value };
    }

    /// <summary>firstSliceAng (CT_FirstSliceAng: val, 0 to 360 degrees).</summary>
    internal class FirstSliceAngleElement
    {
        public ushort b;
    }

    /// <summary>holeSize (CT_HoleSize: val, 1 to 90 percent).</summary>
    internal class HoleSizeElement
    {
        public byte b = 10;
    }

    /// <summary>ofPieType (CT_OfPieType: val).</summary>
    internal class OfPieTypeElement
    {
        public OfPieKind c = OfPieKind.pie;
    }

    /// <summary>splitType (CT_SplitType: val).</summary>
    internal class SplitTypeElement
    {
        public SplitKind b = SplitKind.auto;
    }

    /// <summary>custSplit (CT_CustSplit): the points of the second plot.</summary>
    internal class CustomSplitElement
    {
        public List<UnsignedIntValue> b = new List<UnsignedIntValue>();
    }

    /// <summary>secondPieSize (CT_SecondPieSize: val, 5 to 200 percent).</summary>
    internal class SecondPieSizeElement
    {
        public ushort b = 75;
    }

    /// <summary>radarStyle (CT_RadarStyle: val).</summary>
    internal class RadarStyleElement
    {
        public RadarStyle b = RadarStyle.standard;
    }

    /// <summary>scatterStyle (CT_ScatterStyle: val).</summary>
    internal class ScatterStyleElement
    {
        public ScatterStyle b = ScatterStyle.marker;
    }

    /// <summary>bubbleScale (CT_BubbleScale: val, 0 to 300 percent).</summary>
    internal class BubbleScalePercentElement
    {
        public uint b = 100;
    }

    /// <summary>sizeRepresents (CT_SizeRepresents: val).</summary>
    internal class SizeRepresentsElement
    {
        public SizeRepresents b = SizeRepresents.area;
    }

    internal enum ChartGrouping
    {
        percentStacked,
        standard,
        stacked,
    }

    internal enum BarGrouping
    {
        percentStacked,
        clustered,
        standard,
        stacked,
    }

    internal enum BarDirection
    {
        bar,
        col,
    }

    internal enum BarShapeKind
    {
        cone,
        coneToMax,
        box,
        cylinder,
        pyramid,
        pyramidToMax,
    }

    internal enum OfPieKind
    {
        pie,
        bar,
    }

    internal enum SplitKind
    {
        auto,
        cust,
        percent,
        pos,
        val,
    }

    internal enum RadarStyle
    {
        standard,
        marker,
        filled,
    }

    internal enum ScatterStyle
    {
        none,
        line,
        lineMarker,
        marker,
        smooth,
        smoothMarker,
    }

    internal enum SizeRepresents
    {
        area,
        w,
    }

    /// <summary>
    /// The head or tail end of a line (CT_LineEndProperties): the decoration (g, type), its width
    /// (i, w) and its length (k, len), each null where the file gives none. An end with no
    /// settings is the plain end (no arrow).
    /// </summary>
    internal class LineEndpoint
    {
        /// <summary>type</summary>
        public ArrowType? g;
        /// <summary>w</summary>
        public GrapeCity.Documents.Excel.ViewModel.ArrowWidth? i;
        /// <summary>len</summary>
        public GrapeCity.Documents.Excel.ViewModel.ArrowSize? k;
    }

    /// <summary>The decoration at a line's end (a:headEnd / a:tailEnd type).</summary>
    internal enum ArrowType
    {
        none,
        triangle,
        stealth,
        diamond,
        oval,
        arrow,
    }

    /// <summary>A percentage (CT_Percentage: val, in thousandths of a percent).</summary>
    internal class PercentageValue
    {
        public int b;
    }

    /// <summary>A flag element with one boolean value (val).</summary>
    internal class BooleanFlag
    {
        public bool b;
    }

    /// <summary>
    /// An extension of a drawing element's extension list (CT_OfficeArtExtension): its uri and
    /// the content the subtypes hold.
    /// </summary>
    internal class BlipFillItem
    {
        /// <summary>uri</summary>
        public string d;
    }

    /// <summary>
    /// The extension of a form control's shape that names the legacy shape it stands for
    /// (a14:compatExt spid, e.g. "_x0000_s1025").
    /// </summary>
    internal class ClientMacroObject : BlipFillItem
    {
        /// <summary>spid</summary>
        public string a;

        public string ShapeIdText
        {
            get { return this.a; }
            set { this.a = value; }
        }
    }

    /// <summary>Black and white modes (ST_BlackWhiteMode).</summary>
    internal enum BlackWhiteMode
    {
        clr,
        auto,
        gray,
        ltGray,
        invGray,
        grayWhite,
        blackGray,
        blackWhite,
        black,
        white,
        hidden,
    }

    /// <summary>Line caps (ST_LineCap).</summary>
    internal enum LineCapType
    {
        rnd,
        sq,
        flat,
    }

    /// <summary>Compound lines (ST_CompoundLine).</summary>
    internal enum CompoundLineType
    {
        sng,
        dbl,
        thickThin,
        thinThick,
        tri,
    }

    /// <summary>Pen alignments (ST_PenAlignment).</summary>
    internal enum PenAlignment
    {
        ctr,
        @in,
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

        /// <summary>A boolean element (val) holding a value.</summary>
        public static explicit operator BooleanValue(bool value) => new BooleanValue { c = value };
    }
}
