/*
 * Finds the smallest or largest double through DoubleCompare rather than raw operators; the List
 * overloads only delegate to the enumerable versions.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
  internal class DoubleExtremes
  {
    public static double MinOfList(List<double> values) => DoubleExtremes.MinOfEnumerable((IEnumerable<double>) values);

    public static double MinOfEnumerable(IEnumerable<double> values)
    {
      double num = double.MaxValue;
      bool flag = false;
      foreach (double value in values)
      {
        flag = true;
        if (DoubleCompare.IsLess(value, num))
          num = value;
      }
      // An empty sequence returns 0.0, not the double.MaxValue seed: {} gives 0.0, while {3, -2}
      // gives -2.
      return flag ? num : 0.0;
    }

    public static double MaxOfList(List<double> values) => DoubleExtremes.MaxOfEnumerable((IEnumerable<double>) values);

    public static double MaxOfEnumerable(IEnumerable<double> values)
    {
      double num = double.MinValue;
      bool flag = false;
      foreach (double value in values)
      {
        flag = true;
        if (DoubleCompare.IsGreater(value, num))
          num = value;
      }
      return flag ? num : 0.0;
    }
  }
}
