using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The range's sizes and visibility, as the sheet (WorksheetImpl) measures and sets its rows and
    /// columns: pixel sizes in RenderTarget.Pixel, the range's width and height as the sheet's own
    /// helpers sum them (GetColumnWidth(column, count), GetRowHeightRange), and its areas.
    /// The print model reads and sets column widths in pixels through Columns[i] (SheetPrintModel.cs,
    /// SheetPageContent.cs).
    /// </summary>
    internal partial class RangeImpl
    {
        /// <summary>The first column's width in pixels; set: every column of the areas.</summary>
        public double ColumnWidthInPixel
        {
            get { return this.sheet.GetColumnWidth(RenderTarget.Pixel, this.Column); }
            set { this.sheet.SetColumnsWidthPixel(this.areas, value); }
        }

        /// <summary>
        /// The first column's width in characters of the default font's digits (the unit the column
        /// model keeps); set: every column of the areas.
        /// </summary>
        public double ColumnWidth
        {
            get { return this.sheet.GetColumnWidth(this.Column); }
            set { this.sheet.SetColumnsWidth(this.areas, value); }
        }

        /// <summary>The first row's height in pixels; set: every row of the areas.</summary>
        public double RowHeightInPixel
        {
            get { return this.sheet.GetRowHeight(RenderTarget.Pixel, this.Row); }
            set { this.sheet.SetRowsHeightPixel(this.areas, value); }
        }

        /// <summary>
        /// The first row's height in points (the unit Height sums in, RenderTarget.Pdf); set: every
        /// row of the areas, through the sheet's pixel setter at 96 pixels to 72 points.
        /// </summary>
        public double RowHeight
        {
            get { return this.sheet.GetRowHeight(RenderTarget.Pdf, this.Row); }
            set { this.sheet.SetRowsHeightPixel(this.areas, value * 96d / 72d); }
        }

        /// <summary>The width of the first area's columns, as the sheet sums them.</summary>
        public double Width
        {
            get { return this.sheet.GetColumnWidth(this.Column, this.ColumnCount); }
        }

        /// <summary>The width of the first area's columns in pixels.</summary>
        public double WidthInPixel
        {
            get
            {
                double sum = 0d;
                for (int i = 0; i < this.ColumnCount; i++)
                {
                    sum += this.sheet.GetColumnWidth(RenderTarget.Pixel, this.Column + i);
                }
                return sum;
            }
        }

        /// <summary>The height of the first area's rows in pixels.</summary>
        public double HeightInPixel
        {
            get
            {
                double sum = 0d;
                for (int i = 0; i < this.RowCount; i++)
                {
                    sum += this.sheet.GetRowHeight(RenderTarget.Pixel, this.Row + i);
                }
                return sum;
            }
        }

        /// <summary>
        /// Whether the rows (or columns) of whole-row (whole-column) areas are hidden, as the sheet
        /// reads the first area; set: hides or shows them (a plain block of cells is refused there).
        /// </summary>
        public bool Hidden
        {
            get { return this.sheet.GetRowsHiddenProperty(this.areas) ?? false; }
            set { this.sheet.SetRowsHiddenProperty(this.areas, value); }
        }

        /// <summary>
        /// Fits the columns' widths and the rows' heights to the contents of the areas (only the
        /// columns for whole columns, only the rows for whole rows); merged cells counted when asked.
        /// </summary>
        public void AutoFit(bool considerMergedCell)
        {
            ((Worksheet2)this.Core).AutoFit(this.areas, (SelectionKinds)(int)this.scope, considerMergedCell);
            this.j();
        }

        public void AutoFit()
        {
            this.AutoFit(false);
        }

        /// <summary>The range's areas, each a range of its own.</summary>
        public IAreas Areas
        {
            get { return new AreaList(this); }
        }

        private sealed class AreaList : IAreas
        {
            private readonly RangeImpl owner;

            public AreaList(RangeImpl owner)
            {
                this.owner = owner;
            }

            public int Count
            {
                get { return this.owner.areas.Count; }
            }

            public IRange this[int index]
            {
                get { return new RangeImpl(this.owner.sheet, this.owner.areas[index], this.owner.scope); }
            }

            public IEnumerator<IRange> GetEnumerator()
            {
                for (int i = 0; i < this.Count; i++)
                {
                    yield return this[i];
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }
        }
    }
}
