/*
 * Plain mutable record pairing an integer Id with RichValueEntry items.
 */
using System.Collections.Generic;

#nullable disable
namespace GrapeCity.Documents.Excel
{
  internal class ElementGroup
  {
    public List<RichValueEntry> Items = new List<RichValueEntry>();
    public int Id;
  }
}
