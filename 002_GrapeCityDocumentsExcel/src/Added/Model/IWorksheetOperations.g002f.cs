namespace GrapeCity.Documents.Excel
{
    internal partial interface IWorksheetOperations
    {
        /// <summary>
        /// The number format code of each cell of the range that has a style of its own (the cells'
        /// value formats IWorksheet4.GetRangeNames hands out), under the letter after am.
        /// </summary>
        RangeMap<string> an(CellRange5 range)
        {
            RangeMap<string> codes = ItemNames;
            codes.ah(range);
            return codes;
        }
    }
}
