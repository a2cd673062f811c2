namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The span of a chart series' values: Min = the smallest, Max = the largest. A new range spans
    /// nothing (both 0).
    /// </summary>
    internal class ScaleRange
    {
        public double Min;
        public double Max;
    }
}
