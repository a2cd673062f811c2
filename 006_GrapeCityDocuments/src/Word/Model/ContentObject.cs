using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using GrapeCity.Documents.Word.OpenXmlSchema;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// The base of all objects of a document's content. Each object stands for one element of the
    /// document's package; two objects for the same element are equal.
    /// </summary>
    public abstract class ContentObject
    {
        private readonly DocumentBase _document;
        private readonly OpenXmlElement _element;

        internal ContentObject(DocumentBase document, OpenXmlElement element)
        {
            _document = document ?? throw new ArgumentNullException(nameof(document));
            _element = element ?? throw new ArgumentNullException(nameof(element));
        }

        /// <summary>
        /// Gets the document holding this object.
        /// </summary>
        public DocumentBase Document => _document;

        /// <summary>
        /// Gets the kind of this object.
        /// </summary>
        public abstract ContentKind Kind { get; }

        internal OpenXmlElement Element => _element;

        /// <summary>
        /// Gets whether the object is still part of its document.
        /// </summary>
        internal bool IsAttached => _element.Parent != null;

        /// <summary>
        /// Gets the content object holding this one, or null for a top-level object.
        /// </summary>
        public ContentObject ParentContent
        {
            get
            {
                for (var p = _element.Parent; p != null; p = p.Parent)
                {
                    var wrapped = ContentFactory.Wrap(_document, p);
                    if (wrapped != null)
                        return wrapped;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the body this object belongs to.
        /// </summary>
        public Body ParentBody
        {
            get
            {
                var body = _document.Body;
                for (var p = _element; p != null; p = p.Parent)
                {
                    if (ReferenceEquals(p, body.Element))
                        return body;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the content objects directly inside this one.
        /// </summary>
        public virtual IEnumerable<ContentObject> Children
        {
            get
            {
                foreach (var c in ContentWalker.ContentChildren(ContentWalker.Children(_element)))
                {
                    var wrapped = ContentFactory.Wrap(_document, c);
                    if (wrapped != null)
                        yield return wrapped;
                }
            }
        }

        /// <summary>
        /// Returns the nearest object of type T holding this one, or null.
        /// </summary>
        public T GetAncestor<T>() where T : ContentObject
        {
            for (var p = ParentContent; p != null; p = p.ParentContent)
            {
                if (p is T found)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Returns the range of this object's content.
        /// </summary>
        public virtual Range GetRange() => new Range(_document, _element);

        /// <summary>
        /// Removes this object and its content from the document.
        /// </summary>
        public virtual void Delete()
        {
            if (_element.Parent == null)
                return;
            _element.Remove();
            _document.Touch();
        }

        /// <summary>
        /// Puts a new element beside or inside this object's element.
        /// </summary>
        internal void PlaceElement(OpenXmlElement newElement, InsertLocation location)
        {
            switch (location)
            {
                case InsertLocation.Before:
                    _element.InsertBeforeSelf(newElement);
                    break;
                case InsertLocation.After:
                    _element.InsertAfterSelf(newElement);
                    break;
                case InsertLocation.Start:
                    var first = _element.ChildElements.FirstOrDefault(c => !ContentWalker.IsProperties(c));
                    if (first != null)
                        first.InsertBeforeSelf(newElement);
                    else
                        _element.AppendChild(newElement);
                    break;
                default:
                    var trailing = _element.ChildElements.LastOrDefault();
                    if (trailing is W.SectionProperties)
                        trailing.InsertBeforeSelf(newElement);
                    else
                        _element.AppendChild(newElement);
                    break;
            }
            _document.Touch();
        }

        public override bool Equals(object obj) =>
            obj is ContentObject other && ReferenceEquals(other._element, _element);

        public override int GetHashCode() => _element.GetHashCode();

        public static bool operator ==(ContentObject a, ContentObject b) =>
            ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);

        public static bool operator !=(ContentObject a, ContentObject b) => !(a == b);
    }

    /// <summary>
    /// Makes the content objects of one type from the elements of a range.
    /// </summary>
    internal sealed class ContentFactory<T> where T : ContentObject
    {
        private readonly Func<OpenXmlElement, bool> _matches;
        private readonly Func<DocumentBase, OpenXmlElement, T> _create;

        internal ContentFactory(Func<OpenXmlElement, bool> matches, Func<DocumentBase, OpenXmlElement, T> create)
        {
            _matches = matches;
            _create = create;
        }

        internal bool Matches(OpenXmlElement element) => _matches(element);

        internal T Create(DocumentBase document, OpenXmlElement element) => _create(document, element);
    }

    /// <summary>
    /// Wraps any element the content model knows.
    /// </summary>
    internal static class ContentFactory
    {
        internal static ContentObject Wrap(DocumentBase document, OpenXmlElement e)
        {
            switch (e)
            {
                case W.Paragraph _:
                    return new Paragraph(document, e);
                case W.Run _:
                    return new Run(document, e);
                case W.Text _:
                    return new Text(document, e);
                case W.Table _:
                    return new Table(document, e);
                case W.TableRow _:
                    return new Row(document, e);
                case W.TableCell _:
                    return new Cell(document, e);
                case W.Hyperlink _:
                    return new Hyperlink(document, e);
                case W.Drawing _:
                    return Shape.Create(document, e);
                case W.SdtElement _:
                    return new ContentControl(document, e);
                case W.Break _:
                case W.CarriageReturn _:
                    return new Break(document, e);
                case W.TabChar _:
                    return new Tab(document, e);
                case W.SimpleField _:
                    return new SimpleField(document, e);
                case W.FieldChar _:
                    return new FieldChar(document, e);
                case W.BookmarkStart _:
                    return new BookmarkStart(document, e);
                case W.BookmarkEnd _:
                    return new BookmarkEnd(document, e);
                case W.CommentRangeStart _:
                    return new CommentStart(document, e);
                case W.CommentRangeEnd _:
                    return new CommentEnd(document, e);
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// A collection of the content objects of one type in a range, in document order. The collection
    /// is read from the document each time, so it follows changes.
    /// </summary>
    public class ContentObjectCollection<T> : IEnumerable<T> where T : ContentObject
    {
        private readonly Range _range;
        private readonly ContentFactory<T> _factory;

        internal ContentObjectCollection(Range range, ContentFactory<T> factory)
        {
            _range = range;
            _factory = factory;
        }

        /// <summary>
        /// Gets the range this collection belongs to.
        /// </summary>
        public Range Range => _range;

        /// <summary>
        /// Gets the number of objects.
        /// </summary>
        public int Count => Items().Count();

        /// <summary>
        /// Gets the object at the index.
        /// </summary>
        public T this[int index]
        {
            get
            {
                if (index < 0)
                    throw new ArgumentOutOfRangeException(nameof(index));
                var item = Items().ElementAtOrDefault(index);
                if (item == null)
                    throw new ArgumentOutOfRangeException(nameof(index));
                return item;
            }
        }

        /// <summary>
        /// Gets the first object, or null when there is none.
        /// </summary>
        public T First => Items().FirstOrDefault();

        /// <summary>
        /// Gets the last object, or null when there is none.
        /// </summary>
        public T Last => Items().LastOrDefault();

        /// <summary>
        /// Removes all objects of the collection from the document.
        /// </summary>
        public void Clear()
        {
            foreach (var item in Items().ToList())
                item.Delete();
        }

        public IEnumerator<T> GetEnumerator() => Items().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal virtual IEnumerable<T> Items()
        {
            var document = _range.Document;
            foreach (var e in _range.WalkElements())
            {
                if (_factory.Matches(e))
                    yield return _factory.Create(document, e);
            }
        }
    }
}
