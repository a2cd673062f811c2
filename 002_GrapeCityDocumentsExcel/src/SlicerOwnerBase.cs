namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The holder of a sheet's slicer and timeline shapes (the sheet's Merges; TableSlicerHolder
    /// is the one kind). qj (and Items, as the timeline reader names it) is the list of those
    /// shapes: the holder's own TableSlicers list when it has one (ITableSlicerHolder), else a list of its own.
    /// </summary>
    internal abstract class SlicerOwnerBase : ISlicerOwner
    {
        private ShapeList shapes;

        /// <summary>The slicer and timeline shapes of the sheet.</summary>
        public ShapeList qj
        {
            get
            {
                ShapeList own = (this as ITableSlicerHolder)?.TableSlicers;
                if (own != null)
                {
                    return own;
                }
                if (this.shapes == null)
                {
                    this.shapes = new ShapeList();
                }
                return this.shapes;
            }
        }

        public ShapeList Items
        {
            get { return this.qj; }
        }

        /// <summary>The number of shapes held.</summary>
        public int Count
        {
            get { return this.qj.Count; }
        }
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>The holder of a sheet's slicer and timeline shapes as the drawing layer reaches it (IDrawingAnchor.Merges).</summary>
    internal interface ISlicerOwner
    {
        /// <summary>The slicer and timeline shapes of the sheet.</summary>
        ShapeList qj { get; }
    }
}
