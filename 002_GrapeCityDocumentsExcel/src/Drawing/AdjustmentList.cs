/*
 * Holds a shape's adjustment values as a list of doubles beside a separate list of formula
 * strings. IAdjustments reaches the values by index and count.
 */
using System; 
using System.Collections; 
using System.Collections.Generic;
using GrapeCity.Documents.Drawing;
using OX = GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Drawing
{
  internal partial class AdjustmentList : IAdjustments, IEnumerable
  {
    private List<double> values;
    private List<string> formulas;

    /// <summary>
    /// Reads and writes go through Values with no range check of its own, so List's index rules
    /// apply.
    /// </summary>
    public double this[int Index]
    {
      get
      {
        return this.Values[Index];
      }
      set
      {
        this.Values[Index] = value;
      }
    }
    public int Count
    {
      get
      {
        return this.Values.Count;
      }
    }

    public List<double> Values
    {
      get { return this.values; }
      set { this.values = value; }
    }
    public List<string> Formulas
    {
      get { return this.formulas; }
      set { this.formulas = value; }
    }

    /// <summary>
    /// Enumerates only the values list, each double boxed as object; Formulas is never visited.
    /// </summary>
    public IEnumerator GetEnumerator()
    {
      return this.values.GetEnumerator();
    }

  }
}
