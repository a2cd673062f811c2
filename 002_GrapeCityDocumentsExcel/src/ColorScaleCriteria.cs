/*
 * Holds a fixed-size array of color-scale criteria, one ColorScaleCriterion per position, all
 * bound to the same owning condition.
 */
using System;
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel
{
  internal class ColorScaleCriteria : IColorScaleCriteria
  {
    private readonly ColorScaleCriterion[] criteria;

    public ColorScaleCriteria(int criteriaCount, FormatConditionBase owner)
    {
      // The size is fixed here and never changes, so a rule with a different stop count needs a
      // new collection.
      criteria = new ColorScaleCriterion[criteriaCount];
      for (int i = 0; i < criteriaCount; i++)
      {
        criteria[i] = new ColorScaleCriterion(i, owner);
      }
    }

    public int Count
    {
      get 
      {
        if (criteria == null)
        {
          return 0;
        }
        return criteria.Length;
      }
    }

    public IColorScaleCriterion this[int Index] 
    {
      get
      {
        // Valid indexes run from 0 to Count - 1; for a two-color scale, index 2 throws
        // ArgumentOutOfRangeException.
        if (Index < 0 || Index >= criteria.Length)
        {
          throw new ArgumentOutOfRangeException(nameof(Index), Index, "Index is out of range.");
        }
        return criteria[Index];
      }
    }
  }
}
