namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A filter of a pivot table (filter): the field it filters (n, fld), the member property field
    /// (o, mpFld), its type (p), evaluation order (q), id (r), the measure hierarchy and field (s,
    /// t), name (u), description (v), its two values (w, x), whether dates compare by whole days
    /// (y) and the auto filter that holds its criteria (z). A negative index is absent (not
    /// written, except iMeasureFld).
    /// </summary>
    internal class PivotFieldInfo
    {
        public int n = -1;
        public int o = -1;
        public PivotFilterKind p = PivotFilterKind.Unknown;
        public int q;
        public int r = -1;
        public int s = -1;
        public int t = -1;
        public string u;
        public string v;
        public string w;
        public string x;
        public bool y;
        public AutoFilterColumn z;
    }
}
