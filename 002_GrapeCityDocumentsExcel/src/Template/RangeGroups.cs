/*
 * Four report-node list slots with the same shape as RangeGroupSet; all start null and are filled
 * only by callers.
 */
using System.Collections.Generic;

using GrapeCity.Documents.Excel.Template;

namespace GrapeCity.Documents.Excel.Template
{
  internal class RangeGroups
  {
    public System.Collections.Generic.List<ReportNode> Primary;

    public System.Collections.Generic.List<ReportNode> Secondary;

    public System.Collections.Generic.List<ReportNode> Tertiary;

    public System.Collections.Generic.List<ReportNode> Quaternary;
  }
}
