namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a single pivot field in a pivot table.
    /// </summary>
    public interface IPivotField
    {
        /// <summary>
        /// Specifies whether to automatically show all items in a pivot table.
        /// </summary>
        bool AllItemsVisible { get;}

        /// <summary>
        /// Gets the name of the field used to automatically sort this field.
        /// </summary>
        string AutoSortField { get; }

        /// <summary>
        /// The AutoSortOrder setting.
        /// </summary>
        SortOrder? AutoSortOrder { get; }

        /// <summary>
        /// Specifies the base fields for this calculation to be based on.  
        /// </summary>
        string BaseField { get; set; }

        /// <summary>
        /// Specifies the base items within the base fields for this calculation to be based on.  
        /// </summary>
        string BaseItem { get; set; }

        /// <summary>
        /// Specifies which calculation this field uses.
        /// </summary>
        PivotFieldCalculation Calculation { get; set; }

        /// <summary>
        /// Gets or Sets the current page of the PivotField object for a server-based PivotTable report. 
        /// </summary>
        int CurrentPage { get; set; }

        /// <summary>
        /// Specifies whether the pivot field can be dragged to where COLUMN fields are located in the 
        /// PivotTable report. 
        /// </summary>
        bool DragToColumn { get; set; }

        /// <summary>
        /// Specifies whether the pivot field can be dragged to where DATA fields are located in the 
        /// PivotTable report. 
        /// </summary>
        bool DragToData { get; set; }

        /// <summary>
        /// Specifies whether the pivot field can be dragged off the PivotTable report.
        /// </summary>
        bool DragToHide { get; set; }

        /// <summary>
        /// Specifies whether the pivot field can be dragged to where PAGE fields are located in the
        /// PivotTable report.
        /// </summary>
        bool DragToPage { get; set; }

        /// <summary>
        /// Specifies whether the filed can be dragged to where rows filed are located.
        /// </summary>
        bool DragToRow { get; set; }

        /// <summary>
        /// Specifies whether multiple filtered items can be selected in a page field.
        /// </summary>
        bool EnableMultiplePageItems { get; set; }

        /// <summary>
        /// The formula used in the calculated field, if it exists.
        /// </summary>
        string Formula { get; set; }

        /// <summary>
        /// Gets or sets the type of the consolidation function.
        /// </summary>
        ConsolidationFunction Function { get; set; }

        /// <summary>
        /// Specifies whether the pivot fields has inserted blank lines between items.
        /// </summary>
        bool LayoutBlankLine { get; set; }

        /// <summary>
        /// Specifies whether indentation for nested row fields of the PivotTable
        /// report has been turned on or off. 
        /// </summary>
        bool LayoutCompactRow { get; set; }

        /// <summary>
        /// Specifies the layout form of the specific field in the PivotTable
        /// report.
        /// </summary>
        PivotLayoutForm LayoutForm { get; set; }

        /// <summary>
        /// Subtotal either at the top or bottom of each outer-level group.
        /// </summary>
        SubtotalLocationType LayoutSubtotalLocation { get; set; }

        /// <summary>
        /// Gets of sets the caption for the field. 
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets of sets the number format to use for the field. 
        /// </summary>
        string NumberFormat { get; set; }

        /// <summary>
        /// Specifies the orientation of the field in the PivotTable report.
        /// </summary>
        PivotFieldOrientation Orientation { get; set; }

        /// <summary>
        /// Gets the index of the specified pivot field.
        /// </summary>
        /// <remarks>A position of 0 indicates that the field is not visibile in the PivotTable.</remarks>
        int Position { get; set; }

        /// <summary>
        /// Specifies whether to repeat item labels for all the rows of the relevant column.
        /// </summary>
        bool RepeatLabels { get; set; }

        /// <summary>
        /// Specifies whether all new items in a pivot table report are shown in the page filter.
        /// </summary>
        bool ShowAllItems { get; set; }

        /// <summary>
        /// The name of the PivotField in the caches  
        /// </summary>
        string SourceName { get; }

        /// <summary>
        /// Specifies whether the subtotal is on or off, and if on, which subtotal function(s) are 
        /// used in a pivot table. 
        /// </summary>
        SubtotalType Subtotals { get; set; }

        /// <summary>
        /// Sorts a PivotField object using the values in a specified field. 
        /// </summary>
        /// <param name="order">The type of auto sort order.</param>
        /// <param name="field">The field to auto sort.</param>
        void AutoSort(SortOrder? order, string field = null);

        /// <summary>
        /// Creates a calculated item.
        /// </summary>
        /// <returns>Returns an <see cref="ICalculatedItems"/> object.</returns>
        ICalculatedItems CalculatedItems();

        /// <summary>
        /// Clears all filters. 
        /// </summary>
        void ClearAllFilters();

        /// <summary>
        /// Clears the manula filter. 
        /// </summary>
        void ClearManualFilter();

        /// <summary>
        /// Gets a collection of <see cref="IPivotItems"/> in the pivot field.
        /// </summary>
        IPivotItems PivotItems { get; }

        /// <summary>
        /// Returns a collection representing control filters associated with a particular PivotTable report.
        /// </summary>
        IPivotFilters PivotFilters { get; }

        /// <summary>
        /// Clears the label filter from the PivotField object.
        /// </summary>
        void ClearLabelFilter();

        /// <summary>
        /// Clears the value filter from the PivotField object. 
        /// </summary>
        void ClearValueFilter();
  }
}
