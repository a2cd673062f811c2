namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The base of a template's layout bands (Template/LayoutGroup.cs: LayoutBand, a run of
    /// template regions from Start with its Size and Depth). The bands carry all their state
    /// themselves; the base gives them their common kind.
    /// </summary>
    internal abstract class LayoutBase
    {
    }
}
