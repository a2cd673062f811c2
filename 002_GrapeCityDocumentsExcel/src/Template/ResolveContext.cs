/*
 * Bundles what formula resolution needs: the template node whose formula is being resolved and the
 * table of all template nodes by address, both fixed at construction.
 */
namespace GrapeCity.Documents.Excel.Template
{
  using System.Collections.Generic;
  using GrapeCity.Documents.Excel;
  using GrapeCity.Documents.Excel.Template;
  internal class ResolveContext
  {
    private ReportNode node;
    /// <summary>
    /// The resolver looks up keys of sheet prefix, column name and row number plus one, so entries
    /// must use exactly that form.
    /// </summary>
    private Dictionary<string, ReportNode> nodes;
    public ReportNode Node
    {
      get
      {
        return this.node;
      }

      private set
      {
        this.node = value;
      }
    }

    public Dictionary<string, ReportNode> Nodes
    {
      get
      {
        return this.nodes;
      }

      private set
      {
        this.nodes = value;
      }
    }

    public ResolveContext(Dictionary<string, ReportNode> nodes, ReportNode node)
    {
      this.Nodes = nodes;
      this.Node = node;
    }
  }
}
