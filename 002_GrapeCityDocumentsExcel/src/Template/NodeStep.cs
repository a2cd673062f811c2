/*
 * A path segment naming the report template whose linked groups a reference path descends into.
 */
namespace GrapeCity.Documents.Excel.Template
{
  using GrapeCity.Documents.Excel;
  using GrapeCity.Documents.Excel.Template;
  internal class NodeStep : PathSegment2
  {
    public ReportNode Node;
    public NodeStep(ReportNode node) : base()
    {
      this.Node = node;
    }
  }
}
