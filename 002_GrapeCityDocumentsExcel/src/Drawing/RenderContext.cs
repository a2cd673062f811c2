// The context drawings and charts are read from and written to their part models with is what
// gives them the workbook's culture: ICultureProvider (IWorksheet3.cs), which the workbook
// (IWorkbook2) is. Part of the drawing code names it RenderContext.
global using RenderContext = GrapeCity.Documents.Excel.ICultureProvider;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The context a chart series falls back on when it belongs to no sheet or workbook: the
    /// invariant culture.
    /// </summary>
    internal static class FallbackCulture
    {
        public static readonly ICultureProvider Invariant = new InvariantContext();

        private sealed class InvariantContext : ICultureProvider
        {
            public FormatContext Culture => FormatContext.Invariant;
        }
    }
}
