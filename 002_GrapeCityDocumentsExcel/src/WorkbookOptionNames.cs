namespace GrapeCity.Documents.Excel
{

    /// <summary>
    /// The workbook's tab strip options (WorkbookViewModel.al): what the sheet tab strip shows and
    /// allows, with the defaults the JSON writer leaves out.
    /// </summary>
    internal class TabStripOptions
    {
        /// <summary>tabNavigationVisible</summary>
        public bool h = true;

        /// <summary>tabEditable</summary>
        public bool i = true;

        /// <summary>allowSheetReorder</summary>
        public bool j = true;

        /// <summary>newTabVisible</summary>
        public bool k = true;

        /// <summary>allSheetsListVisible</summary>
        public HeaderVisibility l = HeaderVisibility.Auto;

        /// <summary>tabStripPosition</summary>
        public SpreadJSTabStripPosition m = SpreadJSTabStripPosition.Bottom;

        /// <summary>tabStripWidth (at least 80)</summary>
        public int n = 80;

        public TabStripOptions Clone() => (TabStripOptions)MemberwiseClone();
    }
}
