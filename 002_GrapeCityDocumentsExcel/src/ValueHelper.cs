namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// Thin wrappers that give the FormulaDecoder calls readable names.
  /// </summary>
  internal static class ValueHelper
  {
    internal static bool IsValueNumeric(object value) => FormulaDecoder.ag(value);

    internal static string FormatValue(object value, FormatContext settings) => FormulaDecoder.aj(value, settings);
  }
}
