namespace GrapeCity.Documents.Excel
{
    internal partial class Worksheet4
    {
        /// <summary>
        /// The sheet's merged areas and auto-merge settings as the other version's files read them
        /// (the JSON merge reader and the template regions write their areas back through it).
        /// </summary>
        internal WorksheetRangeView ar_ => MergeView;

        /// <summary>
        /// One cell's value slot as a column store's row reorder (CellValueStore.ReplaceRange)
        /// carries it to its new place: its kind (a), its integer value (b: the text id, the
        /// logical 0 or 1, the error code, the user object id or the formula's reference id) and
        /// its number (c).
        /// </summary>
        internal struct hbh
        {
            public ValueFlags a;
            public int b;
            public double c;
        }
    }
}
