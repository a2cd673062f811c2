/*
 * Links a ReportNode to a ReferenceKind target and the RegionCollection that goes with it.
 */
using System.Collections.Concurrent;
using System.Numerics;
using GrapeCity.Documents.Excel.Drawing;
#pragma warning disable
namespace GrapeCity.Documents.Excel.Template 
{
    internal class ReportBinding
    {
        public ReportNode Node;
        public ReferenceKind Target;
        public RegionCollection Regions;
    }
}
