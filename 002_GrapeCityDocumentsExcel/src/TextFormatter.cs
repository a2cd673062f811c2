// NumberFormatter is TextFormatter under the view model's name: the cell formatter the workbook's
// format cache hands out (CellTextElement, PrintRegion, CellIconRenderer, CellContentBase:
// Book.bx_.bi(code), akr the text of a value, HasColor, GetColor).
global using NumberFormatter = GrapeCity.Documents.Excel.TextFormatter;

using System.Collections.Concurrent;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A cell number format as the sheet applies it (what the workbook's format cache hands out
    /// for a format code): the text of a value (aki), the colour of its section (akj), whether any
    /// section has a colour (rt). The layout of values is NumberFormatEngine's.
    /// </summary>
    internal sealed partial class TextFormatter
    {
        private readonly NumberFormatEngine engine;

        public TextFormatter(string formatCode, FormatContext culture)
        {
            engine = new NumberFormatEngine(formatCode, culture);
            Culture = culture ?? FormatContext.Invariant;
        }

        public FormatContext Culture { get; }

        /// <summary>The format code.</summary>
        public string Source => engine.Code;

        public string FormatCode => engine.Code;

        /// <summary>Whether a section of the format gives a colour.</summary>
        public bool rt => engine.HasColor;

        public bool HasColor => engine.HasColor;

        public bool IsDateTime => engine.IsDateTime;

        public bool IsText => engine.IsText;

        public bool IsGeneral => engine.IsGeneral;

        /// <summary>The text the format gives a cell value (number, date, text, logical).</summary>
        public string aki(object value)
        {
            return engine.Format(value);
        }

        /// <summary>The text of a value, the General format fitting a number into width characters (0: no limit).</summary>
        public string aki(object value, double width)
        {
            return engine.Format(value, width);
        }

        public string Format(object value) => engine.Format(value);

        /// <summary>The text of a cell value, as the view model names it.</summary>
        public string akr(object value) => engine.Format(value);

        public string FormatValue(double value) => engine.FormatNumber(value);

        /// <summary>The colour the format's section for the value gives, if any.</summary>
        public ColorName? akj(object value)
        {
            return engine.GetColor(value);
        }

        public ColorName? GetColor(object value) => engine.GetColor(value);

        /// <summary>The format itself (the form the sheet asks for to test values against it).</summary>
        public TextFormatter GetFormatter() => this;

        /// <summary>Whether the format shows the number as a date or a time.</summary>
        public bool IsDateTimeFormat(double value) => engine.IsDateFor(value);
    }

    /// <summary>
    /// The workbook's cache of number formats by format code and culture (the format hub the
    /// sheets ask with aky): a format code is parsed once per culture.
    /// </summary>
    internal sealed partial class NumberFormatCache
    {
        private readonly ConcurrentDictionary<(string, string), TextFormatter> formats = new ConcurrentDictionary<(string, string), TextFormatter>();

        /// <summary>The format of the code under the culture (General for a null or empty code).</summary>
        public TextFormatter aky(string formatCode, FormatContext culture)
        {
            string code = string.IsNullOrEmpty(formatCode) ? "General" : formatCode;
            FormatContext context = culture ?? FormatContext.Invariant;
            return formats.GetOrAdd((code, context.k ?? string.Empty), key => new TextFormatter(code, context));
        }

        public TextFormatter GetFormatter(string formatCode, FormatContext culture) => aky(formatCode, culture);

        public TextFormatter Parse(string formatCode, FormatContext culture) => aky(formatCode, culture);

        /// <summary>aky under the name the TEXT function's format cache is called by.</summary>
        public TextFormatter akx(string formatCode, FormatContext culture) => aky(formatCode, culture);
    }
}
