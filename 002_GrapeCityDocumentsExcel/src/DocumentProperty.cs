/*
 * Exposes a workbook's custom XML parts and its built-in and custom document properties through
 * thin wrapper classes that read and write the workbook's own storage directly.
 * CustomXmlPartCollection wraps the list of parts and keeps a lazily built, uppercase-keyed lookup
 * map, which it treats as valid only while the list count matches the count it last recorded.
 * BuiltInPropertyCollection adds typed accessors that write a workbook field and record the
 * property name in the built-in name list, which DocumentPropertyCollection then indexes, searches
 * and trims. DocumentProperty objects are created fresh per lookup and resolve their value by name
 * for built-ins, or from the stored model or a linked cell for custom properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a collection of custom XML parts(CustomXmlPart)
    /// </summary>
    internal class CustomXmlPartCollection : ICustomXmlPartCollection
    {
        internal CustomXmlPartCollection(Workbook workbook)
        {
            // Casting through object compiles whatever the static type of w_ is; the cast is
            // checked at run time and throws InvalidCastException if the object is not a
            // Workbook2. Every read and write of parts below goes through the list ar on this
            // object.
            _parent = (Workbook2)(object)workbook.w_;
        }
        /// <summary>
        /// Gets a custom XML part object by index.
        /// </summary>
        /// <param name="index">The index.</param>
        public ICustomXmlPart this[int index]
        { get 
            {
                // Unlike Remove(int), which ignores a bad index, the indexer throws. With three
                // parts the valid indexes are 0 to 2, so index 3 or -1 throws
                // ArgumentOutOfRangeException.
                if (index < 0 || index >= Count)
                {
                    throw new System.ArgumentOutOfRangeException("index", index, "Index is out of range.");
                }

                // A new wrapper is created on every access, around the model stored at that
                // position in the list.
                return new CustomXmlPartWrapper(_parent.ar[index]);
            }
        }

        /// <summary>
        /// Gets a custom XML part object by id.
        /// </summary>
        /// <param name="id">The id.</param>
        public ICustomXmlPart this[string id]
        {
            get
            {
                // Null or empty ids yield null here, so they never reach the map. Other ids are
                // uppercased, so "abc" and "ABC" find the same part.
                var guid = Normalize(id);
                if (guid == null)
                {
                    return null;
                }

                // The map is built or refreshed only when an id-based lookup needs it; see
                // GetMapIdToContentPart.
                var dict = GetMapIdToContentPart();
                // A missing id returns null instead of throwing, unlike the integer indexer.
                if (!dict.TryGetValue(guid, out var part))
                {
                    return null;
                }

                return new CustomXmlPartWrapper(part);
            }
        }
        
        /// <summary>
        /// Returns the count of custom XML parts
        /// </summary>
        public int Count
        {
            get
            {
                // Reads the live list count, so it also reflects parts added to or removed from
                // the list outside this class.
                return _parent.ar.Count;
            }
        }

        /// <summary>
        /// Adds a new custom XML part
        /// </summary>
        public ICustomXmlPart Add()
        {
            // The new part starts with an empty byte array and a null third argument; the first
            // argument is whatever CustomXmlPartModel.a() returns.
            var part = new CustomXmlPartModel(CustomXmlPartModel.a(), Array.Empty<byte>(), null);
            // The part is appended to the list before AddPart runs, so the count AddPart records
            // equals the new list length and the map stays current. If the map has not been built
            // yet, AddPart does nothing and the next lookup builds it from the list, this part
            // included.
            _parent.ar.Add(part); 
            AddPart(part);
            return new CustomXmlPartWrapper(part);
        }

        /// <summary>
        /// Removes the custom XML part from a collection
        /// </summary>
        /// <param name="id">The part id.</param>
        public void Remove(string id)
        {
            var guid = Normalize(id);
            if (guid == null)
            {
                return;
            }

            var dict = GetMapIdToContentPart();
            if (!dict.TryGetValue(guid, out var part))
            {
                return;
            }

            // The map entry and the list element are both removed, and the tracker is resynced
            // afterwards so the next lookup does not rebuild the map needlessly.
            _mapIdToContentPart.Remove(guid);
            _parent.ar.Remove(part);
            _itemCountTracker = _parent.ar.Count;
        }

        /// <summary>
        /// Removes the custom XML part from a collection
        /// </summary>
        /// <param name="index">The part index.</param>
        public void Remove(int index)
        {
            // An out-of-range index is ignored silently here, whereas the indexer throws for the
            // same input.
            if (index < 0 || index >= Count)
            {
                return;
            }

            // The model is read before RemoveAt so that RemovePart can still use its d value to
            // drop the matching map entry.
            var part = _parent.ar[index];
            _parent.ar.RemoveAt(index);
            RemovePart(part);
        }

        public IEnumerator<ICustomXmlPart> GetEnumerator()
        {
            // Enumeration follows list order and yields a new wrapper per part; it is lazy, so
            // nothing runs until the caller starts iterating.
            foreach (var cp in _parent.ar)
            {
                yield return new CustomXmlPartWrapper(cp);
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // The generic iterator also implements the non-generic IEnumerator, so this cast
            // succeeds.
            return (System.Collections.IEnumerator)GetEnumerator();
        }

        // the Guid is normalized to uppercase.
        private Dictionary<string, CustomXmlPartModel> GetMapIdToContentPart()
        {
            // Returns the cached map, rebuilding it from scratch when it has never been built or
            // when the list count differs from the count last recorded. Example: after four parts
            // are loaded, the first lookup builds four entries and records 4; if a part is then
            // added directly to the list, the count 5 differs and the next lookup rebuilds.
            var parts = _parent.ar;
            if (_mapIdToContentPart == null || _itemCountTracker != parts.Count)
            {
                // The fresh map must be assigned before the loop, because AddPart returns early
                // while the field is null.
                _mapIdToContentPart = new Dictionary<string, CustomXmlPartModel>();
                foreach (var p in parts)
                {
                    // Parts whose d is null or empty are left out of the map, so they can be
                    // reached by index but not by id. If two parts normalize to the same key, the
                    // later one in list order wins.
                    AddPart(p);
                }
                _itemCountTracker = parts.Count;
            }
            return _mapIdToContentPart;
        }

        private void AddPart(CustomXmlPartModel part)
        {
            // While the map is unbuilt there is nothing to keep in sync; the next
            // GetMapIdToContentPart call builds it from the list.
            if (_mapIdToContentPart == null)
            {
                return;
            }

            var guid = Normalize(part.d);
            if (guid == null)
            {
                return;
            }

            // Assigning through the indexer overwrites any entry already under this key instead of
            // throwing, as Dictionary.Add would.
            _mapIdToContentPart[guid] = part;
            // Recording the current count keeps a just-synced map from looking stale to
            // GetMapIdToContentPart.
            _itemCountTracker = _parent.ar.Count;
        }

        private void RemovePart(CustomXmlPartModel part)
        {
            // With the map unbuilt there is no entry to remove, and the next lookup rebuilds it
            // from the already shortened list.
            if (_mapIdToContentPart == null || part == null)
            {
                return;
            }

            // Removing a key that is absent leaves the map unchanged; the tracker is then resynced
            // to the shortened list.
            _mapIdToContentPart.Remove(Normalize(part.d));
            _itemCountTracker = _parent.ar.Count;
        }

        private static string Normalize(string id)
        {
            // Uppercasing with the invariant culture makes id matching case-insensitive without
            // depending on the current culture. Null and empty both become null, so callers treat
            // them as not found.
            return string.IsNullOrEmpty(id) ? null : id.ToUpperInvariant();
        }

        private readonly Workbook2 _parent;
        /// <summary>
        /// Cache from normalized id to part; null until the first id-based lookup.
        /// </summary>
        private Dictionary<string, CustomXmlPartModel> _mapIdToContentPart;
        /// <summary>
        /// List count at the last sync; it starts at -1, which no list count equals.
        /// </summary>
        private int _itemCountTracker = -1;
    }
    
    /// <summary>
    /// Represents the built-in document property collection.
    /// </summary>
    internal class BuiltInPropertyCollection : DocumentPropertyCollection, IBuiltInDocumentPropertyCollection
    {
        /// <summary>
        /// Passing true makes the inherited indexers, Count, Contains, IndexOf, Clear and RemoveAt
        /// work on the built-in name list rather than on the custom properties.
        /// </summary>
        internal BuiltInPropertyCollection(Workbook workbook) : base(workbook, true)
        {
            // Taken from the same workbook member w_ that the base constructor uses; the base
            // class keeps its copy private, so the typed accessors here need their own.
            _workbook = workbook.w_;
        }

        private void AddBuiltInDocumentProperty(string name)
        {
            // The name is added only once, so setting Title twice leaves a single Title entry. Its
            // position in the list is fixed by the first set and is what the inherited integer
            // indexer and IndexOf report.
            if (!_workbook.BuiltInDocumentProperties.Contains(name))
            {
                _workbook.BuiltInDocumentProperties.Add(name);
            }
        }

        /// <summary>
        /// Return the manager of the document.
        /// </summary>
        public string Manager
        {
            get
            {
                // Getters read the workbook field directly and do not consult the name list.
                // Removing the name through the base class resets the field, so a later read
                // returns the empty value.
                return _workbook.xh;
            }
            set
            {
                // The field is written before the name is recorded; every setter in this class
                // follows the same two steps.
                _workbook.xh = value;
                AddBuiltInDocumentProperty("Manager");
            }
        }

        /// <summary>
        /// Return the name of the application that has created this document.
        /// </summary>
        public string NameOfApplication
        {
            get
            {
                return _workbook.wz;
            }
            set
            {
                _workbook.wz = value;
                AddBuiltInDocumentProperty("NameOfApplication");
            }
        }

        /// <summary>
        /// Return the number of pages if the underlying document is a page-oriented document.
        /// </summary>
        public int Pages
        {
            get
            {
                // Pages is stored as an int; removing its name through the base class sets it back
                // to 0.
                return _workbook.ww;
            }
            set
            {
                _workbook.ww = value;
                AddBuiltInDocumentProperty("Pages");
            }
        }

        /// <summary>
        /// Gets the number of revisions saved since the document was created.
        /// </summary>
        public string RevisionNumber
        {
            get
            { return _workbook.xs; }
            set
            {
                _workbook.xs = value;
                AddBuiltInDocumentProperty("RevisionNumber"); 
            }
        }

        /// <summary>
        /// Return the template of document.
        /// </summary>
        public string Template
        {
            get
            {
                return _workbook.wu;
            }
            set
            {
                _workbook.wu = value;
                AddBuiltInDocumentProperty("Template");
            }
        }

        /// <summary>
        ///  Return the title of the underlying document.
        /// </summary>
        public string Title
        {
            get
            {
                // Title and Comments go through named properties of the workbook data rather than
                // the short-named fields used by the other accessors.
                return _workbook.Title;
            }
            set
            {
                _workbook.Title = value;
                AddBuiltInDocumentProperty("Title");
            }
        }

        /// <summary>
        /// Gets the total number of minutes spent editing this document.
        /// </summary>  
        public int TotalEditingTime
        {
            get
            {
                return _workbook.wv;
            }
            set
            {
                _workbook.wv = value;
                AddBuiltInDocumentProperty("TotalEditingTime");
            }
        }

        /// <summary>
        /// Return the version number of the application.
        /// </summary>
        public string ApplicationVersion
        {
            get
            {
                return _workbook.xo;
            }
            set
            {
                _workbook.xo = value;
                AddBuiltInDocumentProperty("ApplicationVersion");
            }
        }

        /// <summary>
        /// Gets or sets the document's version.
        /// </summary>
        public string DocumentVersion
        {
            get
            {
                return _workbook.ya;
            }
            set
            {
                _workbook.ya = value;
                AddBuiltInDocumentProperty("DocumentVersion");
            }
        }

        /// <summary>
        /// Return wether the shown thumbnail of the document is scaled or cropped to fit in the display area.
        /// </summary>
        public bool ScaleCrop
        {
            get
            {
                // Booleans are stored as given; removing ScaleCrop through the base class resets
                // it to false.
                return _workbook.xg;
            }
            set
            {
                _workbook.xg = value;
                AddBuiltInDocumentProperty("ScaleCrop");
            }
        }

        /// <summary>
        /// Return the subject of the underlying document. 
        /// </summary>
        public string Subject
        {
            get
            {
                return _workbook.xp;
            }
            set
            {
                _workbook.xp = value;
                AddBuiltInDocumentProperty("Subject");
            }
        }

        /// <summary>
        /// Gets the time when the document was saved.
        /// </summary>
        public DateTime LastSavedTime
        {
            get
            {
                return _workbook.xv;
            }
            set
            {
                // DateTime values are stored unchanged; removing LastSavedTime through the base
                // class restores DateTime.MinValue.
                _workbook.xv = value;
                AddBuiltInDocumentProperty("LastSavedTime");
            }
        }

        /// <summary>
        /// Return the user name of the last user who saved the document. 
        /// </summary>
        public string LastSavedBy
        {
            get
            {
                return _workbook.xr;
            }
            set
            {
                _workbook.xr = value;
                AddBuiltInDocumentProperty("LastSavedBy");
            }
        }

        /// <summary>
        /// Return the last printing time of the document.
        /// </summary>
        public DateTime LastPrinted
        {
            get
            {
                return _workbook.xt;
            }
            set
            {
                _workbook.xt = value;
                AddBuiltInDocumentProperty("LastPrinted");
            }
        }

        /// <summary>
        /// Return the primary language of the underlying document.
        /// </summary>
        public string Language
        {
            get
            {
                return _workbook.xz;
            }
            set
            {
                _workbook.xz = value;
                AddBuiltInDocumentProperty("Language");
            }
        }

        /// <summary>
        /// Return the name of the creator.
        /// </summary>
        public string Author
        {
            get
            {
                return _workbook.wn;
            }
            set
            {
                _workbook.wn = value;
                AddBuiltInDocumentProperty("Author");
            }
        }

        /// <summary>
        /// Gets or sets the comments of the underlying document.
        /// </summary>
        public string Comments
        {
            get
            {
                return _workbook.Comments;
            }
            set
            {
                _workbook.Comments = value;
                AddBuiltInDocumentProperty("Comments");
            }
        }

        /// <summary>
        /// Gets the name of the category of the underlying document.
        /// </summary>
        public string Category
        {
            get
            {
                return _workbook.xw;
            }
            set
            {
                _workbook.xw = value;
                AddBuiltInDocumentProperty("Category");
            }
        }

        /// <summary>
        /// Gets or sets the type of content of the underlying document.
        /// </summary>
        public string ContentType
        {
            get
            {
                return _workbook.xx;
            }
            set
            {
                _workbook.xx = value;
                AddBuiltInDocumentProperty("ContentType");
            }
        }

        /// <summary>
        /// Gets or sets the status of the content, e.g. "Draft".
        /// </summary>
        public string ContentStatus
        {
            get
            {
                return _workbook.xy;
            }
            set
            {
                _workbook.xy = value;
                AddBuiltInDocumentProperty("ContentStatus");  
            }
        }

        /// <summary>
        /// Return the name of the company of the underlying document.
        /// </summary>
        public string Company
        {
            get
            {
                return _workbook.xi;
            }
            set
            {
                _workbook.xi = value;
                AddBuiltInDocumentProperty("Company");
            }
        }

        /// <summary>
        /// Return the hyperlink base of the document.
        /// </summary>
        public string HyperlinkBase
        {
            get
            {
                return _workbook.xm;
            }
            set
            {
                _workbook.xm = value;
                AddBuiltInDocumentProperty("HyperlinkBase");
            }
        }

        /// <summary>
        /// Gets when the document was created.
        /// </summary>
        public DateTime CreatedDate
        {
            get
            {
                return _workbook.xu;
            }
            set
            {
                _workbook.xu = value;
                AddBuiltInDocumentProperty("CreatedDate");
            }
        }

        /// <summary>
        /// Gets or sets the keywords that are defined by the document's author.
        /// </summary>
        public string Keywords
        {
            get
            {
                return _workbook.xq;
            }
            set
            {
                _workbook.xq = value;
                AddBuiltInDocumentProperty("Keywords");
            }
        }

        /// <summary>
        /// Gets whether the links in the document are up to date.
        /// </summary>
        public bool LinksUpToDate
        {
            get
            {
                return _workbook.xj;
            }
            set
            {
                _workbook.xj = value;
                AddBuiltInDocumentProperty("LinksUpToDate");
            }
        }

        /// <summary>
        /// Gets the number of words in this document.
        /// </summary>
        public int Words
        {
            get
            {
                return _workbook.wx;
            }
            set
            {
                _workbook.wx = value;
                AddBuiltInDocumentProperty("Words");
            }
        }

        private readonly WorkbookData _workbook;
    }

    /// <summary>
    /// Represents an document property.
    /// </summary>
    /// <remarks>
    /// This object is a combination of the Value and Type methods of the DocumentProperty object,
    /// along with additional information
    /// about an error if the type of property value is invalid(e.g. the target of the link does not exist.)
    /// </remarks>
    internal class DocumentProperty : IDocumentProperty
    {
        /// <summary>
        /// Wraps a stored custom property. The name is copied once at construction, while the value
        /// and link fields are read from the model on each access.
        /// </summary>
        internal DocumentProperty(WorkbookData book, CustomDocumentPropertyModel prop)
        {
            _workbook = book;
            _property = prop;
            _name = prop.i;

            // Maps the stored value type to the public enum; for any other stored type the switch
            // leaves _type at its default value.
            switch (_property.h)
            {
                case DocumentPropertyType.Int32:
                    _type = PropertyType.Number;
                    break;
                case DocumentPropertyType.Boolean:
                    _type = PropertyType.Boolean;
                    break;
                case DocumentPropertyType.DateTime:
                    _type = PropertyType.DateTime;
                    break;
                case DocumentPropertyType.String:
                    _type = PropertyType.String;
                    break;
                case DocumentPropertyType.Double:
                    _type = PropertyType.Double;
                    break;
                default:
                    break;
            }
            _isBuilitinProperty = false;
        }

        /// <summary>
        /// Wraps a built-in property by name only. No model is kept, so LinkToContent, LinkSource
        /// and both Value accessors take their built-in branches.
        /// </summary>
        internal DocumentProperty(WorkbookData book, string name)
        {
            _workbook = book;
            _name = name;
            // The type comes from the name table at construction and stays fixed, because Type
            // only re-derives it for linked custom properties.
            _type = GetPropertyType(_name);
            _isBuilitinProperty = true;
        }

        internal PropertyType GetPropertyType(string name)
        {
            // Names are matched case-sensitively with ordinal comparison. The collection indexers
            // pass the name as stored in the list, so a lookup of "title" still arrives here as
            // the stored spelling.
            if (string.Equals(name, "Template") || string.Equals(name, "NameOfApplication") || string.Equals(name, "Format") || string.Equals(name, "Manager") || string.Equals(name, "Company") || string.Equals(name, "HyperlinkBase") || 
                string.Equals(name, "ApplicationVersion") || string.Equals(name, "Title") || string.Equals(name, "Subject") || string.Equals(name, "Author") || string.Equals(name, "Keywords") || string.Equals(name, "Comments") || 
                string.Equals(name, "LastSavedBy") || string.Equals(name, "Category") || string.Equals(name, "ContentType") || string.Equals(name, "ContentStatus") || string.Equals(name, "Language") || string.Equals(name, "DocumentVersion") || string.Equals(name, "RevisionNumber"))
            {
                return PropertyType.String;
            }
            if (string.Equals(name, "TotalEditingTime") || string.Equals(name, "Pages") || string.Equals(name, "Words") || string.Equals(name, "Characters") || string.Equals(name, "Security") || string.Equals(name, "Lines")
                || string.Equals(name, "Paragraphs") || string.Equals(name, "Slides") || string.Equals(name, "Notes") || string.Equals(name, "HiddenSlides") || string.Equals(name, "MMClips") || string.Equals(name, "CharactersWithSpaces"))
            {
                return PropertyType.Number;
            }
            if (string.Equals(name, "ScaleCrop") || string.Equals(name, "LinksUpToDate") || string.Equals(name, "SharedDoc") ||  string.Equals(name, "HyperlinksChanged"))
            {
                return PropertyType.Boolean;
            }
            if (string.Equals(name, "LastPrinted") || string.Equals(name, "CreatedDate") || string.Equals(name, "LastSavedTime"))
            {
                return PropertyType.DateTime;
            }
            // Any name not listed above falls back to String, so this method never fails.
            return PropertyType.String;
        }

        internal object GetBuiltInValue(string name)
        {
            // Returns the workbook value boxed as object, with the boxed type matching the group
            // GetPropertyType assigns: Pages comes back as a boxed int and CreatedDate as a boxed
            // DateTime. This covers more names than BuiltInPropertyCollection has accessors for,
            // such as Characters, Lines and SharedDoc.
            if (string.Equals(name, "Template"))
            {
                return _workbook.wu;
            }
            if (string.Equals(name, "NameOfApplication"))
            {
                return _workbook.wz;
            }
            if (string.Equals(name, "Format"))
            {
                return _workbook.Format;
            }
            if (string.Equals(name, "Manager"))
            {
                return _workbook.xh;
            }
            if (string.Equals(name, "Company"))
            {
                return _workbook.xi;
            }
            if (string.Equals(name, "HyperlinkBase"))
            {
                return _workbook.xm;
            }
            if (string.Equals(name, "ApplicationVersion"))
            {
                return _workbook.xo;
            }
            if (string.Equals(name, "Title"))
            {
                return _workbook.Title;
            }
            if (string.Equals(name, "Subject"))
            {
                return _workbook.xp;
            }
            if (string.Equals(name, "Author"))
            {
                return _workbook.wn;
            }
            if (string.Equals(name, "Keywords"))
            {
                return _workbook.xq;
            }
            if (string.Equals(name, "Comments"))
            {
                return _workbook.Comments;
            }
            if (string.Equals(name, "LastSavedBy"))
            {
                return _workbook.xr;
            }
            if (string.Equals(name, "Category"))
            {
                return _workbook.xw;
            }
            if (string.Equals(name, "ContentType"))
            {
                return _workbook.xx;
            }
            if (string.Equals(name, "ContentStatus"))
            {
                return _workbook.xy;
            }
            if (string.Equals(name, "Language"))
            {
                return _workbook.xz;
            }
            if (string.Equals(name, "DocumentVersion"))
            {
                return _workbook.ya;
            }

            if (string.Equals(name, "TotalEditingTime"))
            {
                return _workbook.wv;
            }
            if (string.Equals(name, "Pages"))
            {
                return _workbook.ww;
            }
            if (string.Equals(name, "Words"))
            {
                return _workbook.wx;
            }
            if (string.Equals(name, "Characters"))
            {
                return _workbook.wy;
            }
            if (string.Equals(name, "Security"))
            {
                return _workbook.xa;
            }
            if (string.Equals(name, "Lines"))
            {
                return _workbook.xb;
            }
            if (string.Equals(name, "Paragraphs"))
            {
                return _workbook.Paragraphs;
            }
            if (string.Equals(name, "Slides"))
            {
                return _workbook.xc;
            }
            if (string.Equals(name, "Notes"))
            {
                return _workbook.xd;
            }
            if (string.Equals(name, "HiddenSlides"))
            {
                return _workbook.xe;
            }
            if (string.Equals(name, "MMClips"))
            {
                return _workbook.xf;
            }
            if (string.Equals(name, "CharactersWithSpaces"))
            {
                return _workbook.xk;
            }
            if (string.Equals(name, "RevisionNumber"))
            {
                return _workbook.xs;
            }

            if (string.Equals(name, "ScaleCrop"))
            {
                return _workbook.xg;
            }
            if (string.Equals(name, "LinksUpToDate"))
            {
                return _workbook.xj;
            }
            if (string.Equals(name, "SharedDoc"))
            {
                return _workbook.xl;
            }
            if (string.Equals(name, "HyperlinksChanged"))
            {
                return _workbook.xn;
            }

            if (string.Equals(name, "LastPrinted"))
            {
                return _workbook.xt;
            }
            if (string.Equals(name, "CreatedDate"))
            {
                return _workbook.xu;
            }
            if (string.Equals(name, "LastSavedTime"))
            {
                return _workbook.xv;
            }
            // An unknown name yields null rather than an exception.
            return null;
        }

        internal void SetBuiltInValue(string name, object value)
        {
            // Each branch unboxes value to the exact field type, so the caller must pass the
            // matching boxed type. For Pages, a boxed long throws InvalidCastException and null
            // throws NullReferenceException, while null is accepted for string names. Unknown
            // names fall through every branch and change nothing. Unlike the typed setters, this
            // leaves the built-in name list untouched.
            if (string.Equals(name, "Template"))
            {
                _workbook.wu = (string)value;
            }
            else if (string.Equals(name, "NameOfApplication"))
            {
                _workbook.wz = (string)value;
            }
            else if (string.Equals(name, "Format"))
            {
                _workbook.Format = (string)value;
            }
            else if (string.Equals(name, "Manager"))
            {
                _workbook.xh = (string)value;
            }
            else if (string.Equals(name, "Company"))
            {
                _workbook.xi = (string)value;
            }
            else if (string.Equals(name, "HyperlinkBase"))
            {
                _workbook.xm = (string)value;
            }
            else if (string.Equals(name, "ApplicationVersion"))
            {
                _workbook.xo = (string)value;
            }
            else if (string.Equals(name, "Title"))
            {
                _workbook.Title = (string)value;
            }
            else if (string.Equals(name, "Subject"))
            {
                _workbook.xp = (string)value;
            }
            else if (string.Equals(name, "Author"))
            {
                _workbook.wn = (string)value;
            }
            else if (string.Equals(name, "Keywords"))
            {
                _workbook.xq = (string)value;
            }
            else if (string.Equals(name, "Comments"))
            {
                _workbook.Comments = (string)value;
            }
            else if (string.Equals(name, "LastSavedBy"))
            {
                _workbook.xr = (string)value;
            }
           else if (string.Equals(name, "Category"))
            {
                _workbook.xw = (string)value;
            }
            else if (string.Equals(name, "ContentType"))
            {
                _workbook.xx = (string)value;
            }
            else if (string.Equals(name, "ContentStatus"))
            {
                _workbook.xy = (string)value;
            }
            else if (string.Equals(name, "Language"))
            {
                _workbook.xz = (string)value;
            }
            else if (string.Equals(name, "DocumentVersion"))
            {
                _workbook.ya = (string)value;
            }
            else if (string.Equals(name, "TotalEditingTime"))
            {
                _workbook.wv = (int)value;
            }
            else if (string.Equals(name, "Pages"))
            {
                _workbook.ww = (int)value;
            }
            else if (string.Equals(name, "Words"))
            {
                _workbook.wx = (int)value;
            }
            else if (string.Equals(name, "Characters"))
            {
                _workbook.wy = (int)value;
            }
            else if (string.Equals(name, "Security"))
            {
                _workbook.xa = (int)value;
            }
            else if (string.Equals(name, "Lines"))
            {
                _workbook.xb = (int)value;
            }
            else if (string.Equals(name, "Paragraphs"))
            {
                _workbook.Paragraphs = (int)value;
            }
            else if (string.Equals(name, "Slides"))
            {
                _workbook.xc = (int)value;
            }
            else if (string.Equals(name, "Notes"))
            {
                _workbook.xd = (int)value;
            }
            else if (string.Equals(name, "HiddenSlides"))
            {
                _workbook.xe = (int)value;
            }
            else if (string.Equals(name, "MMClips"))
            {
                _workbook.xf = (int)value;
            }
            else if (string.Equals(name, "CharactersWithSpaces"))
            {
                _workbook.xk = (int)value;
            }
            else if (string.Equals(name, "RevisionNumber"))
            {
                // RevisionNumber is cast to string even though it sits among the integer names,
                // matching GetPropertyType and the string accessor.
                _workbook.xs = (string)value;
            }
            else if (string.Equals(name, "ScaleCrop"))
            {
                _workbook.xg = (bool)value;
            }
            else if (string.Equals(name, "LinksUpToDate"))
            {
                _workbook.xj = (bool)value;
            }
            else if (string.Equals(name, "SharedDoc"))
            {
                _workbook.xl = (bool)value;
            }
            else if (string.Equals(name, "HyperlinksChanged"))
            {
                _workbook.xn = (bool)value;
            }
            else if (string.Equals(name, "LastPrinted"))
            {
                _workbook.xt = (DateTime)value;
            }
            else if (string.Equals(name, "CreatedDate"))
            {
                _workbook.xu = (DateTime)value;
            }
            else if (string.Equals(name, "LastSavedTime"))
            {
                _workbook.xv = (DateTime)value;
            }
        }

        /// <summary>
        /// Gets the name of the property with the specified type.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets or sets the value of the property.
        /// </summary>
        public object Value
        {
            get
            {
                // Built-in values are read live from the workbook on every call, so a wrapper
                // obtained earlier sees later changes.
                if (_isBuilitinProperty)
                {
                    return GetBuiltInValue(_name);
                }
                if (LinkToContent)
                {
                    // 목표 셀 가져오기
                    var name = _workbook.dn.em[this.LinkSource];
                    // When no defined name exists under LinkSource, the last value stored in the
                    // model is returned instead.
                    if (name == null)
                    {
                        return _property.k;
                    }
                    // The text held in the defined name's m member is parsed below as a
                    // sheet-qualified reference.
                    string vis = name.m;
                    // Text containing #REF! short-circuits to that error string before any
                    // parsing.
                    if (vis.Contains("#REF!"))
                    {
                        return "#REF!";
                    }
                    // RefersTo형식 : =Sheet1!$D$3 或者 ="Sheet1!$D$3" (名称选项卡 > 引用位置)
                    if (vis.StartsWith("\""))
                    {
                        // One leading quote and, if present, one trailing quote are stripped.
                        // Example: the text "Sheet1!$D$3", quotes included, becomes Sheet1!$D$3.
                        vis = vis.Substring(1);
                        vis = vis.EndsWith("\"") ? vis.Substring(0, vis.Length - 1) : vis;
                    }

                    // Everything before the first '!' is taken as the sheet name: for Sheet1!$D$3
                    // the index is 6 and the sheet name is Sheet1. Text without '!' falls through
                    // to return null.
                    int indexOfExcalamation = vis.IndexOf('!');
                    if (indexOfExcalamation >= 0)
                    {
                        string sheetName = vis.Substring(0, indexOfExcalamation);
                        var cr = CellRange.i(vis);
                        // Worksheets are scanned in order. The first one whose Name equals the
                        // sheet part exactly, with case counting, supplies the value from iv using
                        // the parsed g and h. If none matches, null is returned.
                        foreach (IRangeHost ws in _workbook.Worksheets)
                        {
                            if (ws.Name.Equals(sheetName))
                            {
                                return ws.iv(cr.g, cr.h, false, true);
                            }
                        }
                    } 
                    return null;
                }
                return _property.k;
            }
            set
            {
                // Built-in writes go to the workbook field chosen by name and never change the
                // type, which the name fixes.
                if (_isBuilitinProperty)
                {
                    SetBuiltInValue(_name, value);
                    return;
                }
                // Writes to a linked property are ignored without error, because its getter reads
                // the linked cell rather than the model.
                if (!LinkToContent)
                {
                    // The value is stored first, then the cached _type and the model's stored type
                    // are updated together, so a DocumentProperty built later from the model
                    // reports the same type. Values of other runtime types, such as a long or
                    // null, are stored but leave both types unchanged. Example: setting 3.5 gives
                    // Double; setting 3L afterwards keeps Double while holding a long.
                    _property.k = value;
                    if (value is string) { 
                        _type = PropertyType.String;
                        _property.h = DocumentPropertyType.String;
                    } else if (value is DateTime)
                    {
                        _type = PropertyType.DateTime;
                        _property.h = DocumentPropertyType.DateTime;

                    } else if (value is int)
                    {
                        _type = PropertyType.Number;
                        _property.h = DocumentPropertyType.Int32;

                    } else if (value is double)
                    {
                        _type = PropertyType.Double;
                        _property.h = DocumentPropertyType.Double;

                    } else if (value is bool)
                    {
                        _type = PropertyType.Boolean;
                        _property.h = DocumentPropertyType.Boolean;
                    }
                }
            }
        }

        /// <summary>
        /// Gets whether the property is value or referes to another object.
        /// </summary>
        public bool LinkToContent
        {
            get
            {
                // Built-in wrappers have no model, so they are never linked.
                if (this._isBuilitinProperty) { return false; }
                return _property.l;
            }
        }

        /// <summary>
        /// Gets the source of the linked value.
        /// </summary>
        public string LinkSource
        {
            get
            {
                if (this._isBuilitinProperty) { return null; }
                return _property.m;
            }
        }

        /// <summary>
        /// Gets the type of the property value.
        /// </summary>
        public PropertyType Type
        {
            get
            {
                // For linked custom properties the type follows whatever the linked cell currently
                // holds, so it can change between calls. The result is cached in _type and kept
                // when the value is null or of an unlisted type. Every other property returns the
                // type set at construction or by the last typed write.
                if ((!this._isBuilitinProperty) && LinkToContent)
                {
                    var value = this.Value;
                    if (value is string)
                    {
                        _type = PropertyType.String;
                    }
                    else if (value is DateTime)
                    {
                        _type = PropertyType.DateTime;
                    }
                    else if (value is int)
                    {
                        _type = PropertyType.Number;
                    }
                    else if (value is double)
                    {
                        _type = PropertyType.Double;
                    }
                    else if (value is bool)
                    {
                        _type = PropertyType.Boolean;
                    }
                }
                return _type;
            }
        }

        private string _name;
        private WorkbookData _workbook;
        /// <summary>
        /// Null for built-in wrappers; every member that reads it checks _isBuilitinProperty first.
        /// </summary>
        private CustomDocumentPropertyModel _property;
        private PropertyType _type;
        private bool _isBuilitinProperty;
    }
    
    /// <summary>
    /// Represents a set of document properties.
    /// </summary>
    internal class DocumentPropertyCollection : IDocumentPropertyCollection
    {
        /// <summary>
        /// The flag decides, for every member below, whether the workbook's list of built-in
        /// property names or its list of custom property models is used.
        /// </summary>
        internal DocumentPropertyCollection(Workbook book, bool builtInProperty)
        {
            _workbook = book.w_;
            _isBuiltInProperty = builtInProperty;
        }
        
        /// <summary>
        /// Return the document property by its name.
        /// </summary>
        public IDocumentProperty this[string name]
        {
            get
            {
                // Built-in lookup compares names case-insensitively under the current culture and
                // hands DocumentProperty the stored spelling, which the case-sensitive name tables
                // in DocumentProperty then match.
                if (_isBuiltInProperty)
                {
                    foreach (var p in _workbook.BuiltInDocumentProperties)
                    {
                        if (string.Equals(p, name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // A new wrapper is created per lookup; it holds no value of its own,
                            // so it stays in step with the workbook.
                            return new DocumentProperty(_workbook, p);
                        }
                    }
                    return null;
                }
                else
                {
                    // If custom names repeat, the first matching model in list order wins; null is
                    // returned when none matches.
                    foreach (var prop in _workbook.CustomDocumentProperties)
                    {
                        if (string.Equals(prop.i, name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            return new DocumentProperty(_workbook, prop);
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Return the document property by index.
        /// </summary>
        public IDocumentProperty this[int index]
        {
            get
            {
                // Out-of-range indexes throw IndexOutOfRangeException. The check uses Count, so
                // the bound is that of whichever list the flag selects.
                if (index < 0 || index >= this.Count)
                {
                    throw new System.IndexOutOfRangeException();
                }
                if (_isBuiltInProperty)
                {
                    var name = _workbook.BuiltInDocumentProperties[index];
                    return new DocumentProperty(_workbook, name);
                } 
                else
                {
                    var prop = _workbook.CustomDocumentProperties[index];
                    return new DocumentProperty(_workbook, prop);
                }
            }
        }

        /// <summary>
        /// Return the count of document property
        /// </summary>
        public int Count
        {
            get
            {
                if (_isBuiltInProperty)
                {
                    return _workbook.BuiltInDocumentProperties.Count;
                }
                else
                {
                    return _workbook.CustomDocumentProperties.Count;
                }
            }
        }

        /// <summary>
        /// Determines if a property with a specified name is in the collection.
        /// </summary>
        /// <param name="name">The name of the property of interest.</param>
        public bool Contains(string name)
        {
            // Uses the same current-culture case-insensitive comparison as the string indexer, so
            // Contains(name) is true exactly when this[name] returns non-null.
            if (_isBuiltInProperty)
            {
                foreach (var p in _workbook.BuiltInDocumentProperties)
                {
                    if (String.Equals(p, name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                foreach (var prop in _workbook.CustomDocumentProperties)
                {
                    if (String.Equals(prop.i, name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Remove all document properties in the collection
        /// </summary>
        public void Clear()
        {
            // Clearing built-ins empties the name list and then calls the workbook's atb; unlike
            // RemoveAt, it does not call ResetBuiltInProperty for each name. Clearing custom
            // properties just empties their list.
            if (_isBuiltInProperty)
            {
                _workbook.BuiltInDocumentProperties.Clear();
                _workbook.atb();
            }
            else
            {
                _workbook.CustomDocumentProperties.Clear();
            }
        }

        /// <summary>
        /// Returns the index of the property with a specified name.
        /// </summary>
        /// <param name="name">The name of the property of interest.</param>
        public int IndexOf(string name)
        {
            // Matches with ordinal case-insensitive comparison rather than the current culture,
            // and returns the first match or -1.
            if (_isBuiltInProperty)
            {
                for (int i = 0; i < _workbook.BuiltInDocumentProperties.Count; ++i)
                {
                    if ( String.Equals(_workbook.BuiltInDocumentProperties[i], name, StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                }              
            }
            else {
                for (int i = 0; i < _workbook.CustomDocumentProperties.Count; ++i)
                {
                    if (String.Equals(_workbook.CustomDocumentProperties[i].i, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Removes a property with a specified name from the collection, if present.
        /// </summary>
        /// <param name="name">The name of the property to be removed.</param>
        public void Remove(string name)
        {
            // A name that is not found gives -1, which RemoveAt ignores, so removing an unknown
            // name does nothing. For built-ins, removal also resets the value: Remove("Pages")
            // drops the name and sets the page count to 0.
            int index = this.IndexOf(name);
            this.RemoveAt(index);
        }

        internal void ResetBuiltInProperty(string name) {
            // Restores a built-in field to its type's empty value: strings to string.Empty,
            // numbers to 0, flags to false and dates to DateTime.MinValue. Names are matched
            // case-sensitively, and an unknown name changes nothing.
            if (string.Equals(name, "Template"))
            {
                _workbook.wu = string.Empty;
            }
            else if (string.Equals(name, "NameOfApplication"))
            {
                _workbook.wz = string.Empty;
            }
            else if (string.Equals(name, "Format"))
            {
                _workbook.Format = string.Empty;
            }
            else if (string.Equals(name, "Manager"))
            {
                _workbook.xh = string.Empty;
            }
            else if (string.Equals(name, "Company"))
            {
                _workbook.xi = string.Empty;
            }
            else if (string.Equals(name, "HyperlinkBase"))
            {
                _workbook.xm = string.Empty;
            }
            else if (string.Equals(name, "ApplicationVersion"))
            {
                _workbook.xo = string.Empty;
            }
            else if (string.Equals(name, "Title"))
            {
                _workbook.Title = string.Empty;
            }
            else if (string.Equals(name, "Subject"))
            {
                _workbook.xp = string.Empty;
            }
            else if (string.Equals(name, "Author"))
            {
                _workbook.wn = string.Empty;
            }
            else if (string.Equals(name, "Keywords"))
            {
                _workbook.xq = string.Empty;
            }
            else if (string.Equals(name, "Comments"))
            {
                _workbook.Comments = string.Empty;
            }
            else if (string.Equals(name, "LastSavedBy"))
            {
                _workbook.xr = string.Empty;
            }
            else if (string.Equals(name, "Category"))
            {
                _workbook.xw = string.Empty;
            }
            else if (string.Equals(name, "ContentType"))
            {
                _workbook.xx = string.Empty;
            }
            else if (string.Equals(name, "ContentStatus"))
            {
                _workbook.xy = string.Empty;
            }
            else if (string.Equals(name, "Language"))
            {
                _workbook.xz = string.Empty;
            }
            else if (string.Equals(name, "DocumentVersion"))
            {
                _workbook.ya = string.Empty;
            }
            else if (string.Equals(name, "TotalEditingTime"))
            {
                _workbook.wv = 0;
            }
            else if (string.Equals(name, "Pages"))
            {
                _workbook.ww = 0;
            }
            else if (string.Equals(name, "Words"))
            {
                _workbook.wx = 0;
            }
            else if (string.Equals(name, "Characters"))
            {
                _workbook.wy = 0;
            }
            else if (string.Equals(name, "Security"))
            {
                _workbook.xa = 0;
            }
            else if (string.Equals(name, "Lines"))
            {
                _workbook.xb = 0;
            }
            else if (string.Equals(name, "Paragraphs"))
            {
                _workbook.Paragraphs = 0;
            }
            else if (string.Equals(name, "Slides"))
            {
                _workbook.xc = 0;
            }
            else if (string.Equals(name, "Notes"))
            {
                _workbook.xd = 0;
            }
            else if (string.Equals(name, "HiddenSlides"))
            {
                _workbook.xe = 0;
            }
            else if (string.Equals(name, "MMClips"))
            {
                _workbook.xf = 0;
            }
            else if (string.Equals(name, "CharactersWithSpaces"))
            {
                _workbook.xk = 0;
            }
            else if (string.Equals(name, "RevisionNumber"))
            {
                // RevisionNumber is reset to an empty string rather than 0 because its field is
                // string-typed.
                _workbook.xs = string.Empty;
            }
            else if (string.Equals(name, "ScaleCrop"))
            {
                _workbook.xg = false;
            }
            else if (string.Equals(name, "LinksUpToDate"))
            {
                _workbook.xj = false;
            }
            else if (string.Equals(name, "SharedDoc"))
            {
                _workbook.xl = false;
            }
            else if (string.Equals(name, "HyperlinksChanged"))
            {
                _workbook.xn = false;
            }
            else if (string.Equals(name, "LastPrinted"))
            {
                _workbook.xt = DateTime.MinValue;
            }
            else if (string.Equals(name, "CreatedDate"))
            {
                _workbook.xu = DateTime.MinValue;
            }
            else if (string.Equals(name, "LastSavedTime"))
            {
                _workbook.xv = DateTime.MinValue;
            }
        }


        /// <summary>
        /// Removes the specified document property from the collection.
        /// </summary>
        /// <param name="index">The index of the document property to remove.</param>
        public void RemoveAt(int index)
        {
            // Each list is range-checked on its own, and an invalid index, including the -1 passed
            // by Remove for an unknown name, returns without change.
            if (_isBuiltInProperty)
            {
                if (index < 0 || index >= _workbook.BuiltInDocumentProperties.Count)
                {
                    return;
                }
                // The name is read before removal because ResetBuiltInProperty needs it to pick
                // the field to clear; the field is reset after the name has left the list.
                var name = _workbook.BuiltInDocumentProperties[index];
                _workbook.BuiltInDocumentProperties.RemoveAt(index);
                ResetBuiltInProperty(name);
            }
            else
            {
                if (index < 0 || index >= _workbook.CustomDocumentProperties.Count) {
                    return;
                }
                // Custom removal only drops the model from the list; no workbook field is reset.
                _workbook.CustomDocumentProperties.RemoveAt(index);
            }
        }

        /// <summary>
        /// Shared with the DocumentProperty instances handed out by the indexers, which read and
        /// write the same workbook data.
        /// </summary>
        private WorkbookData _workbook;
        private bool _isBuiltInProperty;
    }
}
