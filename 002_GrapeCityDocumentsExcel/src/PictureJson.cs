using System.IO;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The sheet's shapes as the JSON picture reader adds to them (PictureSerializer.InsertPicture).
    /// </summary>
    internal static class PictureJsonShapes
    {
        extension(ShapeCollection2 shapes)
        {
            /// <summary>
            /// Adds a picture read from a sheet's JSON at its bounds (points): from its inline data,
            /// or, when the source is an address (<paramref name="url"/> not empty), loaded from there
            /// (AddNamedPicture). The column widths and row heights are the sheet's own, which the
            /// sheet's shape list anchors by.
            /// </summary>
            public IShape e(string name, Stream stream, ImageType type, RectD bounds, AnchorCollection<double> columns, AnchorCollection<double> rows, string url)
            {
                Shape2 picture = !string.IsNullOrEmpty(url)
                    ? shapes.Sheet.AddNamedPicture(name, url, bounds.X, bounds.Y, bounds.Width, bounds.Height)
                    : shapes.Sheet.AddNamedPictureFromStream(name, stream, type, bounds.X, bounds.Y, bounds.Width, bounds.Height);
                return new ShapeFormat(picture);
            }
        }
    }
}
