namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The auto filter of a worksheet or a table: the range it filters, its column filters, its
    /// sort, whether it hides rows now, and applying it again or showing all rows.
    /// </summary>
    public interface IAutoFilter
    {
        /// <summary>Whether rows are hidden by the filter.</summary>
        bool FilterMode { get; }

        IFilters Filters { get; }

        IRange Range { get; }

        ISort Sort { get; }

        /// <summary>Filters the rows again by the present criteria.</summary>
        void ApplyFilter();

        /// <summary>Shows every row the filter hid.</summary>
        void ShowAllData();
    }

    /// <summary>
    /// The filter of one column of an auto filter: whether it is on, its operator and its one or
    /// two criteria.
    /// </summary>
    public interface IFilter
    {
        bool On { get; }

        AutoFilterOperator Operator { get; }

        object Criteria1 { get; }

        object Criteria2 { get; }
    }

    /// <summary>The column filters of an auto filter, one for each column of its range.</summary>
    public interface IFilters
    {
        int Count { get; }

        IFilter this[int index] { get; }
    }
}
