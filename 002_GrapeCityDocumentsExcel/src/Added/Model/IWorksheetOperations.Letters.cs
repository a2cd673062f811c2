using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The sheet's cell format store under the letters the model, the readers and the writers call
    /// it by: ty its style sheet, am a cell's style id, afs the format of a style id, and a named
    /// style by name over ranges, amr the cells' style ids, amt the rows' style runs, ams the
    /// columns' style runs, UsedRange the block of the cells with a style of their own.
    /// </summary>
    internal partial interface IWorksheetOperations
    {
        StyleSheet ty => Layout;

        int am(int row, int column) => GetCellIndex(row, column);

        CellFormat4 afs(int styleId) => GetRowFormat(styleId);

        void and(IEnumerable<CellRange5> ranges, string styleName) => AssignText(ranges, styleName);

        RangeMap<int> amr() => GetRowIndices();

        AnchorCollection<int> amt() => GetIndexRangeList();

        AnchorCollection<int> ams() => GetIndexRanges();

        CellRange5 UsedRange => GetUsedRange(new CellRange5(0, 0, CalcOperand.MaxRows, CalcOperand.MaxColumns));
    }

    /// <summary>The table style table's settings under the letter the slicer list reads them by.</summary>
    internal partial interface INamedStyles
    {
        TableStyleSettings vk => StyleSet;

        /// <summary>The default table, slicer and pivot table style names under the letters the workbook reads them by.</summary>
        string vl { get => PrimaryName; set => PrimaryName = value; }

        string vm { get => SecondaryName; set => SecondaryName = value; }

        string vn { get => TertiaryName; set => TertiaryName = value; }
    }
}
