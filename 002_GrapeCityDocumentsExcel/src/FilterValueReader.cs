/*
 * Reads a filter entry: each val attribute appends its string to the Values of the owning
 * FiltersReader's current ValuesFilter, so FiltersReader.Reset must have created that filter
 * first.
 */
namespace GrapeCity.Documents.Excel
{
    internal class FilterValueReader : SheetPartBase
    {
        private readonly FiltersReader owner;

        public FilterValueReader(FiltersReader owner)
            : base()
        {
            this.owner = owner;
            base.b = "filter";
            c = 8;
        }

        public override void ReadAttribute(JsonReader reader)
        {
            bool mIsTheme = reader.aao() as string == "val";
            if (mIsTheme)
            {
                this.owner.Filters.Values.Add(reader.aam());
            }
        }
    }
}
