/*
 * Holds one IValueRow as Root and a sequence of further rows as Children.
 */
using System.Collections.Generic;
namespace GrapeCity.Documents.Excel
{
  internal class NodeGroup
  {
    public IValueRow Root;
    public IEnumerable<IValueRow> Children;
  }
}
