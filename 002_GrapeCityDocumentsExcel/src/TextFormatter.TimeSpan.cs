namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// What kind of value a number format makes of a number, as the sheet's value reads ask it
    /// (Worksheet2's GetValues arrays and CreateNumberRef): a time of day or elapsed time (a time
    /// format without date parts) or a date.
    /// </summary>
    internal sealed partial class TextFormatter
    {
        /// <summary>Whether the format shows the number as a time without a date (a TimeSpan value).</summary>
        public bool IsTimeSpanFormat(double value) => engine.IsDateFor(value) && !engine.HasDateParts;
    }
}
