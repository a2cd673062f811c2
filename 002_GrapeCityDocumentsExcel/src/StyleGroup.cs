/*
 * Plain mutable record pairing an integer Id with a list of SharedStringItem values.
 */
using GrapeCity.Documents.Excel.Core.Style;
using System.Collections.Generic;

#nullable disable
namespace GrapeCity.Documents.Excel
{
  internal class StyleGroup
  {
    public int Id;
    public List<SharedStringItem> Items = new List<SharedStringItem>();
  }
}
