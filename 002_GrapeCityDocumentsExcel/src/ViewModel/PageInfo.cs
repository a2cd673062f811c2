namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// One run of rows (or columns) of a sheet that goes on a printed page: the rows Start to End
    /// (both included), the title rows repeated above them and the tail rows repeated below
    /// (TitleStart to TitleEnd, TailStart to TailEnd; -1 when there are none), the scale, and
    /// whether the page shows the sheet's headings.
    /// </summary>
    internal abstract class PageSegment
    {
        public PrintContext Context { get; set; }

        public IWorksheet Worksheet { get; set; }

        public int Start { get; set; }

        public int End { get; set; }

        public int TitleStart { get; set; } = -1;

        public int TitleEnd { get; set; } = -1;

        public int TailStart { get; set; } = -1;

        public int TailEnd { get; set; } = -1;

        /// <summary>The zoom the page is printed at (1 is 100%).</summary>
        public double Scale { get; set; } = 1d;

        /// <summary>Whether this page prints the headings (row numbers or column letters).</summary>
        public bool PrintHeader { get; set; }

        /// <summary>Whether the sheet prints headings at all (on the first page at least).</summary>
        public bool HasHeader { get; set; }
    }

    /// <summary>The rows of a printed page (the column letters go above them).</summary>
    internal sealed class RowPageSegment : PageSegment
    {
        /// <summary>The first row of the page (a page break stands before it), as the exporter names it.</summary>
        public int u => this.Start;
    }

    /// <summary>The columns of a printed page, and the width the row numbers take beside them.</summary>
    internal sealed class ColumnPageSegment : PageSegment
    {
        public double HeaderWidth { get; set; }

        /// <summary>The first column of the page (a page break stands before it), as the exporter names it.</summary>
        public int v => this.Start;
    }

    /// <summary>
    /// What a printed page shows of a sheet: the range of its body, the title and tail rows and
    /// columns repeated with it (-1 when there are none), the headings and the zoom.
    /// </summary>
    internal sealed class PageContentInfo
    {
        /// <summary>The page of the rows of one segment and the columns of another.</summary>
        public PageContentInfo(RowPageSegment rows, ColumnPageSegment columns)
        {
            this.Range = rows.Worksheet.Range[rows.Start, columns.Start, rows.End - rows.Start + 1, columns.End - columns.Start + 1];
            this.TitleRowStart = rows.TitleStart;
            this.TitleRowEnd = rows.TitleEnd;
            this.TailRowStart = rows.TailStart;
            this.TailRowEnd = rows.TailEnd;
            this.TitleColumnStart = columns.TitleStart;
            this.TitleColumnEnd = columns.TitleEnd;
            this.TailColumnStart = columns.TailStart;
            this.TailColumnEnd = columns.TailEnd;
            // The column letters stand above the rows, so the row segment says whether they are
            // printed; the row numbers stand beside the columns.
            this.ColumnHeaderVisible = rows.PrintHeader;
            this.RowHeaderVisible = columns.PrintHeader;
            this.RowHeaderWidth = columns.HeaderWidth;
            this.ZoomFactor = rows.Scale;
        }

        /// <summary>The cells of the page's body.</summary>
        public IRange Range { get; }

        public int TitleRowStart { get; }

        public int TitleRowEnd { get; }

        public int TailRowStart { get; }

        public int TailRowEnd { get; }

        public int TitleColumnStart { get; }

        public int TitleColumnEnd { get; }

        public int TailColumnStart { get; }

        public int TailColumnEnd { get; }

        public bool RowHeaderVisible { get; }

        public bool ColumnHeaderVisible { get; }

        /// <summary>The width of the row numbers beside the columns.</summary>
        public double RowHeaderWidth { get; }

        public double ZoomFactor { get; }

        /// <summary>The width of the row numbers beside the page's cells (RowHeaderWidth; the print model does not change it).</summary>
        public double GetContentWidth(PrintContext context)
        {
            return this.RowHeaderWidth;
        }

        /// <summary>The height of the column letters above the page's cells: one standard row of the print model's grid.</summary>
        public double ColumnHeaderHeight(PrintContext context)
        {
            return context.Grid.ColumnHeaderHeight;
        }
    }

    /// <summary>
    /// A printed page: what it shows, the page settings it is printed with (margins, headers and
    /// footers of its kind of page), its number and the number of pages (for &amp;P and &amp;N),
    /// and whether it is left out of the print (f, IsExcluded: not in the print's page range).
    /// </summary>
    internal sealed class PageInfo
    {
        public PageContentInfo PageContent { get; set; }

        public PageSettings PageSettings { get; set; }

        /// <summary>The number printed for the page (the first page takes the page setup's first page number when it has one).</summary>
        public int PageNumber { get; set; }

        public int PageCount { get; set; }

        public bool f { get; set; }

        public bool IsExcluded
        {
            get { return this.f; }
            set { this.f = value; }
        }
    }
}
