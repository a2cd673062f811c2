namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Reads one filterColumn. The child filter reader that applies last sets Filter, which is then
    /// given to the column item whose ColumnIndex matches colId.
    /// </summary>
    internal class FilterColumnReader : SheetPartBase
    {
        private readonly AutoFilterColumn autoFilter;
        private ColumnFilter filter;
        private int columnId;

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

        public FilterColumnReader(AutoFilterColumn autoFilter)
        {
            this.autoFilter = autoFilter;
            base.b = "filterColumn";
            // Each child writes its own filter type into Filter, and a later one overwrites an
            // earlier one.
            base.f.Add(new FiltersReader(this));
            base.f.Add(new ColorFilterReader(this));
            base.f.Add(new CustomFiltersReader(this));
            base.f.Add(new DynamicFilterReader(this));
            base.f.Add(new IconFilterReader(this));
            base.f.Add(new Top10Reader(this));
            c = 4;
        }

        public override void ReadAttribute(JsonReader reader)
        {
            bool mIsTheme = reader.aao() as string == "colId";
            if (mIsTheme)
            {
                // colId is kept as read, with no 1-based shift, and compared directly with each
                // item's ColumnIndex.
                this.columnId = reader.aak();
            }
        }

        public override void Apply()
        {
            FilterColumn column = null;
            // Only the first matching item receives the filter. With no match, the filter is
            // dropped.
            foreach (FilterColumn visible in this.autoFilter.Items)
            {
                bool mIsTheme = visible.ColumnIndex != this.columnId;
                if (mIsTheme)
                {
                    continue;
                }
                column = visible;
                break;
            }
            bool mIsTheme1 = column != null;
            if (mIsTheme1)
            {
                column.Filter = this.Filter;
            }
        }
    }
}
