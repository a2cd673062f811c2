namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The picture a sparkline formula (COLUMNSPARKLINE, LINESPARKLINE, WINLOSSSPARKLINE) gives its
    /// cell: what SparklineFunctionBase read from its arguments. a the data values by row (numbers,
    /// null for any other value), t their orientation, u the sheet and v the cells they came from;
    /// b, q, r and s the same for the date axis, o whether a date axis was given; n the style the
    /// setting text gives.
    /// </summary>
    internal sealed class SparklineRequest : ShapeInfo
    {
        public object[][] a;

        public object[][] b;

        public SparklineStyle n;

        public bool o;

        public SparklineOrientation q;

        public string r;

        public CellRange5 s;

        public SparklineOrientation t;

        public string u;

        public CellRange5 v;

        public SparklineRequest(SparklineKind kind) : base(kind)
        {
        }
    }
}
