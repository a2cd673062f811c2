// Join to SpreadsheetDocument (SpreadsheetDocument.cs):
// WorkbookModel (the pivot code's document: 'worksheet.Workbook as WorkbookModel' in PivotCalculationsAndKeys.cs,
// PivotTableModel.cs, PivotField.cs, PivotTable2.cs) is SpreadsheetDocument, the IWorkbookDocument
// the sheets' Workbook gives; its pivot settings by the names those files use are below.
global using WorkbookModel = GrapeCity.Documents.Excel.SpreadsheetDocument;

namespace GrapeCity.Documents.Excel
{
    internal partial class SpreadsheetDocument
    {
        private bool preserveDateGroups;
        private bool isDeserializing;

        /// <summary>
        /// Whether date fields added to a pivot table are grouped automatically (the workbook's
        /// Options.Data.AutomaticGroupDateTimeInPivotTable, kept as IsLoaded/IsLayoutEnabled).
        /// </summary>
        public bool AutoGroupDates
        {
            get { return this.IsLoaded; }
            set { this.IsLoaded = value; }
        }

        /// <summary>The same setting as the workbook's DataOptions writes it (ApiImplementations.cs).</summary>
        public bool xx
        {
            get { return this.IsLoaded; }
            set { this.IsLoaded = value; }
        }

        /// <summary>The same setting as the pivot field code names it (a cache field without entries hides its group items).</summary>
        public bool pm
        {
            get { return this.IsLayoutEnabled; }
        }

        /// <summary>
        /// Whether the date groups a loaded pivot cache brings are kept as they are (instead of being
        /// grouped again when the table is refreshed).
        /// </summary>
        public bool PreserveDateGroups
        {
            get { return this.preserveDateGroups; }
            set { this.preserveDateGroups = value; }
        }

        /// <summary>Whether the document is being read from a file (set by the loader while it reads).</summary>
        public bool IsDeserializing
        {
            get { return this.isDeserializing; }
            set { this.isDeserializing = value; }
        }

        /// <summary>The bytes of an image a pivot item stands for (by id or index), or null.</summary>
        public byte[] GetImageBytes(object value)
        {
            return this.ExtractImageData(value);
        }
    }
}
