namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The table slicer cache's filter and the table style settings under the letters the JSON
    /// workbook/sheet serializers and the slicer serializer use; each letter is the named member it
    /// stands for.
    /// </summary>
    internal static class SlicerJsonNames
    {
        /// <summary>A table slicer cache's source: its table and column (by id and by name).</summary>
        extension(SlicerCacheFilter filter)
        {
            /// <summary>tableName: the name of the table the slicer filters</summary>
            public string b { get => filter.CacheName; set => filter.CacheName = value; }

            /// <summary>the column's id in its table</summary>
            public int c { get => filter.ColumnId; set => filter.ColumnId = value; }

            /// <summary>columnName: the name of the column the slicer filters</summary>
            public string d { get => filter.FieldFormulaName; set => filter.FieldFormulaName = value; }
        }

        /// <summary>The workbook's table styles: the style source (its custom table, pivot, slicer and timeline styles).</summary>
        extension(TableStyleSettings settings)
        {
            public TableStyleSource l { get => settings.Source; set => settings.Source = value; }
        }
    }
}
