using System.Collections.Generic;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using GrapeCity.Documents.Word.OpenXmlSchema;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// The kinds of field characters: a complex field runs from its Begin to its End, its code
    /// before the Separator and its result after it.
    /// </summary>
    public enum FieldCharType
    {
        Begin,
        Separator,
        End,
    }

    /// <summary>
    /// The levels a content control can stand at.
    /// </summary>
    public enum ContentControlLevel
    {
        /// <summary>Inside a paragraph, around runs.</summary>
        Inline,
        /// <summary>Around paragraphs and tables.</summary>
        Paragraph,
        /// <summary>Around table rows.</summary>
        Row,
        /// <summary>Around a table cell.</summary>
        Cell,
    }

    /// <summary>
    /// A field whose code is an attribute of one element (w:fldSimple) and whose result is the runs
    /// inside it.
    /// </summary>
    public class SimpleField : ContentObject
    {
        internal SimpleField(DocumentBase document, OpenXmlElement element)
            : base(document, element)
        {
        }

        public override ContentKind Kind => ContentKind.SimpleField;

        /// <summary>Gets the field's code (for example "PAGE \* MERGEFORMAT").</summary>
        public string Code => ((W.SimpleField)Element).Instruction?.Value;
    }

    /// <summary>
    /// A field character in a run (w:fldChar): the begin, separator or end of a complex field.
    /// </summary>
    public class FieldChar : ContentObject
    {
        internal FieldChar(DocumentBase document, OpenXmlElement element)
            : base(document, element)
        {
        }

        public override ContentKind Kind => ContentKind.Other;

        /// <summary>Gets which of its field's characters this is.</summary>
        public FieldCharType Type
        {
            get
            {
                var v = ((W.FieldChar)Element).FieldCharType;
                if (v == null || v.Value == W.FieldCharValues.Begin)
                    return FieldCharType.Begin;
                return v.Value == W.FieldCharValues.Separate ? FieldCharType.Separator : FieldCharType.End;
            }
        }

        /// <summary>
        /// Gets the field this character belongs to: the one of the nearest begin before it that is
        /// not closed before it (fields nest), or null.
        /// </summary>
        public ComplexField Field
        {
            get
            {
                if (Type == FieldCharType.Begin)
                    return new ComplexField(Document, Element);
                var root = Element;
                while (root.Parent != null)
                    root = root.Parent;
                var chars = root.Descendants<W.FieldChar>().ToList();
                int depth = 0;
                for (int i = chars.IndexOf((W.FieldChar)Element) - 1; i >= 0; i--)
                {
                    var t = chars[i].FieldCharType;
                    if (t != null && t.Value == W.FieldCharValues.End)
                        depth++;
                    else if (t == null || t.Value == W.FieldCharValues.Begin)
                    {
                        if (depth == 0)
                            return new ComplexField(Document, chars[i]);
                        depth--;
                    }
                }
                return null;
            }
        }
    }

    /// <summary>
    /// A field spread over runs: from its begin character, through its code and result, to its end
    /// character. It stands for its begin character.
    /// </summary>
    public class ComplexField : ContentObject
    {
        internal ComplexField(DocumentBase document, OpenXmlElement begin)
            : base(document, begin)
        {
        }

        public override ContentKind Kind => ContentKind.Other;

        /// <summary>
        /// Gets the field's code: the code text between its begin and its separator (or end), of
        /// the field itself, not of fields nested in it.
        /// </summary>
        public string Code
        {
            get
            {
                var root = Element;
                while (root.Parent != null)
                    root = root.Parent;
                var sb = new StringBuilder();
                int depth = 0;
                bool started = false;
                foreach (var e in root.Descendants())
                {
                    if (!started)
                    {
                        started = ReferenceEquals(e, Element);
                        continue;
                    }
                    if (e is W.FieldChar c)
                    {
                        var t = c.FieldCharType;
                        if (t == null || t.Value == W.FieldCharValues.Begin)
                            depth++;
                        else if (depth == 0)
                            break;
                        else if (t.Value == W.FieldCharValues.End)
                            depth--;
                    }
                    else if (e is W.FieldCode code && depth == 0)
                        sb.Append(code.Text);
                }
                return sb.ToString();
            }
        }
    }

    /// <summary>
    /// The start mark of a bookmark in the text.
    /// </summary>
    public class BookmarkStart : ContentObject
    {
        internal BookmarkStart(DocumentBase document, OpenXmlElement element)
            : base(document, element)
        {
        }

        public override ContentKind Kind => ContentKind.Other;

        /// <summary>Gets the bookmark the mark starts.</summary>
        public Bookmark Owner => new Bookmark(Document, Element);
    }

    /// <summary>
    /// The end mark of a bookmark in the text.
    /// </summary>
    public class BookmarkEnd : ContentObject
    {
        internal BookmarkEnd(DocumentBase document, OpenXmlElement element)
            : base(document, element)
        {
        }

        public override ContentKind Kind => ContentKind.Other;

        /// <summary>Gets the bookmark the mark ends (the start of the same id), or null.</summary>
        public Bookmark Owner
        {
            get
            {
                var id = ((W.BookmarkEnd)Element).Id?.Value;
                var root = Element;
                while (root.Parent != null)
                    root = root.Parent;
                var start = root.Descendants<W.BookmarkStart>().FirstOrDefault(b => b.Id?.Value == id);
                return start == null ? null : new Bookmark(Document, start);
            }
        }
    }

    /// <summary>
    /// The start of the text a comment is about (w:commentRangeStart).
    /// </summary>
    public class CommentStart : ContentObject
    {
        internal CommentStart(DocumentBase document, OpenXmlElement element)
            : base(document, element)
        {
        }

        public override ContentKind Kind => ContentKind.Other;

        /// <summary>Gets the comment (by its reference mark of the same id), or null.</summary>
        public Comment Owner => Comment.FindById(Document, ((W.CommentRangeStart)Element).Id?.Value);
    }

    /// <summary>
    /// The end of the text a comment is about (w:commentRangeEnd).
    /// </summary>
    public class CommentEnd : ContentObject
    {
        internal CommentEnd(DocumentBase document, OpenXmlElement element)
            : base(document, element)
        {
        }

        public override ContentKind Kind => ContentKind.Other;

        /// <summary>Gets the comment (by its reference mark of the same id), or null.</summary>
        public Comment Owner => Comment.FindById(Document, ((W.CommentRangeEnd)Element).Id?.Value);
    }

    /// <summary>
    /// A paragraph's mark: the end of the paragraph, with the character formatting of its own.
    /// </summary>
    public class FormattedMark
    {
        internal FormattedMark(Paragraph paragraph)
        {
            Paragraph = paragraph;
        }

        /// <summary>Gets the paragraph the mark ends.</summary>
        public Paragraph Paragraph { get; }

        /// <summary>Gets the character formatting of the mark.</summary>
        public Font Font => Paragraph.MarkFont;
    }

    public partial class Paragraph
    {
        /// <summary>Gets the paragraph's mark.</summary>
        public FormattedMark Mark => new FormattedMark(this);
    }

    public partial class Comment
    {
        /// <summary>Gets the comment of a reference mark id in the document's main story, or null.</summary>
        internal static Comment FindById(DocumentBase document, string id)
        {
            if (id == null)
                return null;
            var reference = document.Body.Element.Descendants<W.CommentReference>().FirstOrDefault(r => r.Id?.Value == id);
            return reference == null ? null : new Comment(document, reference);
        }

        /// <summary>Gets the comment's id (numbered from 0 in the order the document gives).</summary>
        public int ID => int.TryParse(((W.CommentReference)Element).Id?.Value, out var id) ? id : 0;

        /// <summary>Gets the range of the comment's content (the same as <see cref="Content"/>).</summary>
        public Range Body => Content;

        /// <summary>
        /// Gets the comment this one replies to, by the document's extended comment data, or null.
        /// </summary>
        public Comment Ancestor
        {
            get
            {
                var main = Document.Package.MainPart;
                var data = Data();
                var ex = main.WordprocessingCommentsExPart?.CommentsEx;
                var paraId = data?.Elements<W.Paragraph>().LastOrDefault()?.ParagraphId?.Value;
                if (ex == null || paraId == null)
                    return null;
                var parentId = ex.Elements<DocumentFormat.OpenXml.Office2013.Word.CommentEx>().FirstOrDefault(c => c.ParaId?.Value == paraId)?.ParaIdParent?.Value;
                if (parentId == null)
                    return null;
                var parent = main.WordprocessingCommentsPart?.Comments?.Elements<W.Comment>()
                    .FirstOrDefault(c => c.Elements<W.Paragraph>().LastOrDefault()?.ParagraphId?.Value == parentId);
                return FindById(Document, parent?.Id?.Value);
            }
        }
    }

    public partial class ContentControl
    {
        /// <summary>Gets the level the control stands at.</summary>
        public ContentControlLevel Level
        {
            get
            {
                switch (Element)
                {
                    case W.SdtRun _:
                        return ContentControlLevel.Inline;
                    case W.SdtRow _:
                        return ContentControlLevel.Row;
                    case W.SdtCell _:
                        return ContentControlLevel.Cell;
                    default:
                        return ContentControlLevel.Paragraph;
                }
            }
        }
    }
}
