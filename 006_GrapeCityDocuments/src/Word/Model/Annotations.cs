using System;
using System.Linq;
using DocumentFormat.OpenXml;
using GrapeCity.Documents.Word.OpenXmlSchema;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// A bookmark: a named place in the document, from its start mark to the end mark of the same id.
    /// </summary>
    public class Bookmark : ContentObject
    {
        internal static readonly ContentFactory<Bookmark> Factory =
            new ContentFactory<Bookmark>(e => e is W.BookmarkStart, (d, e) => new Bookmark(d, e));

        internal Bookmark(DocumentBase document, OpenXmlElement element)
            : base(document, element)
        {
        }

        public override ContentKind Kind => ContentKind.Other;

        private W.BookmarkStart Start => (W.BookmarkStart)Element;

        /// <summary>
        /// Gets the name of the bookmark.
        /// </summary>
        public string Name => Start.Name?.Value;

        /// <summary>
        /// Removes the bookmark (both marks); the content between them stays.
        /// </summary>
        public override void Delete()
        {
            var id = Start.Id?.Value;
            var root = Element;
            while (root.Parent != null)
                root = root.Parent;
            foreach (var end in root.Descendants<W.BookmarkEnd>().Where(b => b.Id?.Value == id).ToList())
                end.Remove();
            base.Delete();
        }
    }

    /// <summary>
    /// The bookmarks of a range.
    /// </summary>
    public class BookmarkCollection : ContentObjectCollection<Bookmark>
    {
        internal BookmarkCollection(Range range)
            : base(range, Bookmark.Factory)
        {
        }

        /// <summary>
        /// Gets the bookmark of the name, or null.
        /// </summary>
        public Bookmark this[string name] => this.FirstOrDefault(b => b.Name == name);

        /// <summary>
        /// Adds a bookmark of the name around the content of the range (a paragraph's, a run's, a
        /// hyperlink's...). A name in use already is taken from its old place.
        /// </summary>
        public Bookmark Add(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("A bookmark needs a name.", nameof(name));
            var document = Range.Document;
            document.Body.Bookmarks[name]?.Delete();
            int id = NextId(document);
            var start = new W.BookmarkStart { Name = name, Id = id.ToString() };
            var end = new W.BookmarkEnd { Id = id.ToString() };
            Range.InsertInline(start, InsertLocation.Start);
            Range.InsertInline(end, InsertLocation.End);
            return new Bookmark(document, start);
        }

        private static int NextId(DocumentBase document)
        {
            int max = -1;
            foreach (var b in document.Body.Element.Descendants<W.BookmarkStart>())
            {
                if (int.TryParse(b.Id?.Value, out var n) && n > max)
                    max = n;
            }
            return max + 1;
        }
    }

    /// <summary>
    /// A footnote or an endnote, by its reference mark in the text; its content is in the notes part.
    /// </summary>
    public class Footnote : ContentObject
    {
        internal static readonly ContentFactory<Footnote> Factory =
            new ContentFactory<Footnote>(e => e is W.FootnoteReference || e is W.EndnoteReference, (d, e) => new Footnote(d, e));

        internal Footnote(DocumentBase document, OpenXmlElement element)
            : base(document, element)
        {
        }

        public override ContentKind Kind => ContentKind.Other;

        /// <summary>
        /// Gets whether this is an endnote.
        /// </summary>
        public bool IsEndnote => Element is W.EndnoteReference;

        /// <summary>
        /// Gets the id the reference and the note share.
        /// </summary>
        public long Id => (Element as W.FootnoteEndnoteReferenceType)?.Id?.Value ?? 0;

        /// <summary>
        /// Gets the range of the note's content, or null when the notes part lacks it.
        /// </summary>
        public Range Content
        {
            get
            {
                var main = Document.Package.MainPart;
                OpenXmlElement note = IsEndnote
                    ? (OpenXmlElement)main.EndnotesPart?.Endnotes?.Elements<W.Endnote>().FirstOrDefault(n => n.Id?.Value == Id)
                    : main.FootnotesPart?.Footnotes?.Elements<W.Footnote>().FirstOrDefault(n => n.Id?.Value == Id);
                return note == null ? null : new Range(Document, note);
            }
        }
    }

    /// <summary>
    /// The footnotes and endnotes referred to in a range.
    /// </summary>
    public class FootnoteCollection : ContentObjectCollection<Footnote>
    {
        internal FootnoteCollection(Range range)
            : base(range, Footnote.Factory)
        {
        }
    }

    /// <summary>
    /// A comment, by its reference mark in the text; its content is in the comments part.
    /// </summary>
    public partial class Comment : ContentObject
    {
        internal static readonly ContentFactory<Comment> Factory =
            new ContentFactory<Comment>(e => e is W.CommentReference, (d, e) => new Comment(d, e));

        internal Comment(DocumentBase document, OpenXmlElement element)
            : base(document, element)
        {
        }

        public override ContentKind Kind => ContentKind.Other;

        private W.Comment Data()
        {
            var id = ((W.CommentReference)Element).Id?.Value;
            return Document.Package.MainPart.WordprocessingCommentsPart?.Comments?.Elements<W.Comment>().FirstOrDefault(c => c.Id?.Value == id);
        }

        /// <summary>Gets the author of the comment.</summary>
        public string Author => Data()?.Author?.Value;

        /// <summary>Gets the initials of the author.</summary>
        public string Initials => Data()?.Initials?.Value;

        /// <summary>Gets when the comment was written, when the document says.</summary>
        public DateTime? Date => Data()?.Date?.Value;

        /// <summary>
        /// Gets the range of the comment's content, or null when the comments part lacks it.
        /// </summary>
        public Range Content
        {
            get
            {
                var data = Data();
                return data == null ? null : new Range(Document, data);
            }
        }
    }

    /// <summary>
    /// The comments referred to in a range.
    /// </summary>
    public class CommentCollection : ContentObjectCollection<Comment>
    {
        internal CommentCollection(Range range)
            : base(range, Comment.Factory)
        {
        }
    }

    /// <summary>
    /// A content control (structured document tag) around block, row, cell or inline content.
    /// </summary>
    public partial class ContentControl : ContentObject
    {
        internal static readonly ContentFactory<ContentControl> Factory =
            new ContentFactory<ContentControl>(e => e is W.SdtElement, (d, e) => new ContentControl(d, e));

        internal ContentControl(DocumentBase document, OpenXmlElement element)
            : base(document, element)
        {
        }

        public override ContentKind Kind => ContentKind.ContentControl;

        private W.SdtProperties Properties => Element.GetFirstChild<W.SdtProperties>();

        /// <summary>Gets the tag of the control.</summary>
        public string Tag => Properties?.GetFirstChild<W.Tag>()?.Val?.Value;

        /// <summary>Gets the title of the control.</summary>
        public string Title => Properties?.GetFirstChild<W.SdtAlias>()?.Val?.Value;

        /// <summary>
        /// Gets whether the control shows its placeholder text.
        /// </summary>
        public bool ShowingPlaceholderText
        {
            get
            {
                var e = Properties?.GetFirstChild<W.ShowingPlaceholder>();
                return e != null && (e.Val == null || e.Val.Value);
            }
        }

        /// <summary>
        /// Gets the range of the control's content.
        /// </summary>
        public Range Content => GetRange();

        /// <summary>
        /// Returns the range of the control's content.
        /// </summary>
        public override Range GetRange()
        {
            var content = Element.ChildElements.FirstOrDefault(c => c is W.SdtContentBlock || c is W.SdtContentRun
                || c is W.SdtContentCell || c is W.SdtContentRow);
            return new Range(Document, content ?? Element);
        }
    }

    /// <summary>
    /// The content controls of a range.
    /// </summary>
    public class ContentControlCollection : ContentObjectCollection<ContentControl>
    {
        internal ContentControlCollection(Range range)
            : base(range, ContentControl.Factory)
        {
        }
    }
}
