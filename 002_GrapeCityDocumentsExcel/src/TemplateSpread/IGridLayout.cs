/*
 * Grid layout that is attached to a node, detached from or removed from a sheet, resized, sliced
 * by range, merged with or applied from another layout, and repositioned between sheets by row and
 * column anchors.
 */
namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal interface IGridLayout
    {
        void Attach(GrapeCity.Documents.Excel.Template.cyv node);

        void Detach(Worksheet sheet);

        void Resize(int rowCount, int columnCount);

        void Remove(Worksheet sheet);

        IGridLayout Slice(CellRange3 range);

        void Merge(IGridLayout other);

        void Apply(IGridLayout other);

        RangeMap<int> Extent { get; set; }

        void Reposition(IWorksheet2 source, IWorksheet2 target, AnchorCollection<int> rows, AnchorCollection<int> columns);
    }
}
