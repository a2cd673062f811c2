// The workbook makes its template runner as 'new TemplateHost(spreadsheet)' (Workbook.ProcessTemplateInternal)
// and keeps it as SpreadsheetDocument.TemplateProcessor: it is the host of the template processor,
// TemplateHost.
global using TemplateHost = GrapeCity.Documents.Excel.Template.TemplateHost;

using System.Collections.Generic;
using System.Threading;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// The template runner of a workbook (SpreadsheetDocument.TemplateProcessor): it hosts the
    /// WorkbookTemplateProcessor that expands the templates with the data sources the workbook was
    /// given (AddDataSource). Reset expands the workbook's own templates in place (the classic mode);
    /// WriteAsync fills the workbook from a template workbook page by page (the pagination mode),
    /// ReadAsync fills it from a template workbook in place.
    /// </summary>
    internal class TemplateHost : IAsyncStreamWorker
    {
        private readonly SpreadsheetDocument book;
        private readonly WorkbookTemplateProcessor processor;

        public TemplateHost(SpreadsheetDocument book)
        {
            this.book = book;
            this.processor = new WorkbookTemplateProcessor(this);
        }

        /// <summary>The workbook the runner fills.</summary>
        public SpreadsheetDocument Book
        {
            get { return this.book; }
        }

        /// <summary>The data sources by name, as the workbook was given them.</summary>
        private IDictionary<string, object> DataSources
        {
            get { return this.book.Printer.GetAllSources(); }
        }

        public void Reset()
        {
            this.processor.GenerateInPlace(this.book, this.book, this.DataSources, CancellationToken.None, null);
        }

        public void WriteAsync(IWorkbook2 template, CancellationToken cancellationToken, object state)
        {
            this.processor.Generate(this.book, template, this.DataSources, cancellationToken, state);
        }

        public void ReadAsync(IWorkbook2 template, CancellationToken cancellationToken, object state)
        {
            this.processor.GenerateInPlace(this.book, template, this.DataSources, cancellationToken, state);
        }
    }
}
