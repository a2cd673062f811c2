/*
 * Declares image export: to a named file or a stream, of a cell range to a stream in a named
 * format, and an image's size as two doubles.
 */
using System;
using System.IO;

namespace GrapeCity.Documents.Excel
{
    internal interface IImageExporter
    {
        void ToImage(string fileName, object options1, object options2);

        void ToImage(Stream stream, object format, object options1, object options2);

        void ExportRange(Stream stream, string format, CellRange range, bool flag);

        Tuple<double, double> GetImageSize(string fileName);

        Tuple<double, double> GetImageSizeFromStream(Stream stream);
    }
}
