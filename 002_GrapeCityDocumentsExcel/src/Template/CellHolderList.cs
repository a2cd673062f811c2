/*
 * Wraps a mutable list of cell holders, created empty with each instance.
 */
using System.Collections.Generic;

using GrapeCity.Documents.Excel.Template;

namespace GrapeCity.Documents.Excel.Template
{
  internal class CellHolderList
  {
    public List<CellHolder> Items = new List<CellHolder>();
  }
}
