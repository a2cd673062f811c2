namespace GrapeCity.Documents.Excel
{
    internal partial class Worksheet2
    {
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
