namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The shape's sheet and group under the letters the shape kinds read them by (the slicer,
    /// timeline, generic, auto and connector shapes and the threaded comment): jk_ the sheet the shape
    /// stands on as an anchor sheet (its workbook, names and copy maps), iv the group it stands in
    /// (whose child space a grouped slicer is placed in).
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
    }
}
