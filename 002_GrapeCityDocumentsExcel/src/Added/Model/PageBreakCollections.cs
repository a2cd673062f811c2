using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The manual page breaks of one axis of a sheet, kept in the sheet's print setup as a list of
    /// breaks (Annotation: Index the row or column a new page starts at, IsManual, Min..Max the
    /// span of the other axis): the row breaks (IPageSetup2.PrintTitleRows, the list the part
    /// writer names zm) or the column breaks (PrintTitleColumns, zn). Breaks are kept in index
    /// order, one per index; the public collections show the manual ones.
    /// </summary>
    internal abstract class PageBreakList
    {
        protected readonly WorksheetImpl sheet;
        private readonly bool rows;

        protected PageBreakList(WorksheetImpl sheet, bool rows)
        {
            this.sheet = sheet;
            this.rows = rows;
        }

        private IList<Annotation> Store
        {
            get
            {
                IPageSetup2 setup = this.sheet.SheetDataAccess.PrintSetup;
                IList<Annotation> list = this.rows ? setup.PrintTitleRows : setup.PrintTitleColumns;
                if (list == null)
                {
                    list = new List<Annotation>();
                    if (this.rows)
                    {
                        setup.PrintTitleRows = list;
                    }
                    else
                    {
                        setup.PrintTitleColumns = list;
                    }
                }
                return list;
            }
        }

        /// <summary>The manual breaks in index order.</summary>
        internal List<Annotation> Manual()
        {
            List<Annotation> result = new List<Annotation>();
            foreach (Annotation item in this.Store)
            {
                if (item.IsManual)
                {
                    result.Add(item);
                }
            }
            result.Sort((a, b) => a.Index.CompareTo(b.Index));
            return result;
        }

        public int Count
        {
            get { return this.Manual().Count; }
        }

        /// <summary>Adds (or makes manual) the break at an index; returns it.</summary>
        internal Annotation AddAt(int index)
        {
            IList<Annotation> store = this.Store;
            foreach (Annotation item in store)
            {
                if (item.Index == index)
                {
                    item.IsManual = true;
                    return item;
                }
            }
            Annotation added = new Annotation
            {
                Index = index,
                IsManual = true,
                Min = 0,
                Max = this.rows ? 16383 : 1048575
            };
            int position = 0;
            while (position < store.Count && store[position].Index < index)
            {
                position++;
            }
            store.Insert(position, added);
            return added;
        }

        internal void Remove(Annotation item)
        {
            this.Store.Remove(item);
        }

        /// <summary>Moves a break to another index (a break already there is replaced).</summary>
        internal void Move(Annotation item, int index)
        {
            IList<Annotation> store = this.Store;
            for (int i = store.Count - 1; i >= 0; i--)
            {
                if (!ReferenceEquals(store[i], item) && store[i].Index == index)
                {
                    store.RemoveAt(i);
                }
            }
            item.Index = index;
        }

        /// <summary>The cell a break is at: its row (or column) and the first cell of the other axis.</summary>
        internal IRange LocationOf(Annotation item)
        {
            return this.rows
                ? RangeFactory.CreateBlock(this.sheet, item.Index, 0, 1, 1)
                : RangeFactory.CreateBlock(this.sheet, 0, item.Index, 1, 1);
        }
    }

    /// <summary>The manual horizontal page breaks of a sheet (IWorksheet.HPageBreaks).</summary>
    internal sealed class HPageBreakCollection : PageBreakList, IHPageBreaks
    {
        public HPageBreakCollection(WorksheetImpl sheet)
            : base(sheet, true)
        {
        }

        public IHPageBreak this[int index]
        {
            get { return new HPageBreak(this, this.Manual()[index]); }
        }

        public IHPageBreak Add(IRange Before)
        {
            return new HPageBreak(this, this.AddAt(Before.Row));
        }

        private sealed class HPageBreak : IHPageBreak
        {
            private readonly HPageBreakCollection owner;
            private readonly Annotation item;

            public HPageBreak(HPageBreakCollection owner, Annotation item)
            {
                this.owner = owner;
                this.item = item;
            }

            public IRange Location
            {
                get { return this.owner.LocationOf(this.item); }
                set { this.owner.Move(this.item, value.Row); }
            }

            public void Delete()
            {
                this.owner.Remove(this.item);
            }
        }
    }

    /// <summary>The manual vertical page breaks of a sheet (IWorksheet.VPageBreaks).</summary>
    internal sealed class VPageBreakCollection : PageBreakList, IVPageBreaks
    {
        public VPageBreakCollection(WorksheetImpl sheet)
            : base(sheet, false)
        {
        }

        public IVPageBreak this[int index]
        {
            get { return new VPageBreak(this, this.Manual()[index]); }
        }

        public IVPageBreak Add(IRange Before)
        {
            return new VPageBreak(this, this.AddAt(Before.Column));
        }

        private sealed class VPageBreak : IVPageBreak
        {
            private readonly VPageBreakCollection owner;
            private readonly Annotation item;

            public VPageBreak(VPageBreakCollection owner, Annotation item)
            {
                this.owner = owner;
                this.item = item;
            }

            public IRange Location
            {
                get { return this.owner.LocationOf(this.item); }
                set { this.owner.Move(this.item, value.Column); }
            }

            public void Delete()
            {
                this.owner.Remove(this.item);
            }
        }
    }
}
