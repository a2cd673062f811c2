namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The base of a template's layout bands (Template/DS.Documents.Excel.cs: LayoutBand, a run of
    /// template regions from Start with its Size and Depth). The bands carry all their state
    /// themselves; the base gives them their common kind.
    /// </summary>
    /// <remarks>
    /// Session 3 wrote a page-box base of the other version's printed view model here (RenderItem
    /// layers, NodeBase, ChildList); that view model (BorderLayerBuilder.cs, PrintRegion.cs and the
    /// cell renderers) is kept out, and the PDF pages are built by chr and CellLayoutPass.
    /// </remarks>
    internal abstract class LayoutBase
    {
    }
}
