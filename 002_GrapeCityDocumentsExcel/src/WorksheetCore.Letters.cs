namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The workbook core's members under the letters the calculation files call them by on the
    /// class itself (the IWorkbookModel2 letters of CalcLetters.cs reach only callers typed by the
    /// interface): cx the strings, cz the engine, db and dc the object tables, dd the recalculation
    /// scope, b a sheet by name, ef a sheet by index or name.
    /// </summary>
    internal partial class WorksheetCore
    {
        public StringTable cx => this.Calculation;

        /// <summary>The rich text runs' default values by string id (RangeFilter; the workbook's Defaults).</summary>
        public RichRunMap y => this.RangeFilter;

        public ICalcEngine cz => this.Names;

        public DynamicTable db => this.Borders;

        public DynamicTable dc => this.Fills;

        public IRecalcScope dd => this.Themes;

        public Worksheet4 b(string name, bool includeHeaders)
        {
            return this.FindSheet2(name, includeHeaders);
        }

        public IWorksheet3 ef(int index, string name)
        {
            return this.GetSheetByIndex(index, name);
        }

        /// <summary>A new cell store of the area (the host a sheet view makes on first use).</summary>
        public Worksheet4 c(HitTestArea area)
        {
            return this.CreateSheet(area);
        }

        /// <summary>
        /// While sheets are copied into this workbook: the indexes of the source's names (or other
        /// numbered items) mapped to theirs here, filled as they are met; null otherwise.
        /// </summary>
        public System.Collections.Generic.Dictionary<int, int> IndexRemap { get; set; }
    }
}
