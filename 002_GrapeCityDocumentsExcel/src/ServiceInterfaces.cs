using System;
using System.Collections.Generic;
using System.IO;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Store of values keyed by name. GetValueOrDefault takes an index beside the name, while
    /// GetValue takes only the name.
    /// </summary>
    internal interface INamedValueStore
    {
        void SetValue(string name, object value);

        object GetValue(string name);

        IDictionary<string, object> GetAll();

        object GetValueOrDefault(string name, int index);
    }

    internal interface IUsedRangeProvider
    {
        CellRange UsedRange { get; }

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

    internal interface IImageExporter
    {
        void ToImage(string fileName, object options1, object options2);

        void ToImage(Stream stream, object format, object options1, object options2);

        void ExportRange(Stream stream, string format, CellRange range, bool flag);

        /// <summary>
        /// Neither tuple item has a name, so implementations and callers must agree on which double
        /// is which. The stream overload below returns the same shape.
        /// </summary>
        Tuple<double, double> GetImageSize(string fileName);

        Tuple<double, double> GetImageSizeFromStream(Stream stream);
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
