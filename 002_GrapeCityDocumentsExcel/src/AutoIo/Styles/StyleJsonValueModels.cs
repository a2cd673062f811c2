using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.AutoIo.Styles
{
    // The smaller JSON objects of the style files that the style serializer (AutoIo/StyleJsonSerializer.cs)
    // writes, field by field under its letters, each with the JSON key it is written under. Outside this
    // namespace their names are taken by the model's own classes (PatternFill, GradientStop2, TextStyle,
    // DateRange, ColorScaleRule, ItemEntry), so the serializer names them Styles.X.

    /// <summary>The "patternFill" object of a cell style's back colour.</summary>
    internal class PatternFill
    {
        /// <summary>"type": the pattern's number.</summary>
        public int? d;

        /// <summary>"patternColor"</summary>
        public string e;

        /// <summary>"backgroundColor"</summary>
        public string f;
    }

    /// <summary>A stop of a gradient back colour.</summary>
    internal class GradientStop2
    {
        /// <summary>"color"</summary>
        public string c;

        /// <summary>"position": 0 to 1 along the gradient.</summary>
        public double? d;
    }

    /// <summary>The text style of a cell type's part (a tier of a date picker, a tab's caption).</summary>
    internal class TextStyle
    {
        /// <summary>"font": the CSS font text.</summary>
        public string d;

        /// <summary>"color"</summary>
        public string e;

        /// <summary>"textDecoration": the underline and strike-through bits.</summary>
        public int? f;
    }

    /// <summary>A span of dates ("start", "end"), as a date value of a cell type may be written.</summary>
    internal class DateRange
    {
        /// <summary>"start"</summary>
        public string c;

        /// <summary>"end"</summary>
        public string d;
    }

    /// <summary>A colour scale of a cell type's option: its name and colours.</summary>
    internal class ColorScaleRule
    {
        /// <summary>"name"</summary>
        public string d;

        /// <summary>"colors"</summary>
        public IReadOnlyList<StyleLink> e;

        /// <summary>"needScaleColor"</summary>
        public bool? f;
    }

    /// <summary>An item of a list: a text/value pair (c) or a plain text (d); the pair wins when both are set.</summary>
    internal class ItemEntry
    {
        public TextValuePair c;

        public string d;
    }

    /// <summary>"calendarPage" of a date-time picker: the page it opens on.</summary>
    internal enum CalendarPageKind
    {
        Year = 1,
        Month = 2,
        Day = 3,
    }

    /// <summary>"startDay" of a date-time picker's calendar: the first day of the week.</summary>
    internal enum StartDayKind
    {
        Monday = 1,
        Tuesday = 2,
        Wednesday = 3,
        Thursday = 4,
        Friday = 5,
        Saturday = 6,
        Sunday = 7,
    }

    /// <summary>"valueType" of a list's items and of a picker: how the chosen value is kept.</summary>
    internal enum ValueTypeKind
    {
        String = 0,
        Number = 1,
        Boolean = 2,
        DateTime = 3,
    }

    /// <summary>"displayAs" of a list layout: the items shown in a row, a popup or a tree.</summary>
    internal enum DisplayAsKind
    {
        Inline = 0,
        Popup = 1,
        Tree = 2,
    }
}
