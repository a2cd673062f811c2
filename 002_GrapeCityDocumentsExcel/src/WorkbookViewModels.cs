using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A workbook window (workbookView): visibility (Visibility), minimized (Minimized), the horizontal and
    /// vertical scroll bars (ShowHorizontalScroll, ShowVerticalScroll), the sheet tabs (ShowSheetTabs), the window position and size (XWindow, YWindow, WindowWidth,
    /// WindowHeight), the tab ratio in thousandths (TabRatio), the first visible tab (ai), the active tab (aj),
    /// date grouping in auto filters (AutoFilterDateGrouping) and the extension list (ExtLst). A new view has the
    /// defaults of the file format: visible, scroll bars and tabs shown, tab ratio 600,
    /// date grouping on.
    /// </summary>
    internal class WorkbookViewModel
    {
        public ExtensionList ExtLst;
        public Visibility Visibility = Visibility.Visible;
        public bool Minimized;
        public VisibilityMode ShowHorizontalScroll = VisibilityMode.Show;
        public VisibilityMode ShowVerticalScroll = VisibilityMode.Show;
        public bool ShowSheetTabs = true;
        public int XWindow;
        public int YWindow;
        public uint WindowWidth;
        public uint WindowHeight;
        public int TabRatio = 600;
        public uint ai;
        public int aj;
        public bool AutoFilterDateGrouping = true;

        /// <summary>The window's tab strip options (the JSON workbook's tab navigation, editing, reorder, new tab, sheet list, position and width).</summary>
        public TabStripOptions TabStrip = new TabStripOptions();

        /// <summary>The active tab (aj), as the sheet model reads it.</summary>
        public uint ActiveTab
        {
            get { return (uint)aj; }
            set { aj = (int)value; }
        }

        /// <summary>The active sheet index (aj).</summary>
        public int ActiveSheetIndex
        {
            get { return aj; }
            set { aj = value; }
        }

        /// <summary>The first visible tab (ai).</summary>
        public uint FirstSheet
        {
            get { return ai; }
            set { ai = value; }
        }
    }

    /// <summary>
    /// The workbook windows of a workbook (bookViews), in file order (Items); d is the flag the
    /// reader takes from a dumy element.
    /// </summary>
    internal class BookViewCollection
    {
        public List<WorkbookViewModel> Items = new List<WorkbookViewModel>();
        public bool d;
    }

    /// <summary>
    /// A custom workbook view (customWorkbookView): name (Name), guid (Guid), whether hidden rows and
    /// columns (IncludeHiddenRowCol) and print settings (IncludePrintSettings) are part of it, the active sheet id (ActiveSheetId), maximized (Maximized),
    /// and the window position and size (XWindow, YWindow, WindowWidth, WindowHeight). Hidden rows/columns and print settings
    /// are included unless the file says otherwise.
    /// </summary>
    internal class CustomWorkbookView
    {
        public string Name;
        public string Guid;
        public bool IncludeHiddenRowCol = true;
        public bool IncludePrintSettings = true;
        public int ActiveSheetId;
        public bool Maximized;
        public int XWindow;
        public int YWindow;
        public uint WindowWidth;
        public uint WindowHeight;
    }
}
