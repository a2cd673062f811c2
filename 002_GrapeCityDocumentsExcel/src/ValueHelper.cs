namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// Thin wrappers over the value helpers: a value is a number, a value's text in a culture.
  /// </summary>
  internal static class ValueHelper
  {
    internal static bool IsValueNumeric(object value) => CellValueConverter.IsNumber(value);

    internal static string FormatValue(object value, FormatContext settings) => CellTextFormatter.Format(value, settings);
  }
}
