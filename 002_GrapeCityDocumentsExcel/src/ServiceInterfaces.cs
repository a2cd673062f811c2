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

    /// <summary>
    /// The other version's names of the image exporter ExcelMath.cs declares (its ToImage pair
    /// stands there): a range exported as an image and an image's size, read or measured.
    /// </summary>
    internal partial interface IImageExporter
    {
        void ExportRange(Stream stream, string format, CellRange5 range, bool flag) => ExportImage(stream, format, range, flag);

        /// <summary>
        /// Neither tuple item has a name, so implementations and callers must agree on which double
        /// is which. The stream overload below returns the same shape.
        /// </summary>
        Tuple<double, double> GetImageSize(string fileName) => MeasureImage(fileName);

        Tuple<double, double> GetImageSizeFromStream(Stream stream) => MeasureImage(stream);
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
