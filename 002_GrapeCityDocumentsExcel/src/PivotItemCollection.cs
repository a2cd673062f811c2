using System;
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The items of a pivot field as the public API shows them (IPivotField.PivotItems), over the
    /// field's own item list, so a re-sort of the field shows through. An item is found by index
    /// or by name (its caption, else the value it stands for, in any case); each read gives a new
    /// view of the item.
    /// </summary>
    internal class PivotItemCollection : IPivotItems
    {
        private readonly List<FilterItem> items;

        public PivotItemCollection(List<FilterItem> items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return this.items.Count; }
        }

        public IPivotItem this[int index]
        {
            get
            {
                if (index < 0 || index >= this.items.Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                return new PivotItemView(this.items[index], this.items);
            }
        }

        public IPivotItem this[string name]
        {
            get
            {
                foreach (FilterItem item in this.items)
                {
                    PivotItemView view = new PivotItemView(item, this.items);
                    if (string.Equals(view.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(view.SourceName, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return view;
                    }
                }
                return null;
            }
        }

        public IEnumerator<IPivotItem> GetEnumerator()
        {
            foreach (FilterItem item in this.items)
            {
                yield return new PivotItemView(item, this.items);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>
    /// One item of a pivot field (IPivotItem): its caption (the item's own name, else the value of
    /// the cache's shared item it stands for), that value as text (SourceName), its place among the
    /// field's items (setting it moves the item), whether it shows and whether its details show,
    /// and the formula of a calculated item (the cache's calculated item whose area names this
    /// field and item; null for other items).
    /// </summary>
    internal class PivotItemView : IPivotItem
    {
        private readonly FilterItem item;

        private readonly List<FilterItem> items;

        public PivotItemView(FilterItem item, List<FilterItem> items)
        {
            this.item = item;
            this.items = items;
        }

        public string Name
        {
            get { return this.item.l ?? this.SourceName; }
            set
            {
                this.item.l = value;
                this.Refresh();
            }
        }

        public string SourceName
        {
            get
            {
                CellValue2 value = this.SharedItem();
                if (value == null || value.Value == null)
                {
                    return this.item.l;
                }
                PivotTableModel table = this.item.Field == null ? null : this.item.Field.Table;
                FormatContext culture = table == null || table.Host == null ? FormatContext.Current : table.Host.Workbook.Culture;
                return CellTextFormatter.Format(value.Value, culture) ?? value.Value.ToString();
            }
        }

        public int Position
        {
            get { return this.items.IndexOf(this.item); }
            set
            {
                if (value < 0 || value >= this.items.Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }
                this.items.Remove(this.item);
                this.items.Insert(value, this.item);
                this.Refresh();
            }
        }

        public bool Visible
        {
            get { return !this.item.r; }
            set
            {
                this.item.r = !value;
                this.Refresh();
            }
        }

        public bool ShowDetail
        {
            get { return this.item.s; }
            set
            {
                this.item.s = value;
                this.Refresh();
            }
        }

        public string Formula
        {
            get
            {
                FormulaNode node = this.CalculatedItem();
                return node == null ? null : node.rawText;
            }
            set
            {
                FormulaNode node = this.CalculatedItem();
                if (node == null)
                {
                    throw new NotSupportedException();
                }
                node.rawText = value;
                this.Refresh();
            }
        }

        private PivotCache2 Cache
        {
            get
            {
                PivotTableModel table = this.item.Field == null ? null : this.item.Field.Table;
                return table == null ? null : table.cache;
            }
        }

        private CellValue2 SharedItem()
        {
            PivotCache2 cache = this.Cache;
            int field = this.item.Field == null ? -1 : this.item.Field.FieldIndex;
            if (cache == null || field < 0 || field >= cache.be.Count)
            {
                return null;
            }
            List<CellValue2> shared = cache.be[field].EffectiveItems;
            return this.item.x >= 0 && this.item.x < shared.Count ? shared[this.item.x] : null;
        }

        private FormulaNode CalculatedItem()
        {
            PivotCache2 cache = this.Cache;
            if (cache == null || this.item.Field == null)
            {
                return null;
            }
            foreach (FormulaNode node in cache.am)
            {
                if (node.MatchesSingleIndex(this.item.Field.FieldIndex, this.item.x))
                {
                    return node;
                }
            }
            return null;
        }

        private void Refresh()
        {
            if (this.item.Field != null && this.item.Field.Table != null)
            {
                this.item.Field.Table.Refresh();
            }
        }
    }
}
