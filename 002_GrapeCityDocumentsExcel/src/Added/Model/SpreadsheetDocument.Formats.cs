namespace GrapeCity.Documents.Excel
{
    internal partial class SpreadsheetDocument
    {
        /// <summary>
        /// The formatter of a number format code in the workbook's culture, from the workbook's
        /// format cache (Events.st), as the cell layout formats and aligns cell values with it.
        /// </summary>
        public TextFormatter GetFormatter(string formatCode)
        {
            return this.Events.st.aky(formatCode, this.Culture);
        }
    }
}
