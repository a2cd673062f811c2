namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// The run a template region belongs to (TemplateRegion.Context): the processor that expands
    /// the template into its target workbook, through which the region reaches that workbook (its
    /// window view: TemplateRegion.WorkbookViewInfo). A region without one stands alone.
    /// </summary>
    internal class SheetContext
    {
        public SheetContext(WorkbookTemplateProcessor processor)
        {
            this.Processor = processor;
        }

        public WorkbookTemplateProcessor Processor { get; }
    }
}
