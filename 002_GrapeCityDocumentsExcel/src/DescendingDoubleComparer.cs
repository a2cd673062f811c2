/*
 * Orders doubles descending, larger first; values DoubleCompare.AreEqual treats as equal return 0.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
  internal class DescendingDoubleComparer : IComparer<double>
  {
    public int Compare(double a, double b)
    {
      if (DoubleCompare.AreEqual(a, b))
        return 0;
      return DoubleCompare.IsLess(a, b) ? 1 : -1;
    }
  }
}
