using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Structure
{
    /// <summary>
    /// The content of the parent tree of a structure tree (PDF 1.7, 14.7.4.4), worked out from the
    /// items: for each page with marked content of the structure (by the page's StructParents
    /// key), the elements that own its marked-content sequences, indexed by MCID.
    /// </summary>
    internal class StructParentTree
    {
        private readonly SortedDictionary<int, ParentTreeValue> m_Values = new SortedDictionary<int, ParentTreeValue>();

        /// <summary>The count of pages in the tree.</summary>
        internal int Count => m_Values.Count;

        /// <summary>The pages' keys and their values, by key.</summary>
        internal IEnumerable<KeyValuePair<int, ParentTreeValue>> Values => m_Values;

        /// <summary>
        /// The parent tree of the items. A page with marked content of the structure that has no
        /// StructParents key yet gets the next free one.
        /// </summary>
        internal static StructParentTree Parse(StructTreeItemCollection items)
        {
            var tree = new StructParentTree();
            var links = new List<KeyValuePair<StructElement, McidContentItemLink>>();
            Collect(items, links);
            if (links.Count == 0)
                return tree;

            // Keys go on from the greatest key of the pages of the structure.
            int nextKey = 0;
            foreach (var link in links)
            {
                if (link.Value.EffectivePage?.PdfObject is IPdfDict pd && pd.TryGetInt(StructTreeItem.s_StructParents, out var k) && k >= nextKey)
                    nextKey = k + 1;
            }

            foreach (var link in links)
            {
                var page = link.Value.EffectivePage;
                if (!(page?.PdfObject is IPdfDict pageDict))
                    continue;
                if (!pageDict.TryGetInt(StructTreeItem.s_StructParents, out var key))
                {
                    key = nextKey++;
                    pageDict.SetInt(StructTreeItem.s_StructParents, key);
                }
                if (!tree.m_Values.TryGetValue(key, out var value))
                    tree.m_Values.Add(key, value = new ParentTreeValue());
                value.Set(link.Value.Mcid, link.Key);
            }
            return tree;
        }

        private static void Collect(StructTreeItemCollection items, List<KeyValuePair<StructElement, McidContentItemLink>> links)
        {
            foreach (var item in items)
            {
                if (item is StructElement se)
                {
                    foreach (var child in se.Items)
                        if (child is McidContentItemLink link)
                            links.Add(new KeyValuePair<StructElement, McidContentItemLink>(se, link));
                    Collect(se.Items, links);
                }
            }
        }

        /// <summary>True when both trees have the same keys with the same elements at the same MCIDs.</summary>
        internal bool ContentEquals(StructParentTree other)
        {
            if (other == null || other.m_Values.Count != m_Values.Count)
                return false;
            foreach (var kv in m_Values)
            {
                if (!other.m_Values.TryGetValue(kv.Key, out var value) || !kv.Value.ContentEquals(value))
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// A value of the parent tree: the elements of a page's marked-content sequences, indexed by
    /// MCID (null where no element owns the MCID). Written as an array of the elements.
    /// </summary>
    internal class ParentTreeValue : PdfWrapperBase
    {
        private readonly List<StructElement> m_Elements = new List<StructElement>();

        internal int Count => m_Elements.Count;

        internal StructElement this[int mcid] => mcid >= 0 && mcid < m_Elements.Count ? m_Elements[mcid] : null;

        internal void Set(int mcid, StructElement element)
        {
            if (mcid < 0)
                return;
            while (m_Elements.Count <= mcid)
                m_Elements.Add(null);
            m_Elements[mcid] = element;
        }

        internal bool ContentEquals(ParentTreeValue other)
        {
            if (other.m_Elements.Count != m_Elements.Count)
                return false;
            for (int i = 0; i < m_Elements.Count; i++)
                if (!ReferenceEquals(m_Elements[i], other.m_Elements[i]))
                    return false;
            return true;
        }

        public override IPdfObject PdfObject
        {
            get
            {
                var array = new PdfArray(m_Elements.Count);
                foreach (var se in m_Elements)
                    array.Add(se != null ? (IPdfObject)se : PdfNull.Instance);
                return array;
            }
            internal set
            {
                m_Elements.Clear();
                if (value?.Resolve() is IPdfArray a)
                    foreach (var item in a.Array)
                        m_Elements.Add(item as StructElement);
            }
        }

        internal override bool Empty => false;
    }

    /// <summary>A number or name tree built to be stored in a dictionary (see ObjectSetter).</summary>
    internal interface ITreeData<TKey, TValue> : IPdfObject
    {
        /// <summary>True when the tree differs from the one stored, which it then replaces.</summary>
        bool HasRemoveAction { get; set; }
    }

    /// <summary>
    /// The parent tree as it is written: a number tree of one node whose Nums hold each page's
    /// key and the array of its elements.
    /// </summary>
    internal class ParentTreeData : PdfDictWrapper, ITreeData<int, ParentTreeValue>
    {
        private ParentTreeData(IPdfDict dict) : base(dict)
        {
        }

        public bool HasRemoveAction { get; set; }

        internal static ParentTreeData Create(EldeRaDocument doc, StructParentTree tree)
        {
            var nums = new PdfArray(tree.Count * 2);
            foreach (var kv in tree.Values)
            {
                nums.Add(new PdfNumber(kv.Key));
                nums.Add(kv.Value);
            }
            var dict = new PdfDictObject();
            dict.Set(PdfName.Std.Nums, nums);
            return new ParentTreeData(dict);
        }
    }

    /// <summary>Stores a tree in a dictionary entry.</summary>
    internal static class ObjectSetter<TKey, TValue>
    {
        /// <summary>
        /// No tree removes the entry; a tree replaces the stored one when it differs from it
        /// (HasRemoveAction) or when there is none, else the stored tree stays as it is.
        /// </summary>
        internal static void Set(IPdfDict dict, PdfName key, ITreeData<TKey, TValue> tree)
        {
            if (tree == null)
                dict.Remove(key);
            else if (tree.HasRemoveAction || !dict.ContainsKey(key))
                dict.Set(key, tree);
        }
    }
}
