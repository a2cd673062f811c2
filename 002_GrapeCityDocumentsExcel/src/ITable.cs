namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a table in a worksheet.
    /// </summary>
    public interface ITable
    {
        /// <summary>
        /// Gets or sets the name of the table.
        /// </summary>
        string Name { get;set;}

        /// <summary>
        /// Gets or sets the display name for the table.
        /// </summary>
        string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the comment associated with this table.
        /// </summary>
        string Comment { get; set; }

        /// <summary>
        /// Gets the table's Sort object. It returns nothing if AutoFilter hasn't been set up.
        /// </summary>
        ISort Sort { get; }

        /// <summary>
        /// Gets the table's filter container.
        /// </summary>
        IAutoFilter AutoFilter { get; }

        /// <summary>
        /// Gets the range of a table including headers and totals if they are displayed.
        /// </summary>
        IRange Range { get; }

        /// <summary>
        /// Gets the range of corresponding to the data cells of a table.
        /// </summary>
        IRange DataRange { get; }

        /// <summary>
        /// Gets the range corresponding to the header cells in a table. It returns nothing if the table does not show headers.
        /// </summary>
        IRange HeaderRange { get; }

        /// <summary>
        /// Gets the range corresponding to the totals row of a table. It returns nothing if the table does not show a totals row.
        /// </summary>
        IRange TotalsRange { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the table displays an AutoFilter.
        /// </summary>
        bool ShowAutoFilter { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the table displays an autofilter button.
        /// </summary>
        bool ShowAutoFilterDropDown { get; set; }

        /// <summary>
        /// Gets or sets a setting indicating whether the table shows headers.
        /// </summary>
        bool ShowHeaders { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the table displays column stripes.
        /// </summary>
        bool ShowTableStyleColumnStripes { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the first column of the table should receive a different formatting from subsequent columns.
        /// </summary>
        bool ShowTableStyleFirstColumn { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the last column of the table should receive a different formatting from other columns.
        /// </summary>
        bool ShowTableStyleLastColumn { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the table displays row stripes.
        /// </summary>
        bool ShowTableStyleRowStripes { get; set; }

        /// <summary>
        /// Gets or sets a setting indicating whether the table shows a totals row.
        /// </summary>
        bool ShowTotals { get; set; }

        /// <summary>
        /// Gets the collection of ITableColumn objects in this ITable.
        /// </summary>
        ITableColumns Columns { get; }

        /// <summary>
        /// Gets the collection of ITableRow objects in this ITable.
        /// </summary>
        ITableRows Rows { get; }

        /// <summary>
        /// Gets or sets the style applied to the table.
        /// </summary>
        ITableStyle TableStyle { get; set; }

        /// <summary>
        /// Resizes the Range of ITable
        /// </summary>
        /// <param name="range">New range containing headers and totals.</param>
        void Resize(IRange range);

        /// <summary>
        /// Deletes a table.
        /// </summary>
        void Delete();

        /// <summary>
        /// Gets or sets the path to a data-bound cell value.
        /// </summary>
        string BindingPath { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating auto generating of the columns for the table. 
        /// </summary>
        bool AutoGenerateColumns { get; set; }

        /// <summary>
        /// From the data of Json format, it fills the most of the members of this Object.
        /// </summary>
        void FromJson(string json);

        /// <summary>
        /// Returns the driving data transmitted on objects content Json format.
        /// </summary>
        string ToJson();

        /// <summary>
        /// Converts a table in a Worksheet to a normal range.
        /// </summary>
        void ConvertToRange();

        /// <summary>
        /// Specifies whether the bound rows are added to the table if they
        /// are beyond the bottom range of the table.
        /// </summary>
        bool ExpandBoundRows { get; set; }
    }
}
