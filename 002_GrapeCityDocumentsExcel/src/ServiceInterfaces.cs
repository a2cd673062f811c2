/*
 * Declares small single-purpose contracts for named values, used ranges, named flags, streams,
 * name lookup and index-based reads.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GrapeCity.Documents.Excel
{
    internal interface INamedValueStore
    {
        void SetValue(string name, object value);

        object GetValue(string name);

        IDictionary<string, object> GetAll();

        /// <summary>
        /// Takes an index besides the name, unlike GetValue, which takes the name alone.
        /// </summary>
        object GetValueOrDefault(string name, int index);
    }

    internal interface IUsedRangeProvider
    {
        CellRange UsedRange { get; }

        /// <summary>
        /// Besides the UsedRange property, implementers supply this overload taking a CellRange;
        /// IDataValidation inherits both.
        /// </summary>
        CellRange GetUsedRange(CellRange range);
    }

    internal interface INamedFlagSetter
    {
        void SetFlag(string name, bool value);
    }

    internal interface IStreamProvider
    {
        Stream OpenStream(string name);
    }

    internal interface INameLookup
    {
        IReadOnlyCollection<string> GetNames();

        object GetByName(string name);
    }

    internal interface IIndexedValueReader
    {
        object GetByIndex(int index);

        string GetTextAt(int index);

        bool HasValueAt(int index);
    }
}
