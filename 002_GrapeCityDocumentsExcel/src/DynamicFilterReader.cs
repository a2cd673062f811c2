/*
 * Reads a dynamicFilter into a DateFilterItem and hands it to the owning FilterColumnReader on
 * Apply.
 */
using System;

namespace GrapeCity.Documents.Excel
{
    internal class DynamicFilterReader : SheetPartBase
    {
        private readonly FilterColumnReader owner;

        private DateFilterItem filter;

        public DynamicFilterReader(FilterColumnReader owner)
            : base()
        {
            base.b = "dynamicFilter";
            this.owner = owner;
            c = 6;
        }

        public override void Reset()
        {
            // Starts as DynamicFilterType.None, which stays if type is never read.
            this.filter = new DateFilterItem(DynamicFilterType.None);
        }

        public override void ReadAttribute(JsonReader reader)
        {
            string mIsTheme = reader.aao() as string;
            string str = mIsTheme;
            if (str != "type")
            {
                if (str != "val")
                {
                    if (str != "maxVal")
                    {
                        return;
                    }
                    this.filter.FromValue = reader.aam();
                    return;
                }
                this.filter.ToValue = reader.aam();
                return;
            }
            // type is matched to a DynamicFilterType name ignoring case, and an unknown name
            // throws ArgumentException. maxVal goes to FromValue and val goes to ToValue.
            this.filter.DynamicType = (DynamicFilterType)Enum.Parse(typeof(DynamicFilterType), reader.aam(), true);
        }

        public override void Apply()
        {
            this.owner.Filter = this.filter;
        }
    }
}
