using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A workbook window (workbookView): visibility (u), minimized (v), the horizontal and
    /// vertical scroll bars (w, x), the sheet tabs (y), the window position and size (z, ab, ad,
    /// af), the tab ratio in thousandths (ah), the first visible tab (ai), the active tab (aj),
    /// date grouping in auto filters (ak) and the extension list (t). A new view has the
    /// defaults of the file format: visible, scroll bars and tabs shown, tab ratio 600,
    /// date grouping on.
    /// </summary>
    internal class WorkbookViewModel
    {
        public ExtensionList t;
        public Visibility u = Visibility.Visible;
        public bool v;
        public VisibilityMode w = VisibilityMode.Show;
        public VisibilityMode x = VisibilityMode.Show;
        public bool y = true;
        public int z;
        public int ab;
        public uint ad;
        public uint af;
        public int ah = 600;
        public uint ai;
        public int aj;
        public bool ak = true;

        /// <summary>The window's tab strip options (the JSON workbook's tab navigation, editing, reorder, new tab, sheet list, position and width).</summary>
        public TabStripOptions al = new TabStripOptions();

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
    /// The workbook windows of a workbook (bookViews), in file order (c); d is the flag the
    /// reader takes from a dumy element.
    /// </summary>
    internal class BookViewCollection
    {
        public List<WorkbookViewModel> c = new List<WorkbookViewModel>();
        public bool d;
    }

    /// <summary>
    /// A custom workbook view (customWorkbookView): name (k), guid (l), whether hidden rows and
    /// columns (m) and print settings (n) are part of it, the active sheet id (o), maximized (p),
    /// and the window position and size (q, r, s, t). Hidden rows/columns and print settings
    /// are included unless the file says otherwise.
    /// </summary>
    internal class CustomWorkbookView
    {
        public string k;
        public string l;
        public bool m = true;
        public bool n = true;
        public int o;
        public bool p;
        public int q;
        public int r;
        public uint s;
        public uint t;
    }
}
