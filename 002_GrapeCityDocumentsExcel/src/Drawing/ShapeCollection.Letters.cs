using System.IO;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The sheet's shape list under the letters the sheet model and the slicer facade call it by:
    /// bf adds a picture from a stream (AddPictureFromStream), al takes a shape off the list
    /// without deleting what it stands for (RemoveShape: a slicer's shape detached from its
    /// slicer).
    /// </summary>
    internal partial class ShapeCollection
    {
        internal Shape2 bf(Stream stream, ImageType type, double left, double top, double width, double height, bool background)
        {
            return this.AddPictureFromStream(stream, type, left, top, width, height, background);
        }

        internal void al(Shape2 shape)
        {
            this.RemoveShape(shape);
        }
    }
}
