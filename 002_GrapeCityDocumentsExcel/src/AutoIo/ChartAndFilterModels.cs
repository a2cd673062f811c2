// ColorValue2 and CellStyleExtension are AutoIo.ElementModel under other names: the number-or-text
// value of the JSON files (a pivot filter's field and id, a colour's number, a timeline's ids,
// a cell type's boxSize: a number or "auto", TextLayoutHelper; the chartex writer's values).
global using ColorValue2 = GrapeCity.Documents.Excel.AutoIo.ElementModel;
global using CellStyleExtension = GrapeCity.Documents.Excel.AutoIo.ElementModel;
// The chart animation's hover style, named from outside the AutoIo.Chart namespace (ChartParts.cs
// AnimationModel, ChartXmlWriter.WriteHoverStyle).
global using HoverStyleModel = GrapeCity.Documents.Excel.AutoIo.Chart.HoverStyleModel;

using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel.AutoIo
{
    /// <summary>
    /// An integer-or-text value of the JSON files (a pivot filter's field and id, a colour's
    /// number, a timeline's ids, a cell type's box size): IntegerValue (c) when it is a number,
    /// StringValue (d, TextValue, Value) otherwise; the writer takes the integer first.
    /// </summary>
    internal class ElementModel
    {
        public long? c;

        public string d;

        public long? IntegerValue { get => c; set => c = value; }

        public string StringValue { get => d; set => d = value; }

        public string TextValue { get => d; set => d = value; }

        public string Value { get => d; set => d = value; }

        public override string ToString() => c.HasValue ? c.Value.ToString(CultureInfo.InvariantCulture) : d;

        /// <summary>A number's invariant text, as the chart part elements hold their values (signed or unsigned up to uint).</summary>
        public static string ToInvariantText(long value) => value.ToString(CultureInfo.InvariantCulture);

        /// <summary>A value holding the number.</summary>
        public static ElementModel FromInt(int value) => new ElementModel { c = value };

        public static ElementModel FromId(long value) => new ElementModel { c = value };

        /// <summary>The value: its number when it has one, else its text (null for no value).</summary>
        public static object GetValue(ElementModel value)
        {
            if (value == null)
            {
                return null;
            }
            return value.c.HasValue ? (object)value.c.Value : value.d;
        }

        /// <summary>
        /// The value as a whole number: its number, or its text read as one (0 for no value or a
        /// text that is no whole number).
        /// </summary>
        public static int ToInt(ElementModel value)
        {
            if (value == null)
            {
                return 0;
            }
            if (value.c.HasValue)
            {
                return (int)value.c.Value;
            }
            int number;
            return int.TryParse(value.d, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? number : 0;
        }
    }
}

namespace GrapeCity.Documents.Excel.AutoIo.TimelineCache
{
    /// <summary>PivotFilter as WritePivotFilter writes it, field by field.</summary>
    internal class PivotFilter
    {
        /// <summary>"useWholeDay"</summary>
        public string UseWholeDay;

        /// <summary>"fld"</summary>
        public ColorValue2 Fld;

        /// <summary>"id"</summary>
        public ColorValue2 Id;

        /// <summary>"autoFilter"</summary>
        public AutoFilter AutoFilter;

        // The same values under the letters the timeline cache part's schema names them by.
        public string e { get => UseWholeDay; set => UseWholeDay = value; }

        public ColorValue2 f { get => Fld; set => Fld = value; }

        public ColorValue2 g { get => Id; set => Id = value; }

        public AutoFilter h { get => AutoFilter; set => AutoFilter = value; }
    }

    /// <summary>CustomFilters as WriteCustomFilters writes it, field by field.</summary>
    internal class CustomFilters
    {
        /// <summary>"and"</summary>
        public string And;

        /// <summary>"customFilter"</summary>
        public IReadOnlyList<CustomFilter> CustomFilter;


        // The same values under the letters the timeline cache part's schema names them by.
        public string c { get => And; set => And = value; }

        public IReadOnlyList<CustomFilter> d { get => CustomFilter; set => CustomFilter = value; }
    }
}

namespace GrapeCity.Documents.Excel.AutoIo.Chart
{
    /// <summary>HoverStyleModel as WriteHoverStyle writes it, field by field.</summary>
    internal class HoverStyleModel
    {
        public BorderStyleModel i;

        /// <summary>"color"</summary>
        public string g;

        /// <summary>"transparency"</summary>
        public double? h;

        /// <summary>"applyHoverStyle"</summary>
        public bool? f;

        public SymbolStyleModel j;

    }

    /// <summary>BorderStyleModel as WriteBorderStyle writes it, field by field.</summary>
    internal class BorderStyleModel
    {
        /// <summary>"width"</summary>
        public double? e;

        /// <summary>"color"</summary>
        public string f;

        /// <summary>"transparency"</summary>
        public double? g;

        /// <summary>"dashStyle"</summary>
        public int? h;

    }

    /// <summary>SymbolStyleModel as WriteSymbolStyle writes it, field by field.</summary>
    internal class SymbolStyleModel
    {
        /// <summary>"color"</summary>
        public string d;

        /// <summary>"transparency"</summary>
        public double? e;

        public BorderStyleModel f;

    }
}

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// ColorValueModel as WriteColorValue writes it, field by field: a chart style colour (cs:styleClr)
    /// and its colour changes (tint, lumMod ...), each kind in the order it comes, as the other
    /// colour classes keep them.
    /// </summary>
    internal class ColorValueModel : GrapeCity.Documents.Excel.ColorTransformLists
    {
        /// <summary>"val"</summary>
        public string bf;

    }
}
