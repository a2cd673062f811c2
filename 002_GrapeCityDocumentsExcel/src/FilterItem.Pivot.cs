using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// What the pivot files read of an item of a pivot field (the pivot engine's members of
    /// FilterItem): the cache value the
    /// item stands for (its shared item index x into the cache field's items), the texts it is
    /// shown and found by, its keys for telling two items apart, and a copy for another field.
    /// </summary>
    internal partial class FilterItem
    {
        // The item's value as text, made once with the field's number format (w); InvalidateText
        // drops it when the format changes.
        private string formattedText;

        /// <summary>
        /// The cache value the item stands for (the cache field's item at Index), or null for an
        /// item with no value (a total, a calculated item, an index outside the cache).
        /// </summary>
        private CellValue2 CacheValue
        {
            get
            {
                PivotTableModel table = this.Field == null ? null : this.Field.Table;
                if (table == null || table.cache == null || this.x < 0)
                {
                    return null;
                }
                int fieldIndex = this.Field.FieldIndex;
                if (fieldIndex < 0 || fieldIndex >= table.cache.Fields.Count)
                {
                    return null;
                }
                CellFormula cacheField = table.cache.Fields[fieldIndex];
                if (this.x >= cacheField.EffectiveItems.Count)
                {
                    return null;
                }
                return cacheField.EffectiveItems[this.x];
            }
        }

        /// <summary>
        /// A copy of the item owned by the field (a copied pivot field's items): the same index,
        /// kind, name and flags.
        /// </summary>
        public FilterItem CopyFor(PivotField field)
        {
            FilterItem copy = new FilterItem(field);
            copy.f = this.f;
            copy.h = this.h;
            copy.i = this.i;
            copy.j = this.j;
            copy.k = this.k;
            copy.l = this.l;
            copy.m = this.m;
            copy.n = this.n;
            copy.r = this.r;
            copy.s = this.s;
            copy.x = this.x;
            return copy;
        }

        /// <summary>
        /// The value the item stands for, the key two items of a field are compared by when both
        /// have one (null for an item without a cache value).
        /// </summary>
        public object q
        {
            get
            {
                CellValue2 value = this.CacheValue;
                return value == null ? null : value.Value;
            }
        }

        /// <summary>The key compared when either item has no value: the name it is shown by.</summary>
        public string y
        {
            get { return this.Caption; }
        }

        /// <summary>
        /// The item's value as text with the field's number format (the cache field's own when the
        /// field has none): a text as it is, an empty value as the blank item's name, an item
        /// without a cache value its own name.
        /// </summary>
        public string w
        {
            get
            {
                if (this.formattedText == null)
                {
                    this.formattedText = this.FormatText();
                }
                return this.formattedText;
            }
        }

        /// <summary>The item's place in its field's item list (-1 when the field does not list it).</summary>
        public int z
        {
            get
            {
                if (this.Field == null || this.Field.Items == null)
                {
                    return -1;
                }
                return this.Field.Items.IndexOf(this);
            }
        }

        /// <summary>The name the cache gives the item: its value's text as the source held it.</summary>
        public string OriginalName
        {
            get
            {
                CellValue2 value = this.CacheValue;
                if (value != null && value.DisplayText != null)
                {
                    return value.DisplayText;
                }
                return this.w;
            }
        }

        /// <summary>The name the item is shown by: its own name when it has one, else the cache's.</summary>
        public string Caption
        {
            get { return this.l ?? this.OriginalName; }
            set { this.l = value; }
        }

        /// <summary>The item's formatted text, the third name a slicer finds it by.</summary>
        public string Tag
        {
            get { return this.w; }
        }

        /// <summary>The formatted text is made again at its next read (the field's number format changed).</summary>
        public void InvalidateText()
        {
            this.formattedText = null;
        }

        /// <summary>
        /// Whether the item is a calculated item of the cache (an item made by a formula over the
        /// field's other items: the item element's f attribute).
        /// </summary>
        public bool DataOnly
        {
            get
            {
                PivotTable2 cache = this.Field.Table.cache;
                return cache != null && this.x >= 0 && cache.FindCalculatedItem(this.Field.FieldIndex, this.x) != null;
            }
        }

        private string FormatText()
        {
            CellValue2 cacheValue = this.CacheValue;
            if (cacheValue == null)
            {
                return this.l;
            }
            object value = cacheValue.Value;
            PivotTableModel table = this.Field.Table;
            if (value == null)
            {
                return LocalizedMessages.GetPivotBlank(table.Host.Workbook.Culture);
            }
            if (value is string text)
            {
                return text;
            }
            int formatId = this.Field.NumberFormatId;
            if (formatId == -1)
            {
                formatId = table.cache.Fields[this.Field.FieldIndex].Length;
            }
            return ((Worksheet2)table.Host).FormatWithStyleIndex(formatId < 0 ? 0 : formatId, value);
        }
    }
}
