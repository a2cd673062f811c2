/*
 * Holds calculated values and entries for a snapshot. Clone copies each non-null value with Copy
 * and each entry with CopyForSnapshot. Null arrays stay null, and null value slots stay null.
 */
#nullable disable

namespace GrapeCity.Documents.Excel
{
  internal class CalcSnapshot
  {
    public RangeReference[] values;
    public CalcEntry[] entries;

    public CalcSnapshot Clone()
    {
      CalcSnapshot copy = new CalcSnapshot();
      if (this.values != null)
      {
        copy.values = new RangeReference[this.values.Length];
        for (int index = 0; index < this.values.Length; ++index)
        {
          if (this.values[index] != null)
            copy.values[index] = this.values[index].Copy();
        }
      }
      if (this.entries != null)
      {
        copy.entries = new CalcEntry[this.entries.Length];
        // Entries are not null-checked, so every slot must hold an entry before Clone runs.
        for (int index = 0; index < this.entries.Length; ++index)
          copy.entries[index] = this.entries[index].CopyForSnapshot();
      }
      return copy;
    }
  }
}
