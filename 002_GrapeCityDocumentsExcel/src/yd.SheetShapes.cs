namespace GrapeCity.Documents.Excel
{
    internal static partial class yd
    {
        /// <summary>
        /// After a workbook JSON load, once the chart anchors are placed (ApplyShapeAnchors) and the
        /// pictures inserted: each sheet's drawing anchors (the JSON's shapes and charts, which the
        /// sheet reader put in the sheet's drawing layer) become the sheet's shapes, as a package
        /// load's Validate makes them, between the calc engine's Flush and Cancel.
        /// </summary>
        public static void LoadSheetShapes(SpreadsheetDocument document)
        {
            document.CellMap.Flush();
            try
            {
                foreach (Worksheet2 sheet in document.Worksheets2)
                {
                    sheet.Shapes.LoadFromWorksheet(document);
                }
            }
            finally
            {
                document.CellMap.Cancel();
            }
        }
    }
}
