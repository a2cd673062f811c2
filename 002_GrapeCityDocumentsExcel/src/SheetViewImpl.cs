namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The view settings of a worksheet as the public sheet hands them out (WorksheetImpl.SheetView):
    /// the gridlines' colour is the sheet view's grid colour (TabColor2: the colour of its colour
    /// index in the workbook's palette; setting one stores its index and leaves the default grid colour).
    /// </summary>
    internal sealed partial class SheetViewImpl : IWorksheetView
    {
        private readonly IWorksheet2 sheet;

        public SheetViewImpl(IWorksheet2 sheet)
        {
            this.sheet = sheet;
        }

        public System.Drawing.Color GridlineColor
        {
            get { return (System.Drawing.Color)this.sheet.TabColor2; }
            set { this.sheet.TabColor2 = (ColorValue)value; }
        }
    }
}
