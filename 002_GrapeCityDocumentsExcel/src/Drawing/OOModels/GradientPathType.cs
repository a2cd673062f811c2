namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// The shape a path gradient fills out from (a:path path, ST_PathShadeType): the shape's own
    /// outline, a circle or a rectangle. The chart reader parses the attribute's text by these names.
    /// </summary>
    internal enum GradientPathType
    {
        shape,
        circle,
        rect
    }
}
