/*
 * Record set with a shape (value form, category, rows, columns, depth) and a root; values are
 * read, written, added and removed by index or by value, child sets are fetched by index, and the
 * records can be enumerated.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Template
{
    internal interface IRecordSet
    {
        ValueForm ValueForm { get; }

        ValueCategory ValueType { get; }

        int RowCount { get; }

        int ColumnCount { get; }

        int Depth { get; }

        cyd Root { get; }

        int IndexOf(object value);

        object GetValue(int index);

        void SetValue(int index, object value);

        void Add(object value);

        void Remove(object value);

        bool IsCompatibleWith(IRecordSet other);

        IRecordSet GetChild(int index);

        void RemoveAt(int index);

        IEnumerable<IRecord> EnumerateRecords();
    }
}
