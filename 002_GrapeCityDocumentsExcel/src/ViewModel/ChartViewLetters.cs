
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// The letters the chart option builders (ChartOptionsBuilder, ChartOptionBuilder) read the
    /// chart, format and workbook classes by; each stands under its full name.
    /// </summary>
    internal static class ChartViewLetters
    {
        extension(SpreadsheetDocument document)
        {
            /// <summary>The number format of a format code in the workbook's culture (GetFormatter).</summary>
            public TextFormatter arz(string formatCode) => document.GetFormatter(formatCode);

            /// <summary>The colour a stored colour stands for in the workbook's palette and theme, with its tint (WorkbookContext.GetColorValue).</summary>
            public ColorValue ResolveColor(ThemeColor2 color) => document.Events.GetColorValue(color);
        }

        extension(IFormatter formatter)
        {
            /// <summary>The colour the format gives a value ([Red] ...; null: none), GetColor.</summary>
            public ColorName? akn(double value) => formatter.GetColor(value);
        }

        extension(AxisNumberFormat tickLabels)
        {
            /// <summary>The tick labels' number format code (FormatCode).</summary>
            public string NumberFormat => tickLabels.FormatCode;

            /// <summary>Whether the number format follows the source cells (LinkedToSource).</summary>
            public bool IsNumberFormatLinked => tickLabels.LinkedToSource;

            /// <summary>The tick labels' font (FontFormat).</summary>
            public IFontFormat Font => tickLabels.FontFormat;

            /// <summary>Whether the labels are turned by an angle of their own (their text body's rotation is set).</summary>
            public bool HasCustomAngle => tickLabels.Scale != 0;

            /// <summary>The labels' rotation in degrees (the text body's rotation, Scale).</summary>
            public double Angle => tickLabels.Scale;
        }

        extension(PointMetaCollection points)
        {
            /// <summary>The number of the series' points (a).</summary>
            public int Count => points.PointCount;
        }

        extension(GrapeCity.Documents.Excel.Drawing.OOModels.DoubleValue number)
        {
            /// <summary>The number a layout element gives (b).</summary>
            public double Value => number.b;
        }

        extension(ProtectionSettings protection)
        {
            /// <summary>Whether the sheet is protected (the "sheet" flag).</summary>
            public bool IsEnabled => protection.AllowFormatCells;
        }

        /// <summary>
        /// A series' trendlines are handed out as an enumerator (TrendlineCollection.a()); the
        /// builders walk them with foreach.
        /// </summary>
        public static IEnumerator<ChartTrendline> GetEnumerator(this IEnumerator<ChartTrendline> trendlines) => trendlines;
    }
}
