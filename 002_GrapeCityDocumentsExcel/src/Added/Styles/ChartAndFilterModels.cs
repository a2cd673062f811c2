using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// An integer-or-text value of the JSON files (a pivot filter's field and id, a colour's
    /// number): IntegerValue (c) when it is a number, StringValue (d, TextValue) otherwise; the
    /// writer takes the integer first.
    /// </summary>
    internal class ColorValue2
    {
        public long? c;

        public string d;

        public long? IntegerValue { get => c; set => c = value; }

        public string StringValue { get => d; set => d = value; }

        public string TextValue { get => d; set => d = value; }

        public override string ToString() => c.HasValue ? c.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : d;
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

    }

    /// <summary>CustomFilters as WriteCustomFilters writes it, field by field.</summary>
    internal class CustomFilters
    {
        /// <summary>"and"</summary>
        public string And;

        /// <summary>"customFilter"</summary>
        public IReadOnlyList<CustomFilter> CustomFilter;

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
    /// <summary>ColorValueModel as WriteColorValue writes it, field by field.</summary>
    internal class ColorValueModel
    {
        /// <summary>"val"</summary>
        public string bf;

    }
}
