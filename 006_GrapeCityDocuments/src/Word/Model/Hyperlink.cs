using System;
using System.Linq;
using DocumentFormat.OpenXml;
using GrapeCity.Documents.Word.OpenXmlSchema;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// A hyperlink: runs that lead to an address or to a bookmark when clicked.
    /// </summary>
    public class Hyperlink : ContentObject
    {
        internal static readonly ContentFactory<Hyperlink> Factory =
            new ContentFactory<Hyperlink>(e => e is W.Hyperlink, (d, e) => new Hyperlink(d, e));

        internal Hyperlink(DocumentBase document, OpenXmlElement element)
            : base(document, element)
        {
        }

        public override ContentKind Kind => ContentKind.Hyperlink;

        private W.Hyperlink Link => (W.Hyperlink)Element;

        /// <summary>
        /// Gets or sets the resource the hyperlink leads to; null for none.
        /// </summary>
        public Uri Address
        {
            get
            {
                var id = Link.Id?.Value;
                if (id == null)
                    return null;
                var part = Document.Package.GetPart(Element);
                return part.HyperlinkRelationships.FirstOrDefault(r => r.Id == id)?.Uri;
            }
            set
            {
                var oldId = Link.Id?.Value;
                Link.Id = value == null ? null : new StringValue(Document.Package.AddHyperlinkRelationship(Element, value));
                if (oldId != null)
                {
                    var part = Document.Package.GetPart(Element);
                    var rel = part.HyperlinkRelationships.FirstOrDefault(r => r.Id == oldId);
                    if (rel != null && !part.RootElement.Descendants<W.Hyperlink>().Any(h => h.Id?.Value == oldId))
                        part.DeleteReferenceRelationship(rel);
                }
                Document.Touch();
            }
        }

        /// <summary>
        /// Gets or sets the bookmark the hyperlink leads to; null for none.
        /// </summary>
        public string Anchor
        {
            get => Link.Anchor?.Value;
            set { Link.Anchor = string.IsNullOrEmpty(value) ? null : new StringValue(value); Document.Touch(); }
        }

        /// <summary>
        /// Gets or sets the tip shown over the hyperlink.
        /// </summary>
        public string ScreenTip
        {
            get => Link.Tooltip?.Value;
            set { Link.Tooltip = string.IsNullOrEmpty(value) ? null : new StringValue(value); Document.Touch(); }
        }

        /// <summary>
        /// Gets or sets the frame the linked resource opens in.
        /// </summary>
        public string Target
        {
            get => Link.TargetFrame?.Value;
            set { Link.TargetFrame = string.IsNullOrEmpty(value) ? null : new StringValue(value); Document.Touch(); }
        }

        /// <summary>
        /// Gets the text the hyperlink shows.
        /// </summary>
        public string GetText() => ContentWalker.GetText(Element);

        /// <summary>
        /// Adds a run holding the text at the end of the hyperlink.
        /// </summary>
        public Run AddRun(string text = null) => GetRange().Runs.Add(text);
    }

    /// <summary>
    /// The hyperlinks of a range.
    /// </summary>
    public class HyperlinkCollection : ContentObjectCollection<Hyperlink>
    {
        internal HyperlinkCollection(Range range)
            : base(range, Hyperlink.Factory)
        {
        }

        /// <summary>
        /// Adds an empty hyperlink at the end of the range.
        /// </summary>
        public Hyperlink Add() => Insert(InsertLocation.End);

        /// <summary>
        /// Adds an empty hyperlink.
        /// </summary>
        public Hyperlink Insert(InsertLocation location) => InsertHyperlink(location, null, null, null, null, null);

        /// <summary>
        /// Adds a hyperlink to a bookmark at the end of the range.
        /// </summary>
        public Hyperlink Add(string anchor, string text, string screenTip = null, string target = null) =>
            Insert(anchor, text, InsertLocation.End, screenTip, target);

        /// <summary>
        /// Adds a hyperlink to a bookmark.
        /// </summary>
        public Hyperlink Insert(string anchor, string text, InsertLocation location, string screenTip = null, string target = null) =>
            InsertHyperlink(location, null, anchor, screenTip, target, text);

        /// <summary>
        /// Adds a hyperlink to an address (and a bookmark there, when given) at the end of the range.
        /// </summary>
        public Hyperlink Add(Uri address, string anchor, string text, string screenTip = null, string target = null) =>
            Insert(address, anchor, text, InsertLocation.End, screenTip, target);

        /// <summary>
        /// Adds a hyperlink to an address (and a bookmark there, when given).
        /// </summary>
        public Hyperlink Insert(Uri address, string anchor, string text, InsertLocation location, string screenTip = null, string target = null) =>
            InsertHyperlink(location, address, anchor, screenTip, target, text);

        /// <summary>
        /// The hyperlink goes into the range first, so its address is related from the part that
        /// holds it. Text, when given, is a run of the hyperlink style inside the hyperlink.
        /// </summary>
        private Hyperlink InsertHyperlink(InsertLocation location, Uri address, string anchor, string screenTip, string target, string text)
        {
            var element = new W.Hyperlink { History = true };
            Range.InsertInline(element, location);
            var hyperlink = new Hyperlink(Range.Document, element);
            if (address != null)
                hyperlink.Address = address;
            hyperlink.Anchor = anchor;
            hyperlink.ScreenTip = screenTip;
            hyperlink.Target = target;
            if (text != null)
                element.AppendChild(Run.NewElement(text, Range.Document.Styles.HyperlinkStyle()));
            return hyperlink;
        }
    }
}
