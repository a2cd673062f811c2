using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Structure
{
    /// <summary>
    /// An element of the logical structure of a tagged document (PDF 1.7, 14.7.2): its structure
    /// type (S), title, alternate and actual text, language, attributes and classes, the page its
    /// content is on by default, and its child elements.
    /// </summary>
    public class StructElement : PdfDictWrapper
    {
        private AttrRevisionCollection m_Attributes;
        private AttrClsRevisionCollection m_Classes;
        private readonly List<StructElement> m_Children = new List<StructElement>();

        internal StructElement(IPdfDict dict) : base(dict ?? new PdfDictObject())
        {
        }

        /// <summary>Initializes a new element of a structure type (Document, Part, P, H1, Table...).</summary>
        public StructElement(string type) : this((IPdfDict)null)
        {
            m_PdfObject.Set(PdfName.Std.Type, PdfName.GetOrCreate("StructElem"));
            Type = type;
        }

        /// <summary>Gets or sets the structure type (S).</summary>
        public string Type
        {
            get => m_PdfObject.GetName(PdfName.Std.S)?.AsString();
            set => m_PdfObject.SetName(PdfName.Std.S, value);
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

        /// <summary>Gets or sets the parent element; null for a top element.</summary>
        public StructElement Parent { get; internal set; }

        /// <summary>Gets or sets the page the content of the element is on when no other is given.</summary>
        public Page DefaultPage { get; set; }

        /// <summary>Gets the child elements.</summary>
        public IList<StructElement> Children => m_Children;

        /// <summary>Gets whether the element has child elements.</summary>
        public bool HasChildren => m_Children.Count > 0;

        private List<ContentItemBase> m_ContentItems;

        /// <summary>Gets the content items of the element (marked content it owns), in order after its child elements.</summary>
        public IList<ContentItemBase> ContentItems => m_ContentItems ??= new List<ContentItemBase>();

        /// <summary>Gets whether the element has content items.</summary>
        public bool HasContentItems => m_ContentItems != null && m_ContentItems.Count > 0;

        /// <summary>Adds a child element.</summary>
        public void AddChild(StructElement child)
        {
            child.Parent = this;
            m_Children.Add(child);
        }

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

        /// <summary>Writes the attributes and classes back to the dictionary when they changed.</summary>
        internal void UpdatePdfObject()
        {
            if (m_Attributes != null && m_Attributes.Changed)
                SetOrRemove(PdfName.Std.A, m_Attributes.ToPdfObject());
            if (m_Classes != null && m_Classes.Changed)
                SetOrRemove(PdfName.Std.C, m_Classes.ToPdfObject());
            if (HasChildren || HasContentItems)
            {
                // K: the children (their dictionaries, brought up to date), then the content items.
                var k = new PdfArray();
                foreach (var child in m_Children)
                {
                    child.UpdatePdfObject();
                    k.Add(child.PdfObject);
                }
                if (m_ContentItems != null)
                    foreach (var item in m_ContentItems)
                        k.Add(item.ToPdfObject(DefaultPage));
                m_PdfObject.Set(PdfName.Std.K, k.Count == 1 ? k[0] : k);
                // The page of the content, when it can be referenced.
                if (DefaultPage?.PdfObject is IPdfObject pg && pg.Indirect)
                    m_PdfObject.Set(McidContentItemLink.s_Pg, pg);
            }
        }

        private void SetOrRemove(PdfName key, IPdfObject value)
        {
            if (value == null)
                m_PdfObject.Remove(key);
            else
                m_PdfObject.Set(key, value);
        }
    }
}
