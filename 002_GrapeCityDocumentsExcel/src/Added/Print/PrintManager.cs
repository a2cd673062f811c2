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
        public WorkbookPrintData a(Workbook workbook)
        {
            WorkbookPrintData data = new WorkbookPrintData(workbook);
            foreach (IWorksheet sheet in workbook.Worksheets)
            {
                data.i.Add(this.GetPrintTag(sheet));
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

        public PrintContextList i { get; } = new PrintContextList();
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
    internal class PrintContext
    {
        private int lastRowEnd;

        public PrintContext(WorksheetImpl sheet)
        {
            this.h = sheet;
        }

        /// <summary>The worksheet printed.</summary>
        public WorksheetImpl h;

        public WorksheetImpl Worksheet => this.h;

        public WorksheetImpl Sheet => this.h;

        /// <summary>Whether merged cells made automatically are printed as merged.</summary>
        public bool f;

        public bool IsPreview { get; set; }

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
                IRange used = sheet.UsedRange;
                if (used != null)
                {
                    ranges.Add(used);
                }
                return ranges;
            }
            foreach (string area in printArea.Split(','))
            {
                string reference = area.Trim();
                if (reference.Length > 0)
                {
                    ranges.Add(sheet.Range[reference]);
                }
            }
            return ranges;
        }
    }
}
