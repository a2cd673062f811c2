namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Provides options for handling protected worksheets.
    /// </summary>
    public interface IProtectionSettings
    {
        /// <summary>
        /// Gets or sets a value that determines whether the user can delete columns on a protected worksheet.
        /// </summary>
        bool AllowDeletingColumns { get; set; }

        /// <summary>
        /// Gets or sets a value that determines whether the user can delete rows on a protected worksheet.
        /// </summary>
        bool AllowDeletingRows { get; set; }

        /// <summary>
        /// Gets or sets a value that determines whether the user can use AutoFilters on a protected worksheet.
        /// </summary>
        bool AllowFiltering { get; set; }

        /// <summary>
        /// Gets or sets a value that determines whether the user can change formatting on cells on a protected worksheet.
        /// </summary>
        bool AllowFormattingCells { get; set; }

        /// <summary>
        /// Gets or sets a value that determines whether the user can change formatting on columns on a protected worksheet.
        /// </summary>
        bool AllowFormattingColumns { get; set; }

        /// <summary>
        /// Gets or sets a value that determines whether the user can change formatting on rows on a protected worksheet.
        /// </summary>
        bool AllowFormattingRows { get; set; }

        /// <summary>
        /// Gets or sets a value that determines whether the can insert columns on a protected worksheet.
        /// </summary>
        bool AllowInsertingColumns { get; set; }

        /// <summary>
        /// Gets or sets a value that determines whether the user can insert rows on a protected worksheet.
        /// </summary>
        bool AllowInsertingRows { get; set; }

        /// <summary>
        /// Gets or sets a value that determines whether the user can insert hyperlinks on a protected worksheet.
        /// </summary>
        bool AllowInsertingHyperlinks { get; set; }

        /// <summary>
        /// Gets or sets a value that determines whether the user can sort on a protected worksheet.
        /// </summary>
        /// <remarks>When you set this property to <see langword="false"/>, the Data Sort buttons are disabled on the
        /// Data tab. When you set this property to <see langword="true"/>, the Data Sort buttons are enabled on the
        /// Data tab. If you enable a user to use sorting or AutoFilter on a worksheet, you should also enable the user 
        /// to use PivotTable reports; otherwise, the sort and AutoFilter commands are unavailable when the user is
        /// working on a PivotTable report, as the PivotTable contains AutoFilter buttons.
        /// </remarks>
        bool AllowSorting { get; set; }

        /// <summary>
        /// Gets or sets a value that determines whether the user can use PivotTable reports on a protected worksheet.
        /// </summary>
        bool AllowUsingPivotTables { get; set; }

        /// <summary>
        /// Gets or sets a value that determines whether the user can edit objects and charts on a protected worksheet.
        /// </summary>
        bool AllowUsingObjects { get; set; }

        /// <summary>
        /// Gets or sets a value that determines whether the user can edit scenarios on a protected worksheet.
        /// </summary>
        bool AllowEditingScenarios { get; set; }

        /// <summary>
        /// Reads from the data of the Json format.
        /// </summary>
        /// <param name="json">Json data.</param>
        void FromJson(string json);

        /// <summary>
        /// Converts to Json format data.
        /// </summary>
        string ToJson();
    }
}
