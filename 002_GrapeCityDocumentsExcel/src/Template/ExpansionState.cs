namespace GrapeCity.Documents.Excel.Template
{
    internal enum ExpansionState
    {
        /// <summary>
        /// ExpandState repeats these ordinals 0 to 4 and adds Filled as 5.
        /// </summary>
        NotExpanded,
        InQueue,
        Expanding,
        Expanded,
        Calculated
    }
}
