namespace GrapeCity.Documents.Excel.Reader
{
    /// <summary>
    /// The table parts of the JSON workbook: here the custom table styles' elements as the JSON
    /// names them ("wholeTableStyle", "headerRowStyle", ... as WorkbookJsonSerializer writes them)
    /// and the stripe sizes read beside them.
    /// </summary>
    internal partial class TableReader
    {
        /// <summary>A new element of a custom table style for the JSON element name; an unknown name makes a whole-table element.</summary>
        public static TableStyleElement CreateStyleElement(INamedStyles styles, string elementName)
        {
            TableStyleElement element = new TableStyleElement(styles, false);
            element.g = ElementTypeOf(elementName);
            return element;
        }

        /// <summary>
        /// Gives the stripe elements of the style the sizes read for them; a size that was not
        /// read leaves its element at its own size (1 when new).
        /// </summary>
        public static void ApplyStripeSizes(TableStyleDefinition style, uint? firstRowStripSize, uint? secondRowStripSize, uint? firstColumnStripSize, uint? secondColumnStripSize)
        {
            foreach (TableStyleElement element in style.Elements)
            {
                uint? size = null;
                switch (element.g)
                {
                    case TableStyleElementType.FirstRowStripe:
                        size = firstRowStripSize;
                        break;
                    case TableStyleElementType.SecondRowStripe:
                        size = secondRowStripSize;
                        break;
                    case TableStyleElementType.FirstColumnStripe:
                        size = firstColumnStripSize;
                        break;
                    case TableStyleElementType.SecondColumnStripe:
                        size = secondColumnStripSize;
                        break;
                }
                if (size.HasValue)
                {
                    element.h = size.Value;
                }
            }
        }

        private static TableStyleElementType ElementTypeOf(string elementName)
        {
            switch (elementName)
            {
                case "headerRowStyle":
                    return TableStyleElementType.HeaderRow;
                case "footerRowStyle":
                    return TableStyleElementType.TotalRow;
                case "highlightFirstColumnStyle":
                    return TableStyleElementType.FirstColumn;
                case "highlightLastColumnStyle":
                    return TableStyleElementType.LastColumn;
                case "firstRowStripStyle":
                    return TableStyleElementType.FirstRowStripe;
                case "secondRowStripStyle":
                    return TableStyleElementType.SecondRowStripe;
                case "firstColumnStripStyle":
                    return TableStyleElementType.FirstColumnStripe;
                case "secondColumnStripStyle":
                    return TableStyleElementType.SecondColumnStripe;
                case "firstHeaderCellStyle":
                    return TableStyleElementType.FirstHeaderCell;
                case "lastHeaderCellStyle":
                    return TableStyleElementType.LastHeaderCell;
                case "firstFooterCellStyle":
                    return TableStyleElementType.FirstTotalCell;
                case "lastFooterCellStyle":
                    return TableStyleElementType.LastTotalCell;
                default:
                    return TableStyleElementType.WholeTable;
            }
        }
    }
}
