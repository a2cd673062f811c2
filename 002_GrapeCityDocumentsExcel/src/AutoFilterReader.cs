/*
 * Reads the JSON form of a worksheet auto filter. ReadAttribute stores the ref range on the target
 * AutoFilterColumn. ReadProperty handles the filterButtonVisibleInfo and dialogVisibleInfo
 * objects, and Apply switches AutoFilterMode on. The first constructor points its
 * FilterColumnReader at the worksheet's own AutoFilterColumn, or at a new detached one when
 * book.bs.IncludeStyles is false. It always sends sort conditions to the worksheet's
 * AutoFilter.Definition, creating that when it is null. The second constructor takes the target
 * directly, adds no SortStateReader and leaves worksheet null.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal partial class AutoFilterReader : SheetPartBase
    {
        /// <summary>
        /// Null when the second constructor is used; Apply checks for that before it sets
        /// AutoFilterMode.
        /// </summary>
        private readonly Worksheet2 worksheet;
        private bool isSpreadFilter;
        /// <summary>
        /// The AutoFilterColumn that the ref range and the dialogVisibleInfo flags are written to;
        /// SetAutoFilter can replace it after construction.
        /// </summary>
        private AutoFilterColumn autoFilter;

        public AutoFilterReader(Worksheet2 worksheet, DxfXmlWriter book)
            : base()
        {
            this.worksheet = worksheet;
            this.autoFilter = worksheet.Hyperlinks.AutoFilter;
            // When IncludeStyles is false, filter columns read here go into a new
            // AutoFilterColumn, so the worksheet's own columns get no filters from this reader.
            bool mIsTheme = !book.bs.IncludeStyles;
            if (mIsTheme)
            {
                this.autoFilter = new AutoFilterColumn();
            }
            base.b = "autoFilter";
            base.f.Add(new FilterColumnReader(this.autoFilter));
            // The sort state is bound to the worksheet even when the filter columns go to a
            // detached object.
            bool mIsTheme1 = worksheet.Hyperlinks.AutoFilter.Definition == null;
            if (mIsTheme1)
            {
                worksheet.Hyperlinks.AutoFilter.Definition = new SortState2();
            }
            base.f.Add(new SortStateReader(worksheet.Hyperlinks.AutoFilter.Definition));
            c = 2;
        }

        public AutoFilterReader(AutoFilterColumn autoFilter)
            : base()
        {
            this.autoFilter = autoFilter;
            base.b = "autoFilter";
            base.f.Add(new FilterColumnReader(this.autoFilter));
        }

        public void SetAutoFilter(AutoFilterColumn autoFilter)
        {
            this.autoFilter = autoFilter;
        }

        public override void ReadAttribute(JsonReader reader)
        {
            bool mIsTheme = reader.aao() as string == "ref";
            if (mIsTheme)
            {
                string str = reader.aam();
                // An empty or missing ref value leaves Range unchanged.
                bool mIsTheme1 = !string.IsNullOrEmpty(str);
                if (mIsTheme1)
                {
                    // The parsed range moves up one row and grows by one row, so its last row
                    // stays put: a ref starting at row 4 with 10 rows becomes row 3 with 11 rows,
                    // both ending at row 13.
                    CellRange5 osRow = CellRange5.Parse(str);
                    osRow.Row = osRow.Row - 1;
                    osRow.RowCount = osRow.RowCount + 1;
                    // A row of -1 here means the parsed range started at row 0, which sets IsDirty.
                    bool mIsTheme2 = osRow.Row == -1;
                    if (mIsTheme2)
                    {
                        this.autoFilter.IsDirty = true;
                    }
                    // The range is intersected with the span from 0,0 of CalcOperand.MaxRows by
                    // CalcOperand.MaxColumns before it is stored; the IsDirty check above is
                    // decided before this call.
                    osRow.Intersect(new CellRange5(0, 0, CalcOperand.MaxRows, CalcOperand.MaxColumns));
                    this.autoFilter.Range = osRow;
                }
            }
        }

        public override void ReadProperty(JsonReader reader)
        {
            // num keeps aah from entry, and the nested loops below stop only at an EndObject whose
            // aah equals num, not at the first EndObject they meet.
            int num = reader.aah();
            // Button visibility read from filterButtonVisibleInfo, keyed by property name. It
            // stays empty for every other property, so the loop at the end then changes no
            // ShowButton value.
            Dictionary<string, bool> strs = new Dictionary<string, bool>();
            string mIsTheme = reader.aao() as string;
            switch (mIsTheme)
            {
                case "isSJSFilter":
                    {
                        this.isSpreadFilter = reader.aaj();
                        break;
                    }
                case "filterButtonVisibleInfo":
                    {
                        // Moves past the property name. The value must be an object, otherwise
                        // nothing more is read for this property.
                        reader.aai();
                        bool mIsTheme1 = reader.aaq() == JsonTokenType.StartObject;
                        if (mIsTheme1)
                        {
                            while (reader.aai())
                            {
                                bool mIsTheme2 = reader.aaq() == JsonTokenType.EndObject && reader.aah() == num;
                                if (mIsTheme2)
                                {
                                    break;
                                }
                                bool mIsTheme3 = reader.aaq() == JsonTokenType.PropertyName;
                                if (mIsTheme3)
                                {
                                    string str = reader.aao() as string;
                                    bool flag = reader.aaj();
                                    // Dictionary.Add throws ArgumentException if the same name
                                    // appears twice in one object.
                                    strs.Add(str, flag);
                                }
                            }
                        }
                        break;
                    }
                case "dialogVisibleInfo":
                    {
                        reader.aai();
                        bool mIsTheme4 = reader.aaq() == JsonTokenType.StartObject;
                        if (mIsTheme4)
                        {
                            while (reader.aai())
                            {
                                bool mIsTheme5 = reader.aaq() == JsonTokenType.EndObject && reader.aah() == num;
                                if (mIsTheme5)
                                {
                                    break;
                                }
                                bool mIsTheme6 = reader.aaq() == JsonTokenType.PropertyName;
                                if (mIsTheme6)
                                {
                                    string str1 = reader.aao() as string;
                                    string str2 = str1;
                                    // Each of the five known keys sets one Flags field from aaj;
                                    // unknown keys fall to the default case and are passed over.
                                    switch (str2)
                                    {
                                        case "sortByValue":
                                            {
                                                this.autoFilter.Flags.c = reader.aaj();
                                                continue;
                                            }
                                        case "sortByColor":
                                            {
                                                this.autoFilter.Flags.d = reader.aaj();
                                                continue;
                                            }
                                        case "filterByColor":
                                            {
                                                this.autoFilter.Flags.mpd = reader.aaj();
                                                continue;
                                            }
                                        case "filterByValue":
                                            {
                                                this.autoFilter.Flags.b = reader.aaj();
                                                continue;
                                            }
                                        case "listFilterArea":
                                            {
                                                this.autoFilter.Flags.e = reader.aaj();
                                                continue;
                                            }
                                        default:
                                            {
                                                continue;
                                            }
                                    }
                                }
                            }
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            // This block runs after every property, whatever its name, and only when
            // a.bs.IncludeStyles is true.
            bool includeStyles = base.a.bs.IncludeStyles;
            if (includeStyles)
            {
                // Columns whose key is missing from strs keep their current ShowButton value.
                foreach (FilterColumn visible in this.worksheet.Hyperlinks.AutoFilter.Items)
                {
                    // The lookup key is the range's Column plus the item's ColumnIndex: 2 and 3 look up "5".
                    int num1 = this.autoFilter.Range.Column + visible.ColumnIndex;
                    bool flag1 = false;
                    bool flag2 = strs.TryGetValue(num1.ToString(FormatContext.e), out flag1);
                    if (flag2)
                    {
                        visible.ShowButton = flag1;
                    }
                }
            }
        }

        public override void Apply()
        {
            // Only the first constructor sets worksheet, so a reader built with the second
            // constructor never sets AutoFilterMode.
            bool mIsTheme = this.worksheet != null;
            if (mIsTheme)
            {
                this.worksheet.AutoFilterMode = true;
            }
        }
    }
}
