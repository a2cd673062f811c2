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

        /// <summary>
        /// Gives each cell of the map the named style the map names for it (the JSON sheet's and
        /// the external book's cell style references); notify is kept for the callers' form.
        /// </summary>
        void xt(RangeMap<string> names, bool notify)
        {
            if (names == null)
            {
                return;
            }
            foreach (KeyValuePair<string, CalcOperand> group in names.ay())
            {
                if (!string.IsNullOrEmpty(group.Key))
                {
                    AssignText(group.Value, group.Key);
                }
            }
        }

        /// <summary>The style ids of the cells with a style of their own (ahe), as the template's region state reads them.</summary>
        RangeMap<int> ahe() => GetRowIndices();

        /// <summary>The cells of each value kind (ValueKind3: what a number stands for) the store keeps.</summary>
        IDictionary<int, CalcOperand> GetRangesByKind()
        {
            Dictionary<int, CalcOperand> ranges = new Dictionary<int, CalcOperand>();
            foreach (KeyValuePair<int, CalcOperand> entry in RowHeights.ay())
            {
                ranges[entry.Key] = entry.Value;
            }
            return ranges;
        }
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

    /// <summary>The workbook's slicer caches (Charts, a SlicerCacheStore) under the letter the slicer facades read them by.</summary>
    internal partial interface IWorkbookDocument
    {
        GrapeCity.Documents.Excel.Drawing.ISlicerCacheNameMap kf => Charts;

        /// <summary>The document's extended properties (app.xml's), which the document property collections name by what they hold.</summary>
        string ExtendedProperty1 { get; set; }

        string ExtendedProperty2 { get; set; }

        string ExtendedProperty3 { get; set; }

        string DocumentStatus { get => ExtendedProperty1; set => ExtendedProperty1 = value; }

        string LanguageName { get => ExtendedProperty2; set => ExtendedProperty2 = value; }

        string DocumentVersion { get => ExtendedProperty3; set => ExtendedProperty3 = value; }
    }
}
