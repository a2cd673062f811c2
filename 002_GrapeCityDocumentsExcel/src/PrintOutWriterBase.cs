using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Prints a workbook on a printer through a PDF made by the exporter: a null index prints the
    /// active sheet's pages as its page setup gives them, an index that sheet. ae and Print are the
    /// two versions' names for the call; a writer is disposed after each print.
    /// </summary>
    internal abstract class PrintOutWriterBase : IDisposable
    {
        public abstract void PrintOut(Workbook workbook, PdfExporterBase exporter, PrintOutOptions options, int? index = null);

        public void ae(Workbook workbook, PdfExporterBase exporter, PrintOutOptions options, int? index)
        {
            PrintOut(workbook, exporter, options, index);
        }

        public void Print(Workbook workbook, PdfExporterBase exporter, PrintOutOptions options, int index)
        {
            PrintOut(workbook, exporter, options, index);
        }

        /// <summary>
        /// A writer that holds resources implements IDisposable again with its own Dispose; the
        /// base holds none.
        /// </summary>
        void IDisposable.Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
