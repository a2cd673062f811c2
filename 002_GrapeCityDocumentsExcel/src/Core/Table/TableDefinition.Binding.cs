namespace GrapeCity.Documents.Excel.Core.Table
{
    internal partial class TableDefinition
    {
        /// <summary>
        /// The data manager table the table is bound to (DataManagerTableBinding), under the letter the
        /// workbook JSON reader tests it by: a table without one holds its own data, so its auto
        /// filter's hidden rows are computed after a load (WorkbookJsonSerializer.ApplyAutoFilters).
        /// </summary>
        public string aq
        {
            get { return this.DataManagerTableBinding; }
        }
    }
}
