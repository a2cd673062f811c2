namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// One cell of a range template as the range template cell type collects it before it writes
    /// the template's cell styles: the cell's style (Style), whether it lies in a merged area larger
    /// than one cell (InMergedArea), for the first cell of such an area its share of the template's width (WidthShare)
    /// and height (HeightShare), and the merged area within the template (MergedArea; empty for the area's other cells).
    /// </summary>
    internal sealed class RangeTemplateCell
    {
        public StyleReference Style;

        public bool InMergedArea;

        public double WidthShare;

        public double HeightShare;

        public CellRange5 MergedArea = CellRange5.Empty;
    }
}
