namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>Where the tiles of a picture or texture fill start from in the filled box.</summary>
    public enum TextureAlignment
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }
}
