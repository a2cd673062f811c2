/*
 * Maps a value to the position of its first match in Indices plus Offset, or to Count plus Offset
 * when it is absent. With Indices [4, 7] and Offset 10, the value 7 maps to 11 and the value 5
 * maps to 12.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.TemplateSpread
{
  internal class IndexMap
  {
    private int offset;
    private List<int> indices;

    public int Offset
    {
      get => this.offset;
      set => this.offset = value;
    }

    public List<int> Indices
    {
      get => this.indices;
      set => this.indices = value;
    }

    public int MapIndex(int value)
    {
      for (int index = 0; index < this.Indices.Count; ++index)
      {
        if (this.Indices[index] == value)
          return index + this.Offset;
      }
      return this.Indices.Count + this.Offset;
    }
  }
}
