using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// What every axis of a chart part has (CT_AxShared): its id and the id of the axis it
    /// crosses, scaling, whether it is deleted, its side, gridlines, title, number format, tick
    /// marks and labels, shape and text properties, and where it crosses.
    /// </summary>
    internal abstract class Axis2
    {
        public IndexedItem v;
        /// <summary>crossAx</summary>
        public IndexedItem w;
        public AxisScaling x;
        /// <summary>delete</summary>
        public BooleanValue y;
        public AxisPositionElement z;
        /// <summary>majorGridlines</summary>
        public ChartLines aa;
        /// <summary>minorGridlines</summary>
        public ChartLines ab;
        public ChartTitleModel ac;
        public ChartNumberFormat ad;
        /// <summary>majorTickMark</summary>
        public TickMarkElement ae;
        /// <summary>minorTickMark</summary>
        public TickMarkElement af;
        public TickLabelPositionElement ag;
        public AxisStyle ah;
        public TextPropertiesModel ai;
        /// <summary>crosses (where crossesAt is not given)</summary>
        public CrossesElement aj;
        /// <summary>crossesAt</summary>
        public DoubleValue ak;
        public ExtensionListWithFlag al;
        /// <summary>The kind of an extended chart's axis (cx:axis): category or value.</summary>
        public ChartExAxisKind u;
    }

    /// <summary>The kinds of an extended chart's axis: its categories (Ary) or its values.</summary>
    internal enum ChartExAxisKind
    {
        Ary,
        Value,
    }

    /// <summary>
    /// An axis of an extended chart (cx:axis): its id (h) and its category scaling (a, with the gap
    /// between the bars) or value scaling (b: maximum, minimum, major and minor unit; null where
    /// automatic).
    /// </summary>
    internal class fpf : Axis2
    {
        public ChartExCategoryScaling a;
        public ChartExValueScaling b;
        /// <summary>id</summary>
        public uint h;
    }

    /// <summary>The category scaling of an extended chart's axis (cx:catScaling): the gap width, null where automatic.</summary>
    internal class ChartExCategoryScaling
    {
        public double? GapWidth;
    }

    /// <summary>The value scaling of an extended chart's axis (cx:valScaling): bounds and units, null where automatic.</summary>
    internal class ChartExValueScaling
    {
        public double? Maximum;
        public double? Minimum;
        public double? MajorUnit;
        public double? MinorUnit;
    }

    /// <summary>A value axis (CT_ValAx): how it crosses between categories, its units.</summary>
    internal class ValueAxis : Axis2
    {
        public CrossBetweenElement a;
        /// <summary>majorUnit</summary>
        public AxisUnitElement b;
        /// <summary>minorUnit</summary>
        public AxisUnitElement c;
        public DisplayUnits d;
    }

    /// <summary>A category axis (CT_CatAx): label alignment, offset and skips.</summary>
    internal class CategoryAxis : Axis2
    {
        /// <summary>auto</summary>
        public BooleanValue a;
        public LabelAlignmentElement b;
        public LabelOffsetElement c;
        /// <summary>tickLblSkip</summary>
        public SkipElement d;
        /// <summary>tickMarkSkip</summary>
        public SkipElement e;
        /// <summary>noMultiLvlLbl</summary>
        public BooleanValue f;
    }

    /// <summary>A date axis (CT_DateAx): its base time unit and its major and minor units.</summary>
    internal class DateAxis : Axis2
    {
        /// <summary>auto</summary>
        public BooleanValue a;
        public LabelOffsetElement b;
        /// <summary>baseTimeUnit</summary>
        public TimeUnitElement c;
        /// <summary>majorUnit</summary>
        public AxisUnitElement d;
        /// <summary>majorTimeUnit</summary>
        public TimeUnitElement e;
        /// <summary>minorUnit</summary>
        public AxisUnitElement f;
        /// <summary>minorTimeUnit</summary>
        public TimeUnitElement g;
    }

    /// <summary>A series (depth) axis (CT_SerAx): its label and mark skips.</summary>
    internal class SeriesAxis : Axis2
    {
        /// <summary>tickLblSkip</summary>
        public SkipElement a;
        /// <summary>tickMarkSkip</summary>
        public SkipElement b;
    }

    /// <summary>The scaling of an axis (CT_Scaling): log base, orientation, maximum, minimum.</summary>
    internal class AxisScaling
    {
        public LogBaseElement f;
        public OrientationElement g;
        /// <summary>max</summary>
        public DoubleValue h;
        /// <summary>min</summary>
        public DoubleValue i;
        public ExtensionListWithFlag j;
    }

    /// <summary>
    /// The display units of a value axis (CT_DispUnits): a custom unit or a built-in one, and
    /// the units label.
    /// </summary>
    internal class DisplayUnits
    {
        /// <summary>custUnit</summary>
        public DoubleValue e;
        public BuiltInUnitElement f;
        public DisplayUnitsLabel g;
        public ExtensionListWithFlag h;

        /// <summary>A copy of the display units; the label and extensions are shared.</summary>
        public DisplayUnits a() => (DisplayUnits)this.MemberwiseClone();
    }

    /// <summary>The display units label (CT_DispUnitsLbl): layout, text, properties.</summary>
    internal class DisplayUnitsLabel
    {
        public ChartLayout e;
        public SeriesText f;
        public AxisStyle g;
        public TextPropertiesModel h;

        /// <summary>A copy of the label; its parts are shared.</summary>
        public DisplayUnitsLabel a() => (DisplayUnitsLabel)this.MemberwiseClone();
    }
}
