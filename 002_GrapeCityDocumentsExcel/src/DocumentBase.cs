// The owner-linked base of the model parts stands here as DocumentBase; the files of the other
// worksheet version (Worksheet.cs, PivotTableModel.cs, Core/Table/TableColumn.cs, EditSession)
// name it SheetBase and its owner link Owner or Next.
global using SheetBase = GrapeCity.Documents.Excel.DocumentBase;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A part of a workbook's model that knows the part it belongs to: a sheet its document, a
    /// filter column its filter, sort settings their sheet. e (Parent, Owner, Next) is the owning part; d sets
    /// a child part, making this part its owner and releasing the part it replaces.
    /// </summary>
    internal abstract class DocumentBase
    {
        private DocumentBase owner;

        /// <summary>The part this part belongs to, or null.</summary>
        public DocumentBase e
        {
            get { return this.owner; }
            set { this.owner = value; }
        }

        public DocumentBase Parent
        {
            get { return this.owner; }
            set { this.owner = value; }
        }

        public DocumentBase Owner
        {
            get { return this.owner; }
            set { this.owner = value; }
        }

        public DocumentBase Next
        {
            get { return this.owner; }
            set { this.owner = value; }
        }

        /// <summary>
        /// Puts value in field as a child of this part: the part that stood there before is
        /// released (its owner cleared when it is this part) and value is owned by this part.
        /// </summary>
        protected void d<T>(ref T field, T value)
        {
            if (ReferenceEquals(field, value))
            {
                return;
            }
            DocumentBase previous = field as DocumentBase;
            if (previous != null && ReferenceEquals(previous.owner, this))
            {
                previous.owner = null;
            }
            field = value;
            DocumentBase child = value as DocumentBase;
            if (child != null)
            {
                child.owner = this;
            }
        }
    }

    /// <summary>What is done to rows or columns, so that drawings over them follow.</summary>
    internal enum RangeAction
    {
        Insert,
        Delete,
        Copy,
        Cut,
        Hide,
        Unhide,
        Resize,
    }
}
