namespace GrapeCity.Documents.Excel.AutoIo.TimelineCache
{
    /// <summary>
    /// The auto filter of a timeline cache's pivot filter ("autoFilter"): the cells it covers (c,
    /// "ref") and its one filter column (d, "filterColumn"). The JSON part reader sets the letters,
    /// the part writer reads Ref/FilterColumn and the cache writer builds it with Ref/Column.
    /// </summary>
    internal class AutoFilter
    {
        public string c;

        public FilterColumn d;

        public string Ref { get => c; set => c = value; }

        public FilterColumn FilterColumn { get => d; set => d = value; }

        public FilterColumn Column { get => d; set => d = value; }
    }

    /// <summary>
    /// A filter column of a timeline cache's auto filter ("filterColumn"): the column (d,
    /// "colId") and its date filter, either dynamic (e, "dynamicFilter") or custom (f,
    /// "customFilters").
    /// </summary>
    internal class FilterColumn
    {
        public ColorValue2 d;

        public DynamicFilter e;

        public CustomFilters f;

        public ColorValue2 ColId { get => d; set => d = value; }

        public ColorValue2 ColumnId { get => d; set => d = value; }

        public DynamicFilter DynamicFilter { get => e; set => e = value; }

        public DynamicFilter Dynamic { get => e; set => e = value; }

        public CustomFilters CustomFilters { get => f; set => f = value; }

        public CustomFilters Custom { get => f; set => f = value; }
    }

    /// <summary>
    /// A dynamic date filter of a timeline cache ("dynamicFilter"): its kind (d, "type") and the
    /// bounds of the period (e, "val"; f, "maxVal").
    /// </summary>
    internal class DynamicFilter
    {
        public string d;

        public ColorValue2 e;

        public ColorValue2 f;

        public string Type { get => d; set => d = value; }

        public ColorValue2 Val { get => e; set => e = value; }

        public ColorValue2 Value { get => e; set => e = value; }

        public ColorValue2 MaxVal { get => f; set => f = value; }

        public ColorValue2 MaxValue { get => f; set => f = value; }
    }

    /// <summary>
    /// One condition of a timeline cache's custom filter ("customFilter"): the value compared
    /// with (c, "val") and the comparison (d, "operator").
    /// </summary>
    internal class CustomFilter
    {
        public ColorValue2 c;

        public string d;

        public ColorValue2 Val { get => c; set => c = value; }

        public ColorValue2 Value { get => c; set => c = value; }

        public string Operator { get => d; set => d = value; }
    }
}
