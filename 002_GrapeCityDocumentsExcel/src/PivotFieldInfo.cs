namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A filter of a pivot table (filter): the field it filters (Field, fld), the member property field
    /// (MemberPropertyField, mpFld), its type (Kind), evaluation order (EvalOrder), id (Id), the measure hierarchy and field (MeasureHierarchy,
    /// MeasureField), name (Name), description (Description), its two values (StringValue1, StringValue2), whether dates compare by whole days
    /// (WholeDays) and the auto filter that holds its criteria (AutoFilter). A negative index is absent (not
    /// written, except iMeasureFld).
    /// </summary>
    internal class PivotFieldInfo
    {
        public int Field = -1;
        public int MemberPropertyField = -1;
        public PivotFilterKind Kind = PivotFilterKind.Unknown;
        public int EvalOrder;
        public int Id = -1;
        public int MeasureHierarchy = -1;
        public int MeasureField = -1;
        public string Name;
        public string Description;
        public string StringValue1;
        public string StringValue2;
        public bool WholeDays;
        public AutoFilterColumn AutoFilter;
    }
}
