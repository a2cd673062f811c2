/*
 * Gives stored ContentEntry values short string ids and keeps the text behind each id. LookupText
 * and LookupStyleText take an index from a KeyedValue or ItemProperties and read the entry through
 * Protection.dc or Protection.db on first use. They cache the id, so later lookups for that index
 * return the same id. GetEntries exposes the id-to-text map, where each text is either an entry's
 * key or a data URI of its payload. Reset must run first: with no document the reads return null
 * and lookups find nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    internal class StringCache
    {
        private readonly Dictionary<string, string> entries = new Dictionary<string, string>();
        private readonly Dictionary<int, string> textByIndex = new Dictionary<int, string>();
        private readonly Dictionary<int, string> styleTextByIndex = new Dictionary<int, string>();
        private SpreadsheetDocument document;
        public void Reset(SpreadsheetDocument document)
        {
            this.document = document;
            this.entries.Clear();
            this.textByIndex.Clear();
            this.styleTextByIndex.Clear();
        }

        /// <summary>
        /// An entry with no usable text gets no id and the index stays uncached, so a later lookup
        /// reads the entry again.
        /// </summary>
        public void CacheTextByIndex(int index, ContentEntry entry)
        {
            var id = CreateEntry(entry);
            if (!string.IsNullOrEmpty(id))
            {
                this.textByIndex[index] = id;
            }
        }

        public void CacheStyleTextByIndex(int index, ContentEntry entry)
        {
            if (index < 0)
            {
                return;
            }

            var id = CreateEntry(entry);
            if (!string.IsNullOrEmpty(id))
            {
                this.styleTextByIndex[index] = id;
            }
        }


        public string LookupText(KeyedValue value)
        {
            if (value == null || value.Id < 0)
            {
                return null;
            }

            if (!this.textByIndex.ContainsKey(value.Id))
            {
                var entry = this.GetTextEntry(value.Id);

                if (entry != null)
                {
                    this.CacheTextByIndex(value.Id, entry);
                }
            }

            if (!this.textByIndex.TryGetValue(value.Id, out var result))
            {
                return null;
            }

            return result;
        }

        public string LookupStyleText(ItemProperties properties)
        {
            if (properties == null || properties.Index < 0)
            {
                return null;
            }

            if (!this.styleTextByIndex.ContainsKey(properties.Index))
            {
                var entry = this.GetStyleEntry(properties.Index);

                if (entry != null)
                {
                    this.CacheStyleTextByIndex(properties.Index, entry);
                }
            }

            if (!this.styleTextByIndex.TryGetValue(properties.Index, out var result))
            {
                return null;
            }

            return result;
        }

        public bool HasEntries()
        {
            return this.entries.Count > 0;
        }

        public IEnumerable<KeyValuePair<string, string>> GetEntries()
        {
            return this.entries;
        }

        public bool HasTextAt(int index)
        {
            return this.textByIndex.ContainsKey(index);
        }

        public bool HasStyleTextAt(int index)
        {
            return this.styleTextByIndex.ContainsKey(index);
        }

        private string CreateEntry(ContentEntry entry)
        {

            var text = GetSourceText(entry);
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            var id = NewEntryId();
            this.entries[id] = text;
            return id;
        }

        /// <summary>
        /// A compressed entry with a key is represented by the key itself. Otherwise the payload is
        /// passed to ImageDataUris.ToDataUriIfKnown, and a null or empty payload gives null.
        /// </summary>
        private static string GetSourceText(ContentEntry entry)
        {
            if (entry == null)
            {
                return null;
            }

            if (entry.IsCompressed && !string.IsNullOrEmpty(entry.Key))
            {
                return entry.Key;
            }

            var payload = entry.Payload;
            if (payload == null || payload.Length == 0)
            {
                return null;
            }

            return ImageDataUris.ToDataUriIfKnown(payload);
        }

        /// <summary>
        /// Takes the first 16 of the 32 hex digits of a new GUID and draws again while the id is
        /// already in entries, so ids stay unique within the cache.
        /// </summary>
        private string NewEntryId()
        {
            string id;
            do
            {
                id = Guid.NewGuid().ToString("N");
                if (id.Length > 16)
                {
                    id = id.Substring(0, 16);
                }
            } while (this.entries.ContainsKey(id));

            return id;
        }

        private ContentEntry GetTextEntry(int index)
        {
            if (this.document == null || this.document.Protection == null || index < 0 || index >= this.document.Protection.dc.Count)
            {
                return null;
            }

            return this.document.Protection.dc.GetValue(index) as ContentEntry;
        }

        private ContentEntry GetStyleEntry(int index)
        {
            if (this.document == null || this.document.Protection == null)
            {
                return null;
            }

            // The count check and GetValue run inside one lock on WebRequestHandlers.SyncRoot;
            // GetTextEntry reads without a lock.
            lock (WebRequestHandlers.SyncRoot)
            {
                if (index < 0 || index >= this.document.Protection.db.Count)
                {
                    return null;
                }

                return this.document.Protection.db.GetValue(index) as ContentEntry;
            }
        }
    }
}
