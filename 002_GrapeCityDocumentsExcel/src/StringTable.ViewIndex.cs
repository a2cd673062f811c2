namespace GrapeCity.Documents.Excel
{
    internal partial class StringTable
    {
        /// <summary>
        /// The workbook's view index (SpreadsheetDocument.ViewIndex, the facade's ModelVersion),
        /// kept with the shared strings of the calculation: set and read as it is.
        /// </summary>
        public int ViewIndex { get; set; }
    }
}
