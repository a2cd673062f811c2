namespace GrapeCity.Documents.Excel
{
    public partial interface IWorksheetView
    {
        /// <summary>Gets or sets whether the sheet shows its gridlines.</summary>
        bool DisplayGridlines { get; set; }
    }

    internal sealed partial class SheetViewImpl
    {
        /// <summary>Whether the sheet shows its gridlines (the sheet's ShowGridlines).</summary>
        public bool DisplayGridlines
        {
            get { return this.sheet.ShowGridlines; }
            set { this.sheet.ShowGridlines = value; }
        }
    }
}
