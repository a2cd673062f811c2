// The view-model files of another version name a sheet's print model CellContext.
global using CellContext = GrapeCity.Documents.Excel.PrintContext;

using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Excel.ViewModel;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// What the PDF, image and HTML exports ask of a workbook's printing: the print model of each
    /// sheet (a PrintContext, built once a sheet and kept), the sheets' page settings for a kind of
    /// page, their print areas and the size of a range in points.
    /// </summary>
    internal class PrintManager
    {
        private readonly Dictionary<IWorksheet, PrintContext> contexts = new Dictionary<IWorksheet, PrintContext>();

        /// <summary>The print models of all the workbook's sheets, in sheet order.</summary>
        public WorkbookPrintData GetPrintData(Workbook workbook)
        {
            WorkbookPrintData data = new WorkbookPrintData(workbook);
            foreach (IWorksheet sheet in workbook.Worksheets)
            {
                data.Contexts.Add(this.GetPrintTag(sheet));
            }
            return data;
        }

        /// <summary>The print model of a sheet (the same one on each call for the same sheet).</summary>
        public PrintContext GetPrintTag(IWorksheet sheet)
        {
            PrintContext context;
            if (!this.contexts.TryGetValue(sheet, out context))
            {
                context = new PrintContext((WorksheetImpl)sheet);
                this.contexts.Add(sheet, context);
            }
            return context;
        }

        public PrintContext b(IWorksheet sheet)
        {
            return this.GetPrintTag(sheet);
        }

        /// <summary>The margins, paper, header and footer a page of that kind of the sheet is printed with.</summary>
        public PageSettings GetPageSettings(IWorksheet sheet, PageType pageType)
        {
            return ((WorksheetImpl)sheet).GetPageSettings(pageType);
        }

        public PageSettings aa(IWorksheet sheet, PageType pageType)
        {
            return this.GetPageSettings(sheet, pageType);
        }

        /// <summary>The ranges the sheet prints: its print area, else the cells it uses.</summary>
        public IList<IRange> GetPrintAreas(WorksheetImpl sheet)
        {
            return PrintContext.GetPrintRanges(sheet);
        }

        /// <summary>The size of the range in points.</summary>
        public SizeF GetSize(IRange range)
        {
            return new SizeF((float)range.Width, (float)range.Height);
        }
    }

    /// <summary>The print models of one workbook's sheets (i, in sheet order).</summary>
    internal class WorkbookPrintData
    {
        public WorkbookPrintData(Workbook workbook)
        {
            this.Workbook = workbook;
        }

        public Workbook Workbook { get; }

        public PrintContextList Contexts { get; } = new PrintContextList();
    }

    /// <summary>A list of sheets' print models.</summary>
    internal class PrintContextList : List<PrintContext>
    {
        /// <summary>The print models in order.</summary>
        public IEnumerator<PrintContext> a()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>
    /// The print model of one worksheet as the paginator and the exports use it: the sheet, its print
    /// areas, whether a range holds anything to print, the end of the last row printed (set once the
    /// print ranges are known), whether it is laid out for a preview (IsPreview) and whether merged
    /// cells made automatically are included (f).
    /// </summary>
    internal partial class PrintContext
    {
        private int lastRowEnd;
        private PrintGrid grid;

        public PrintContext(WorksheetImpl sheet)
        {
            this.h = sheet;
            this.Settings = new PrintContextSettings(sheet.ParentWorkbook);
        }

        /// <summary>The workbook the sheet is measured with and the vertical zoom of the print (also g).</summary>
        public PrintContextSettings Settings { get; }

        /// <summary>The settings (Settings), as the preview names them.</summary>
        public PrintContextSettings Options => this.Settings;

        public PrintContextSettings g => this.Settings;

        /// <summary>What the sheet's drawings are laid out with (the workbook and the text measurer).</summary>
        public PrintContextSettings Host => this.Settings;

        /// <summary>The worksheet printed.</summary>
        public WorksheetImpl h;

        public WorksheetImpl Worksheet => this.h;

        public WorksheetImpl Sheet => this.h;

        /// <summary>Whether merged cells made automatically are printed as merged.</summary>
        public bool f;

        public bool IsPreview { get; set; }

        /// <summary>The number of the page being laid out (its header and footer show it).</summary>
        public int PageNumber { get; set; } = 1;

        /// <summary>The number of pages printed (its header and footer show it).</summary>
        public int PageCount { get; set; } = 1;

        /// <summary>One past the last row of the print ranges, once set.</summary>
        public int LastRowEnd
        {
            get { return this.lastRowEnd; }
            set
            {
                this.lastRowEnd = value;
                this.HasLastRowEnd = true;
            }
        }

        public bool HasLastRowEnd { get; private set; }

        /// <summary>
        /// The rows and columns of the sheet up to the end of its print ranges, with their sizes in
        /// points (made on first use).
        /// </summary>
        public PrintGrid Grid
        {
            get
            {
                if (this.grid == null)
                {
                    this.grid = PrintGrid.Create(this.h, GetPrintRanges(this.h));
                }
                return this.grid;
            }
        }

        /// <summary>The grid the sheet's drawings are placed on (the same rows and columns).</summary>
        public PrintGrid Drawings => this.Grid;

        /// <summary>The rows and columns printed (Grid), as the exports name it.</summary>
        public PrintGrid i => this.Grid;

        /// <summary>The cell regions the sheet prints.</summary>
        public IList<CellRange5> GetPrintAreas()
        {
            List<CellRange5> areas = new List<CellRange5>();
            foreach (IRange range in GetPrintRanges(this.h))
            {
                areas.Add(new CellRange5(range.Row, range.Column, range.RowCount, range.ColumnCount));
            }
            return areas;
        }

        /// <summary>Whether the range has cells the sheet uses (values or formats).</summary>
        public bool HasContent(IRange range)
        {
            IRange used = this.h.UsedRange;
            return used != null && range.Row <= used.LastRow && range.LastRow >= used.Row
                && range.Column <= used.LastColumn && range.LastColumn >= used.Column;
        }

        /// <summary>
        /// The ranges of the sheet's print area (areas separated by commas), or the range the sheet
        /// uses when it has no print area.
        /// </summary>
        internal static IList<IRange> GetPrintRanges(WorksheetImpl sheet)
        {
            List<IRange> ranges = new List<IRange>();
            string printArea = sheet.PageSetup.PrintArea;
            if (string.IsNullOrWhiteSpace(printArea))
            {
                // The range the sheet uses with its drawings (pictures, shapes, charts) in it.
                CellRange5 all = sheet.SheetDataAccess.GetUsedRange(UsedRangeType.All, null, ExportMode.Default, false);
                IRange used = all.IsEmpty ? sheet.UsedRange : sheet.Range[all.Row, all.Column, all.RowCount, all.ColumnCount];
                if (used != null)
                {
                    ranges.Add(used);
                }
                return ranges;
            }
            foreach (string area in printArea.Split(','))
            {
                // A reference may name its sheet ("Sheet1!$A$1:$K$47"); the area is on this sheet.
                string reference = area.Trim();
                int sheetEnd = reference.LastIndexOf('!');
                if (sheetEnd >= 0)
                {
                    reference = reference.Substring(sheetEnd + 1);
                }
                if (reference.Length > 0)
                {
                    ranges.Add(sheet.Range[reference]);
                }
            }
            return ranges;
        }
    }

    /// <summary>
    /// What a sheet's print model measures with: its workbook (also h; the width of its digits and its
    /// default style), the text measurer, and the factor the printed height is divided by (ZoomFactor,
    /// also g; 1 prints the rows at their height).
    /// </summary>
    internal class PrintContextSettings
    {
        public PrintContextSettings(Workbook workbook)
        {
            this.Workbook = workbook;
        }

        public Workbook Workbook { get; }

        public Workbook h => this.Workbook;

        public double ZoomFactor { get; set; } = 1d;

        /// <summary>Text is measured as the PDF pages draw it.</summary>
        public TextMeasurerBase Measurer => SharedPdfTextMeasurer.Instance;

        public double g => this.ZoomFactor;

        /// <summary>The factor the printed width and height are divided by (ZoomFactor), as the preview names it.</summary>
        public double PrintPreviewScale => this.ZoomFactor;
    }

    /// <summary>
    /// The rows and columns of a printed sheet with their sizes in points: where each starts and how
    /// big a range of cells is on the page; the column headings are one standard row high.
    /// </summary>
    internal class PrintGrid
    {
        private readonly WorksheetImpl sheet;
        private List<DrawingEntry> entries;

        public PrintGrid(ColumnCellList rows, ColumnCellList columns, double columnHeaderHeight)
            : this(null, rows, columns, columnHeaderHeight)
        {
        }

        /// <summary>The grid of a sheet, whose drawings the pages print (GetEntries).</summary>
        public PrintGrid(WorksheetImpl sheet, ColumnCellList rows, ColumnCellList columns, double columnHeaderHeight)
        {
            this.sheet = sheet;
            this.Rows = rows;
            this.Columns = columns;
            this.ColumnHeaderHeight = columnHeaderHeight;
        }

        public ColumnCellList Rows { get; }

        public ColumnCellList Columns { get; }

        public double ColumnHeaderHeight { get; }

        /// <summary>The rows (Rows), as the exports name them.</summary>
        public ColumnCellList m => this.Rows;

        /// <summary>The columns (Columns), as the exports name them.</summary>
        public ColumnCellList n => this.Columns;

        /// <summary>The height of the column headings (ColumnHeaderHeight), as the exports name it.</summary>
        public double s => this.ColumnHeaderHeight;

        /// <summary>The box of a cell range in points from the sheet's top-left corner.</summary>
        public RectD GetPageRect(CellRange5 range)
        {
            double x = this.Columns.GetOffset(range.Column);
            double y = this.Rows.GetOffset(range.Row);
            double width = this.Columns.GetSize(range.Column, range.Column + range.ColumnCount - 1);
            double height = this.Rows.GetSize(range.Row, range.Row + range.RowCount - 1);
            return new RectD(x, y, width, height);
        }

        /// <summary>
        /// The sheet's visible drawings still to be printed, in z-order, each with the box it is drawn in
        /// and the box that decides which pages it falls on (points from the sheet's top-left corner).
        /// The list is made once and shared by the pages: a page takes out the drawings that lie wholly
        /// on it (pageRect), and those crossing its edges stay for the pages beside it.
        /// </summary>
        public List<DrawingEntry> GetEntries(RectD pageRect)
        {
            if (this.entries == null)
            {
                this.entries = new List<DrawingEntry>();
                if (this.sheet != null && this.sheet.SheetDataAccess.Shapes != null)
                {
                    List<Drawing.Shape2> shapes = new List<Drawing.Shape2>(this.sheet.SheetDataAccess.Shapes);
                    shapes.Sort((x, y) => x.ZOrder.CompareTo(y.ZOrder));
                    foreach (Drawing.Shape2 shape in shapes)
                    {
                        if (!shape.Visible)
                        {
                            continue;
                        }
                        RectD box = new RectD(shape.Left, shape.Top, shape.Width, shape.Height);
                        DrawingEntry entry = new DrawingEntry();
                        entry.Shape = shape;
                        entry.DrawRect = box;
                        entry.HitRect = box;
                        if (shape.Rotation != 0d)
                        {
                            // The shape turns about its centre (kept in EMU, as the drawing list keeps
                            // rotation centres).
                            System.Numerics.Vector2 center = new System.Numerics.Vector2(FontMetrics.PointsToEmu(box.X + box.Width / 2d), FontMetrics.PointsToEmu(box.Y + box.Height / 2d));
                            entry.Rotations.Add(System.Tuple.Create(shape.Rotation, 0, center));
                            entry.Transform = true;
                        }
                        this.entries.Add(entry);
                    }
                }
            }
            return this.entries;
        }

        /// <summary>The box of a cell range (GetPageRect), as the exports name it.</summary>
        public RectD l(CellRange5 range)
        {
            return this.GetPageRect(range);
        }

        /// <summary>The grid of the sheet's rows and columns up to the last one its ranges print.</summary>
        internal static PrintGrid Create(WorksheetImpl sheet, IList<IRange> ranges)
        {
            int rowEnd = 0;
            int columnEnd = 0;
            foreach (IRange range in ranges)
            {
                rowEnd = System.Math.Max(rowEnd, range.LastRow + 1);
                columnEnd = System.Math.Max(columnEnd, range.LastColumn + 1);
            }
            List<ColumnCell> rows = new List<ColumnCell>(rowEnd);
            for (int row = 0; row < rowEnd; row++)
            {
                rows.Add(new ColumnCell(row, sheet.Range[row, 0].Height));
            }
            List<ColumnCell> columns = new List<ColumnCell>(columnEnd);
            for (int column = 0; column < columnEnd; column++)
            {
                columns.Add(new ColumnCell(column, sheet.Range[0, column].Width));
            }
            // A row past the printed ones has the sheet's standard height.
            double headerHeight = sheet.Range[rowEnd, 0].Height;
            return new PrintGrid(sheet, new ColumnCellList(rows), new ColumnCellList(columns), headerHeight);
        }
    }
}
