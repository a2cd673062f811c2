using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// Which pages a header or footer is for.
    /// </summary>
    public enum HeaderFooterType
    {
        /// <summary>All pages, or the odd pages when even pages have their own.</summary>
        Primary = 0,
        /// <summary>The first page of the section.</summary>
        FirstPage = 1,
        /// <summary>The even pages.</summary>
        EvenPages = 2,
    }

    /// <summary>
    /// The story a body holds.
    /// </summary>
    public enum BodyType
    {
        Main = 0,
        Header,
        Footer,
        RichText,
        Footnote,
        Endnote,
        EndnoteSeparator,
        EndnoteContinuationSeparator,
        EndnoteContinuationNotice,
        Comment,
        TextFrame,
    }

    /// <summary>
    /// Marks a member that belongs to the public surface of the object model even where the class
    /// itself is internal or the member looks unused.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
    internal sealed class PublicApiAttribute : Attribute
    {
    }
}

namespace GrapeCity.Documents.Word.DataObject
{
    /// <summary>
    /// Keeps the header and footer collections of a document's sections, one pair a section, read
    /// from the section's header and footer references the first time they are asked for; and writes
    /// the parts of headers and footers that were given content but had none in the package.
    /// </summary>
    internal sealed class HeaderFooterStore
    {
        private readonly DocumentBase _document;
        private readonly Dictionary<OpenXmlElement, (HeaderFooterCollection headers, HeaderFooterCollection footers)> _sections =
            new Dictionary<OpenXmlElement, (HeaderFooterCollection, HeaderFooterCollection)>(ReferenceEqualityComparer.Instance);

        internal HeaderFooterStore(DocumentBase document)
        {
            _document = document;
        }

        internal HeaderFooterCollection Get(Section section, bool isHeader)
        {
            if (!_sections.TryGetValue(section.Element, out var pair))
            {
                pair = (Read(section, true), Read(section, false));
                _sections.Add(section.Element, pair);
            }
            return isHeader ? pair.headers : pair.footers;
        }

        private HeaderFooterCollection Read(Section section, bool isHeader)
        {
            var collection = new HeaderFooterCollection(section, isHeader);
            var props = section.Properties;
            if (props == null)
                return collection;
            IEnumerable<W.HeaderFooterReferenceType> references = isHeader
                ? props.Elements<W.HeaderReference>().Cast<W.HeaderFooterReferenceType>()
                : props.Elements<W.FooterReference>();
            foreach (var reference in references)
            {
                var type = ToType(reference.Type);
                if (collection.Entries.ContainsKey(type))
                    continue;
                collection.Create(new HeaderFooter.HeaderFooterDefinition(_document.MainDocument, isHeader, reference.Id?.Value), type);
            }
            return collection;
        }

        /// <summary>
        /// The root element of the part the relationship names, or a new detached one that is written
        /// as a part when it gets content.
        /// </summary>
        internal OpenXmlElement Resolve(bool isHeader, string relationshipId)
        {
            if (relationshipId != null)
            {
                var part = _document.Package.GetRelatedPart(_document.Package.Body, relationshipId);
                if (part is HeaderPart hp && hp.Header != null)
                    return hp.Header;
                if (part is FooterPart fp && fp.Footer != null)
                    return fp.Footer;
            }
            return isHeader ? (OpenXmlElement)new W.Header() : new W.Footer();
        }

        /// <summary>
        /// Writes a part for each unlinked header or footer that has content and no part, and refers
        /// to it from its section.
        /// </summary>
        internal void Flush()
        {
            var main = _document.Package.MainPart;
            foreach (var entry in _sections)
            {
                if (!(entry.Key is W.SectionProperties props) || !IsAttached(props))
                    continue;
                foreach (var collection in new[] { entry.Value.headers, entry.Value.footers })
                {
                    foreach (var item in collection.Entries)
                    {
                        var hf = item.Value;
                        var definition = hf.Definition;
                        var root = definition.Content.Element;
                        if (hf.LinkToPrevious || definition.RelationshipId != null || !root.HasChildren || root.Parent != null)
                            continue;
                        string id;
                        W.HeaderFooterReferenceType reference;
                        if (root is W.Header header)
                        {
                            var part = main.AddNewPart<HeaderPart>();
                            part.Header = header;
                            id = main.GetIdOfPart(part);
                            reference = new W.HeaderReference();
                        }
                        else
                        {
                            var part = main.AddNewPart<FooterPart>();
                            part.Footer = (W.Footer)root;
                            id = main.GetIdOfPart(part);
                            reference = new W.FooterReference();
                        }
                        reference.Id = id;
                        reference.Type = ToValue(item.Key);
                        // References stand first in the section properties.
                        var after = props.ChildElements.LastOrDefault(c => c is W.HeaderReference || c is W.FooterReference);
                        if (after != null)
                            after.InsertAfterSelf(reference);
                        else
                            props.PrependChild(reference);
                        definition.RelationshipId = id;
                    }
                }
            }
        }

        private bool IsAttached(OpenXmlElement e)
        {
            var body = _document.Body.Element;
            for (var p = e; p != null; p = p.Parent)
            {
                if (ReferenceEquals(p, body))
                    return true;
            }
            return false;
        }

        private static HeaderFooterType ToType(EnumValue<W.HeaderFooterValues> value)
        {
            if (value != null && value.Value == W.HeaderFooterValues.First)
                return HeaderFooterType.FirstPage;
            if (value != null && value.Value == W.HeaderFooterValues.Even)
                return HeaderFooterType.EvenPages;
            return HeaderFooterType.Primary;
        }

        private static W.HeaderFooterValues ToValue(HeaderFooterType type)
        {
            switch (type)
            {
                case HeaderFooterType.FirstPage:
                    return W.HeaderFooterValues.First;
                case HeaderFooterType.EvenPages:
                    return W.HeaderFooterValues.Even;
                default:
                    return W.HeaderFooterValues.Default;
            }
        }
    }
}
