/*
 * Collects SearchItem records, each holding text, position, length and an owning CellRange5,
 * alongside an integer RangeMap.
 */
using System.Collections.Generic;
namespace GrapeCity.Documents.Excel
{
  internal class SearchContext
  {
    public List<SearchContext.SearchItem> Items = new List<SearchContext.SearchItem>();
    public RangeMap<int> Lookup = new RangeMap<int>();

    internal class SearchItem
    {
      public string Text;
      public int Position;
      public CellRange5 Owner;
      public int Length;
    }
  }
}
