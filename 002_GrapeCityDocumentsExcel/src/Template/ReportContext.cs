/*
 * State shared across a report build: the document, nodes grouped under a name, a duplicates flag
 * that starts true, and related cell references listed per reference.
 */
using System.Collections.Concurrent;
using System.Numerics;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing;
#pragma warning disable
namespace GrapeCity.Documents.Excel.Template 
{
    internal class ReportContext
    {
        public FormulaArrayContext Document;
        public Dictionary<string, List<ReportNode>> NodesByName = new Dictionary<string, List<ReportNode>>();
        public bool AllowDuplicates = true;
        public Dictionary<CellReference, List<CellReference>> Relations = new Dictionary<CellReference, List<CellReference>>();
    }
}
