namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the PivotTable report on a worksheet.
    /// </summary>
    public interface IPivotTable
    {
        /// <summary>
        /// Specifies whether the grand totals for the pivot table columns are shown or hidden.
        /// </summary>
        bool ColumnGrand { get; set; }

        /// <summary>
        /// Gets the collection of PivotFields in a PivotTable that are both visible and have an 
        /// orientation of <see cref="PivotFieldOrientation.ColumnField"/> for the control pivot files 
        /// in a worksheet.
        /// </summary>
        IPivotFields ColumnFields { get;}

        /// <summary>
        /// Returns an <see cref="IRange"/> representing the range of columns in a PivotTable report.
        /// </summary>
        IRange ColumnRange { get;}

        /// <summary>
        /// Specifies the number of spaces to indent each nested level in compact form.
        /// </summary>
        int CompactRowIndent { get; set; }

        /// <summary>
        /// Gets the body range of pivot table report. The range starts at the upper-left column of the first value 
        /// cell and ends at the lower-right cell of the last cell of the pivot table report.
        /// </summary>
        IRange DataBodyRange { get;}

        /// <summary>
        /// Gets the PivotFields collection of the pivot table with an orientation of xlDataField. 
        /// </summary>
        IPivotFields DataFields { get;}

        /// <summary>
        /// True to defer layout updates until the DeferLayoutUpdatemeans is set back to <see langword="false"/>.
        /// </summary>
        bool DeferLayoutUpdate { get; set; }

        /// <summary>
        /// Specifies whether the tooltips are displayed in the PivotTable report.
        /// </summary>
        bool DisplayContextTooltips { get; set; }

        /// <summary>
        /// Specifies whether error cells are shown as blank, or they display <see cref="ErrorString" />.
        /// </summary>
        bool DisplayErrorString { get; set; }

        /// <summary>
        /// Specifies whether the member property tooltips are shown in the <see cref="IPivotTable"/>. 
        /// </summary>
        bool DisplayMemberPropertyTooltips { get; set; }

        /// <summary>
        /// Specifies whether null cells are shown as empty, or they display <see cref="NullString"/>. 
        /// </summary>
        bool DisplayNullString { get; set; }

        /// <summary>
        /// Specifies the value that is dislayed in cells that contain errors.  
        /// </summary>
        string ErrorString { get; set; }

        /// <summary>
        /// Gets or sets the Grand Total name. 
        /// </summary>
        string GrandTotalName { get; set; }

        /// <summary>
        /// Specifies the layout of the items in the <see cref="IRange"/> representing the column and row fields on the worksheet.
        /// </summary>
        LayoutRowType LayoutRowDefault { get; set; }

        /// <summary>
        /// Gets or sets a value specifing whether identical valuesin outer column cells get merged.
        /// </summary>
        bool MergeLabels { get; set; }

        /// <summary>
        /// Gets or sets the name of the PivotTable report.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets how cells that have no values are displayed in the PivotTable report.
        /// </summary>
        string NullString { get; set; }

        /// <summary>
        /// Gets of sets the order that page (filter) fields are laid out when there are multiple page fields. 
        /// </summary>
        Order PageFieldOrder { get; set; }

        /// <summary>
        /// Gets the collection of PivotFields that are both visible and have an orientation of xlPageField.
        /// </summary>
        IPivotFields PageFields { get;}

        /// <summary>
        /// Gets or sets the number of page (filter) fields that will be laid out in <see cref="IRange"/>object 
        /// representing the page fields. 
        /// </summary>
        int PageFieldWrapCount { get; set; }

        /// <summary>
        /// Gets the page range that representing the page fields.
        /// </summary>
        IRange PageRange { get;}

        /// <summary>
        /// Gets the column axis for the PivotTable report. 
        /// </summary>
        IPivotAxis PivotColumnAxis { get;}

        /// <summary>
        /// Gets the collection of PivotFormulas in the PivotTable. 
        /// </summary>
        IPivotFormulas PivotFormulas { get;}

        /// <summary>
        /// Gets the row axis for the PivotTable report. 
        /// </summary>
        IPivotAxis PivotRowAxis { get;}

        /// <summary>
        /// Gets the collection of PivotFields that are both visible and have an orientation of RowField 
        /// for the PivotTable on a worksheet.
        /// </summary>
        IPivotFields RowFields { get;}

        /// <summary>
        /// Specifies whether the grand totals for the PivotTable rows are shown or hidden. 
        /// </summary>
        bool RowGrand { get; set; }

        /// <summary>
        /// Gets an <see cref="IRange"/> representing the range of rows in a PivotTable.
        /// </summary>
        IRange RowRange { get;}

        /// <summary>
        /// Specifies whether the column headings are shown for the PivotTable. 
        /// </summary>
        bool ShowTableStyleColumnHeaders { get; set; }

        /// <summary>
        /// Specifies whether the PivotTable displays column stripes.
        /// </summary>
        bool ShowTableStyleColumnStripes { get; set; }

        /// <summary>
        /// Specifies that column formatting will be chaning for last column.
        /// </summary>
        bool ShowTableStyleLastColumn { get; set; }

        /// <summary>
        /// Specifies whether the row headings are shown for the pivot table. 
        /// </summary>
        bool ShowTableStyleRowHeaders { get; set; }

        /// <summary>
        /// Specifies whether the PivotTable displays row stripes.
        /// </summary>
        bool ShowTableStyleRowStripes { get; set; }

        /// <summary>
        /// Returns an <see cref="IRange"/> representing all the cells in a PivotTable report except for
        /// report filter fields.
        /// </summary>
        IRange TableRange1 { get;}

        /// <summary>
        /// Returns an <see cref="IRange"/> representing all the cells in a PivotTable report including
        /// report filter fields.
        /// </summary>
        IRange TableRange2 { get;}

        /// <summary>
        /// Gets or sets the appearance of a PivotTable report. 
        /// </summary>
        string TableStyle { get; set; }

        /// <summary>
        /// Gets or sets the Tag string of PivotTable. 
        /// </summary>
        string Tag { get; set; }

        /// <summary>
        /// Returns the PivotField object created. 
        /// </summary>
        /// <param name="field">The field to be added as a data field.</param>
        /// <param name="caption">The caption of the new pivotfield.</param>
        /// <param name="function">The consolidation function to be used to create subtotals for the new field.</param>
        IPivotField AddDataField(IPivotField field, string caption, ConsolidationFunction function);

        /// <summary>
        /// Gets the collection of PivotFields that contain all the calculated fields in a PivotTable field on a worksheet.
        /// </summary>
        ICalculatedFields CalculatedFields { get; }

        /// <summary>
        /// Clears all filters. 
        /// </summary>
        void ClearAllFilters();

        /// <summary>
        /// Clears the PivotTable. 
        /// </summary>
        void ClearTable();

        /// <summary>
        /// Gets an <see cref="IPivotCache"/> that represents the data cache of the specified PivotTable report.
        /// </summary>
        IPivotCache PivotCache { get;}

        /// <summary>
        /// Returns a collection of all the fields for the PivotTable report.
        /// </summary>
        IPivotFields PivotFields { get; }

        /// <summary>
        /// Returns the value of the data field visibale on the column and row.
        /// </summary>
        /// <param name="rowline">The row position of the collapsed field.</param>
        /// <param name="columnline">The column position of the collapsed field.</param>
        IPivotValueCell PivotValueCell(int rowline, int columnline);

        /// <summary>
        /// Re-calculates the PivotTable report values. 
        /// </summary>
        bool Refresh();

        /// <summary>
        /// Repeats all item labels for the all pivot fields.
        /// </summary>
        /// <param name="repeat">Repeat labels for the column or row field.</param>
        void RepeatAllLabels(PivotFieldRepeatLabels repeat);

        /// <summary>
        /// Specifies the layout for all the PivotLines in a PivotTable report. This is equivalent to
        /// right-clicking inside a pivot table and selecting the <b>Layout</b> option available on a shortcut menu. 
        /// </summary>
        /// <param name="rowLayout">The type of row layout.</param>
        void SetRowAxisLayout(LayoutRowType rowLayout);

        /// <summary>
        /// Specifies the subtotal locations for all the PivotLines.
        /// </summary>
        /// <param name="location">The position of the subtotal in the axis.</param>
        void SubtotalLocation(SubtotalLocationType location);

        /// <summary>
        /// Updates the specified PivotTable report.
        /// </summary>
        void Update();

        /// <summary>
        /// Gets the Style object of the PivotTable. 
        /// </summary>
        ITableStyle Style { get; set; }

        /// <summary>
        /// Specifies whether multiple filters are allowed per field in the PivotTable.
        /// </summary>
        bool AllowMultipleFilters { get; set; }
                
        /// <summary>
        /// True if PivotTable has AutoFormat options applied.
        /// </summary>
        bool HasAutoFormat { get; set; }

        /// <summary>
        /// Specifies whether the field captions for column and row fields are displayed in subtotals or grand totals in 
        /// an OLAP PivotTable.
        /// </summary>
        bool DisplayFieldCaptions { get; set; }
  }

}
