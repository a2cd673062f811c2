namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The factory of the form control views a group makes its shape models into (b, a
    /// ControlViewFactory): the view a control of the sheet already has for a shape model, or a new
    /// control made from it.
    /// </summary>
    internal static class ShapeFactory
    {
        public static readonly ControlViewFactory b = new ControlViewFactory();
    }
}
