using System;
using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Structure
{
    /// <summary>
    /// The ID tree of a structure tree root (IDTree, PDF 1.7, 14.7.2): a name tree from the
    /// element identifiers (the ID entries of the elements) to the elements. It is written as one
    /// name tree node with all the names in order.
    /// </summary>
    internal class StructIdTree : PdfWrapperBase
    {
        private readonly SortedDictionary<string, IPdfObject> m_Entries = new SortedDictionary<string, IPdfObject>(StringComparer.Ordinal);

        internal StructIdTree()
        {
        }

        /// <summary>The ID tree stored under key in dict (an empty one when there is none); it takes the entry's place.</summary>
        internal static StructIdTree Load(EldeRaDocument doc, IPdfDict dict, PdfName key)
        {
            var tree = new StructIdTree();
            if (dict.Dict.TryGetValue(key, out var entry) && entry?.Resolve() is IPdfDict root)
                tree.Read(root, 0);
            dict.SetSilent(key, tree);
            return tree;
        }

        /// <summary>Reads the names of a node and of its kids (a depth limit guards against loops).</summary>
        private void Read(IPdfDict node, int depth)
        {
            if (depth > 32)
                return;
            if (node.Dict.TryGetValue(PdfName.Std.Names, out var names) && names.Resolve() is IPdfArray a)
            {
                // Names alternates keys (strings) and values.
                for (int i = 0; i + 1 < a.Array.Count; i += 2)
                {
                    if (a.Array[i].Resolve() is IPdfString s && a.Array[i + 1] != null)
                        m_Entries[s.AsString()] = a.Array[i + 1];
                }
            }
            if (node.Dict.TryGetValue(PdfName.Std.Kids, out var kids) && kids.Resolve() is IPdfArray k)
            {
                foreach (var kid in k.Array)
                    if (kid.Resolve() is IPdfDict kidDict)
                        Read(kidDict, depth + 1);
            }
        }

        /// <summary>The count of identifiers in the tree.</summary>
        internal int Count => m_Entries.Count;

        /// <summary>The element with the identifier; null when there is none.</summary>
        internal StructElement Find(string id)
        {
            if (id == null || !m_Entries.TryGetValue(id, out var value))
                return null;
            if (value is StructElement se)
                return se;
            if (value is IPdfRef r && r.TryGetObject(out var obj) && obj is StructElement found)
                return found;
            return null;
        }

        /// <summary>
        /// Puts the elements of the items (read from the file) in the place of the objects the
        /// tree names, so the tree refers to the elements of the structure.
        /// </summary>
        internal void PreLoad(IEnumerable<StructTreeItem> items)
        {
            foreach (var item in items)
            {
                if (item is StructElement se)
                {
                    var id = se.ID;
                    if (id != null && m_Entries.TryGetValue(id, out var value) && IsSameObject(value, se))
                        m_Entries[id] = se;
                    PreLoad(se.Items);
                }
            }
        }

        private static bool IsSameObject(IPdfObject value, StructElement se)
        {
            if (ReferenceEquals(value, se) || ReferenceEquals(value.Resolve(), se.PdfObject))
                return true;
            return value is IPdfRef r && se.PdfObject.Indirect && r.Ref != null && r.Ref.ObjID.Equals(se.PdfObject.ObjID);
        }

        /// <summary>Adds the identifiers of the item and of the elements below it (an item that joins the tree).</summary>
        internal void AddIds(StructTreeItem item)
        {
            if (item is StructElement se)
            {
                var id = se.ID;
                if (!string.IsNullOrEmpty(id))
                    m_Entries[id] = se;
                foreach (var child in se.Items)
                    AddIds(child);
            }
        }

        /// <summary>The root node of the name tree: Names with the identifiers in order; null when empty.</summary>
        public override IPdfObject PdfObject
        {
            get
            {
                if (m_Entries.Count == 0)
                    return null;
                var names = new PdfArray(m_Entries.Count * 2);
                foreach (var kv in m_Entries)
                {
                    names.Add(PdfString.FromString(kv.Key));
                    names.Add(kv.Value);
                }
                var dict = new PdfDict();
                dict.Set(PdfName.Std.Names, names);
                return dict;
            }
            internal set
            {
                m_Entries.Clear();
                if (value?.Resolve() is IPdfDict d)
                    Read(d, 0);
            }
        }

        internal override bool Empty => m_Entries.Count == 0;

        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data) => new StructIdTree();

        private protected override void MergeInto(PdfWrapperBase source, MergeDocumentsData data)
        {
            foreach (var kv in ((StructIdTree)source).m_Entries)
                m_Entries[kv.Key] = kv.Value.CloneForMerge(data);
        }
    }
}
