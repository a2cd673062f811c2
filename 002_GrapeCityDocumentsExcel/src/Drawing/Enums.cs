namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// How an object is attached to the cells under it.
    /// </summary>
    public enum Placement
    {
        MoveAndSize,
        Move,
        FreeFloating,
    }

    /// <summary>
    /// The kind of a shape on a sheet.
    /// </summary>
    public enum ShapeType
    {
        AutoShape,
        Callout,
        Chart,
        Comment,
        CommentThreaded,
        FormControl,
        FreeForm,
        Graphic,
        Group,
        Line,
        Picture,
        Slicer,
        TextBox,
    }

    /// <summary>
    /// The format of a picture's data; Unknown when it is none of the others.
    /// </summary>
    public enum ImageType
    {
        Unknown,
        PNG,
        JPG,
        JPEG,
        GIF,
        ICO,
        SVG,
        EMF,
        WMF,
    }
}
