using System.Collections.Generic;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Layers;
using GrapeCity.Documents.Pdf.Structure;
using GrapeCity.Documents.Pdf.TextMap;

namespace GrapeCity.Documents.Pdf.Recognition.Structure
{
    /// <summary>
    /// The logical structure of a tagged document: its structure elements with the marked content
    /// of the pages they own, whose text and images can be read element by element.
    /// </summary>
    public class LogicalStructure
    {
        internal readonly StructureRecognitionOptions Options;
        internal readonly ViewState ViewState;
        internal readonly float RenderWidth;
        internal readonly float RenderHeight;

        internal LogicalStructure(StructureRecognitionOptions options, ViewState viewState, float renderWidth, float renderHeight)
        {
            Options = options;
            ViewState = viewState;
            RenderWidth = renderWidth;
            RenderHeight = renderHeight;
        }

        /// <summary>
        /// Gets the top-level elements.
        /// </summary>
        public List<Element> Elements { get; } = new List<Element>();
    }

    /// <summary>
    /// A structure element (a paragraph, a heading, a table...) of a logical structure.
    /// </summary>
    public class Element
    {
        private readonly List<Element> children = new List<Element>();
        private readonly List<ContentItemBase> contentItems = new List<ContentItemBase>();

        internal Element(LogicalStructure logicalStructure, StructElement structElement)
        {
            LogicalStructure = logicalStructure;
            StructElement = structElement;
        }

        /// <summary>
        /// Gets the logical structure the element belongs to.
        /// </summary>
        public LogicalStructure LogicalStructure { get; }

        /// <summary>
        /// Gets the structure element of the document.
        /// </summary>
        public StructElement StructElement { get; }

        /// <summary>
        /// Gets the structure type (P, H1, Table...).
        /// </summary>
        public string Type => StructElement.Type;

        /// <summary>
        /// Gets the parent element, null for a top-level one.
        /// </summary>
        public Element Parent { get; private set; }

        public bool HasChildren => children.Count > 0;

        public IReadOnlyList<Element> Children => children;

        public bool HasContentItems => contentItems.Count > 0;

        /// <summary>
        /// Gets the marked content the element owns (as <see cref="ContentItem"/>s).
        /// </summary>
        public IReadOnlyList<ContentItemBase> ContentItems => contentItems;

        /// <summary>
        /// Gets the paragraphs of the text of the element and its children.
        /// </summary>
        public IList<ITextParagraph> GetParagraphs()
        {
            return LogicalStructureBuilder.GetParagraphs(this);
        }

        /// <summary>
        /// Builds the element of a structure element with its children and the marked content its
        /// MCID links find on their pages; null for an element left with neither.
        /// </summary>
        internal static Element Create(LogicalStructure structure, StructElement structElement, LogicalStructureBuilder builder)
        {
            var element = new Element(structure, structElement);
            foreach (var child in structElement.Children)
            {
                var childElement = Create(structure, child, builder);
                if (childElement != null)
                {
                    childElement.Parent = element;
                    element.children.Add(childElement);
                }
            }
            if (structElement.HasContentItems)
            {
                foreach (var item in structElement.ContentItems)
                {
                    if (item is McidContentItemLink link)
                    {
                        var page = link.Page ?? structElement.DefaultPage;
                        if (page == null)
                            continue;
                        var entry = builder.FindMarkedContent(page, link.Mcid);
                        if (entry != null)
                            element.contentItems.Add(new ContentItem(structure, page, entry));
                    }
                }
            }
            if (!element.HasChildren && !element.HasContentItems)
                return null;
            return element;
        }
    }

    /// <summary>
    /// A piece of page content that belongs to an element.
    /// </summary>
    public abstract class ContentItemBase
    {
        private protected ContentItemBase(LogicalStructure logicalStructure, Page page)
        {
            LogicalStructure = logicalStructure;
            Page = page;
        }

        /// <summary>
        /// Gets the logical structure the item belongs to.
        /// </summary>
        public LogicalStructure LogicalStructure { get; }

        /// <summary>
        /// Gets the page of the content.
        /// </summary>
        public Page Page { get; }
    }

    /// <summary>
    /// A marked-content sequence of a page that belongs to an element.
    /// </summary>
    public class ContentItem : ContentItemBase
    {
        internal readonly LogicalStructureBuilder.MarkedContentEntry Entry;

        internal ContentItem(LogicalStructure logicalStructure, Page page, LogicalStructureBuilder.MarkedContentEntry entry)
            : base(logicalStructure, page)
        {
            Entry = entry;
        }

        /// <summary>
        /// Gets the marked-content identifier of the sequence.
        /// </summary>
        public int Mcid => Entry.Mcid;

        /// <summary>
        /// Gets the text of the sequence as a paragraph, or null when it has none.
        /// </summary>
        public ITextParagraph GetParagraph()
        {
            return LogicalStructureBuilder.GetContentItemParagraph(this);
        }
    }
}
