namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// One cell of a range template as the range template cell type collects it before it writes
    /// the template's cell styles: the cell's style (f), whether it lies in a merged area larger
    /// than one cell (g), for the first cell of such an area its share of the template's width (h)
    /// and height (i), and the merged area within the template (j; empty for the area's other cells).
    /// </summary>
    internal sealed class RangeTemplateCell
    {
        public StyleReference f;

        public bool g;

        public double h;

        public double i;

        public CellRange5 j = CellRange5.Empty;
    }
}
