/*
 * An evaluation node built from a report template that also carries a Cell field.
 */
namespace GrapeCity.Documents.Excel.Template
{
  using GrapeCity.Documents.Excel;
  using GrapeCity.Documents.Excel.Template;
  internal class DerivedEvalNode : EvalNode
  {
    public Worksheet3 Cell;
    public DerivedEvalNode(ReportNode template) : base(template)
    {
    }
  }
}
