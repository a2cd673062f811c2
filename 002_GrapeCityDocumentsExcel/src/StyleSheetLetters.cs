using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The style sheet's tables and operations under the letters the sheet model, the workbook
    /// and the writers call them by (Worksheet2, DS.Documents.Excel, SheetStyleWriter, aoj ...):
    /// tz fonts, ua fills, ub borders, uc number formats, ud named style formats, ue cell
    /// formats, uh the named styles, va/vb the font and fill index maps of a copy between
    /// workbooks; apf a cell format by index, apn a differential format by index, aow a
    /// differential format added, apc a number format code's index (added when new), apd the
    /// palette index nearest a colour, ape a palette colour with a tint, apq/apr the hyperlink
    /// style ensured and its name, aqa whether a cell format carries a cell control,
    /// GetFormatState a named style's state by position, ImportFormat a style name made unique.
    /// </summary>
    internal partial class StyleSheet
    {
        public FontInfo2[] tz { get => Borders; set => Borders = value; }

        public SortFormat[] ua { get => Fonts; set => Fonts = value; }

        public BorderCollection[] ub { get => CellStyles; set => CellStyles = value; }

        public DeferredValueType[] uc { get => Patterns; set => Patterns = value; }

        public CellRefEntry[] ud { get => NumberFormats; set => NumberFormats = value; }

        public CellFormatRecord[] ue { get => Styles; set => Styles = value; }

        public INamedStyles uh => NameTable;

        public Dictionary<int, int> va { get => RowMap; set => RowMap = value; }

        public Dictionary<int, int> vb { get => ColumnMap; set => ColumnMap = value; }

        public CellFormat4 apf(int index) => GetFormatAt(index);

        public CellFormat4 apn(int index) => GetStyleAt(index);

        public int aow(CellFormat4 format) => IndexOfFormat(format);

        /// <summary>The number of differential formats (MaxRow), the index the next aow gives.</summary>
        public int uw => MaxRow;

        /// <summary>The index of a number format code, or -1 (GetNameIndex; apc adds an unknown one).</summary>
        public int apb(string formatCode) => GetNameIndex(formatCode);

        /// <summary>The named style a cell format's Indent refers to, by its index among the workbook's named styles (GetValueAt).</summary>
        public CellFormatState apg(int styleId) => GetValueAt(styleId);

        public int apc(string formatCode) => FindNameIndex(formatCode);

        public int apd(ColorValue color, int maxIndex = 64) => ComputeWidth(color, maxIndex);

        public ColorValue ape(int colorIndex, double tint) => ConvertUnits(colorIndex, tint);

        public void apq() => ClearAll();

        public string apr() => GetRawText();

        public bool aqa() => IsEmpty();

        public CellFormatState GetFormatState(int index, bool includeHidden = false) => GetNamedValue(index, includeHidden);

        public string ImportFormat(string name) => MakeUniqueStyleName(name);
    }
}
