namespace GrapeCity.Documents.Excel.Drawing
{
    internal abstract partial class ShapeFactoryBase
    {
        /// <summary>
        /// Makes, on the sheet, the shape a copied node stands for (a group's placeholder of a
        /// control copied across sheets); null when the node holds nothing to paste.
        /// </summary>
        public abstract DrawingShape PasteShape(IWorksheet sheet, DrawingNode meta, ShapeGroup reuse);
    }
}
