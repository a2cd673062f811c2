namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a slicer cache in a workbook.
    /// </summary>
    public interface ISlicerCache
    {
        /// <summary>
        /// Gets a value indicating whether the filter of this slicer cache is cleared.
        /// </summary>
        bool FilterCleared { get; }

        /// <summary>
        /// Gets a value indicating whether this slicer cache is based on a table.
        /// </summary>
        bool List { get; }
        
        /// <summary>
        /// Gets a <see cref="ITable"/> object.
        /// </summary>
        ITable Table { get; }

        /// <summary>
        /// Gets or sets the name of this <see cref="ISlicerCache"/>.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets the name of the column. 
        /// For slicers based on worksheet (<see cref="ITable"/>) data sources, 
        /// this is the name of the column in the source range or table. 
        /// For slicers based on OLAP cube (<see cref="ISlicerPivotTables"/>) data sources, 
        /// this is the caption of the dimension or hierarchy in the source range or table.
        /// </summary>
        string SourceName { get; }
                
        /// <summary>
        /// Gets a collection of <see cref="IPivotTable"/>.
        /// </summary>
        ISlicerPivotTables PivotTables { get; }

        /// <summary>
        /// Gets a collection of <see cref="ISlicerItems"/>.
        /// </summary>
        ISlicerItems SlicerItems { get; }
        
        /// <summary>
        /// Gets a collection of <see cref="ISlicers"/>.
        /// </summary>
        ISlicers Slicers { get; }

        /// <summary>
        ///Gets or sets the display order of <see cref="ISlicerItem"/> objects. 
        ///This controls the order in which <see cref="ISlicerItem"/>  objects are displayed inside the slicer.
        /// </summary>
        SlicerSortOrder SortItems { get; set; }

        /// <summary>
        /// Deletes all the filters created by user.
        /// </summary>
        void ClearAllFilters();

        /// <summary>
        /// Deletes this <see cref="ISlicerCache"/> and all the slicers associated with it.
        /// </summary>
        void Delete();
    }
}
