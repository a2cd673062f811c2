namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The sizing kinds of a web picture in a cell (an IMAGE result, ItemProperties.Priority) that
    /// its rich value writers tell apart: the custom one (3) keeps the height and width given,
    /// which are written around the sizing (ImageHeight, ImageSizing, ImageWidth).
    /// </summary>
    internal static class ColumnType
    {
        public const int Custom = 3;
    }
}
