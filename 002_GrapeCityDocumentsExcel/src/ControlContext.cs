using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A sheet's print setup as the sheet keeps it (Worksheet2.PrintSetup): the print options
    /// (Orientation, also zh: gridlines, headings, centring), the margins in inches (Scaling, zi), the
    /// page setup record (PaperSize, zj: paper, scale, fit, order, orientation, first page), the
    /// headers and footers (Margins, zk), the VML drawing of their pictures (Footer, zl) and the manual
    /// page breaks of rows (PrintTitleRows, zm, RowBreaks) and columns (PrintTitleColumns, zn,
    /// ColumnBreaks). The readers fill the parts a sheet part has; a part the file does not have stays
    /// null (the margins start as the normal ones). Inserting or deleting rows, columns or cells
    /// moves the breaks with them.
    /// </summary>
    internal class ControlContext : IPageSetup2
    {
        private const int LastRow = 1048575;
        private const int LastColumn = 16383;

        private readonly Worksheet2 sheet;
        private readonly List<Annotation> rowBreaks = new List<Annotation>();
        private readonly List<Annotation> columnBreaks = new List<Annotation>();

        public ControlContext(Worksheet2 sheet)
        {
            this.sheet = sheet;
        }

        /// <summary>The sheet the print setup belongs to.</summary>
        public Worksheet2 Header => this.sheet;

        /// <summary>What prints besides the cells (printOptions).</summary>
        public GridPrintOptions Orientation { get; set; }

        /// <summary>The page margins in inches (pageMargins).</summary>
        public PageMargins Scaling { get; set; } = new PageMargins();

        /// <summary>The page setup record (pageSetup).</summary>
        public SheetPageSetup PaperSize { get; set; }

        /// <summary>The headers and footers (headerFooter).</summary>
        public HeaderFooterOptions Margins { get; set; }

        /// <summary>The VML drawing of the header and footer pictures (legacyDrawingHF).</summary>
        public ControlModel Footer { get; set; }

        /// <summary>The row breaks: a new page starts at each break's row.</summary>
        public IList<Annotation> PrintTitleRows
        {
            get { return this.rowBreaks; }
            set { Replace(this.rowBreaks, value); }
        }

        /// <summary>The column breaks: a new page starts at each break's column.</summary>
        public IList<Annotation> PrintTitleColumns
        {
            get { return this.columnBreaks; }
            set { Replace(this.columnBreaks, value); }
        }

        /// <summary>Whether the sheet is centred on the page (both ways).</summary>
        public bool CenterOnPage { get; set; }

        /// <summary>Whether the sheet prints with its manual page breaks only.</summary>
        public bool FixedPageBreaks { get; set; }

        public GridPrintOptions zh
        {
            get { return this.Orientation; }
            set { this.Orientation = value; }
        }

        public PageMargins zi
        {
            get { return this.Scaling; }
            set { this.Scaling = value; }
        }

        public SheetPageSetup zj
        {
            get { return this.PaperSize; }
            set { this.PaperSize = value; }
        }

        public HeaderFooterOptions zk
        {
            get { return this.Margins; }
            set { this.Margins = value; }
        }

        public ControlModel zl
        {
            get { return this.Footer; }
            set { this.Footer = value; }
        }

        public IList<Annotation> zm => this.rowBreaks;

        public IList<Annotation> zn => this.columnBreaks;

        public IList<Annotation> RowBreaks => this.rowBreaks;

        public IList<Annotation> ColumnBreaks => this.columnBreaks;

        /// <summary>The size of a paper in inches, its sides swapped for landscape.</summary>
        public SizeD GetPaperSize(PaperSize size, bool landscape)
        {
            (double width, double height) = PageSetupImpl.GetPaperInches(size);
            if (size == Excel.PaperSize.User && this.PaperSize != null && this.PaperSize.PaperWidth > 0d && this.PaperSize.PaperHeight > 0d)
            {
                width = this.PaperSize.PaperWidth;
                height = this.PaperSize.PaperHeight;
            }
            return landscape ? new SizeD(height, width) : new SizeD(width, height);
        }

        /// <summary>The part of a page the cells print on, in inches: the paper less the margins.</summary>
        public SizeD GetPageMargins()
        {
            SheetPageSetup setup = this.PaperSize ?? new SheetPageSetup();
            SizeD paper = this.GetPaperSize(setup.nnw, setup.Orientation == PageOrientation2.Landscape);
            PageMargins margins = this.Scaling ?? new PageMargins();
            return new SizeD(Math.Max(0d, paper.Width - margins.Left - margins.Right), Math.Max(0d, paper.Height - margins.Top - margins.Bottom));
        }

        /// <summary>The number of pages the manual breaks divide the sheet into.</summary>
        public int GetPageCount()
        {
            return (this.rowBreaks.Count + 1) * (this.columnBreaks.Count + 1);
        }

        /// <summary>The row break at the row that covers the column (null when there is none).</summary>
        public Annotation GetPrintTitleRow(int row, int column)
        {
            return Find(this.rowBreaks, row, column);
        }

        /// <summary>The column break at the column that covers the row (null when there is none).</summary>
        public Annotation GetPrintTitleColumn(int row, int column)
        {
            return Find(this.columnBreaks, column, row);
        }

        /// <summary>Rows were inserted: the row breaks at or below them move down.</summary>
        public void SetPrintTitleRow(int row, int count)
        {
            Insert(this.rowBreaks, row, count, LastRow);
        }

        /// <summary>Rows were deleted: their breaks go, the row breaks below them move up.</summary>
        public void SetPrintTitleColumn(int row, int count)
        {
            Delete(this.rowBreaks, row, count);
        }

        /// <summary>Columns were inserted: the column breaks at or right of them move right.</summary>
        public void SetPageBreakRow(int column, int count)
        {
            Insert(this.columnBreaks, column, count, LastColumn);
        }

        /// <summary>Columns were deleted: their breaks go, the column breaks right of them move left.</summary>
        public void SetPageBreakColumn(int column, int count)
        {
            Delete(this.columnBreaks, column, count);
        }

        /// <summary>
        /// Cells were inserted: shifting right moves the column breaks at or right of the block whose
        /// span lies within the block's rows; shifting down moves the row breaks below it likewise.
        /// </summary>
        public void SetPrintArea(int row, int column, int rowCount, int columnCount, bool shiftRight)
        {
            if (shiftRight)
            {
                InsertWithin(this.columnBreaks, column, columnCount, row, row + rowCount - 1, LastColumn);
            }
            else
            {
                InsertWithin(this.rowBreaks, row, rowCount, column, column + columnCount - 1, LastRow);
            }
        }

        /// <summary>Cells were deleted: the breaks beyond the block move back (left or up) as the cells do.</summary>
        public void SetPrintRegion(int row, int column, int rowCount, int columnCount, bool shiftLeft)
        {
            if (shiftLeft)
            {
                DeleteWithin(this.columnBreaks, column, columnCount, row, row + rowCount - 1);
            }
            else
            {
                DeleteWithin(this.rowBreaks, row, rowCount, column, column + columnCount - 1);
            }
        }

        /// <summary>A copy of the print setup for a copy of the sheet.</summary>
        public ControlContext GetPrintOptions(Worksheet2 copy)
        {
            ControlContext result = new ControlContext(copy);
            result.Orientation = this.Orientation;
            result.Scaling = this.Scaling;
            result.PaperSize = this.PaperSize?.Clone();
            result.Margins = this.Margins;
            result.Footer = this.Footer;
            result.CenterOnPage = this.CenterOnPage;
            result.FixedPageBreaks = this.FixedPageBreaks;
            foreach (Annotation item in this.rowBreaks)
            {
                result.rowBreaks.Add(Copy(item));
            }
            foreach (Annotation item in this.columnBreaks)
            {
                result.columnBreaks.Add(Copy(item));
            }
            return result;
        }

        private static void Replace(List<Annotation> breaks, IList<Annotation> items)
        {
            breaks.Clear();
            if (items != null)
            {
                breaks.AddRange(items);
            }
        }

        private static Annotation Copy(Annotation item)
        {
            return new Annotation { Index = item.Index, IsManual = item.IsManual, Min = item.Min, Max = item.Max, SetByPivot = item.SetByPivot };
        }

        private static Annotation Find(List<Annotation> breaks, int index, int position)
        {
            foreach (Annotation item in breaks)
            {
                if (item.Index == index && position >= item.Min && position <= item.Max)
                {
                    return item;
                }
            }
            return null;
        }

        private static void Insert(List<Annotation> breaks, int index, int count, int last)
        {
            for (int i = breaks.Count - 1; i >= 0; i--)
            {
                if (breaks[i].Index >= index)
                {
                    breaks[i].Index += count;
                    if (breaks[i].Index > last)
                    {
                        breaks.RemoveAt(i);
                    }
                }
            }
        }

        private static void Delete(List<Annotation> breaks, int index, int count)
        {
            for (int i = breaks.Count - 1; i >= 0; i--)
            {
                if (breaks[i].Index >= index + count)
                {
                    breaks[i].Index -= count;
                }
                else if (breaks[i].Index >= index)
                {
                    breaks.RemoveAt(i);
                }
            }
        }

        /// <summary>Moves the breaks at or past index whose span lies within first..last by count (dropped past the sheet's end).</summary>
        private static void InsertWithin(List<Annotation> breaks, int index, int count, int first, int last, int end)
        {
            for (int i = breaks.Count - 1; i >= 0; i--)
            {
                Annotation item = breaks[i];
                if (item.Index >= index && item.Min >= first && item.Max <= last)
                {
                    item.Index += count;
                    if (item.Index > end)
                    {
                        breaks.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>Drops the breaks inside the deleted cells and moves back those past them, for breaks whose span lies within first..last.</summary>
        private static void DeleteWithin(List<Annotation> breaks, int index, int count, int first, int last)
        {
            for (int i = breaks.Count - 1; i >= 0; i--)
            {
                Annotation item = breaks[i];
                if (item.Min < first || item.Max > last)
                {
                    continue;
                }
                if (item.Index >= index + count)
                {
                    item.Index -= count;
                }
                else if (item.Index >= index)
                {
                    breaks.RemoveAt(i);
                }
            }
        }
    }
}
