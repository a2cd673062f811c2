namespace GrapeCity.Documents.Excel.Template
{
    internal enum ExpansionStage
    {
        NotExpanded,

        InQueue,

        Expanding,

        Expanded,

        Calculated,

        Filled
    }
}
