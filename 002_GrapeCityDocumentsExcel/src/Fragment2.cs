/*
 * Pairs a pane region with a cell range that spill passes widen in place.
 */
namespace GrapeCity.Documents.Excel
{
    internal class Fragment2
    {
        public PaneRegion2 Scope;
        public CellRange5 Range;
        public Fragment2(PaneRegion2 scope, CellRange5 range)
        {
            this.Scope = scope;
            this.Range = range;
        }
    }
}
