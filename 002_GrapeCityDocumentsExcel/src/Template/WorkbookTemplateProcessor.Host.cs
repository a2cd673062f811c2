namespace GrapeCity.Documents.Excel.Template
{
    internal partial class WorkbookTemplateProcessor
    {
        /// <summary>The workbook model the processor's runner works on (its host's book); null without a host.</summary>
        public SpreadsheetDocument Workbook
        {
            get { return this.host == null ? null : this.host.Book; }
        }
    }
}
