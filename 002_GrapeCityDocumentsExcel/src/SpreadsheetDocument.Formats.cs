namespace GrapeCity.Documents.Excel
{
    internal partial class SpreadsheetDocument
    {
        /// <summary>
        /// The formatter of a number format code in the workbook's culture, from the workbook's
        /// format cache (Events.NumberFormats), as the cell layout formats and aligns cell values with it.
        /// </summary>
        /// <summary>The style, theme and format host under the letter the sheet's format store is made by (Events).</summary>
        public WorkbookContext kh => this.Events;

        /// <summary>The name of the style sheet's font at index (null when there is none).</summary>
        public string ru(int index)
        {
            FontInfo2[] fonts = this.Events.sr.Borders;
            return fonts != null && index >= 0 && index < fonts.Length && fonts[index] != null ? fonts[index].FontName : null;
        }

        object IWorkbook2.kk => this.ObjectModel;

        object IWorkbook2.kf => this.Charts;

        /// <summary>The workbook's pivot caches under the letter the pivot files read them by (Styles).</summary>
        public PivotCacheRegistry ke => this.Styles;

        public TextFormatter GetFormatter(string formatCode)
        {
            return this.Events.NumberFormats.aky(formatCode, this.Culture);
        }
    }
}
