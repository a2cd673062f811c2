/*
 * Reads a filters element into a ValuesFilter that its DateGroupItemReader and FilterValueReader
 * children fill through the public Filters field. Apply hands it to the owning FilterColumnReader.
 */
namespace GrapeCity.Documents.Excel
{
    internal class FiltersReader : SheetPartBase
    {
        private readonly FilterColumnReader owner;
        public ValuesFilter Filters;

        public FiltersReader(FilterColumnReader owner)
            : base()
        {
            base.b = "filters";
            this.owner = owner;
            base.f.Add(new DateGroupItemReader(this));
            base.f.Add(new FilterValueReader(this));
            c = 6;
        }

        public override void Reset()
        {
            // Children add to whichever ValuesFilter is held here, so values read after this call
            // go to the new one.
            this.Filters = new ValuesFilter();
        }

        public override void ReadAttribute(JsonReader reader)
        {
            bool mIsTheme = reader.aao() as string == "blank";
            if (mIsTheme)
            {
                this.Filters.IncludeBlanks = reader.aaj();
            }
        }

        public override void Apply()
        {
            this.owner.Filter = this.Filters;
        }
    }
}
