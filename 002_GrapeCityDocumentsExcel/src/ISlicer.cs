using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a slicer in a workbook.
    /// </summary>
    public interface ISlicer
    {
        /// <summary>
        /// Gets or sets the name of the slicer header.
        /// </summary>
        string Caption { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the slicer displays its header.
        /// </summary>
        bool DisplayHeader { get; set; }

        /// <summary>
        /// Gets or sets the height of the <see cref="ISlicer"/> in points.
        /// </summary>
        double Height { get; set; }

        /// <summary>
        /// Gets or sets the position of this <see cref="ISlicer"/> on the host worksheet in points.
        /// </summary>
        double Left { get; set; }

        /// <summary>
        /// Gets or sets the name of this <see cref="ISlicer"/>.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the number of columns that the items in slicer are displayed in.
        /// </summary>
        int NumberOfColumns { get; set; }

        /// <summary>
        /// Gets or sets the height of all the items in the slicer in points.
        /// </summary>
        double RowHeight { get; set; }

        /// <summary>
        /// Gets a <see cref="ISlicerCache"/> object.
        /// </summary>
        ISlicerCache SlicerCache { get; }

        /// <summary>
        /// Gets a <see cref="IShape"/> object.
        /// </summary>
        IShape Shape { get; }

        /// <summary>
        /// Gets or sets the position of this <see cref="ISlicer"/> on the host worksheet in points.
        /// </summary>
        double Top { get; set; }

        /// <summary>
        /// Gets or sets the width of the <see cref="ISlicer"/> in points.
        /// </summary>
        double Width { get; set; }

        /// <summary>
        /// Deletes this <see cref="ISlicer "/>from its <see cref="ISlicerCache"/>.
        /// </summary>
        void Delete();

        /// <summary>
        /// Gets or sets the style applied to the slicer.
        /// </summary>
        ITableStyle Style { get; set; }

        /// <summary>
        /// From the data of Json format, it fills the most of the members of this Object.
        /// </summary>
        void FromJson(string json);

        /// <summary>
        /// Returns the driving data transmitted on objects content Json format.
        /// </summary>
        string ToJson();
    }
}
