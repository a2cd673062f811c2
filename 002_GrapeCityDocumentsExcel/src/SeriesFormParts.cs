namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The format part of an imported form control's series options (SeriesOptions.Style); the
    /// import carries it and reads nothing of it.
    /// </summary>
    internal class SeriesFormat
    {
    }

    /// <summary>
    /// A point of an imported form control's series style (SeriesStyle.Points); the import carries
    /// the list and reads nothing of its points.
    /// </summary>
    internal class DataPoint2
    {
    }
}
