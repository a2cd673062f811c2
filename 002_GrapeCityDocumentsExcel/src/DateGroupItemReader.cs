/*
 * Reads a dateGroupItem into a DateGroupItem that Reset appends to the owning FiltersReader's
 * Filters.DateItems. Each attribute sets one field on that item in place, and the class has no
 * Apply of its own.
 */
using System;

namespace GrapeCity.Documents.Excel
{
    internal class DateGroupItemReader : SheetPartBase
    {
        private readonly FiltersReader owner;

        private DateGroupItem item;

        public DateGroupItemReader(FiltersReader owner)
            : base()
        {
            this.owner = owner;
            base.b = "dateGroupItem";
            c = 8;
        }

        public override void Reset()
        {
            this.item = new DateGroupItem();
            // owner.Filters must already exist. The item goes into whichever ValuesFilter the
            // owner holds at this moment, before any of its fields are read.
            this.owner.Filters.DateItems.Add(this.item);
        }

        public override void ReadAttribute(JsonReader reader)
        {
            string mIsTheme = reader.aao() as string;
            switch (mIsTheme)
            {
                case "year":
                    {
                        this.item.Year = reader.aak();
                        return;
                    }
                case "month":
                    {
                        this.item.Month = reader.aak();
                        return;
                    }
                case "day":
                    {
                        this.item.Day = reader.aak();
                        return;
                    }
                case "hour":
                    {
                        this.item.Hour = reader.aak();
                        return;
                    }
                case "minute":
                    {
                        this.item.Minute = reader.aak();
                        return;
                    }
                case "second":
                    {
                        this.item.Second = reader.aak();
                        return;
                    }
                case "dateTimeGrouping":
                    {
                        // dateTimeGrouping is matched to a DateGroupUnit name ignoring case, and
                        // an unknown name makes Enum.Parse throw ArgumentException. Attribute
                        // names not listed here leave the item unchanged.
                        this.item.Unit = (DateGroupUnit)Enum.Parse(typeof(DateGroupUnit), reader.aam(), true);
                        break;
                    }
            }
        }
    }
}
