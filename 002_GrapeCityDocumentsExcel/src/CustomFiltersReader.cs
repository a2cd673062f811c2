/*
 * Reads a customFilters group: a CustomFilter that starts with AutoFilterOperator.Or, its and
 * flag, and the conditions that its CustomFilterReader child adds.
 */
namespace GrapeCity.Documents.Excel
{
    internal class CustomFiltersReader : SheetPartBase
    {
        private readonly FilterColumnReader owner;

        private CustomFilter filters;

        public CustomFiltersReader(FilterColumnReader owner)
            : base()
        {
            base.b = "customFilters";
            this.owner = owner;

            // Created for each group and shared with the child, which adds every condition
            // it reads to this same instance.
            this.filters = new CustomFilter(AutoFilterOperator.Or);
            base.f.Add(new CustomFilterReader(this.filters));
            c = 6;
        }

        public override void ReadAttribute(JsonReader reader)
        {
            bool mIsTheme = reader.aao() as string == "and";
            if (mIsTheme)
            {
                // When and is absent, IsAnd is not touched.
                this.filters.IsAnd = reader.aaj();
            }
        }

        public override void Apply()
        {
            this.owner.Filter = this.filters;
            // After the group is handed to the owner, a new CustomFilter and a new child bound to
            // it replace the old ones, so later conditions never land in the filter just handed
            // over.
            this.filters = new CustomFilter(AutoFilterOperator.Or);
            base.f.Clear();
            base.f.Add(new CustomFilterReader(this.filters));
        }
    }
}
