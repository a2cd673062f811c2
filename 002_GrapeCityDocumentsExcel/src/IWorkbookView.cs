namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// How a number that does not fit its cell is shown: masked by "#" signs (as a spreadsheet
    /// shows it), or overflowing into the cells beside it like text.
    /// </summary>
    public enum NumbersFitMode
    {
        Mask,
        Overflow,
    }

    /// <summary>
    /// The view of a workbook's window: whether it is shown, its scroll bars and sheet tabs (their
    /// share of the width, navigation, editing, reordering, the new tab, their strip's place and
    /// width), its background colours, and how numbers too wide for their cells are shown.
    /// </summary>
    public interface IWorkbookView
    {
        bool Visible { get; set; }

        bool DisplayHorizontalScrollBar { get; set; }

        bool DisplayVerticalScrollBar { get; set; }

        /// <summary>The share of the window's width the sheet tabs take (0 to 1).</summary>
        double TabRatio { get; set; }

        bool DisplayWorkbookTabs { get; set; }

        System.Drawing.Color BackColor { get; set; }

        System.Drawing.Color GrayAreaBackColor { get; set; }

        bool TabNavigationVisible { get; set; }

        bool TabEditable { get; set; }

        bool AllowSheetReorder { get; set; }

        bool NewTabVisible { get; set; }

        SpreadJSTabStripPosition TabStripPosition { get; set; }

        int TabStripWidth { get; set; }

        NumbersFitMode NumbersFitMode { get; set; }
    }
}
