/*
 * Wraps a sheet's core table collection as ITables. Indexers and enumeration create a new Table2
 * over the core table on each access. Add makes sure the range gets a header row before
 * registering it. The JSON methods replace or serialize every table on the context's worksheet.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using GrapeCity.Documents.Excel.Core.Table;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
#nullable enable

    class TableCollection: ITables, IEnumerable
    {
        public int Count => _bve.Tables.Count;
        readonly WorkbookContext _workbookContext;
        readonly GrapeCity.Documents.Excel.Core.Table.TableCollection _bve;

        internal TableCollection(WorkbookContext workbookContext, GrapeCity.Documents.Excel.Core.Table.TableCollection bve)
        {
            _workbookContext = workbookContext;
            _bve = bve;
        }

        public ITable this[string name] => new Table2(_workbookContext,
            _bve.Tables[name]);

        public ITable this[int index] => new Table2(_workbookContext,
            _bve.Tables[index]);

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }

        public ITable Add(IRange range, bool containsHeader = false)
        {
            if (range == null)
                throw new ArgumentNullException(ResourceStrings.ExceptionRangeEmpty);
            var rect = new CellRange(range.Row, range.Column, range.Rows.Count,
                range.Columns.Count);
            // Without a header, an empty row is inserted at the range's top and the data shifts
            // down, so data in rows 5–7 moves to rows 6–8 and the table spans rows 5–8. A
            // header-only range instead gets an empty row below it, giving the table one body row.
            if (!containsHeader || rect.Rows == 1)
            {
                var top = containsHeader ? rect.Row + 1 : rect.Row;
                var inserted = _workbookContext.Range[top >= 0 ? top : 0,
                    rect.Left, 1, rect.Columns];
                inserted.Insert(InsertShiftDirection.Down);
                ++rect.Rows;
            }
            return new Table2(_workbookContext, _bve.Add(rect));
        }

        public void FromJson(string data)
        {
            // Existing ranges are gathered before deleting, because deleting changes the
            // collection that Count reads.
            var tables = new List<CellRange>();
            for (int i = 0; i < Count; i++)
                tables.Add(_bve.Tables[i].Range);
            _bve.DeleteTable(tables, true, true);//清空已有的表格

            var tableDic = new Dictionary<string, string>();
            DocumentJson.ReadJsonToTables(_workbookContext.Worksheet as Worksheet, data, tableDic);//读取json数据

            // This loop covers the tables present after reading: it applies each one's JSON
            // settings, then reapplies its filters.
            for (int i = 0; i < Count; i++)
            {
                _bve.ApplyJsonToTable(tableDic, _bve.Tables[i], _workbookContext.Worksheet as Worksheet);
                this[i].AutoFilter.ApplyFilter();
            }
        }

        public string ToJson()
        {
            return DocumentJson.WriteTablesToJson(_workbookContext.Worksheet as Worksheet, _bve);
        }
    }
}
