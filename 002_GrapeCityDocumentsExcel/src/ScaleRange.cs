namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The span of a chart series' values: c = the smallest, d = the largest. A new range spans
    /// nothing (both 0).
    /// </summary>
    internal class ScaleRange
    {
        public double c;
        public double d;
    }
}
