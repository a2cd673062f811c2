/*
 * Lays out the rows of one printed page as stacked bands: optional repeated title rows, then the
 * page's own rows, then optional repeated tail rows. The constructor reads the row bounds and
 * content width from the page content and turns each row span into an array of row cells. It hands
 * the arrays to LayoutRowBands, which places each band at the running total of the row sizes above
 * it and sizes the whole item.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.ViewModel
{
    internal class RowBandLayout : ViewModelItem
    {
        public RowBandLayout(PrintContext context, PageContentInfo pageContent)
        {
            RangeImpl range = (RangeImpl)pageContent.Range;
            int row = range.Row;
            int lastRow = range.LastRow;
            double width = pageContent.GetContentWidth(context);
            List<ColumnCell[]> bands = new List<ColumnCell[]>();
            // A negative TitleRowStart or TailRowStart means there is no such band; adding the
            // bands in title, body, tail order fixes their top-to-bottom order.
            if (pageContent.TitleRowStart >= 0)
            {
                bands.Add(this.GetRowCells(context, pageContent.TitleRowStart, pageContent.TitleRowEnd));
            }
            bands.Add(this.GetRowCells(context, row, lastRow));
            if (pageContent.TailRowStart >= 0)
            {
                bands.Add(this.GetRowCells(context, pageContent.TailRowStart, pageContent.TailRowEnd));
            }
            this.LayoutRowBands(context, bands.ToArray(), width);
        }

        private ColumnCell[] GetRowCells(PrintContext context, int startRow, int endRow)
        {
            int startIndex = context.Grid.Rows.IndexOf(startRow);
            // The last index is taken as one before the index of the row just past endRow.
            int endIndex = context.Grid.Rows.IndexOf(endRow + 1) - 1;
            return context.Grid.Rows.GetRange(startIndex, endIndex);
        }

        public void LayoutRowBands(PrintContext context, ColumnCell[][] bands, double width)
        {
            // Clearing first means a repeated call replaces the bands instead of appending to
            // them.
            this.Children.Clear();
            double top = 0;
            foreach (ColumnCell[] cells in bands)
            {
                // A null band array is skipped without moving top.
                if (cells == null)
                {
                    continue;
                }
                RowBand band = new RowBand();
                band.Layout(context, cells, width);
                band.Top = top;
                this.Children.Add(band);
                // The next band starts below this one; e.g. row sizes 15 and 20 put the next band
                // at top + 35, and the final top becomes the item's Height.
                top = top + this.SumHeights(cells);
            }
            this.Height = top;
            this.Width = width;
        }

        private double SumHeights(ColumnCell[] cells)
        {
            double total = 0;
            for (int i = 0; i < cells.Length; i++)
            {
                total = total + cells[i].Size;
            }
            return total;
        }
    }
}
