using GrapeCity.Documents.Fields;
using GrapeCity.Documents.Word.DataObject;
using GrapeCity.Documents.Word.OpenXmlSchema;
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// Represents a header or footer within a document.
    /// </summary>
    /// <seealso cref="Section.Headers"/>
    /// <seealso cref="Section.Footers"/>
    public class HeaderFooter
    {
        /// <summary>
        /// Registers this object as the definition's owner, so each definition points back to the
        /// header or footer that wraps it.
        /// </summary>
        internal HeaderFooter(Section section, HeaderFooterDefinition data, HeaderFooterType type)
        {
            Type = type;
            this.Definition = data;
            Section = section;
            Definition.Owner = this;
        }

        /// <summary>
        /// Gets the <see cref="Word.Section" /> of which the item is a part.
        /// </summary>
        [PublicApi]
        public Section Section
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the type of the header or footer.
        /// </summary>
        public HeaderFooterType Type
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets a Boolean value indicating whether the header or footer should be linked with the previous header or footer
        /// within a document.
        /// </summary>
        public bool LinkToPrevious
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the parent document.
        /// </summary>
        [PublicApi]
        public BrabeVelDocument Document => this.Definition.Document2;

        /// <summary>
        /// Gets whether this object is header, or footer. 
        /// </summary>
        public bool IsHeader => this.Definition.IsHeader2;

        /// <summary>
        /// Gets the <see cref="Word.Body" /> object associated with the content in the specified header or footer.
        /// </summary>
        [PublicApi]
        public Body Body => GetFormatOwner().Definition.Content;

        /// <summary>
        /// Gets a Boolean value that indicates whether the specified header or footer exists.
        /// </summary>
        public bool Exists
        {
            get
            {
                // Only the even-page and first-page kinds depend on page setup; every other kind
                // is always reported as existing.
                switch (Type)
                {
                    case HeaderFooterType.EvenPages:
                        return Section.HasBody && (Section.PageSetup.OddAndEvenPagesHeaderFooter);
                    case HeaderFooterType.FirstPage:
                        return Section.HasBody && (Section.PageSetup.DifferentFirstPageHeaderFooter);
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// A linked header or footer still shows its own content when its section is the first in
        /// the document, since there is no earlier one to inherit from.
        /// </summary>
        internal bool ShowsContent => (!LinkToPrevious || Document.Body.Sections.First == Section) && (!Definition.Content.IsEmpty);

        internal HeaderFooterDefinition Definition { get; set; }

        private HeaderFooter GetFormatOwner()
        {
            return GetFormatOwner(Section, Type);
        }

        /// <summary>
        /// Walks back through previous sections until it finds an entry that is not linked, or
        /// reaches the first section. A missing entry counts as linked.
        /// </summary>
        private HeaderFooter GetFormatOwner(Section section, HeaderFooterType type)
        {
            var headerFooters = IsHeader ? section.Headers : section.Footers;
            if (headerFooters.Entries.ContainsKey(type))
            {
                var headerFooter = headerFooters.Entries[type];
                // Linking is ignored in the first section because it has no previous section to
                // inherit from.
                if (!headerFooter.LinkToPrevious || section.Previous == null)
                {
                    return headerFooter;
                }
                else
                {
                    return GetFormatOwner(section.Previous, type);
                }
            }
            else
            {
                if (section.Previous != null)
                {
                    return GetFormatOwner(section.Previous, type);
                }
                else
                {
                    // Nothing is found anywhere back to the first section, so an empty unlinked
                    // definition is created there. Later lookups then reuse it instead of
                    // recursing again.
                    return headerFooters.Create(new HeaderFooterDefinition(section.Document.MainDocument, IsHeader, null), type);
                }
            }
        }

        /// <summary>
        /// Encapsulate the header or footer data.
        /// </summary>
        internal class HeaderFooterDefinition
        {
            /// <summary>
            /// The relationship id may be null for definitions created in memory rather than
            /// loaded.
            /// </summary>
            public HeaderFooterDefinition(BrabeVelDocument doc, bool isHeader, string relationshipId)
            {
                RelationshipId = relationshipId;
                Document2 = doc;
                IsHeader2 = isHeader;
                // NOTE: Header and Footer do not have initial paragraphs.
                Content = new Body(doc, isHeader ? BodyType.Header : BodyType.Footer, this);
            }

            public string RelationshipId
            {
                get;
                set;
            }

            public Body Content
            {
                get;
                private set;
            }

            public BrabeVelDocument Document2
            {
                get;
                private set;
            }

            public bool IsHeader2
            {
                get;
                private set;
            }

            public HeaderFooter Owner
            {
                get;
                internal set;
            }
        }
    }

    /// <summary>
    /// A collection of <see cref="HeaderFooter"/> objects within a section.
    /// </summary>
    /// <seealso cref="HeaderFooter"/>
    /// <seealso cref="Word.Section.Headers"/>
    /// <seealso cref="Word.Section.Footers"/>
    public class HeaderFooterCollection
    {
        private bool isHeader;
        private Dictionary<HeaderFooterType, HeaderFooter> entries;
        private Section formatOwner;
        internal HeaderFooterCollection(Section section, bool isHeader)
        {
            formatOwner = section;
            this.isHeader = isHeader;
            entries = new Dictionary<HeaderFooterType, HeaderFooter>();
        }

        /// <summary>
        /// Gets the <see cref="HeaderFooter"/> object with the specified type.
        /// </summary>
        /// <remarks>
        /// For each header or footer of the specified type that doesn't yet exist, a new one would be created.
        /// </remarks>
        /// <param name="type"><see cref="HeaderFooterType"/> object that specifies the object to return.</param>
        public HeaderFooter this[HeaderFooterType type]
        {
            // Asking for a missing type creates it linked to the previous section. The result
            // inherits its content until LinkToPrevious is cleared.
            get
            {
                if (!entries.ContainsKey(type))
                {
                    Create(new HeaderFooter.HeaderFooterDefinition(formatOwner.Document.MainDocument, isHeader, null), type).LinkToPrevious = true;
                }
                return entries[type];
            }
        }

        internal Dictionary<HeaderFooterType, HeaderFooter> Entries => entries;

        /// <summary>
        /// Throws if the type is already present, because the dictionary rejects duplicate keys;
        /// callers check Entries first.
        /// </summary>
        internal HeaderFooter Create(HeaderFooter.HeaderFooterDefinition data, HeaderFooterType headerFooterType)
        {
            var headerFooter = new HeaderFooter(formatOwner, data, headerFooterType);
            entries.Add(headerFooterType, headerFooter);
            return headerFooter;
        }
    }
}
