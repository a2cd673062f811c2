/*
 * Presents a table's filter as an IAutoFilter. Filter mode, filter columns and range come from the
 * core TableItem, sorting comes from the Table2 wrapper, and reapplying or clearing filters runs
 * through the WorkbookContext.
 */
using System;

using GrapeCity.Documents.Excel.Core.Table;

namespace GrapeCity.Documents.Excel
{
#nullable enable

    class TableAutoFilter: IAutoFilter
    {
        readonly TableItem _table;
        readonly Table2? _table2;
        IFilters? _filters;
        readonly WorkbookContext _workbookContext;

        public TableAutoFilter(Table2? table2, TableItem table, WorkbookContext workbookContext)
        {
            _table2 = table2;
            _table = table;
            _workbookContext = workbookContext;
        }

        public bool FilterMode => _table.Content.FilterMode;

        /// <summary>
        /// Built on first access and reused afterwards by this instance.
        /// </summary>
        public IFilters Filters => _filters ?? (_filters = new FilterCollection(_workbookContext, _table.Content.AutoFilter));

        public IRange Range => RangeFactory.FromItem(_workbookContext, _table.FilterRange, SelectionScope.Cell);

        /// <summary>
        /// Needs a non-null Table2 passed at construction; with null this throws
        /// NullReferenceException.
        /// </summary>
        public ISort Sort => _table2!.Sort;

        public void ApplyFilter()
        {
            for (int i = 0; i < _table.Content.AutoFilter.Columns.Count; i++)
            {
                ColumnFilter info = _table.Content.AutoFilter.Columns[i].FilterInfo;
                // Columns with no FilterInfo are skipped; each other column is reapplied using its
                // position i inside the table range.
                if (info != null)
                {
                    _workbookContext.ApplyAutoFilter(_table.Range, i,
                        info, true, false);
                }
            }
        }
        public void ShowAllData()
        {
            _workbookContext.Worksheet.ClearTableFilter(_table);
        }
    }
}
