/*
 * Ties a filter to a column index and button flag; Clone copies the filter through its own Clone.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
    internal class FilterColumn
    {
        public FilterCriteria Filter;
        public int ColumnIndex;
        public bool ShowButton;

        public FilterColumn Clone()
        {
            var column = (FilterColumn)MemberwiseClone();
            if (Filter != null)
            {
                column.Filter = Filter.Clone();
            }
            return column;
        }
    }
}
