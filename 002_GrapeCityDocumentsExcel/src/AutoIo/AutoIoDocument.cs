namespace GrapeCity.Documents.Excel.AutoIo
{
    /// <summary>
    /// The JSON document model a workbook was read from (SpreadsheetDocument.AutoIoDocument),
    /// handed on to the next document when the workbook swaps its document. Nothing in this
    /// library sets one or calls into it.
    /// </summary>
    internal interface IAutoIoDocument
    {
    }
}
