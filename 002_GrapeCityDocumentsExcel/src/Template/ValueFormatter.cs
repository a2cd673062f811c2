using System;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// The text a data value takes between a template field's prefix and suffix (Key, Title):
    /// a blank value (null or DBNull) gives null, so only the prefix and suffix remain; any other
    /// value is written as the template sheet's workbook writes a cell value (in its culture).
    /// </summary>
    internal static class ValueFormatter
    {
        public static object Format(object value, Worksheet3 sheet)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            FormatContext culture = sheet == null || sheet.Workbook == null ? null : sheet.Workbook.Culture;
            return CellTextFormatter.Format(value, culture);
        }
    }
}
