using System;
using System.Collections;
using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Structure
{
    /// <summary>
    /// The items of the structure tree root or of a structure element (its K array): structure
    /// elements and content items. An item is in one collection at a time; the collection is
    /// written as the K array.
    /// </summary>
    public class StructTreeItemCollection : PdfWrapperBase, IList<StructTreeItem>
    {
        private readonly List<StructTreeItem> m_Items = new List<StructTreeItem>();
        private int m_UpdateCount;
        private bool m_Changed;

        /// <summary>Initializes a new empty collection.</summary>
        public StructTreeItemCollection()
        {
        }

        /// <summary>The root or the element whose items these are.</summary>
        internal IStructItemsHost Host { get; set; }

        /// <summary>
        /// The item of a K entry read from a file: a structure element (a dictionary of type
        /// StructElem or with S), an MCID (an integer), a marked-content reference (MCR) or an
        /// object reference (OBJR); null for anything else.
        /// </summary>
        internal static StructTreeItem NewStructTreeItem(EldeRaDocument doc, IPdfObject obj)
        {
            var value = obj.Resolve();
            if (value is IPdfNumber n)
                return new McidContentItemLink(n.AsInt());
            if (!(value is IPdfDict dict))
                return null;
            var type = dict.GetName(PdfName.Std.Type);
            if (type == StructTreeItem.s_MCR)
            {
                // An MCR on a page: its MCID and page; one in a form XObject (Stm) is kept as read.
                if (!dict.ContainsKey(PdfName.GetOrCreate("Stm")) && dict.TryGetInt(PdfName.Std.MCID, out var mcid))
                {
                    Page page = null;
                    if (dict.Dict.TryGetValue(StructTreeItem.s_Pg, out var pg) && pg != null)
                        page = pg as Page ?? StructElement.FindPage(doc, pg.Resolve());
                    return new McidContentItemLink(mcid, page);
                }
                return new ObjectContentItemLink(dict);
            }
            if (type == StructTreeItem.s_OBJR)
                return new ObjectContentItemLink(dict);
            if (type == null && !dict.ContainsKey(PdfName.Std.S))
                return null;
            return StructElement.Load(doc, dict);
        }

        /// <summary>Suspends the change mark while many items are added (pairs with EndUpdate).</summary>
        internal void BeginUpdate() => m_UpdateCount++;

        /// <summary>Ends BeginUpdate; the collection is marked changed once when items changed meanwhile.</summary>
        internal void EndUpdate()
        {
            if (m_UpdateCount > 0 && --m_UpdateCount == 0 && m_Changed)
                OnChanged();
        }

        /// <summary>Set when items were added or removed since the collection was read or saved.</summary>
        internal bool Changed
        {
            get => m_Changed;
            set => m_Changed = value;
        }

        private void OnChanged()
        {
            m_Changed = true;
            if (m_UpdateCount == 0 && Host is PdfWrapperBase w && w.PdfObject is IPdfDict d)
                d.Changed = true;
        }

        /// <summary>The link to the marked content with this MCID on the element's own page; null when there is none.</summary>
        internal McidContentItemLink GetMCR(int mcid)
        {
            foreach (var item in m_Items)
                if (item is McidContentItemLink link && link.Page == null && link.Mcid == mcid)
                    return link;
            return null;
        }

        /// <summary>The link to the marked content with this MCID on the page with this object number; null when there is none.</summary>
        internal McidContentItemLink GetPageContentByObjID(int pageObjID, int mcid)
        {
            foreach (var item in m_Items)
                if (item is McidContentItemLink link && link.Mcid == mcid && link.Page != null && link.Page.ObjID.ID == pageObjID)
                    return link;
            return null;
        }

        private void Attach(StructTreeItem item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            if (item.Owner != null && item.Owner != this)
                item.Owner.Remove(item);
            item.Owner = this;
        }

        #region IList

        public int Count => m_Items.Count;

        public bool IsReadOnly => false;

        public StructTreeItem this[int index]
        {
            get => m_Items[index];
            set
            {
                Attach(value);
                m_Items[index].Owner = null;
                m_Items[index] = value;
                OnChanged();
            }
        }

        public void Add(StructTreeItem item)
        {
            Attach(item);
            m_Items.Add(item);
            OnChanged();
        }

        public void Insert(int index, StructTreeItem item)
        {
            Attach(item);
            m_Items.Insert(index, item);
            OnChanged();
        }

        public bool Remove(StructTreeItem item)
        {
            int index = m_Items.IndexOf(item);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            m_Items[index].Owner = null;
            m_Items.RemoveAt(index);
            OnChanged();
        }

        public void Clear()
        {
            foreach (var item in m_Items)
                item.Owner = null;
            m_Items.Clear();
            OnChanged();
        }

        public bool Contains(StructTreeItem item) => m_Items.Contains(item);

        public int IndexOf(StructTreeItem item) => m_Items.IndexOf(item);

        public void CopyTo(StructTreeItem[] array, int arrayIndex) => m_Items.CopyTo(array, arrayIndex);

        public IEnumerator<StructTreeItem> GetEnumerator() => m_Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => m_Items.GetEnumerator();

        #endregion

        #region PdfWrapperBase

        /// <summary>The K array: the items (elements by reference, content items as their entries).</summary>
        public override IPdfObject PdfObject
        {
            get
            {
                var array = new PdfArray(m_Items.Count);
                foreach (var item in m_Items)
                    array.Add(item);
                return array;
            }
            internal set
            {
                // An array of items already wrapped takes their place; other entries are left out.
                Clear();
                if (value.Resolve() is IPdfArray a)
                    foreach (var item in a.Array)
                        if (item is StructTreeItem s)
                            Add(s);
            }
        }

        internal override bool Empty => m_Items.Count == 0;

        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data) => new StructTreeItemCollection();

        private protected override void MergeInto(PdfWrapperBase source, MergeDocumentsData data)
        {
            foreach (var item in ((StructTreeItemCollection)source).m_Items)
                if (item.CloneForMerge(data) is StructTreeItem copy)
                    Add(copy);
        }

        #endregion
    }

    /// <summary>
    /// A view of the items of a collection of a given kind (the structure elements, the content
    /// items): adding puts the item at the end of the items, removing takes it out of them.
    /// </summary>
    public abstract class StructTreeItemView<T> : IList<T> where T : StructTreeItem
    {
        private protected readonly StructTreeItemCollection m_Items;

        private protected StructTreeItemView(StructTreeItemCollection items)
        {
            m_Items = items;
        }

        private int ItemIndex(int index)
        {
            if (index >= 0)
            {
                for (int i = 0; i < m_Items.Count; i++)
                    if (m_Items[i] is T && index-- == 0)
                        return i;
            }
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public int Count
        {
            get
            {
                int count = 0;
                foreach (var item in m_Items)
                    if (item is T)
                        count++;
                return count;
            }
        }

        public bool IsReadOnly => false;

        public T this[int index]
        {
            get => (T)m_Items[ItemIndex(index)];
            set => m_Items[ItemIndex(index)] = value;
        }

        public void Add(T item) => m_Items.Add(item);

        /// <summary>Inserts before the item of this kind at the index (at the end when index is Count).</summary>
        public void Insert(int index, T item)
        {
            if (index == Count)
                m_Items.Add(item);
            else
                m_Items.Insert(ItemIndex(index), item);
        }

        public bool Remove(T item) => m_Items.Remove(item);

        public void RemoveAt(int index) => m_Items.RemoveAt(ItemIndex(index));

        /// <summary>Removes the items of this kind only.</summary>
        public void Clear()
        {
            for (int i = m_Items.Count - 1; i >= 0; i--)
                if (m_Items[i] is T)
                    m_Items.RemoveAt(i);
        }

        public bool Contains(T item) => m_Items.Contains(item);

        public int IndexOf(T item)
        {
            int index = 0;
            foreach (var i in m_Items)
            {
                if (ReferenceEquals(i, item))
                    return index;
                if (i is T)
                    index++;
            }
            return -1;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            foreach (var item in this)
                array[arrayIndex++] = item;
        }

        public IEnumerator<T> GetEnumerator()
        {
            foreach (var item in m_Items)
                if (item is T t)
                    yield return t;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The structure elements among the items of the structure tree root or of an element.</summary>
    public class StructElementCollection : StructTreeItemView<StructElement>
    {
        internal StructElementCollection(StructTreeItemCollection items) : base(items)
        {
        }
    }

    /// <summary>The content items among the items of a structure element.</summary>
    public class ContentItemCollection : StructTreeItemView<ContentItemBase>
    {
        internal ContentItemCollection(StructTreeItemCollection items) : base(items)
        {
        }
    }
}
