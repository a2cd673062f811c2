using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Reads sort state attributes into the shared SortState2. The child reader appends one
    /// condition for each sortCondition object.
    /// </summary>
    internal class SortStateReader : SheetPartBase
    {
        private readonly SortState2 sortState;

        public SortStateReader(SortState2 sortState)
            : base()
        {
            this.sortState = sortState;
            base.b = "sortState";
            base.f.Add(new SortConditionReader(sortState));
            c = 4;
        }

        public override void ReadAttribute(JsonReader reader)
        {
            string mIsTheme = reader.aao() as string;
            string str = mIsTheme;
            if (str == "columnSort")
            {
                this.sortState.ColumnSort = reader.aaj();
            }
            else if (str == "caseSensitive")
            {
                this.sortState.IsCheckCase = reader.aaj();
            }
            else if (str == "sortMethod")
            {
                // Enum.Parse is case-sensitive here and throws on an unknown method name.
                this.sortState.SortMethod = (SortMethod)Enum.Parse(typeof(SortMethod), reader.aam());
            }
            else if (str == "ref")
            {
                // This ref is stored as parsed, without the Row/RowCount shift applied to sort
                // condition and auto filter refs.
                this.sortState.ex = CellRange5.Parse(reader.aam());
            }
        }
    }
}
