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
        public flr x;
        /// <summary>delete</summary>
        public BooleanValue y;
        public fkt z;
        /// <summary>majorGridlines</summary>
        public fji aa;
        /// <summary>minorGridlines</summary>
        public fji ab;
        public fhb ac;
        public fhw ad;
        /// <summary>majorTickMark</summary>
        public fkz ae;
        /// <summary>minorTickMark</summary>
        public fkz af;
        public flb ag;
        public AxisStyle ah;
        public TextPropertiesModel ai;
        /// <summary>crosses (where crossesAt is not given)</summary>
        public fkv aj;
        /// <summary>crossesAt</summary>
        public ffz ak;
        public ExtensionListWithFlag al;
        /// <summary>The kind of an extended chart's axis (cx:axis): category or value.</summary>
        public flu u;
    }

    /// <summary>The kinds of an extended chart's axis: its categories (Ary) or its values.</summary>
    internal enum flu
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
        public fkx a;
        /// <summary>majorUnit</summary>
        public flf b;
        /// <summary>minorUnit</summary>
        public flf c;
        public fln d;
    }

    /// <summary>A category axis (CT_CatAx): label alignment, offset and skips.</summary>
    internal class CategoryAxis : Axis2
    {
        /// <summary>auto</summary>
        public BooleanValue a;
        public fhy b;
        public fls c;
        /// <summary>tickLblSkip</summary>
        public flc d;
        /// <summary>tickMarkSkip</summary>
        public flc e;
        /// <summary>noMultiLvlLbl</summary>
        public BooleanValue f;
    }

    /// <summary>A date axis (CT_DateAx): its base time unit and its major and minor units.</summary>
    internal class DateAxis : Axis2
    {
        /// <summary>auto</summary>
        public BooleanValue a;
        public fls b;
        /// <summary>baseTimeUnit</summary>
        public fle c;
        /// <summary>majorUnit</summary>
        public flf d;
        /// <summary>majorTimeUnit</summary>
        public fle e;
        /// <summary>minorUnit</summary>
        public flf f;
        /// <summary>minorTimeUnit</summary>
        public fle g;
    }

    /// <summary>A series (depth) axis (CT_SerAx): its label and mark skips.</summary>
    internal class SeriesAxis : Axis2
    {
        /// <summary>tickLblSkip</summary>
        public flc a;
        /// <summary>tickMarkSkip</summary>
        public flc b;
    }

    /// <summary>The scaling of an axis (CT_Scaling): log base, orientation, maximum, minimum.</summary>
    internal class flr
    {
        public flq f;
        public flp g;
        /// <summary>max</summary>
        public ffz h;
        /// <summary>min</summary>
        public ffz i;
        public ExtensionListWithFlag j;
    }

    /// <summary>
    /// The display units of a value axis (CT_DispUnits): a custom unit or a built-in one, and
    /// the units label.
    /// </summary>
    internal class fln
    {
        /// <summary>custUnit</summary>
        public ffz e;
        public flh f;
        public flm g;
        public ExtensionListWithFlag h;

        /// <summary>A copy of the display units; the label and extensions are shared.</summary>
        public fln a() => (fln)this.MemberwiseClone();
    }

    /// <summary>The display units label (CT_DispUnitsLbl): layout, text, properties.</summary>
    internal class flm
    {
        public fha e;
        public SeriesText f;
        public AxisStyle g;
        public TextPropertiesModel h;

        /// <summary>A copy of the label; its parts are shared.</summary>
        public flm a() => (flm)this.MemberwiseClone();
    }
}
