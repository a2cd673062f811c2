/*
 * Orders doubles ascending; values DoubleCompare.AreEqual treats as equal compare as ties.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
  internal class AscendingDoubleComparer : IComparer<double>
  {
    public int Compare(double a, double b)
    {
      if (DoubleCompare.AreEqual(a, b))
        return 0;
      return DoubleCompare.IsLess(a, b) ? -1 : 1;
    }
  }
}
