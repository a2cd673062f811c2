using System.IO;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The shapes (or the background pictures) of a sheet as the public API sees them (IShapes,
    /// IBackgroundPictures; WorksheetImpl makes one per list and keeps it on the list): a face over
    /// the sheet's shape list (Sheet, also kb_) that hands out each shape's public face (ShapeFormat)
    /// by position or name (also a), as a cell's note (c) or threaded comment (d), and adds pictures.
    /// </summary>
    internal class ShapeCollection2 : IShapes, IBackgroundPictures
    {
        /// <summary>The sheet's shape list this face stands over.</summary>
        public ShapeCollection Sheet { get; set; }

        /// <summary>The sheet's shape list (Sheet).</summary>
        public ShapeCollection kb_
        {
            get { return this.Sheet; }
        }

        public int Count
        {
            get { return this.Sheet.ShapeList.Count; }
        }

        public IShape this[int index]
        {
            get { return new ShapeFormat(this.Sheet.ShapeList[index]); }
        }

        /// <summary>The shapes' public faces in the order of the sheet's shape list.</summary>
        public System.Collections.Generic.IEnumerator<IShape> GetEnumerator()
        {
            for (int i = 0; i < this.Count; i++)
            {
                yield return this[i];
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>The shape of that name (null when the sheet has none).</summary>
        public IShape this[string name]
        {
            get { return this.GetShape(name); }
        }

        /// <summary>The shape of that name (null when the sheet has none).</summary>
        public IShape GetShape(string name)
        {
            return Face(this.Sheet.FindShapeByName(name));
        }

        /// <summary>The note shape of a cell (null when the cell has none).</summary>
        public IShape GetNoteShape(int row, int column)
        {
            return Face(this.Sheet.FindCommentShape(row, column));
        }

        /// <summary>The threaded comment shape of a cell (null when the cell has none).</summary>
        public IShape GetThreadedCommentShape(int row, int column)
        {
            return Face(this.Sheet.FindThreadedCommentShape(row, column));
        }

        public IShape AddPicture(string name, Stream stream, ImageType type, double left, double top, double width, double height)
        {
            return Face(this.Sheet.AddNamedPictureFromStream(name, stream, type, left, top, width, height));
        }

        private static IShape Face(Shape2 shape)
        {
            return shape == null ? null : new ShapeFormat(shape);
        }
    }
}
