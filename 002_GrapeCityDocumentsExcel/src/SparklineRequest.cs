namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The picture a sparkline formula (COLUMNSPARKLINE, LINESPARKLINE, WINLOSSSPARKLINE) gives its
    /// cell: what SparklineFunctionBase read from its arguments. Values the data values by row (numbers,
    /// null for any other value), Orientation their orientation, Sheet the sheet and Range the cells they came from;
    /// DateValues, DateOrientation, DateSheet and DateRange the same for the date axis, HasDateAxis whether a date axis was given; Style the style the
    /// setting text gives.
    /// </summary>
    internal sealed class SparklineRequest : ShapeInfo
    {
        public object[][] Values;

        public object[][] DateValues;

        public SparklineStyle Style;

        public bool HasDateAxis;

        public SparklineOrientation DateOrientation;

        public string DateSheet;

        public CellRange5 DateRange;

        public SparklineOrientation Orientation;

        public string Sheet;

        public CellRange5 Range;

        public SparklineRequest(SparklineKind kind) : base(kind)
        {
        }
    }
}
