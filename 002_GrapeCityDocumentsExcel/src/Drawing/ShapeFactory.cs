namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The factory of the form control views a group makes its shape models into (b, a
    /// ControlViewFactory): the view a control of the sheet already has for a shape model, or a new
    /// control made from it. It stands from the start; the workbook may register its own.
    /// </summary>
    internal static class ShapeFactory
    {
        public static ControlViewFactory b = new ControlViewFactory();
    }
}
