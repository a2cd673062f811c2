namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The locator the drawing readers match a sheet's drawing anchors to its drawings, shapes and
    /// controls with (<see cref="ShapeLocator"/>); each new document sets it (it is shared by all).
    /// </summary>
    internal static class ezc
    {
        public static ezb b;
    }
}
