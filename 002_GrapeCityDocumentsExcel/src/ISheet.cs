/*
 * Contract for a sheet's row model: it exposes the owning Worksheet3 and font ranges, dirty and
 * hidden state, default height and outline depth. It also offers operations to find, collapse and
 * toggle row groups, copy or cut rows into another ISheet, keep per-row flags and hidden rows, and
 * step to the next or previous visible row. It extends IFilterSheet, and CloneFor returns a
 * RowModel bound to another Worksheet3.
 */
namespace GrapeCity.Documents.Excel
{
    internal partial interface ISheet : IFilterSheet
    {
        Worksheet3 Sheet { get; }


        CellRefSet FontRanges { get; }


        bool IsDirty { get; set; }


        bool IsHidden { get; set; }


        double DefaultRowHeight { get; }


        bool IsLegacyFormat { get; }


        int OutlineDepth { get; }


        int MinOutlineLevel { get; }


        RowOutline FindGroupAt(int index);


        RowOutline FindGroupBeforeRow(int index);



        /// <summary>
        /// Copies count rows from source into target, repeated over total rows from the destination row.
        /// </summary>
        void Copy(int source, int count, int destination, int total, ISheet target);


        /// <summary>
        /// Unlike the repeating overload above, this one copies count rows starting at a row and
        /// column into target.
        /// </summary>
        void Copy(int sourceRow, int sourceColumn, int count, ISheet target);



        void CutRows(int index, int count, int insertOption, ISheet clipboardSheet);


        bool HasHeights { get; }


        int GetRowAtOffset(int columnIndex);


        void SetSecondaryFlag(int sourceColumnIndex, int destinationColumnIndex, bool updateReferences);


        /// <summary>
        /// GetRowFlag and SetRowFlag form a per-row boolean read and write keyed by row index;
        /// ClearRowFlags is the bulk counterpart.
        /// </summary>
        bool GetRowFlag(int index);


        void SetRowFlag(int index, bool value);


        void RefreshCollapsed(bool value);


        void ClearRowFlags();


        void AddHiddenRows(int row, int column);


        void RemoveHiddenRows(int row, int column);


        void ToggleGroupsAt(int col);


        void RemoveRangesFrom(CellRefSet value);


        void ResetRowHeights(int rowIndex, int columnIndex);


        void SetGroupCollapsed(int rowIndex, bool value);


        bool IsRowInGroupSummary(int rowIndex);


        void SetOutlineLevels(int fromRowIndex, int toRowIndex, int count);


        int GetOutlineLevelIndex(int columnIndex);


        void ClearAll();


        void InvalidateCaches();



        int GetNextVisibleRow(int row);


        int GetPrevVisibleRow(int column);


        RowModel CloneFor(Worksheet3 style, bool includeEmptyCells);


        void FlushPendingRanges();
    }
}
