using System.Collections.Generic;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Structure
{
    /// <summary>
    /// An element of the logical structure of a tagged document (PDF 1.7, 14.7.2): its structure
    /// type (S), title, alternate and actual text, attributes and classes, the page its content is
    /// on by default (Pg), and its items (K): child elements and content items.
    /// </summary>
    public class StructElement : StructTreeItem, IStructItemsHost
    {
        private IPdfDict m_PdfObject;
        private EldeRaDocument m_Doc;
        private AttrRevisionCollection m_Attributes;
        private AttrClsRevisionCollection m_Classes;
        private readonly StructTreeItemCollection m_Items;
        private StructElementCollection m_Children;
        private ContentItemCollection m_ContentItems;

        internal StructElement(IPdfDict dict)
        {
            m_PdfObject = dict ?? new PdfDictObject();
            m_Items = new StructTreeItemCollection() { Host = this };
        }

        /// <summary>Initializes a new element of a structure type (Document, Part, P, H1, Table...).</summary>
        public StructElement(string type) : this((IPdfDict)null)
        {
            m_PdfObject.Set(PdfName.Std.Type, s_StructElem);
            m_PdfObject.Set(PdfName.Std.K, m_Items);
            Type = type;
        }

        /// <summary>
        /// Reads an element of a file with its items; an element met before (through another
        /// reference) is the wrapper made then.
        /// </summary>
        internal static StructElement Load(EldeRaDocument doc, IPdfDict dict)
        {
            if (doc?.GetParsedObject(dict.ObjID) is StructElement known && dict.Indirect)
                return known;
            var se = new StructElement(dict) { m_Doc = doc };
            doc?.AddParsedObject(dict, se);
            if (dict.Dict.TryGetValue(PdfName.Std.K, out var k) && k != null)
            {
                var kv = k.Resolve();
                // K is an array of items, or a single item (an element, an MCID, an MCR/OBJR).
                var items = kv is IPdfArray a && !(k is StructTreeItem) ? a.Array : (IList<IPdfObject>)new[] { k };
                se.m_Items.BeginUpdate();
                foreach (var item in items)
                {
                    var structItem = PdfObjectHelper.GetDirectObject<StructTreeItem, IPdfObject>(doc, item, StructTreeItemCollection.NewStructTreeItem);
                    // An element already in the tree elsewhere is not taken a second time.
                    if (structItem != null && structItem.Owner == null && !se.m_Items.Contains(structItem))
                        se.m_Items.Add(structItem);
                }
                se.m_Items.EndUpdate();
            }
            dict.SetSilent(PdfName.Std.K, se.m_Items);
            return se;
        }

        /// <summary>The document of the element: the one it was read from, else the one of its tree.</summary>
        internal EldeRaDocument Doc => m_Doc ?? TreeDoc;

        public override IPdfObject PdfObject
        {
            get => m_PdfObject;
            internal set => m_PdfObject = (IPdfDict)value;
        }

        internal override bool Empty => false;

        /// <summary>Gets or sets the structure type (S).</summary>
        public string Type
        {
            get => m_PdfObject.GetName(PdfName.Std.S)?.AsString();
            set => m_PdfObject.SetName(PdfName.Std.S, value);
        }

        /// <summary>Gets or sets the element identifier (ID), the key of the element in the ID tree.</summary>
        public string ID
        {
            get => m_PdfObject.GetString(PdfName.Std.ID, null);
            set => m_PdfObject.SetString(PdfName.Std.ID, value);
        }

        /// <summary>Gets or sets the title of the element (T).</summary>
        public string Title
        {
            get => m_PdfObject.GetString(PdfName.Std.T, null);
            set => m_PdfObject.SetString(PdfName.Std.T, value);
        }

        /// <summary>Gets or sets the alternate description (Alt), as for an image.</summary>
        public string AlternateText
        {
            get => m_PdfObject.GetString(PdfName.GetOrCreate("Alt"), null);
            set => m_PdfObject.SetString(PdfName.GetOrCreate("Alt"), value);
        }

        /// <summary>Gets or sets the text the content stands for (ActualText).</summary>
        public string ActualText
        {
            get => m_PdfObject.GetString(PdfName.GetOrCreate("ActualText"), null);
            set => m_PdfObject.SetString(PdfName.GetOrCreate("ActualText"), value);
        }

        /// <summary>Gets the parent element; null for a top element.</summary>
        public StructElement Parent => OwnerElement;

        /// <summary>
        /// Gets or sets the page the content of the element is on when no other is given (Pg).
        /// </summary>
        public Page DefaultPage
        {
            get
            {
                if (!m_PdfObject.Dict.TryGetValue(s_Pg, out var pg) || pg == null)
                    return null;
                if (pg is Page page)
                    return page;
                // A page read from the file: the page of the document with the same object.
                var found = FindPage(Doc, pg.Resolve());
                if (found != null)
                    m_PdfObject.Dict[s_Pg] = found;
                return found;
            }
            set
            {
                if (value == null)
                    m_PdfObject.Remove(s_Pg);
                else
                    m_PdfObject.Set(s_Pg, value);
            }
        }

        /// <summary>
        /// The page of the document whose dictionary is pageDict (the wrapper the document keeps
        /// for the page object); null when there is none.
        /// </summary>
        internal static Page FindPage(EldeRaDocument doc, IPdfObject pageDict)
        {
            if (doc == null || pageDict == null || !pageDict.Indirect)
                return null;
            return doc.GetParsedObject(pageDict.ObjID) as Page;
        }

        /// <summary>Gets the items of the element (K): child elements and content items, in order.</summary>
        public StructTreeItemCollection Items => m_Items;

        /// <summary>Gets whether the element has items.</summary>
        public bool HasItems => m_Items.Count > 0;

        /// <summary>Gets the child elements (the elements among the items).</summary>
        public StructElementCollection Children => m_Children ??= new StructElementCollection(m_Items);

        /// <summary>Gets whether the element has child elements.</summary>
        public bool HasChildren
        {
            get
            {
                foreach (var item in m_Items)
                    if (item is StructElement)
                        return true;
                return false;
            }
        }

        /// <summary>Gets the content items of the element (the marked content and objects it owns).</summary>
        public ContentItemCollection ContentItems => m_ContentItems ??= new ContentItemCollection(m_Items);

        /// <summary>Gets whether the element has content items.</summary>
        public bool HasContentItems
        {
            get
            {
                foreach (var item in m_Items)
                    if (item is ContentItemBase)
                        return true;
                return false;
            }
        }

        /// <summary>Adds a child element.</summary>
        public void AddChild(StructElement child) => Children.Add(child);

        /// <summary>Gets whether the element has associated files (AF).</summary>
        public bool HasAssociatedFiles => PdfObjectHelper.GetArrayCount(m_PdfObject, PdfName.Std.AF, true) > 0;

        /// <summary>Gets the files associated with the element (AF).</summary>
        public AssociatedFiles AssociatedFiles => AssociatedFiles.CreateFromDict(Doc, m_PdfObject, PdfName.Std.AF, true);

        /// <summary>Gets the attributes of the element (A), read on first use.</summary>
        public AttrRevisionCollection Attributes
        {
            get
            {
                if (m_Attributes == null)
                {
                    m_Attributes = AttrRevisionCollection.FromDict(null, m_PdfObject, PdfName.Std.A) ?? new AttrRevisionCollection();
                    m_Attributes.Owner = this;
                }
                return m_Attributes;
            }
        }

        /// <summary>Gets the attribute classes of the element (C), read on first use.</summary>
        public AttrClsRevisionCollection Classes
        {
            get
            {
                if (m_Classes == null)
                {
                    m_Classes = AttrClsRevisionCollection.FromDict(null, m_PdfObject, PdfName.Std.C) ?? new AttrClsRevisionCollection();
                    m_Classes.Owner = this;
                }
                return m_Classes;
            }
        }

        EldeRaDocument IStructItemsHost.Doc => Doc;

        /// <summary>Gives the items of the element their owner, down the tree.</summary>
        internal void LinkItems()
        {
            foreach (var item in m_Items)
            {
                item.Owner = m_Items;
                item.UpdateParentChild();
            }
        }

        /// <summary>Takes the page with this object number as the default page when the element has none.</summary>
        internal void AdoptDefaultPage(int pageObjID)
        {
            if (!m_PdfObject.ContainsKey(s_Pg))
            {
                var page = Doc?.GetParsedObject(new PdfObjID(pageObjID, 0)) as Page;
                if (page != null)
                    DefaultPage = page;
            }
        }

        /// <summary>Writes the attributes, classes and the parent (P) of the element and of its items.</summary>
        internal void SaveElement()
        {
            UpdatePdfObject();
            var parent = Owner?.Host;
            if (parent != null)
                m_PdfObject.Set(PdfName.Std.P, parent);
            m_PdfObject.SetSilent(PdfName.Std.K, m_Items);
            foreach (var item in m_Items)
                item.SaveTag();
        }

        /// <summary>Writes the attributes and classes back to the dictionary when they changed.</summary>
        internal void UpdatePdfObject()
        {
            if (m_Attributes != null && m_Attributes.Changed)
                SetOrRemove(PdfName.Std.A, m_Attributes.ToPdfObject());
            if (m_Classes != null && m_Classes.Changed)
                SetOrRemove(PdfName.Std.C, m_Classes.ToPdfObject());
        }

        private void SetOrRemove(PdfName key, IPdfObject value)
        {
            if (value == null)
                m_PdfObject.Remove(key);
            else
                m_PdfObject.Set(key, value);
        }

        #region merge

        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data) => new StructElement((IPdfDict)null);

        /// <summary>
        /// The copy has a copy of the dictionary without its parent (P, set again when the copy is
        /// saved in its tree), the copies of the items, and the copy of the default page when that
        /// page was copied too.
        /// </summary>
        private protected override void MergeInto(PdfWrapperBase source, MergeDocumentsData data)
        {
            var src = (StructElement)source;
            var dict = new PdfDictObject();
            foreach (var kv in src.m_PdfObject.Dict)
            {
                if (kv.Key == PdfName.Std.P || kv.Key == PdfName.Std.K || kv.Key == s_Pg || kv.Value == null)
                    continue;
                dict.Set(kv.Key, kv.Value.CloneForMerge(data));
            }
            m_PdfObject = dict;
            var page = src.DefaultPage;
            if (page != null && data.TryGetMapped(page, out var newPage) && newPage is Page mappedPage)
                DefaultPage = mappedPage;
            foreach (var item in src.m_Items)
            {
                if (item.CloneForMerge(data) is StructTreeItem copy)
                    m_Items.Add(copy);
            }
            m_PdfObject.Set(PdfName.Std.K, m_Items);
        }

        #endregion
    }
}
