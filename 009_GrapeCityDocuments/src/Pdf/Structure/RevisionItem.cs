using System;
using System.Collections.ObjectModel;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Structure
{
    /// <summary>
    /// An item of a structure element's attributes (A) or classes (C): an object with the revision
    /// number of the element it was last brought up to date with (PDF 1.7, 14.7.5.3).
    /// </summary>
    public abstract class RevisionItem
    {
        /// <summary>The revision number as read, kept so that it is written back as it was.</summary>
        internal IPdfNumber m_RevNumObj;

        /// <summary>The collection that holds the item; null when it is in none.</summary>
        internal RevisionItemCollectionBase m_Owner;

        internal RevisionItem(IPdfNumber revNumObj)
        {
            m_RevNumObj = revNumObj;
        }

        /// <summary>Initializes a new item with a revision number.</summary>
        protected RevisionItem(int revision)
        {
            m_RevNumObj = revision == 0 ? null : new PdfNumber(revision);
        }

        /// <summary>Makes the copy of the item for a merge of documents.</summary>
        internal abstract RevisionItem CloneForMerge(MergeDocumentsData data);

        /// <summary>Gets the object the item is written as.</summary>
        internal abstract IPdfObject ToPdfObject();

        /// <summary>Gets the collection that holds the item.</summary>
        public RevisionItemCollectionBase Owner => m_Owner;

        /// <summary>Gets or sets the revision number; 0 when none was given.</summary>
        public int Revision
        {
            get => m_RevNumObj == null ? 0 : m_RevNumObj.AsInt();
            set
            {
                if (Revision == value)
                    return;
                m_RevNumObj = value == 0 ? null : new PdfNumber(value);
                if (m_Owner != null)
                    m_Owner.Changed = true;
            }
        }

        /// <summary>Gets the revision number object as stored.</summary>
        internal IPdfNumber RevisionObject => m_RevNumObj;
    }

    /// <summary>
    /// What all collections of revision items have: their structure element and a changed flag.
    /// </summary>
    public abstract class RevisionItemCollectionBase
    {
        /// <summary>Gets or sets whether the collection was changed since it was read.</summary>
        public bool Changed { get; set; }

        /// <summary>Gets the structure element of the collection.</summary>
        public StructElement Owner { get; internal set; }
    }

    /// <summary>
    /// The attributes or classes of a structure element. In the file they are one object, or an
    /// array of objects each of which may be followed by its revision number.
    /// </summary>
    public class RevisionItemCollection<T> : RevisionItemCollectionBase, System.Collections.Generic.IEnumerable<T> where T : RevisionItem
    {
        private readonly Collection<T> m_Items = new Collection<T>();

        /// <summary>Gets the number of items.</summary>
        public int Count => m_Items.Count;

        /// <summary>Gets the item at an index.</summary>
        public T this[int index] => m_Items[index];

        /// <summary>Adds an item; an item that belongs to another collection is refused.</summary>
        public void Add(T item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            if (item.m_Owner != null && item.m_Owner != this)
                throw new ArgumentException("The item belongs to another collection.", nameof(item));
            item.m_Owner = this;
            m_Items.Add(item);
            Changed = true;
        }

        /// <summary>Removes an item; returns false when it is not in the collection.</summary>
        public bool Remove(T item)
        {
            if (!m_Items.Remove(item))
                return false;
            item.m_Owner = null;
            Changed = true;
            return true;
        }

        /// <summary>Removes all items.</summary>
        public void Clear()
        {
            foreach (var item in m_Items)
                item.m_Owner = null;
            m_Items.Clear();
            Changed = true;
        }

        /// <inheritdoc />
        public System.Collections.Generic.IEnumerator<T> GetEnumerator() => m_Items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Reads the collection stored under a key of a dictionary; null when the key is absent.
        /// Objects the factory does not take (it returns null) are left out.
        /// </summary>
        internal static TColl CreateMaybe<TColl>(EldeRaDocument doc, IPdfDict dict, PdfName key, Func<IPdfObject, T> create)
            where TColl : RevisionItemCollection<T>, new()
        {
            if (dict == null || !dict.TryGet<IPdfObject>(key, out var value, true))
                return null;
            var result = new TColl();
            if (value is IPdfArray array)
            {
                int count = array.Count();
                for (int i = 0; i < count; i++)
                {
                    var item = create(array.Get<IPdfObject>(i, true));
                    if (item == null)
                        continue;
                    // A number after an item is that item's revision.
                    if (i + 1 < count && array.TryGet<IPdfNumber>(i + 1, out var rev, true))
                    {
                        item.m_RevNumObj = rev;
                        i++;
                    }
                    item.m_Owner = result;
                    result.m_Items.Add(item);
                }
            }
            else
            {
                var item = create(value);
                if (item != null)
                {
                    item.m_Owner = result;
                    result.m_Items.Add(item);
                }
            }
            result.Changed = false;
            return result;
        }

        /// <summary>Makes a copy of the collection, with copies of its items, for a merge.</summary>
        internal TColl CloneForMerge<TColl>(MergeDocumentsData data) where TColl : RevisionItemCollection<T>, new()
        {
            var result = new TColl();
            foreach (var item in m_Items)
            {
                var clone = (T)item.CloneForMerge(data);
                clone.m_Owner = result;
                result.m_Items.Add(clone);
            }
            return result;
        }

        /// <summary>
        /// Gets the object the collection is written as: the one item when it has no revision,
        /// else an array of the items, each followed by its revision number when it has one;
        /// null when the collection is empty.
        /// </summary>
        internal IPdfObject ToPdfObject()
        {
            if (m_Items.Count == 0)
                return null;
            if (m_Items.Count == 1 && m_Items[0].RevisionObject == null)
                return m_Items[0].ToPdfObject();
            var array = new PdfArray();
            foreach (var item in m_Items)
            {
                array.Add(item.ToPdfObject() ?? PdfNull.Instance);
                if (item.RevisionObject != null)
                    array.Add(item.RevisionObject);
            }
            return array;
        }
    }
}
