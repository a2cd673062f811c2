/*
 * Holds one date-grouping entry: a year and a unit, with Month through Second at -1 until set;
 * Clone copies every field.
 */
namespace GrapeCity.Documents.Excel
{
    internal class DateGroupItem
    {
        public int Year;

        public DateGroupUnit Unit;

        public DateGroupItem Clone()
        {
            return (DateGroupItem)MemberwiseClone();
        }

        public int Month = -1;

        public int Day = -1;

        public int Hour = -1;

        public int Minute = -1;

        public int Second = -1;
    }
}
