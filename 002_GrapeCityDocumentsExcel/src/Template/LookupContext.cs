namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// How a template expression's field path is looked up in its data source (IDataSource.Query,
    /// made by NamedRangeReference and the template filters): the report node's value and order, how
    /// the values are returned (one per row, or a list), the node's filters and the data source the
    /// path is scoped to.
    /// </summary>
    internal class LookupContext
    {
        /// <summary>Rows come in the source's own order (a full render), not sorted for a preview.</summary>
        public bool UseDefaultSort { get; set; }

        /// <summary>The value the report node was bound to (its RawValue).</summary>
        public object Value { get; set; }

        /// <summary>The options the template is parsed and expanded with.</summary>
        public ParserOptions Options { get; set; }

        /// <summary>The order the values are grouped in (the node's group key; None where the node does not expand).</summary>
        public SortOrder2? SortOrder { get; set; }

        /// <summary>How the values come back: the preview takes the node's own mode, otherwise a list.</summary>
        public GroupMode ResultMode { get; set; }

        /// <summary>The node's filter of the source rows (its Header criteria).</summary>
        public Criteria SourceFilter { get; set; }

        /// <summary>The node's filter of the row indexes (its Footer criteria).</summary>
        public Criteria IndexFilter { get; set; }

        /// <summary>The data source the path is scoped to.</summary>
        public IDataSource DataSourceScope { get; set; }
    }
}
