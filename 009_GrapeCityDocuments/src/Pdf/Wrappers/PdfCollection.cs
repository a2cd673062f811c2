using System;
using System.Collections;
using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Wrappers
{
    /// <summary>
    /// A typed list over a PDF array (or a single object standing for an array of one): each
    /// item is the wrapper of one object of the array, and changes go to the array.
    /// </summary>
    public abstract class PdfCollection<T> : PdfWrapperBase, IList<T> where T : class, IPdfObject
    {
        private PdfArray m_Array = new PdfArray();
        private readonly List<T> m_Items = new List<T>();

        private protected PdfCollection()
        {
        }

        public override IPdfObject PdfObject
        {
            get => m_Array;
            internal set
            {
                m_Array = value as PdfArray ?? new PdfArray();
                m_Items.Clear();
            }
        }

        internal override bool Empty => m_Items.Count == 0;

        /// <summary>
        /// The collection of the items of obj (an array, or one object): each item followed through
        /// references as TObj and wrapped by create; items of another type are left out. With no
        /// object, a new empty collection when canCreate, else null.
        /// </summary>
        internal static TColl Create<TColl, TItem, TObj>(EldeRaDocument doc, IPdfObject obj, bool canCreate, bool forceDirectChildren, bool keepNulls, Func<EldeRaDocument, TObj, TItem> create)
            where TColl : PdfCollection<TItem>, new()
            where TItem : class, T
            where TObj : class, IPdfObject
        {
            var value = obj.Resolve();
            if (value == null)
                return canCreate ? new TColl() : null;
            var result = new TColl();
            var items = value is IPdfArray array ? array.Array : (IList<IPdfObject>)new[] { value };
            foreach (var item in items)
            {
                var typed = item.ResolveAs<TObj>();
                var wrapper = typed == null ? null : create(doc, typed);
                if (wrapper == null && !keepNulls)
                    continue;
                result.m_Items.Add(wrapper);
                result.m_Array.Array.Add((IPdfObject)wrapper ?? PdfNull.Instance);
            }
            return result;
        }

        /// <summary>The collection stored under name in dict, made by createFromObject.</summary>
        internal static TColl Create<TColl>(EldeRaDocument doc, IPdfDict dict, PdfName name, bool canCreate, Func<EldeRaDocument, IPdfObject, bool, TColl> createFromObject)
            where TColl : PdfCollection<T>
        {
            IPdfObject obj = null;
            if (dict != null)
                dict.Dict.TryGetValue(name, out obj);
            if (obj is TColl kept)
                return kept;
            var result = createFromObject(doc, obj, canCreate);
            // The collection takes the entry's place, so what is added to it is saved with the
            // dictionary (an empty one is not written).
            if (dict != null && result != null)
                dict.SetSilent(name, result);
            return result;
        }

        #region IList
        public int Count => m_Items.Count;

        public bool IsReadOnly => false;

        public T this[int index]
        {
            get => m_Items[index];
            set
            {
                m_Items[index] = value;
                m_Array[index] = value;
            }
        }

        public void Add(T item)
        {
            m_Items.Add(item);
            m_Array.Add(item);
        }

        public void Insert(int index, T item)
        {
            m_Items.Insert(index, item);
            m_Array.Insert(index, item);
        }

        public bool Remove(T item)
        {
            int index = m_Items.IndexOf(item);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            m_Items.RemoveAt(index);
            m_Array.RemoveAt(index);
        }

        public void Clear()
        {
            m_Items.Clear();
            m_Array.Clear();
        }

        public bool Contains(T item) => m_Items.Contains(item);

        public int IndexOf(T item) => m_Items.IndexOf(item);

        public void CopyTo(T[] array, int arrayIndex) => m_Items.CopyTo(array, arrayIndex);

        public IEnumerator<T> GetEnumerator() => m_Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => m_Items.GetEnumerator();
        #endregion

        /// <summary>A copy holds the copies of the items.</summary>
        private protected override void MergeInto(PdfWrapperBase source, MergeDocumentsData data)
        {
            var from = (PdfCollection<T>)source;
            Clear();
            foreach (var item in from.m_Items)
            {
                if (item?.CloneForMerge(data) is T copy)
                    Add(copy);
            }
        }
    }
}
