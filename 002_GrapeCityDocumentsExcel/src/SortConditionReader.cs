/*
 * Reset starts a fresh SortFieldData and ReadAttribute fills it from the sortCondition attributes.
 * Apply then appends it to the Conditions of the SortState2 given to the constructor, which
 * SortStateReader shares with this reader.
 */
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Builds one SortFieldData per sortCondition object and appends it to the shared sort state.
    /// </summary>
    internal class SortConditionReader : SheetPartBase
    {
        private readonly SortState2 sortState;

        private SortFieldData condition;

        private ColumnFilter filter;

        public ColumnFilter Filter
        {
            get
            {
                return this.filter;
            }
            set
            {
                this.filter = value;
            }
        }

        public SortConditionReader(SortState2 sortState)
            : base()
        {
            base.b = "sortCondition";
            this.sortState = sortState;
            c = 6;
        }

        public override void Reset()
        {
            // A new SortFieldData, so values from an earlier condition are not carried into the
            // next one.
            this.condition = new SortFieldData();
        }

        public override void ReadAttribute(JsonReader reader)
        {
            string mIsTheme = reader.aao() as string;
            // Unknown attribute names leave the condition unchanged.
            switch (mIsTheme)
            {
                case "descending":
                    {
                        this.condition.b = reader.aaj();
                        return;
                    }
                case "sortBy":
                    {
                        string strA = reader.aam();
                        // Comparisons are ordinal and case-sensitive. An unrecognised sortBy
                        // leaves c at the SortFieldData default.
                        bool mIsTheme1 = string.CompareOrdinal(strA, "cellColor") == 0;
                        if (mIsTheme1)
                        {
                            this.condition.c = SortOnType.CellColor;
                        }
                        else
                        {
                            bool mIsTheme2 = string.CompareOrdinal(strA, "fontColor") == 0;
                            if (mIsTheme2)
                            {
                                this.condition.c = SortOnType.FontColor;
                            }
                            else
                            {
                                bool mIsTheme3 = string.CompareOrdinal(strA, "icon") == 0;
                                if (mIsTheme3)
                                {
                                    this.condition.c = SortOnType.CellIcon;
                                }
                            }
                        }
                        return;
                    }
                case "ref":
                    {
                        // Worked example of the shift: a ref starting at row 4 with 10 rows is
                        // stored as row 3 with 11 rows.
                        CellRange5 osRan = CellRange5.Parse(reader.aam());
                        // Applies the same Row/RowCount shift as the auto filter ref.
                        osRan.Row = osRan.Row - 1;
                        osRan.RowCount = osRan.RowCount + 1;
                        this.condition.ex = osRan;
                        return;
                    }
                case "customList":
                    {
                        // customList is split on every comma with no trimming, so
                        // "Low,Medium,High" gives three entries, and "a, b" keeps the space in "
                        // b".
                        this.condition.d = reader.aam().Split(',');
                        return;
                    }
                case "dxfId":
                    {
                        this.condition.f = reader.aak();
                        return;
                    }
                case "iconSet":
                    {
                        // iconSet uses the same IconSetCatalog.ParseIconSet as the icon filter.
                        this.condition.g = IconSetCatalog.ParseIconSet(reader.aam());
                        return;
                    }
                case "iconId":
                    {
                        // iconId is parsed from text with int.Parse, which throws FormatException
                        // for non-numeric text, unlike the aak read used for dxfId.
                        this.condition.h = int.Parse(reader.aam());
                        break;
                    }
            }
        }

        public override void Apply()
        {
            // Apply appends even when no attribute was read, which adds a condition with
            // SortFieldData defaults.
            this.sortState.Conditions.Add(this.condition);
        }
    }
}
