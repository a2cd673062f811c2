/*
 * Converts values for storage. A DateTime becomes its adjusted OLE automation date as an
 * invariant-culture string, a TimeSpan becomes a day count, and anything else, including null, is
 * returned unchanged.
 */
using System;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
  internal static class ValueNormalizer
  {
    public static object NormalizeValue(object val)
    {
      if (val is DateTime)
      {
        return OleDateConverter.ToOaDateAdjusted((DateTime)val).ToString(CultureInfo.InvariantCulture);
      }

      if (val is TimeSpan)
      {
        // Returns a double, not a string as dates do; a 36-hour span gives 1.5.
        return ((TimeSpan)val).TotalDays;
      }

      return val;
    }
  }
}
