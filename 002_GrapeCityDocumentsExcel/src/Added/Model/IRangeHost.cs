namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A worksheet as its workbook's views, custom views, scenarios and document properties see
    /// it: its identity, view state, spans and cells, and copying it into another workbook.
    /// </summary>
    internal interface IRangeHost
    {
        string Name { get; set; }

        int Index { get; }

        int SheetId { get; }

        Visibility Visible { get; set; }

        WorkbookData Workbook { get; }

        CellAddress TabColor { get; set; }

        DrawingObject SheetView { get; }

        PaneState PaneInfo { get; }

        SelectionItem Selection { get; }

        CalcContext Layout { get; }

        AxisStore RowSpans { get; }

        AxisStore ColumnSpans { get; }

        CellStore CellStoreAccess { get; }

        TableCollection Drawings { get; }

        CalcInfo Hyperlinks { get; }

        bool AutoFilterMode { get; set; }

        void AutoFitAll();

        void ApplyFilter(CellRange range, int field, ColumnFilter filter, bool flag, bool sheetOnly);

        void SplitPanes(int row, int column);

        IRangeHost CloneTo(WorkbookData workbook, int index);

        IRangeHost CloneTo(WorkbookData workbook, int index, bool resetSpans);
    }
}
