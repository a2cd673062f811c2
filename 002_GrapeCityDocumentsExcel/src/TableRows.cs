/*
 * Indexes, counts, inserts and deletes rows of a table as ITableRows. Count is the height of the
 * table's TableRange. Every operation turns a zero-based position into a sheet range offset from
 * that range's top and inserts or deletes cells there. The table's own adjustments are called in
 * the append and first-row cases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Core.Table;

namespace GrapeCity.Documents.Excel
{
#nullable enable

    class TableRows: ITableRows, IEnumerable
    {
        readonly WorkbookContext _workbookContext;
        readonly TableItem _table;

        public TableRows(WorkbookContext workbookContext, TableItem table)
        {
            this._workbookContext = workbookContext;
            this._table = table;
        }

        public ITableRow this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                    throw new IndexOutOfRangeException();
                return new TableRow(_workbookContext, _table, index);
            }
        }

        public int Count => _table.TableRange.Rows;

        public ITableRow Add(int position = -1)
        {
            // Any position outside 0..Count−1, including the default −1, appends. With Count 5 the
            // new row is inserted at TableRange.Top + 5, and the returned row has index 5.
            if (position < 0 || position >= Count)
            {
                position = Count;
                var range = _table.TableRange;
                range.Top += range.Rows;
                range.Rows = 1;
                RangeFactory.FromItem(_workbookContext, range, SelectionScope.Cell).Insert(InsertShiftDirection.Down);
                // The table is extended with InsertRowInternal only when no totals row is shown.
                if (!_table.ShowTotals)
                    _table.InsertRowInternal(1);
            }
            else
            {
                this[position].Range.Insert(InsertShiftDirection.Down);
                // Inserting at row 0 while headers are hidden also moves the header range up and
                // enlarges it by one row.
                if (position == 0 && !_table.ShowHeaders)
                {
                    _table.HeaderRange.Top--;
                    _table.HeaderRange.Rows++;
                }
            }
            return new TableRow(_workbookContext, _table, position);
        }

        public void Add(int position, int count)
        {
            if (count > 0)//只有count大于0的时候才可以插入
            {
                if (position < 0 || position >= Count)//位置是负数，或者超出表格范围
                {
                    // The rows are inserted just past TableRange, so Top 10 with 4 rows and count
                    // 3 inserts rows 14–16.
                    var range = _table.TableRange;
                    range.Top += range.Rows;
                    range.Rows = count;
                    RangeFactory.FromItem(_workbookContext, range, SelectionScope.Cell).Insert(InsertShiftDirection.Down);
                    if (!_table.ShowTotals)
                        _table.InsertRowInternal(count);
                }
                else
                {
                    var range = _table.TableRange;//表格的整个区域
                    range.Top += position;//移动到要插入的位置，position以0开关记录，所以直接这么加
                    range.Rows = count;//行数改成插入的行数
                    RangeFactory.FromItem(_workbookContext, range, SelectionScope.Cell).Insert(InsertShiftDirection.Down);
                    if (position == 0 && !_table.ShowHeaders)
                    {
                        _table.HeaderRange.Top -= count;
                        _table.HeaderRange.Rows += count;
                    }
                }
            }
        }

        public void Delete(int position,int count)
        {
            // An out-of-range position, or a count of zero or less, does nothing and throws no
            // exception.
            if(count>0 && position >= 0 && position<Count)
            {
                int maxDelRows=Count - position;
                // Count is clamped to the rows remaining from position, so 10 rows, position 7 and
                // count 5 deletes only rows 7–9.
                if (count> maxDelRows)
                {
                    count= maxDelRows;
                }

                var range = _table.TableRange;
                range.Top += position;
                range.Rows = count;
                RangeFactory.FromItem(_workbookContext, range, SelectionScope.Cell).Delete(DeleteShiftDirection.Up);
            }
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }
    }
}
