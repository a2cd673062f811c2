namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The shape factory of the form controls (Forms.ControlShapeConverter, which makes the
    /// drawing shape of a control copied or pasted), registered once per process by the
    /// workbook's static constructor so the drawing code reaches the forms code without naming it.
    /// </summary>
    internal static class ShapeFactoryRegistry
    {
        public static ShapeFactoryBase ControlShapeFactory;
    }
}
