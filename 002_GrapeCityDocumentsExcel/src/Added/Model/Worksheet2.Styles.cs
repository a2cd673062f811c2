namespace GrapeCity.Documents.Excel
{
    internal partial class Worksheet2
    {
        // The stores of ShowRowOutline and ShowColumnOutline (the outline symbols show by default).
        private bool nqo = true;
        private bool la = true;

        /// <summary>The number format code of each cell of the range that has a style of its own.</summary>
        public RangeMap<string> cs(CellRange5 range)
        {
            RangeMap<string> codes = this.Charts.ItemNames;
            codes.ah(range);
            return codes;
        }

        /// <summary>Whether the sheet has left its workbook (a reference to it no longer resolves).</summary>
        public bool mo => this.Book == null || !this.Book.Worksheets2.Contains(this);

        /// <summary>
        /// Hands the style indexes a sheet reader kept (cells, rows, runs of columns) to the sheet's
        /// cell format store, once the sheet part is read.
        /// </summary>
        public void ApplyLoadedStyles(SheetViewState state)
        {
            if (this.layoutEngine == null)
            {
                this.layoutEngine = this.Book.Events.alk(this);
            }
            SheetFormatStore store = this.layoutEngine as SheetFormatStore;
            if (store != null)
            {
                store.LoadStyles(state);
            }
        }
    }
}
