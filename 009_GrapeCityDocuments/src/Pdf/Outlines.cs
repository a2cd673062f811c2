using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using GrapeCity.Documents.Pdf.Actions;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// The document outline (the catalog's Outlines dictionary): its top-level nodes. Once read,
    /// the nodes are what counts; before a save their dictionaries are linked again (Parent,
    /// First, Last, Prev, Next, Count) from the nodes.
    /// </summary>
    internal sealed class OutlineTree : PdfDictWrapper
    {
        private readonly EldeRaDocument m_Doc;

        public OutlineTree(EldeRaDocument doc)
            : this(doc, NewRoot())
        {
        }

        private OutlineTree(EldeRaDocument doc, IPdfDict dict)
            : base(dict)
        {
            m_Doc = doc;
            Items = new OutlineNodeCollection(null);
        }

        private static IPdfDict NewRoot()
        {
            var dict = new PdfDictObject();
            dict.Set(PdfName.Std.Type, PdfName.Std.Outlines);
            return dict;
        }

        /// <summary>Reads the outline of a loaded document (its items along First and Next, at every level).</summary>
        internal static OutlineTree Read(EldeRaDocument doc, IPdfDict dict)
        {
            var tree = new OutlineTree(doc, dict);
            var seen = new HashSet<IPdfDict> { dict };
            OutlineNode.ReadChildren(doc, dict, tree.Items, seen);
            return tree;
        }

        public EldeRaDocument Document => m_Doc;

        /// <summary>The top-level nodes.</summary>
        public OutlineNodeCollection Items { get; }

        public OutlineNodeCollection ai => Items;

        internal override bool Empty => Items.Count == 0;

        /// <summary>Links the dictionaries again before the save of the given generation.</summary>
        internal void b(int saveGeneration) => PrepareForWrite();

        /// <summary>Links the dictionaries again (see PrepareForWrite).</summary>
        internal void c() => PrepareForWrite();

        /// <summary>
        /// Links every node's dictionary from the nodes: Parent, Prev, Next, First, Last and Count.
        /// After RemoveOutlines cleared the dictionary (it lost its Type), the nodes are dropped.
        /// </summary>
        internal void PrepareForWrite()
        {
            if (!m_PdfObject.ContainsKey(PdfName.Std.Type))
            {
                Items.Clear();
                m_PdfObject.Set(PdfName.Std.Type, PdfName.Std.Outlines);
            }
            int visible = OutlineNode.LinkChildren(m_PdfObject, Items);
            m_PdfObject.Set(PdfName.Std.Count, visible > 0 ? PdfNumber.GetOrCreate(visible) : null);
        }

        /// <summary>Adds the outline dictionary and every item dictionary under it (along First and Next) to objects.</summary>
        internal static void CollectObjects(IPdfDict outlines, HashSet<IPdfDict> objects)
        {
            if (outlines == null || !objects.Add(outlines))
                return;
            var item = outlines.Get<IPdfDict>(PdfName.Std.First);
            while (item != null && !objects.Contains(item))
            {
                CollectObjects(item, objects);
                item = item.Get<IPdfDict>(PdfName.Std.Next);
            }
        }
    }

    /// <summary>
    /// An item of the document outline (a bookmark): its title, where it goes (a destination or
    /// an action), whether its children show, its color and style, and its children.
    /// </summary>
    public partial class OutlineNode : PdfDictWrapper
    {
        private EldeRaDocument m_Doc;
        private IDestination m_Dest;
        private ActionBase m_Action;

        internal OutlineNode(EldeRaDocument doc, IPdfDict dict)
            : base(dict)
        {
            m_Doc = doc;
            Children = new OutlineNodeCollection(this);
        }

        /// <summary>Makes a node with no title.</summary>
        public OutlineNode()
            : this(null, new PdfDictObject())
        {
        }

        /// <summary>Makes a node with the title, doing action.</summary>
        public OutlineNode(string title, ActionBase action)
            : this()
        {
            Title = title;
            Action = action;
        }

        /// <summary>Reads the items along First and Next under a dictionary into the collection.</summary>
        internal static void ReadChildren(EldeRaDocument doc, IPdfDict parent, OutlineNodeCollection items, HashSet<IPdfDict> seen)
        {
            var dict = parent.Get<IPdfDict>(PdfName.Std.First);
            while (dict != null && seen.Add(dict))
            {
                var node = new OutlineNode(doc, dict);
                items.Add(node);
                ReadChildren(doc, dict, node.Children, seen);
                dict = dict.Get<IPdfDict>(PdfName.Std.Next);
            }
        }

        /// <summary>
        /// Links the children's dictionaries under the parent's (Parent, Prev, Next, First, Last,
        /// and each child's Count) and gives the number of items that show under the parent when it is open.
        /// </summary>
        internal static int LinkChildren(IPdfDict parent, OutlineNodeCollection children)
        {
            int visible = 0;
            IPdfDict prev = null;
            for (int i = 0; i < children.Count; i++)
            {
                var child = children[i];
                var dict = child.m_PdfObject;
                dict.Set(PdfName.Std.Parent, parent);
                dict.Set(PdfName.Std.Prev, prev);
                dict.Set(PdfName.Std.Next, i + 1 < children.Count ? children[i + 1].m_PdfObject : null);
                int under = LinkChildren(dict, child.Children);
                if (child.Children.Count > 0)
                    dict.Set(PdfName.Std.Count, PdfNumber.GetOrCreate(child.Expanded ? under : -under));
                else
                    dict.Set(PdfName.Std.Count, null);
                visible += 1 + (child.Expanded ? under : 0);
                prev = dict;
            }
            parent.Set(PdfName.Std.First, children.Count > 0 ? children[0].m_PdfObject : null);
            parent.Set(PdfName.Std.Last, children.Count > 0 ? children[children.Count - 1].m_PdfObject : null);
            return visible;
        }

        /// <summary>The node this one is a child of; null at the top level.</summary>
        public OutlineNode Parent { get; internal set; }

        /// <summary>The child nodes.</summary>
        public OutlineNodeCollection Children { get; }

        /// <summary>The text shown for the node.</summary>
        public string Title
        {
            get => m_PdfObject.GetString(PdfName.Std.Title);
            set => m_PdfObject.SetString(PdfName.Std.Title, value ?? string.Empty);
        }

        /// <summary>What happens when the node is chosen (the A entry); null when it goes to a destination or nowhere.</summary>
        public ActionBase Action
        {
            get
            {
                if (m_Action == null && m_PdfObject.Get<IPdfDict>(PdfName.Std.A) is IPdfDict dict)
                    m_Action = ActionBase.FromPdfDict(m_Doc, dict);
                return m_Action;
            }
            set
            {
                m_Action = value;
                m_PdfObject.Set(PdfName.Std.A, value);
                if (value != null)
                {
                    m_Dest = null;
                    m_PdfObject.Set(PdfName.Std.Dest, null);
                }
            }
        }

        /// <summary>Whether the children show (a positive Count); closed by default.</summary>
        public bool Expanded
        {
            get => m_PdfObject.GetInt(PdfName.Std.Count, 0) > 0;
            set
            {
                int count = Math.Max(1, Math.Abs(m_PdfObject.GetInt(PdfName.Std.Count, 1)));
                m_PdfObject.Set(PdfName.Std.Count, PdfNumber.GetOrCreate(value ? count : -count));
            }
        }

        /// <summary>The color of the title (the C entry, RGB); black when there is none.</summary>
        public Color Color
        {
            get
            {
                var values = m_PdfObject.GetFloatArray(PdfName.Std.C);
                if (values == null || values.Length < 3)
                    return Color.Black;
                return Color.FromArgb(ToByte(values[0]), ToByte(values[1]), ToByte(values[2]));
            }
            set => m_PdfObject.Set(PdfName.Std.C, value.ToArgb() == Color.Black.ToArgb() ? null : new PdfArray(value));
        }

        private static int ToByte(float v) => (int)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);

        /// <summary>Whether the title is shown in italic (bit 1 of F).</summary>
        public bool Italic
        {
            get => (m_PdfObject.GetInt(PdfName.Std.F, 0) & 1) != 0;
            set => SetStyleBit(1, value);
        }

        /// <summary>Whether the title is shown in bold (bit 2 of F).</summary>
        public bool Bold
        {
            get => (m_PdfObject.GetInt(PdfName.Std.F, 0) & 2) != 0;
            set => SetStyleBit(2, value);
        }

        private void SetStyleBit(int bit, bool on)
        {
            int flags = m_PdfObject.GetInt(PdfName.Std.F, 0);
            flags = on ? flags | bit : flags & ~bit;
            m_PdfObject.Set(PdfName.Std.F, flags == 0 ? null : PdfNumber.GetOrCreate(flags));
        }

        /// <summary>A node for another document: a fresh dictionary, filled by MergeInto.</summary>
        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data)
        {
            return new OutlineNode(data?.Doc, new PdfDictObject());
        }

        /// <summary>Copies the title, style, color, open state, destination or action, and the children (cloned too).</summary>
        private protected override void MergeInto(PdfWrapperBase source, MergeDocumentsData data)
        {
            var src = (OutlineNode)source;
            foreach (var key in new[] { PdfName.Std.Title, PdfName.Std.C, PdfName.Std.F, PdfName.Std.Count, PdfName.Std.Dest, PdfName.Std.A })
            {
                var value = src.m_PdfObject.Get<IPdfObject>(key);
                if (value != null)
                    m_PdfObject.Set(key, value.CloneForMerge(data));
            }
            foreach (var child in src.Children)
            {
                if (child.CloneForMerge(data) is OutlineNode clone)
                    Children.Add(clone);
            }
        }
    }

    /// <summary>The children of an outline node (or the top-level nodes): adding a node makes it a child of the owner.</summary>
    public class OutlineNodeCollection : Collection<OutlineNode>
    {
        private readonly OutlineNode m_Owner;

        internal OutlineNodeCollection(OutlineNode owner)
        {
            m_Owner = owner;
        }

        /// <summary>The node whose children these are; null for the top level.</summary>
        public OutlineNode Owner => m_Owner;

        protected override void InsertItem(int index, OutlineNode item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            base.InsertItem(index, item);
            item.Parent = m_Owner;
        }

        protected override void SetItem(int index, OutlineNode item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            this[index].Parent = null;
            base.SetItem(index, item);
            item.Parent = m_Owner;
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
                item.Parent = null;
            base.ClearItems();
        }
    }
}
