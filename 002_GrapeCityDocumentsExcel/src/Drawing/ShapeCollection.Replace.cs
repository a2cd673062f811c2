namespace GrapeCity.Documents.Excel.Drawing
{
    internal partial class ShapeCollection
    {
        /// <summary>
        /// Puts a shape in the place of another among the sheet's top-level shapes (a group that
        /// is dissolved leaves its one remaining shape where it stood); the names list follows. When
        /// the old shape is not in the list, the new one is added as AddShapeInternal adds it.
        /// </summary>
        internal void ReplaceShape(Shape2 old, Shape2 replacement)
        {
            int index = this.shapes.IndexOf(old);
            if (index < 0)
            {
                this.AddShapeInternal(replacement);
                return;
            }
            this.shapes[index] = replacement;
            this.shapeNames[index] = replacement.Name;
            this.isShapesDirty = true;
        }
    }
}
