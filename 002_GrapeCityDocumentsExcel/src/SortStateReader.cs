using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Reads sort state attributes into the shared EditSession. The child reader appends one
    /// condition for each sortCondition object.
    /// </summary>
    internal class SortStateReader : SheetPartBase
    {
        private readonly EditSession sortState;

        public SortStateReader(EditSession sortState)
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
                this.sortState.c = reader.aaj();
            }
            else if (str == "caseSensitive")
            {
                this.sortState.d = reader.aaj();
            }
            else if (str == "sortMethod")
            {
                // Enum.Parse is case-sensitive here and throws on an unknown method name.
                this.sortState.e = (SortMethod)Enum.Parse(typeof(SortMethod), reader.aam());
            }
            else if (str == "ref")
            {
                // This ref is stored as parsed, without the g/i shift applied to sort condition
                // and auto filter refs.
                this.sortState.ev = CellRange.i(reader.aam());
            }
        }
    }
}
