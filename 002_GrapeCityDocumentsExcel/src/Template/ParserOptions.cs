namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// How a template is parsed, expanded and written back to the sheets (made from the workbook's
    /// template settings by ParserOptionsFactory; the processor clones it for each sheet it writes).
    /// </summary>
    internal class ParserOptions
    {
        /// <summary>How the report lays out its pages: by the sheet's own cells, or as a document whose column breaks follow the root's children.</summary>
        internal enum LayoutKind
        {
            Sheet,
            Document,
        }

        /// <summary>The layout of the report (Document: each child of the root begins a column break).</summary>
        public LayoutKind Layout { get; set; }

        /// <summary>Excel mode writes a formula as parsed; other modes expand its references against the layout first.</summary>
        public ParserMode ParserMode { get; set; }

        /// <summary>Whether expanded regions shift whole rows and columns or only the cells beside them.</summary>
        public CellShiftMode ShiftMode { get; set; }

        /// <summary>The template sheets stay in the workbook beside the written reports.</summary>
        public bool KeepTemplateSheets { get; set; }

        /// <summary>Every cell of the template is written, not only the cells holding template expressions.</summary>
        public bool IncludeAllCells { get; set; }

        /// <summary>Row heights, column widths and merges of the template are kept in the report.</summary>
        public bool PreserveLayout { get; set; }

        /// <summary>The template's cell styles are copied to the expanded cells.</summary>
        public bool PreserveStyles { get; set; }

        /// <summary>Region styles are not copied even where styles are kept.</summary>
        public bool SkipRegionStyles { get; set; }

        /// <summary>Formulas of the template are rewritten to the expanded ranges.</summary>
        public bool ProcessFormulas { get; set; }

        /// <summary>Expanded formulas refer to each expanded cell rather than to the whole expanded range.</summary>
        public bool ExpandFormulas { get; set; }

        /// <summary>Containers that expand to no data leave no rows or columns behind.</summary>
        public bool CollapseEmptyContainers { get; set; }

        /// <summary>The fonts of written cells are collected (for the layout of the written sheet).</summary>
        public bool CollectFonts { get; set; }

        /// <summary>The template's cells are found through the sheet's cell map rather than by walking its rows.</summary>
        public bool UseCellMap { get; set; }

        /// <summary>Cells of the report stay editable (form controls and locked cells are left as the user may change them).</summary>
        public bool AllowCellEdit { get; set; }

        /// <summary>A template expression's text that is no literal, reference or call is kept as text instead of failing the parse.</summary>
        public bool KeepUnparsedAsText { get; set; }

        /// <summary>A copy the writer can change for one sheet without touching the workbook's options.</summary>
        public ParserOptions Clone()
        {
            return (ParserOptions)this.MemberwiseClone();
        }
    }

    /// <summary>How cells move when a template region expands.</summary>
    internal enum CellShiftMode
    {
        /// <summary>Only the cells beside the region move.</summary>
        Cells,

        /// <summary>Whole rows (or columns) are inserted for the expanded region.</summary>
        EntireRowColumn,
    }
}
