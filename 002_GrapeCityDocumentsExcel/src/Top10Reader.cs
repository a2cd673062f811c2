/*
 * Reads a top10 element into a Top10Filter and hands it to the owning FilterColumnReader on Apply.
 */
namespace GrapeCity.Documents.Excel
{
    internal class Top10Reader : SheetPartBase
    {
        private readonly FilterColumnReader owner;

        private Top10Filter filter;

        public Top10Reader(FilterColumnReader owner)
            : base()
        {
            base.b = "top10";
            this.owner = owner;
            c = 6;
        }

        public override void Reset()
        {
            // Each Reset starts a filter from the constructor values -1, false and true, which the
            // four attributes then override one by one.
            this.filter = new Top10Filter(-1, false, true);
        }

        public override void ReadAttribute(JsonReader reader)
        {
            string mIsTheme = reader.aao() as string;
            string str = mIsTheme;
            if (str == "filterVal")
            {
                // filterVal is read through aal into Threshold, while val is read through aak into
                // Amount.
                this.filter.Threshold = reader.aal();
                return;
            }
            if (str == "percent")
            {
                this.filter.IsPercent = reader.aaj();
                return;
            }
            if (str == "top")
            {
                this.filter.IsTop = reader.aaj();
                return;
            }
            if (str == "val")
            {
                this.filter.Amount = reader.aak();
            }
        }

        public override void Apply()
        {
            this.owner.Filter = this.filter;
        }
    }
}
