/*
 * A containment-tree node that holds one report node (null for the root) and a child list created
 * on first access to Children.
 */
using System.Collections.Generic;

using GrapeCity.Documents.Excel.Template;

namespace GrapeCity.Documents.Excel.Template
{
  internal class RangeNode
  {
    private System.Collections.Generic.List<RangeNode> children;

    public ReportNode Cell;

    public System.Collections.Generic.IList<RangeNode> Children
    {
      get
      {
        if (children == null)
        {
          children = new List<RangeNode>();
        }

        return children;
      }
    }

    public RangeNode(ReportNode cell)
    {
      Cell = cell;
    }
  }
}
