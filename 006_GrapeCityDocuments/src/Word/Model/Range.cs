using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using GrapeCity.Documents.Word.OpenXmlSchema;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// A range of a document's content: the content of one object (a body, a section, a paragraph, a
    /// run, a cell...). The collections of a range list the objects inside it, in document order, and
    /// add new objects to it.
    /// </summary>
    public class Range
    {
        private readonly DocumentBase _document;
        private readonly OpenXmlElement _container;
        private readonly Section _section;

        internal Range(DocumentBase document, OpenXmlElement container)
        {
            _document = document;
            _container = container;
        }

        internal Range(Section section)
        {
            _document = section.Document;
            _container = section.Document.Body.Element;
            _section = section;
        }

        /// <summary>
        /// Gets the document holding this range.
        /// </summary>
        public DocumentBase Document => _document;

        internal OpenXmlElement Container => _container;

        /// <summary>
        /// Gets the object whose content this range is, or null for a section's range.
        /// </summary>
        public ContentObject ParentObject => _section != null ? null : ContentFactory.Wrap(_document, _container);

        /// <summary>
        /// Gets the top-level content objects of the range (paragraphs, tables, content controls...).
        /// </summary>
        public IEnumerable<ContentObject> Children =>
            ContentWalker.ContentChildren(Blocks()).Select(e => ContentFactory.Wrap(_document, e)).Where(c => c != null);

        /// <summary>
        /// Gets the sections this range lies in.
        /// </summary>
        public SectionCollection Sections => new SectionCollection(this);

        /// <summary>
        /// Gets the paragraphs in this range, those of table cells included.
        /// </summary>
        public ParagraphCollection Paragraphs => new ParagraphCollection(this);

        /// <summary>
        /// Gets the runs in this range.
        /// </summary>
        public RunCollection Runs => new RunCollection(this);

        /// <summary>
        /// Gets the text elements in this range.
        /// </summary>
        public TextCollection Texts => new TextCollection(this);

        /// <summary>
        /// Gets the tables in this range.
        /// </summary>
        public TableCollection Tables => new TableCollection(this);

        /// <summary>
        /// Gets the table rows in this range.
        /// </summary>
        public RowCollection Rows => new RowCollection(this);

        /// <summary>
        /// Gets the table cells in this range.
        /// </summary>
        public CellCollection Cells => new CellCollection(this);

        /// <summary>
        /// Gets the drawing objects (shapes, pictures, groups) in this range.
        /// </summary>
        public ShapeCollection Shapes => new ShapeCollection(this);

        /// <summary>
        /// Gets the pictures in this range.
        /// </summary>
        public PictureCollection Pictures => new PictureCollection(this);

        /// <summary>
        /// Gets the hyperlinks in this range.
        /// </summary>
        public HyperlinkCollection Hyperlinks => new HyperlinkCollection(this);

        /// <summary>
        /// Gets the bookmarks that start in this range.
        /// </summary>
        public BookmarkCollection Bookmarks => new BookmarkCollection(this);

        /// <summary>
        /// Gets the footnotes and endnotes referred to in this range.
        /// </summary>
        public FootnoteCollection Footnotes => new FootnoteCollection(this);

        /// <summary>
        /// Gets the comments referred to in this range.
        /// </summary>
        public CommentCollection Comments => new CommentCollection(this);

        /// <summary>
        /// Gets the content controls in this range.
        /// </summary>
        public ContentControlCollection ContentControls => new ContentControlCollection(this);

        /// <summary>
        /// Gets the text of the range; paragraphs end with "\r\n".
        /// </summary>
        public string Text
        {
            get
            {
                var sb = new StringBuilder();
                var inline = InlineOwner();
                if (inline != null)
                    return ContentWalker.GetText(_container);
                foreach (var p in Paragraphs)
                    sb.Append(p.GetText()).Append("\r\n");
                return sb.ToString();
            }
        }

        /// <summary>
        /// The top-level elements of the range.
        /// </summary>
        internal IEnumerable<OpenXmlElement> Blocks()
        {
            if (_section != null)
                return _section.Blocks();
            return ContentWalker.Children(_container);
        }

        /// <summary>
        /// All elements of the range in document order.
        /// </summary>
        internal IEnumerable<OpenXmlElement> WalkElements()
        {
            foreach (var block in Blocks())
            {
                foreach (var e in ContentWalker.Walk(block))
                    yield return e;
            }
        }

        /// <summary>
        /// The paragraph (or inline container) when the range is the content of one, else null.
        /// </summary>
        private OpenXmlElement InlineOwner()
        {
            if (_section != null)
                return null;
            if (_container is W.Paragraph || _container is W.Hyperlink || _container is W.Run || _container is W.SimpleField
                || _container is W.SdtContentRun || _container is W.Text)
                return _container;
            return null;
        }

        /// <summary>
        /// Puts a paragraph or a table into the range.
        /// </summary>
        internal void InsertBlock(OpenXmlElement block, InsertLocation location)
        {
            bool atStart = location == InsertLocation.Start || location == InsertLocation.Before;
            if (_section != null)
            {
                _section.InsertBlock(block, atStart);
            }
            else if (InlineOwner() != null || _container is W.Table || _container is W.TableRow)
            {
                // A range inside a paragraph (or a table) takes new blocks beside its paragraph.
                var anchor = _container is W.Table ? _container
                    : _container is W.TableRow ? ContentWalker.Ancestor<W.Table>(_container)
                    : _container as W.Paragraph ?? ContentWalker.Ancestor<W.Paragraph>(_container);
                if (atStart)
                    anchor.InsertBeforeSelf(block);
                else
                    anchor.InsertAfterSelf(block);
            }
            else
            {
                var owner = ContentFactory.Wrap(_document, _container);
                if (owner != null)
                    owner.PlaceElement(block, atStart ? InsertLocation.Start : InsertLocation.End);
                else
                    PlaceInContainer(block, atStart);
            }
            _document.Touch();
        }

        /// <summary>
        /// Puts a run, a hyperlink or other inline content into the range.
        /// </summary>
        internal void InsertInline(OpenXmlElement inline, InsertLocation location)
        {
            bool atStart = location == InsertLocation.Start || location == InsertLocation.Before;
            if (_container is W.Run || _container is W.Text)
            {
                var run = _container as W.Run ?? ContentWalker.Ancestor<W.Run>(_container);
                if (atStart)
                    run.InsertBeforeSelf(inline);
                else
                    run.InsertAfterSelf(inline);
            }
            else if (InlineOwner() != null)
            {
                PlaceInContainer(inline, atStart);
            }
            else
            {
                var paragraphs = Paragraphs;
                var target = atStart ? paragraphs.First : paragraphs.Last;
                if (target == null)
                    target = paragraphs.Add();
                target.PlaceElement(inline, atStart ? InsertLocation.Start : InsertLocation.End);
            }
            _document.Touch();
        }

        private void PlaceInContainer(OpenXmlElement e, bool atStart)
        {
            if (atStart)
            {
                var first = _container.ChildElements.FirstOrDefault(c => !ContentWalker.IsProperties(c));
                if (first != null)
                    first.InsertBeforeSelf(e);
                else
                    _container.AppendChild(e);
            }
            else
            {
                var last = _container.ChildElements.LastOrDefault();
                if (last is W.SectionProperties)
                    last.InsertBeforeSelf(e);
                else
                    _container.AppendChild(e);
            }
        }

        /// <summary>
        /// Removes the content of the range. A section keeps its section break.
        /// </summary>
        public void Delete()
        {
            foreach (var block in Blocks().ToList())
            {
                if (block is W.Paragraph p && p.ParagraphProperties?.SectionProperties != null)
                {
                    foreach (var c in p.ChildElements.Where(c => !(c is W.ParagraphProperties)).ToList())
                        c.Remove();
                    continue;
                }
                block.Remove();
            }
            _document.Touch();
        }

        /// <summary>
        /// Replaces each match of the pattern in the range by the replacement text; returns the
        /// number of replacements. With regular expressions on, the replacement may name groups
        /// ($1, ${name}).
        /// </summary>
        public int Replace(string findPattern, string replaceText, FindReplaceOptions options = null) =>
            TextSearch.Replace(this, findPattern, replaceText, options);

        /// <summary>
        /// Finds the matches of the pattern in the range, paragraph by paragraph.
        /// </summary>
        public IEnumerable<FindResult> Find(string findPattern, FindReplaceOptions options = null) =>
            TextSearch.Find(this, findPattern, options);
    }
}
