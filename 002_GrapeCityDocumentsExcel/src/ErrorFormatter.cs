using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The text of an error raised while a formula was built or read: the message, then the place
    /// it was raised at (the formula text or the cell it belongs to), as ExcelException.Create
    /// puts it together.
    /// </summary>
    internal static class ErrorFormatter
    {
        public static string GetFormulaErrorMessage(CultureInfo culture, string location, string message)
        {
            if (string.IsNullOrEmpty(location))
            {
                return message ?? string.Empty;
            }
            if (string.IsNullOrEmpty(message))
            {
                return location;
            }
            return string.Format(culture ?? CultureInfo.InvariantCulture, "{0} ({1})", message, location);
        }
    }
}
