using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using GrapeCity.Documents.Word.OpenXmlSchema;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// The main body of a document: the range of all its content, split into sections.
    /// </summary>
    public class Body : Range
    {
        internal Body(DocumentBase document, W.Body element)
            : base(document, element)
        {
            Type = BodyType.Main;
        }

        /// <summary>
        /// The body of a header or footer: the root of its part, or an empty one until it gets content.
        /// </summary>
        internal Body(BrabeVelDocument document, BodyType type, HeaderFooter.HeaderFooterDefinition definition)
            : base(document, document.HeaderFooters.Resolve(type == BodyType.Header, definition.RelationshipId))
        {
            Type = type;
        }

        /// <summary>
        /// Gets the story this body holds.
        /// </summary>
        public BodyType Type { get; }

        internal OpenXmlElement Element => Container;

        /// <summary>
        /// Gets the kind of this object.
        /// </summary>
        public ContentKind Kind => ContentKind.Body;

        /// <summary>
        /// Gets whether the body holds no content.
        /// </summary>
        public bool IsEmpty => !Blocks().Any();

        /// <summary>
        /// Adds a paragraph holding the text at the end of the body (in its last section).
        /// </summary>
        public Paragraph AddParagraph(string text = null) => Paragraphs.Add(text);

        /// <summary>
        /// Adds a paragraph of the style, holding the text, at the end of the body.
        /// </summary>
        public Paragraph AddParagraph(string text, Style style) => Paragraphs.Add(text, style);

        /// <summary>
        /// Adds a table of the given size at the end of the body.
        /// </summary>
        public Table AddTable(int rows, int columns) => Tables.Add(rows, columns);

        /// <summary>
        /// Returns this body's range.
        /// </summary>
        public Range GetRange() => this;
    }

    /// <summary>
    /// A section of a document: its content and the section properties (page size, margins,
    /// headers and footers) that end it.
    /// </summary>
    public class Section : ContentObject
    {
        internal Section(DocumentBase document, OpenXmlElement element)
            : base(document, element)
        {
        }

        public override ContentKind Kind => ContentKind.Section;

        /// <summary>
        /// Gets the top-level content of the section (its paragraphs, tables...), not the
        /// children of its properties element.
        /// </summary>
        public override IEnumerable<ContentObject> Children => GetRange().Children;

        /// <summary>
        /// The section properties; null for a last section whose body has none.
        /// </summary>
        internal W.SectionProperties Properties => Element as W.SectionProperties;

        /// <summary>
        /// Gets the page setup of the section.
        /// </summary>
        public PageSetup PageSetup => new PageSetup(this);

        /// <summary>
        /// Gets the headers of the section.
        /// </summary>
        public HeaderFooterCollection Headers => Document.HeaderFooters.Get(this, true);

        /// <summary>
        /// Gets the footers of the section.
        /// </summary>
        public HeaderFooterCollection Footers => Document.HeaderFooters.Get(this, false);

        /// <summary>
        /// Gets whether the section is part of the document's body.
        /// </summary>
        internal bool HasBody => ParentBody != null;

        /// <summary>
        /// Gets the previous section, or null.
        /// </summary>
        public Section Previous
        {
            get
            {
                Section previous = null;
                foreach (var s in SectionCollection.All(Document))
                {
                    if (s.Equals(this))
                        return previous;
                    previous = s;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the next section, or null.
        /// </summary>
        public Section Next => SectionCollection.All(Document).SkipWhile(s => !s.Equals(this)).Skip(1).FirstOrDefault();

        /// <summary>
        /// Returns the range of the section's content.
        /// </summary>
        public override Range GetRange() => new Range(this);

        /// <summary>
        /// Adds a paragraph holding the text at the end of the section.
        /// </summary>
        public Paragraph AddParagraph(string text = null) => GetRange().Paragraphs.Add(text);

        /// <summary>
        /// Removes the section's content and its break: the following section takes what is left.
        /// The last section only loses its content.
        /// </summary>
        public override void Delete()
        {
            var breakParagraph = BreakParagraph;
            GetRange().Delete();
            if (breakParagraph != null)
                breakParagraph.Remove();
            Document.Touch();
        }

        /// <summary>
        /// The paragraph whose properties hold this section's properties; null for the last section.
        /// </summary>
        internal W.Paragraph BreakParagraph => Element.Parent is W.ParagraphProperties pp ? pp.Parent as W.Paragraph : null;

        /// <summary>
        /// The body elements of the section, its break paragraph included.
        /// </summary>
        internal IEnumerable<OpenXmlElement> Blocks()
        {
            var body = Document.Body.Element;
            var mine = BreakParagraph;
            var list = new List<OpenXmlElement>();
            foreach (var child in ContentWalker.Children(body))
            {
                list.Add(child);
                if (IsBreak(child))
                {
                    if (ReferenceEquals(child, mine))
                        return list;
                    list = new List<OpenXmlElement>();
                }
            }
            return mine == null ? list : new List<OpenXmlElement>();
        }

        internal static bool IsBreak(OpenXmlElement e) =>
            e is W.Paragraph p && p.ParagraphProperties?.SectionProperties != null;

        /// <summary>
        /// Adds a body element at the start or the end of the section. At the end of a section that
        /// ends in a break, a new paragraph takes over the break so it stays the section's last.
        /// </summary>
        internal void InsertBlock(OpenXmlElement block, bool atStart)
        {
            var blocks = Blocks().ToList();
            if (atStart && blocks.Count > 0)
            {
                blocks[0].InsertBeforeSelf(block);
                return;
            }
            var breakParagraph = BreakParagraph;
            if (breakParagraph == null)
            {
                var body = Document.Body.Element;
                var last = body.LastChild;
                if (last is W.SectionProperties)
                    last.InsertBeforeSelf(block);
                else
                    body.AppendChild(block);
                return;
            }
            if (block is W.Paragraph newParagraph)
            {
                breakParagraph.InsertAfterSelf(newParagraph);
                var sectPr = breakParagraph.ParagraphProperties.SectionProperties;
                sectPr.Remove();
                if (newParagraph.ParagraphProperties == null)
                    newParagraph.PrependChild(new W.ParagraphProperties());
                newParagraph.ParagraphProperties.SectionProperties = sectPr;
            }
            else
            {
                breakParagraph.InsertBeforeSelf(block);
            }
        }
    }

    /// <summary>
    /// The sections of a range.
    /// </summary>
    public class SectionCollection : ContentObjectCollection<Section>
    {
        internal SectionCollection(Range range)
            : base(range, null)
        {
        }

        /// <summary>
        /// The sections of the document, each ended by a break paragraph, the last by the body's
        /// own section properties (or by the body itself when it has none).
        /// </summary>
        internal static IEnumerable<Section> All(DocumentBase document)
        {
            var body = document.Body.Element;
            foreach (var child in ContentWalker.Children(body))
            {
                if (Section.IsBreak(child))
                    yield return new Section(document, ((W.Paragraph)child).ParagraphProperties.SectionProperties);
            }
            var last = body.LastChild as W.SectionProperties;
            yield return new Section(document, (OpenXmlElement)last ?? body);
        }

        internal override IEnumerable<Section> Items()
        {
            var all = All(Range.Document);
            if (Range is Body body)
                return body.Type == BodyType.Main ? all : Enumerable.Empty<Section>();
            var tops = new HashSet<OpenXmlElement>(Range.Blocks().Select(TopLevel).Where(e => e != null));
            if (tops.Count == 0 && TopLevel(Range.Container) is OpenXmlElement own)
                tops.Add(own);
            return all.Where(s => s.Blocks().Any(tops.Contains));
        }

        private OpenXmlElement TopLevel(OpenXmlElement e)
        {
            var body = Range.Document.Body.Element;
            for (var p = e; p != null; p = p.Parent)
            {
                if (ReferenceEquals(p.Parent, body))
                    return p;
            }
            return null;
        }
    }

    /// <summary>
    /// The page size and margins of a section, in points.
    /// </summary>
    public partial class PageSetup
    {
        private readonly Section _section;

        internal PageSetup(Section section)
        {
            _section = section;
        }

        private W.SectionProperties Properties => _section.Properties;

        /// <summary>
        /// Gets the page width in points (8.5 in when the section gives none).
        /// </summary>
        public float PageWidth
        {
            get => (Properties?.GetFirstChild<W.PageSize>()?.Width?.Value ?? 12240U) / 20f;
        }

        /// <summary>
        /// Gets the page height in points (11 in when the section gives none).
        /// </summary>
        public float PageHeight
        {
            get => (Properties?.GetFirstChild<W.PageSize>()?.Height?.Value ?? 15840U) / 20f;
        }

        /// <summary>
        /// Gets whether the pages are wider than high by the section's orientation.
        /// </summary>
        public bool Landscape => Properties?.GetFirstChild<W.PageSize>()?.Orient?.Value == W.PageOrientationValues.Landscape;

        /// <summary>
        /// Gets whether the first page of the section has its own header and footer.
        /// </summary>
        public bool DifferentFirstPageHeaderFooter
        {
            get
            {
                var titlePage = Properties?.GetFirstChild<W.TitlePage>();
                return titlePage != null && (titlePage.Val == null || titlePage.Val.Value);
            }
        }

        /// <summary>
        /// Gets whether even pages have their own headers and footers (a setting of the whole document).
        /// </summary>
        public bool OddAndEvenPagesHeaderFooter => _section.Document.Settings.OddAndEvenPagesHeaderFooter;

        /// <summary>Gets whether the section says how its pages are numbered.</summary>
        public bool HasPageNumbering => Properties?.GetFirstChild<W.PageNumberType>() != null;

        /// <summary>Gets whether the section gives its page size.</summary>
        public bool HasPageSize => Properties?.GetFirstChild<W.PageSize>() != null;

        /// <summary>Gets whether the section gives its text columns.</summary>
        public bool HasTextColumns => Properties?.GetFirstChild<W.Columns>() != null;

        /// <summary>Gets whether the section has page borders.</summary>
        public bool HasPageBorders => Properties?.GetFirstChild<W.PageBorders>() != null;

        /// <summary>Gets whether the section gives line numbering.</summary>
        public bool HasLineNumbering => Properties?.GetFirstChild<W.LineNumberType>() != null;

        /// <summary>
        /// Gets the margins of the pages.
        /// </summary>
        public PageMargin Margin => new PageMargin(Properties);

        /// <summary>
        /// Gets the size of the pages.
        /// </summary>
        public PageSize Size => new PageSize(PageWidth, PageHeight, Landscape);

        /// <summary>
        /// Gets how the pages are numbered.
        /// </summary>
        public PageNumbering PageNumbering => new PageNumbering(Properties);

        /// <summary>
        /// Gets the line numbering of the section.
        /// </summary>
        public LineNumbering LineNumbering => new LineNumbering(Properties);

        /// <summary>
        /// Gets the text columns of the section.
        /// </summary>
        public TextColumnCollection TextColumns => new TextColumnCollection(Properties, PageWidth - MarginLeft - MarginRight - Margin.Gutter);

        /// <summary>
        /// Gets where the section starts (a new page by default).
        /// </summary>
        public SectionStart SectionStart
        {
            get
            {
                var type = Properties?.GetFirstChild<W.SectionType>()?.Val;
                if (type == null)
                    return SectionStart.NewPage;
                var v = type.Value;
                if (v == W.SectionMarkValues.Continuous) return SectionStart.Continuous;
                if (v == W.SectionMarkValues.NextColumn) return SectionStart.NewColumn;
                if (v == W.SectionMarkValues.EvenPage) return SectionStart.EvenPage;
                if (v == W.SectionMarkValues.OddPage) return SectionStart.OddPage;
                return SectionStart.NewPage;
            }
        }

        /// <summary>
        /// Gets how text is placed between the top and bottom margins.
        /// </summary>
        public VerticalAlignment VerticalAlignment
        {
            get
            {
                var v = Properties?.GetFirstChild<W.VerticalTextAlignmentOnPage>()?.Val;
                if (v == null)
                    return VerticalAlignment.Top;
                if (v.Value == W.VerticalJustificationValues.Center) return VerticalAlignment.Center;
                if (v.Value == W.VerticalJustificationValues.Both) return VerticalAlignment.Both;
                if (v.Value == W.VerticalJustificationValues.Bottom) return VerticalAlignment.Bottom;
                return VerticalAlignment.Top;
            }
        }

        /// <summary>
        /// Gets whether the section runs right to left.
        /// </summary>
        public bool Bidi
        {
            get
            {
                var b = Properties?.GetFirstChild<W.BiDi>();
                return b != null && (b.Val == null || b.Val.Value);
            }
        }

        /// <summary>Gets the top margin in points.</summary>
        public float MarginTop => Margin.Top;

        /// <summary>Gets the bottom margin in points.</summary>
        public float MarginBottom => Margin.Bottom;

        /// <summary>Gets the left margin in points.</summary>
        public float MarginLeft => Margin.Left;

        /// <summary>Gets the right margin in points.</summary>
        public float MarginRight => Margin.Right;

        /// <summary>Gets the distance of the header from the page's top edge, in points.</summary>
        public float HeaderDistance => Margin.Header;

        /// <summary>Gets the distance of the footer from the page's bottom edge, in points.</summary>
        public float FooterDistance => Margin.Footer;

    }
}
