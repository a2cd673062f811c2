/*
 * Holds four report-node lists named Primary through Quaternary; each stays null until assigned,
 * and nothing here fills them.
 */
using System.Collections.Generic;

using GrapeCity.Documents.Excel.Template;

namespace GrapeCity.Documents.Excel.Template
{
  internal class RangeGroupSet
  {
    public System.Collections.Generic.List<ReportNode> Primary;

    public System.Collections.Generic.List<ReportNode> Secondary;

    public System.Collections.Generic.List<ReportNode> Tertiary;

    public System.Collections.Generic.List<ReportNode> Quaternary;
  }
}
