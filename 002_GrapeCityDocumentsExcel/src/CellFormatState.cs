/*
 * Carries a cell format together with switches for which of its parts to include, plus the font,
 * fill and border indices and a format-code text that go with it. Clone gives a copy that has its
 * own CellFormat4. Six switches start true, the quote-prefix and cell-control switches start
 * false, and the indices start at -1.
 */
#nullable enable

namespace GrapeCity.Documents.Excel
{
    internal class CellFormatState
    {
        public CellFormat4? Format;

        public bool IncludeFont = true;
        public bool IncludeFill = true;
        public bool IncludeBorder = true;
        public bool IncludeAlignment = true;
        public bool IncludeProtection = true;
        public bool IncludeFormatCode = true;
        public bool IncludeQuotePrefix;
        public bool IncludeCellControl;

        /// <summary>
        /// -1 is the value CellFormat4.Clone gives an index whose part is missing.
        /// </summary>
        public int FontIndex = -1;
        public int FillIndex = -1;
        public int BorderIndex = -1;

        public string? FormatCodeText;

        /// <summary>
        /// Format gets its own object through CellFormat4.Clone; a null Format stays null, and
        /// every other member is copied by value.
        /// </summary>
        public CellFormatState Clone()
        {
            CellFormatState cln = new CellFormatState();
            if (Format != null)
                cln.Format = Format.Clone();
            cln.IncludeFont = IncludeFont;
            cln.IncludeFill = IncludeFill;
            cln.IncludeBorder = IncludeBorder;
            cln.IncludeAlignment = IncludeAlignment;
            cln.IncludeProtection = IncludeProtection;
            cln.IncludeFormatCode = IncludeFormatCode;
            cln.FontIndex = FontIndex;
            cln.IncludeQuotePrefix = IncludeQuotePrefix;
            cln.IncludeCellControl = IncludeCellControl;
            cln.FormatCodeText = FormatCodeText;
            cln.FillIndex = FillIndex;
            cln.BorderIndex = BorderIndex;
            return cln;
        }
    }
}
