/*
 * Reads a colorFilter into a ColorFilter and, on Apply, hands it to the owning FilterColumnReader,
 * which makes it that column's Filter.
 */
namespace GrapeCity.Documents.Excel
{
    internal class ColorFilterReader : SheetPartBase
    {
        private readonly FilterColumnReader owner;

        private ColorFilter filter;

        public ColorFilterReader(FilterColumnReader owner)
            : base()
        {
            base.b = "colorFilter";
            this.owner = owner;
            c = 6;
        }

        public override void Reset()
        {
            // A fresh filter each time, so Apply hands over only what was read since the last
            // Reset. Attributes other than dxfId and cellColor are ignored.
            this.filter = new ColorFilter(null, AutoFilterOperator.None);
        }

        public override void ReadAttribute(JsonReader reader)
        {
            string mIsTheme = reader.aao() as string;
            string str = mIsTheme;
            if (str == "dxfId")
            {
                this.filter.FormatIndex = reader.aak();
                return;
            }
            if (str == "cellColor")
            {
                this.filter.IsEnabled = reader.aaj();
            }
        }

        public override void Apply()
        {
            this.owner.Filter = this.filter;
        }
    }
}
