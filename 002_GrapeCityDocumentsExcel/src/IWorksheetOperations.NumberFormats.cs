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

        /// <summary>
        /// Lays the style ids of the map over the cells' own (the cells the map holds take its id;
        /// the others keep theirs): a template's output sheet takes the rows and columns of styles
        /// the template run laid out (SheetTemplateWriter), a region its cells' styles back.
        /// </summary>
        void SetMergeIndexMap(RangeMap<int> map);

        /// <summary>One cell's own style id (-1: the cell keeps none of its own).</summary>
        void SetMergeIndex(int row, int column, int id);

        /// <summary>
        /// The cells that have a style of their own (GetCurrentRange), under the letter the JSON
        /// sheet writer reads them by (after and = AssignText, ane = ApplyBorder, anf = GetCellIndex
        /// in the declared order): it lays the default format under them first.
        /// </summary>
        CalcOperand ang() => GetCurrentRange();

        /// <summary>SetMergeIndexMap under the letter the template's region state calls it by.</summary>
        void aa(RangeMap<int> map) => SetMergeIndexMap(map);
    }
}
