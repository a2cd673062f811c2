namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A style the JSON sheet reader read (SheetSerializer.ReadStyle): mzu its cell format (style),
    /// and f the data validation rule the style carries ("validator"), which the workbook reader
    /// merges into the sheet's rules.
    /// </summary>
    internal partial class StyleReference
    {
        public DataValidationRule f;

        public CellFormat4 mzu
        {
            get => style;
            set => style = value;
        }
    }
}
