namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The shape's sheet, group and bounds under the letters the shape kinds read them by (the
    /// slicer, timeline, generic, auto and connector shapes and the threaded comment): jk_ the sheet
    /// the shape stands on as an anchor sheet (its workbook, names and copy maps), iv the group it
    /// stands in (whose child space a grouped slicer is placed in, at the scale hi/hj), iz_/iy_/m/n
    /// its left, top, width and height, ix_ its id, aey/aez its flips, ig its placement.
    /// </summary>
    internal abstract partial class Shape2
    {
        /// <summary>The sheet the shape stands on, as an anchor sheet.</summary>
        internal IDrawingAnchor jk_
        {
            get { return this.Sheet as IDrawingAnchor; }
        }

        /// <summary>The group the shape stands in (null for a shape on the sheet).</summary>
        internal ShapeGroup iv
        {
            get { return this.ParentGroup as ShapeGroup; }
        }

        /// <summary>The shape's left edge in points (Left).</summary>
        internal double iz_
        {
            get { return this.Left; }
        }

        /// <summary>The shape's top edge in points (Top).</summary>
        internal double iy_
        {
            get { return this.Top; }
        }

        /// <summary>The shape's width in points (Width).</summary>
        internal double m
        {
            get { return this.Width; }
        }

        /// <summary>The shape's height in points (Height).</summary>
        internal double n
        {
            get { return this.Height; }
        }

        /// <summary>The shape's id in its drawing part (ShapeId).</summary>
        internal int ix_
        {
            get { return this.ShapeId; }
        }

        /// <summary>Whether the shape is flipped horizontally (IsFlippedHorizontal).</summary>
        internal bool aey
        {
            get { return this.IsFlippedHorizontal; }
        }

        /// <summary>Whether the shape is flipped vertically (IsFlippedVertical).</summary>
        internal bool aez
        {
            get { return this.IsFlippedVertical; }
        }

        /// <summary>How the shape follows the cells under it (PlacementOption).</summary>
        internal Placement ig
        {
            get { return this.PlacementOption; }
            set { this.PlacementOption = value; }
        }

        /// <summary>
        /// The scale from the shape's group's child space (EMUs) to points across (hi) and down (hj),
        /// set when a shape in a group is loaded from its model.
        /// </summary>
        internal double hi;

        internal double hj;

        // The shape's state under the names the note shape (CommentShape2) reads it by from its
        // base: shown (visible), locked, how it follows its cells (PlacementMode), its left, top,
        // width and height in points, and its text frame.

        protected bool isVisible
        {
            get { return this.visible; }
            set { this.visible = value; }
        }

        protected bool isLocked
        {
            get { return this.locked; }
            set { this.locked = value; }
        }

        protected Placement placement
        {
            get { return this.PlacementMode; }
            set { this.PlacementMode = value; }
        }

        protected double LeftValue
        {
            get { return this.LeftPoints; }
            set { this.LeftPoints = value; }
        }

        protected double TopValue
        {
            get { return this.TopPoints; }
            set { this.TopPoints = value; }
        }

        protected double widthValue
        {
            get { return this.WidthPoints; }
            set { this.WidthPoints = value; }
        }

        protected double heightValue
        {
            get { return this.HeightPoints; }
            set { this.HeightPoints = value; }
        }

        protected TextFrameAdapter TextFrameInternal
        {
            get { return this.TextFrameBody; }
        }
    }
}
