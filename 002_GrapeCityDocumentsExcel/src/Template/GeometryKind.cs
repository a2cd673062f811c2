namespace GrapeCity.Documents.Excel.Template
{
    internal enum GeometryKind
    {
        /// <summary>
        /// The zero member is None, so a default value has no geometry.
        /// </summary>
        None,
        Point,
        Rect
    }
}
