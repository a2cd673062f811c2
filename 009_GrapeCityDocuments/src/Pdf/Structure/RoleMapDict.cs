/*
 * Presents a RoleMap PDF dictionary as a string-to-string dictionary. Reads go through TryGetValue
 * and the enumerator, which resolve each entry and pass over any whose value is not a name, so
 * Keys, Values, Count and Contains see only name-to-name entries. Writes turn both strings into
 * PdfName objects in the wrapped dictionary and set its Changed flag.
 */
using System.Collections;
using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf.Structure
{
    /// <summary>
    /// The RoleMap of a structure tree root (PDF 1.7, 14.7.3): each key is a structure type used
    /// in the document, its value the (standard) type it stands for; both are names.
    /// </summary>
    internal class RoleMapDict : PdfDictWrapper, IDictionary<string, string>
    {
        internal RoleMapDict(IPdfDict dict) : base(dict)
        {
        }

        /// <summary>The wrapper of a RoleMap dictionary read from a file.</summary>
        internal static RoleMapDict Load(EldeRaDocument doc, IPdfDict dict) => new RoleMapDict(dict);

        private IDictionary<PdfName, IPdfObject> Entries => m_PdfObject.Dict;

        /// <summary>Gets the dictionary the map stands for (its entries as PDF objects).</summary>
        internal IPdfDict PdfDict => m_PdfObject;

        public string this[string key]
        {
            // Throws KeyNotFoundException for a missing key and also for a key whose value is not
            // a name.
            get => TryGetValue(key, out var value) ? value : throw new KeyNotFoundException(key);
            set
            {
                // Replaces any existing value, whatever its kind.
                Entries[PdfName.GetOrCreate(key)] = PdfName.GetOrCreate(value);
                m_PdfObject.Changed = true;
            }
        }

        public ICollection<string> Keys
        {
            get
            {
                var keys = new List<string>();
                foreach (var kv in this)
                    keys.Add(kv.Key);
                return keys;
            }
        }

        public ICollection<string> Values
        {
            get
            {
                var values = new List<string>();
                foreach (var kv in this)
                    values.Add(kv.Value);
                return values;
            }
        }

        /// <summary>
        /// Found by enumerating, so it costs a full pass. It can be smaller than the raw entry
        /// count when some values are not names.
        /// </summary>
        public int Count
        {
            get
            {
                int count = 0;
                foreach (var kv in this)
                    count++;
                return count;
            }
        }

        public bool IsReadOnly => false;

        public void Add(string key, string value)
        {
            // Only an existing name value blocks the add. A key holding some other kind of object
            // is overwritten by the indexer.
            if (ContainsKey(key))
                throw new System.ArgumentException(key, nameof(key));
            this[key] = value;
        }

        public void Add(KeyValuePair<string, string> item) => Add(item.Key, item.Value);

        public void Clear()
        {
            // Tests the raw entries, so a map holding only non-name entries is still cleared and
            // marked changed.
            if (Entries.Count == 0)
                return;
            Entries.Clear();
            m_PdfObject.Changed = true;
        }

        public bool Contains(KeyValuePair<string, string> item) => TryGetValue(item.Key, out var value) && value == item.Value;

        public bool ContainsKey(string key) => TryGetValue(key, out _);

        public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
        {
            foreach (var kv in this)
                array[arrayIndex++] = kv;
        }

        public bool Remove(string key)
        {
            // A key whose value is not a name is reported as missing and left in place.
            if (!ContainsKey(key))
                return false;
            Entries.Remove(PdfName.GetOrCreate(key));
            m_PdfObject.Changed = true;
            return true;
        }

        public bool Remove(KeyValuePair<string, string> item) => Contains(item) && Remove(item.Key);

        /// <summary>Gets the type a key stands for; entries whose value is no name are not roles.</summary>
        public bool TryGetValue(string key, out string value)
        {
            value = null;
            // A null key returns false before PdfName.GetOrCreate is reached.
            if (key == null || !Entries.TryGetValue(PdfName.GetOrCreate(key), out var obj))
                return false;
            // Resolve lets a value stored as a reference to a name count as a role.
            if (!(obj.Resolve() is PdfName name))
                return false;
            value = name.Value;
            return true;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            foreach (var kv in Entries)
                if (kv.Value?.Resolve() is PdfName name)
                    yield return new KeyValuePair<string, string>(kv.Key.Value, name.Value);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
