/*
 * Presents a PDF dictionary of class names to attribute objects as a string-keyed dictionary of
 * AttrCollection values. String keys are turned into PdfName keys on each call. Raw entries become
 * AttrCollection objects on first read through TryGetValue. The indexer, Values, CopyTo and
 * enumeration all read through TryGetValue, so reading them converts every entry. Only the indexer
 * setter, Add, Clear and Remove mark the underlying object as changed.
 */
using System.Collections;
using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Structure
{
    /// <summary>
    /// The ClassMap of a structure tree root (PDF 1.7, 14.7.5.2): each key is an attribute class
    /// name, its value the attribute object or array of attribute objects of that class.
    /// </summary>
    internal class ClassMapDict : PdfDictWrapper, IDictionary<string, AttrCollection>
    {
        /// <summary>
        /// Stays null when the map is built through the internal constructor; it is handed to
        /// AttrCollection.FromDict when an entry is converted.
        /// </summary>
        private readonly EldeRaDocument m_Doc;

        internal ClassMapDict(IPdfDict dict) : this(null, dict)
        {
        }

        private ClassMapDict(EldeRaDocument doc, IPdfDict dict) : base(dict)
        {
            m_Doc = doc;
        }

        /// <summary>The wrapper of a ClassMap dictionary read from a file.</summary>
        internal static ClassMapDict Load(EldeRaDocument doc, IPdfDict dict) => new ClassMapDict(doc, dict);

        private IDictionary<PdfName, IPdfObject> Entries => m_PdfObject.Dict;

        /// <summary>Gets the dictionary the map stands for (its entries as PDF objects).</summary>
        internal IPdfDict PdfDict => m_PdfObject;

        public AttrCollection this[string key]
        {
            // A null key also ends here, because TryGetValue returns false for null.
            get => TryGetValue(key, out var value) ? value : throw new KeyNotFoundException(key);
            set
            {
                // The AttrCollection itself becomes the entry's value, replacing any raw object
                // stored under that name.
                Entries[PdfName.GetOrCreate(key)] = value;
                m_PdfObject.Changed = true;
            }
        }

        public ICollection<string> Keys
        {
            get
            {
                // A fresh list is built on each call, so editing it does not change the map.
                var keys = new List<string>();
                foreach (var key in Entries.Keys)
                    keys.Add(key.Value);
                return keys;
            }
        }

        public ICollection<AttrCollection> Values
        {
            get
            {
                var values = new List<AttrCollection>();
                // Reading values through the enumerator converts each raw entry in place.
                foreach (var kv in this)
                    values.Add(kv.Value);
                return values;
            }
        }

        public int Count => Entries.Count;

        public bool IsReadOnly => false;

        public void Add(string key, AttrCollection value)
        {
            if (ContainsKey(key))
                throw new System.ArgumentException(key, nameof(key));
            // The indexer setter also sets the changed flag.
            this[key] = value;
        }

        public void Add(KeyValuePair<string, AttrCollection> item) => Add(item.Key, item.Value);

        public void Clear()
        {
            // Returning early leaves the changed flag untouched when there is nothing to remove.
            if (Entries.Count == 0)
                return;
            Entries.Clear();
            m_PdfObject.Changed = true;
        }

        /// <summary>
        /// The lookup may first convert a raw entry into a new collection, which is then compared
        /// with item.Value.
        /// </summary>
        public bool Contains(KeyValuePair<string, AttrCollection> item) => TryGetValue(item.Key, out var value) && value == item.Value;

        /// <summary>
        /// A null key gives false instead of an exception.
        /// </summary>
        public bool ContainsKey(string key) => key != null && Entries.ContainsKey(PdfName.GetOrCreate(key));

        public void CopyTo(KeyValuePair<string, AttrCollection>[] array, int arrayIndex)
        {
            // Enumeration converts the entries, so the array receives AttrCollection objects.
            foreach (var kv in this)
                array[arrayIndex++] = kv;
        }

        public bool Remove(string key)
        {
            if (key == null || !Entries.Remove(PdfName.GetOrCreate(key)))
                return false;
            m_PdfObject.Changed = true;
            return true;
        }

        /// <summary>
        /// The pair is removed only when its value matches the one stored.
        /// </summary>
        public bool Remove(KeyValuePair<string, AttrCollection> item) => Contains(item) && Remove(item.Key);

        /// <summary>
        /// Gets the attributes of a class. The collection made from the file's entry takes the
        /// entry's place (without marking a change), so edits to it are saved.
        /// </summary>
        public bool TryGetValue(string key, out AttrCollection value)
        {
            value = null;
            if (key == null)
                return false;
            var name = PdfName.GetOrCreate(key);
            if (!Entries.TryGetValue(name, out var obj))
                return false;
            value = obj as AttrCollection;
            // When the entry is still a raw PDF object, it is read into a collection and stored
            // back in its place.
            if (value == null)
            {
                value = AttrCollection.FromDict(m_Doc, m_PdfObject, name);
                Entries[name] = value;
            }
            return true;
        }

        public IEnumerator<KeyValuePair<string, AttrCollection>> GetEnumerator()
        {
            // TryGetValue may replace entries during the loop, so the keys are first copied to a
            // list.
            foreach (var key in new List<PdfName>(Entries.Keys))
                if (TryGetValue(key.Value, out var value))
                    yield return new KeyValuePair<string, AttrCollection>(key.Value, value);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
