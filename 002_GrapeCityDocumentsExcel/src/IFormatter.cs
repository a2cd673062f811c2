using System.Collections.Generic;
using GrapeCity.Documents.Excel.AutoIo.Styles;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A number format as the cells are shown through it: the text, sections, colour and alignment
    /// it gives a number or a text, and what kind of value it shows (dates, times, numbers, text).
    /// NumberFormatBase2 is the base of the formats that implement it.
    /// </summary>
    internal interface IFormatter
    {
        /// <summary>The format code.</summary>
        string Source { get; }

        ValueKind3 StorageType { get; }

        /// <summary>StorageType, under the name the value-type cache reads.</summary>
        ValueKind3 rz { get; }

        FormatResultKind ResultKind { get; }

        bool IsColorSection { get; }

        bool HasNumericOutput { get; }

        FormatResult Format(string value);

        FormatResult Format(double value);

        FormatResult Format(double value, bool setDatType);

        FormatResult Format(double value, RoundingMode resultMetadata, double originalValue);

        string FormatText(string value);

        IReadOnlyList<FormattedSection> GetSections(double value);

        string FormatNumber(double value);

        string FormatNumber(double value, out ColorName? color);

        string FormatNumber(double value, bool isLargeNumber);

        /// <summary>FormatNumber(value, isLargeNumber), under the name the chart labels call.</summary>
        string akp(double value, bool isLargeNumber);

        string FormatNumber(double value, RoundingMode resultMetadata, double originalValue);

        bool IsAlwaysVisible(double value);

        bool IsHidden(double value);

        bool IsBold(double value);

        bool IsEmpty(double value);

        ColorName? GetColor(double value);

        ColorName? GetColor(string value);

        HorizontalAlignment2 GetAlignment(double value);

        /// <summary>The format that applies to the value (the section the value falls in).</summary>
        IFormatter WithFormat(double value);

        FormatResultKind GetResultKind(double value);

        FormatResultKind GetResultKind(string value);
    }

    /// <summary>
    /// The room a formatted value has in its cell and the measure of its text, by which the General
    /// format rounds a number to fit the cell (CellSizeProvider measures in the cell's font).
    /// </summary>
    internal interface RoundingMode
    {
        double Width { get; }

        double Height { get; }

        /// <summary>Whether text wider than the cell is cut rather than rounded to fit.</summary>
        bool ClipsText { get; }

        double MeasureTextWidth(string text);

        SizeD MeasureText(string text);

        double MeasureSpanWidth(ICharSource source);
    }
}
