/*
 * Ordered expansion states, from NotExpanded (0) through Calculated (4) to Filled (5).
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal enum ExpandState
    {
        NotExpanded,

        InQueue,

        Expanding,

        Expanded,

        Calculated,

        Filled
    }
}
