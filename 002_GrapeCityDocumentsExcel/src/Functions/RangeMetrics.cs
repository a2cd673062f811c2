#pragma warning disable CS0659
#pragma warning disable CS0661

namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// The default value has IsEnabled false and Count, Minimum, Maximum and Step all zero.
    /// </summary>
    internal partial struct RangeMetrics
    {
        public int Count;
        public double Minimum;
        public double Maximum;
        public double Step;
        public bool IsEnabled;
    }
}
