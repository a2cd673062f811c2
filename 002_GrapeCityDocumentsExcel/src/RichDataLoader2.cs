/*
 * Loads rich-value JSON parts from a package into a RichValueTable, then turns entries whose
 * structure is a local or web image into image objects. It also holds the table's list storage and
 * a generic list that tracks item ownership. LoadRichData reads metadata, structures and values,
 * then reads image relationships and web image entries. For each image it passes the bytes to
 * document.Protection and records the returned index. ResolveValues then joins metadata to value
 * to structure, building one result per metadata item. Each read step returns early when its part
 * or its expected array is missing. OwnedList<T> points an item's Owner at itself on insertion and
 * clears it on removal while it still points there.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.Reader;

namespace GrapeCity.Documents.Excel
{
    internal static class RichDataLoader2
    {
        /// <summary>
        /// Entry names passed to package.GetEntry; a missing entry makes the matching read step add
        /// nothing.
        /// </summary>
        private const string MetadataPart = "metadata.json";
        private const string ValuesPart = "richdata/rdrichvalue.json";
        private const string StructuresPart = "richdata/rdrichvaluestructure.json";
        private const string RelationshipsPart = "richdata/richValueRel.json";
        private const string WebImagesPart = "richdata/rdRichValueWebImage.json";

        static RichDataLoader2()
        {
        }

        /// <summary>
        /// ResolveValues must run last because it indexes Values by metadata, Structures by record
        /// row, and the RelIndexes and WebImageIndexes filled by the two image steps.
        /// ValueMetadata, Structures and Values are appended to without being cleared, so their
        /// positions match the JSON arrays only when the table starts empty. RelIndexes,
        /// WebImageIndexes and ResolvedValues are cleared by their own steps.
        /// </summary>
        internal static void LoadRichData(IPackage package, LoadOptions options)
        {
            RichValueTable table = options.RichValues;
            ReadValueMetadata(package.GetEntry(MetadataPart), table);
            ReadStructures(package.GetEntry(StructuresPart), table);
            ReadValues(package.GetEntry(ValuesPart), table);
            ReadImageRelationships(package, options.Document, table);
            ReadWebImages(package, options.Document, table);
            ResolveValues(table);
        }

        /// <summary>
        /// Each object in "valueMetadata" becomes a RangeBounds with FirstIndex from "type" and
        /// LastIndex from "value"; ResolveValues later uses LastIndex as a position in Values.
        /// Non-object items are skipped, so they take no slot and shift later positions.
        /// </summary>
        private static void ReadValueMetadata(IPackageEntry entry, RichValueTable table)
        {
            JsonObject root = ReadJson(entry);
            if (root == null)
            {
                return;
            }
            JsonArray items = root.Entries["valueMetadata"] as JsonArray;
            if (items == null)
            {
                return;
            }
            foreach (object item in items)
            {
                JsonObject itemObject = item as JsonObject;
                if (itemObject != null)
                {
                    // Convert.ToInt32 accepts a JSON number or numeric string here, and a null
                    // field converts to 0.
                    RangeBounds bounds = new RangeBounds()
                    {
                        FirstIndex = Convert.ToInt32(itemObject.Entries["type"]),
                        LastIndex = Convert.ToInt32(itemObject.Entries["value"])
                    };
                    table.ValueMetadata.Add(bounds);
                }
            }
        }

        /// <summary>
        /// Key order is kept because CreateLocalImage and CreateWebImage pair the nth key of a
        /// structure with the nth value of a record.
        /// </summary>
        private static void ReadStructures(IPackageEntry entry, RichValueTable table)
        {
            JsonObject root = ReadJson(entry);
            if (root == null)
            {
                return;
            }
            JsonArray items = root.Entries["structures"] as JsonArray;
            if (items == null)
            {
                return;
            }
            foreach (object item in items)
            {
                JsonObject itemObject = item as JsonObject;
                if (itemObject != null)
                {
                    RichValueStructure structure = new RichValueStructure() { Type = ToText(itemObject.Entries["type"]) };
                    JsonArray keys = itemObject.Entries["keys"] as JsonArray;
                    if (keys != null)
                    {
                        foreach (object key in keys)
                        {
                            JsonObject keyObject = key as JsonObject;
                            if (keyObject != null)
                            {
                                structure.Keys.Add(new RichValueKey2(ToText(keyObject.Entries["name"]), ToText(keyObject.Entries["type"])));
                            }
                        }
                    }
                    table.Structures.Add(structure);
                }
            }
        }

        /// <summary>
        /// Row comes from "s" and is the position in Structures that ResolveValues looks up; each
        /// "v" element is stored as text at its own position so it lines up with the structure's
        /// keys.
        /// </summary>
        private static void ReadValues(IPackageEntry entry, RichValueTable table)
        {
            JsonObject root = ReadJson(entry);
            if (root == null)
            {
                return;
            }
            JsonArray items = root.Entries["values"] as JsonArray;
            if (items == null)
            {
                return;
            }
            foreach (object item in items)
            {
                JsonObject itemObject = item as JsonObject;
                if (itemObject != null)
                {
                    RowRecord record = new RowRecord() { Row = Convert.ToInt32(itemObject.Entries["s"]) };
                    JsonArray values = itemObject.Entries["v"] as JsonArray;
                    if (values != null)
                    {
                        foreach (object value in values)
                        {
                            record.Values.Add(ToText(value));
                        }
                    }
                    table.Values.Add(record);
                }
            }
        }

        /// <summary>
        /// Adds one RelIndexes slot per item in "rels", so a value's "_rvRel:LocalImageIdentifier"
        /// can index it directly. Unusable items add -1 instead of being skipped, which keeps later
        /// positions aligned.
        /// </summary>
        private static void ReadImageRelationships(IPackage package, SpreadsheetDocument document, RichValueTable table)
        {
            table.RelIndexes.Clear();
            JsonObject root = ReadJson(package.GetEntry(RelationshipsPart));
            if (root == null)
            {
                return;
            }
            JsonArray items = root.Entries["rels"] as JsonArray;
            if (items == null)
            {
                return;
            }
            foreach (object item in items)
            {
                JsonObject itemObject = item as JsonObject;
                if (itemObject == null)
                {
                    table.RelIndexes.Add(-1);
                    continue;
                }
                string target = ToText(itemObject.Entries["target"]);
                if (string.IsNullOrEmpty(target))
                {
                    table.RelIndexes.Add(-1);
                    continue;
                }
                // For example, target "../media/image1.png" resolves to "media/image1.png", and
                // "img.png" resolves to "richdata/img.png".
                string path = CombinePath("richdata", target);
                byte[] data = null;
                // A missing entry gives a null stream and an IOException while reading is
                // swallowed; either way data stays null, but the entry is still registered and its
                // index recorded.
                try
                {
                    using (Stream stream = package.GetEntry(path)?.Open())
                    {
                        if (stream != null)
                        {
                            data = XmlEscaping.ReadAllBytes(stream);
                        }
                    }
                }
                catch (IOException)
                {
                }
                // The index returned here, not the position in "rels", is what CreateLocalImage
                // later stores as Id.
                int index = document.Protection.dc.AddValue(new ContentEntry((string)null, data), 1);
                table.RelIndexes.Add(index);
            }
        }

        /// <summary>
        /// Uses the same alignment rule as ReadImageRelationships: one WebImageIndexes slot per
        /// "webImages" item, with -1 for items that are not objects.
        /// </summary>
        private static void ReadWebImages(IPackage package, SpreadsheetDocument document, RichValueTable table)
        {
            table.WebImageIndexes.Clear();
            JsonObject root = ReadJson(package.GetEntry(WebImagesPart));
            if (root == null)
            {
                return;
            }
            JsonArray items = root.Entries["webImages"] as JsonArray;
            if (items == null)
            {
                return;
            }
            foreach (object item in items)
            {
                JsonObject itemObject = item as JsonObject;
                if (itemObject == null)
                {
                    table.WebImageIndexes.Add(-1);
                    continue;
                }
                // A missing or empty "blip" gives a null or empty path, so nothing is read. The
                // entry is still registered with a null Payload and its address.
                string path = CombinePath("richdata", ToText(itemObject.Entries["blip"]));
                byte[] data = null;
                if (!string.IsNullOrEmpty(path))
                {
                    try
                    {
                        using (Stream stream = package.GetEntry(path)?.Open())
                        {
                            if (stream != null)
                            {
                                data = XmlEscaping.ReadAllBytes(stream);
                            }
                        }
                    }
                    catch (IOException)
                    {
                    }
                }
                string address = ToText(itemObject.Entries["address"]);
                int index = document.Protection.db.AddValue(new ContentEntry() { Key = address, Payload = data }, 1);
                table.WebImageIndexes.Add(index);
            }
        }

        /// <summary>
        /// Adds exactly one ResolvedValues entry per ValueMetadata item, so GetResolvedValue(n)
        /// always matches the nth metadata item. The entry is null when the value index or
        /// structure row is out of range, or when the structure type is neither image type.
        /// </summary>
        private static void ResolveValues(RichValueTable table)
        {
            table.ResolvedValues.Clear();
            foreach (RangeBounds bounds in table.ValueMetadata)
            {
                object resolved = null;
                if (bounds.LastIndex >= 0 && bounds.LastIndex < table.Values.Count)
                {
                    RowRecord record = table.Values[bounds.LastIndex];
                    if (record.Row >= 0 && record.Row < table.Structures.Count)
                    {
                        RichValueStructure structure = table.Structures[record.Row];
                        // The comparison is ordinal and case-sensitive: a type of "_webImage"
                        // would not match "_webimage" and would resolve to null.
                        if (string.Equals("_localImage", structure.Type, StringComparison.Ordinal))
                        {
                            resolved = CreateLocalImage(record, structure, table);
                        }
                        else if (string.Equals("_webimage", structure.Type, StringComparison.Ordinal))
                        {
                            resolved = CreateWebImage(record, structure, table);
                        }
                    }
                }
                table.ResolvedValues.Add(resolved);
            }
        }

        /// <summary>
        /// Keys and values are paired by position, the loop stops at the shorter list, and
        /// unrecognised keys are ignored. Example: keys
        /// ["_rvRel:LocalImageIdentifier","CalcOrigin"], values ["0","5"] and RelIndexes [7] give
        /// Id 7 and Rank 5.
        /// </summary>
        private static KeyedValue CreateLocalImage(RowRecord record, RichValueStructure structure, RichValueTable table)
        {
            KeyedValue result = new KeyedValue();
            for (int n = 0; n < structure.Keys.Count && n < record.Values.Count; n++)
            {
                string key = structure.Keys[n].Name;
                string value = record.Values[n];
                switch (key)
                {
                    case "_rvRel:LocalImageIdentifier":
                        int index = Convert.ToInt32(value);
                        // An in-range identifier is mapped through RelIndexes, which may yield -1
                        // for an unusable rel; an out-of-range one is stored as it is.
                        if (index >= 0 && index < table.RelIndexes.Count)
                        {
                            result.Id = table.RelIndexes[index];
                        }
                        else
                        {
                            result.Id = index;
                        }
                        break;
                    case "CalcOrigin":
                        result.Rank = Convert.ToInt32(value);
                        break;
                    case "Text":
                        result.Name = value;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Pairs keys and values by position like CreateLocalImage; fields whose keys are absent
        /// keep whatever ItemProperties starts with.
        /// </summary>
        private static ItemProperties CreateWebImage(RowRecord record, RichValueStructure structure, RichValueTable table)
        {
            ItemProperties result = new ItemProperties();
            for (int n = 0; n < structure.Keys.Count && n < record.Values.Count; n++)
            {
                string key = structure.Keys[n].Name;
                string value = record.Values[n];
                switch (key)
                {
                    case "WebImageIdentifier":
                        int index = Convert.ToInt32(value);
                        // An in-range identifier is mapped through WebImageIndexes; an
                        // out-of-range one is stored as it is.
                        if (index >= 0 && index < table.WebImageIndexes.Count)
                        {
                            result.Index = table.WebImageIndexes[index];
                        }
                        else
                        {
                            result.Index = index;
                        }
                        break;
                    case "CalcOrigin":
                        result.Version = Convert.ToInt32(value);
                        break;
                    case "ComputedImage":
                        // "1", "true" and "TRUE" set IsActive; "0" or any other text clears it.
                        result.IsActive = string.Equals("1", value, StringComparison.Ordinal) || string.Equals(bool.TrueString, value, StringComparison.OrdinalIgnoreCase);
                        break;
                    case "ImageSizing":
                        result.Priority = Convert.ToInt32(value);
                        break;
                    case "ImageHeight":
                        if (!string.IsNullOrEmpty(value))
                        {
                            // Parsing uses the invariant culture, so "12.5" reads as 12.5 on any
                            // locale; null or empty leaves Weight untouched, while non-numeric
                            // text makes double.Parse throw FormatException.
                            result.Weight = new double?(double.Parse(value, CultureInfo.InvariantCulture));
                        }
                        break;
                    case "ImageWidth":
                        if (!string.IsNullOrEmpty(value))
                        {
                            result.Scale = new double?(double.Parse(value, CultureInfo.InvariantCulture));
                        }
                        break;
                    case "Text":
                        result.Label = value;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null both for a null entry and for a root that is not a JSON object, so callers
        /// treat both like a missing part. Lenient mode is set before the first read.
        /// </summary>
        private static JsonObject ReadJson(IPackageEntry entry)
        {
            if (entry == null)
            {
                return null;
            }
            using (JsonReader2 reader = JsonReaderFactory.Create(entry.Open()))
            {
                reader.IsLenient = true;
                reader.Read();
                return reader.ReadValue() as JsonObject;
            }
        }

        /// <summary>
        /// Keeps null as null instead of throwing; anything else becomes its ToString text.
        /// </summary>
        private static string ToText(object value)
        {
            if (value != null)
            {
                return value.ToString();
            }
            return null;
        }

        /// <summary>
        /// Resolves a target against folder. A leading "/" makes the target package-root relative,
        /// and the slash is dropped. Otherwise leading "./" prefixes are removed, then each leading
        /// "../" drops the last segment of folder. Example: folder "richdata" with "../../a.png"
        /// empties basePath on the first step, keeps it empty on the second, and returns "a.png".
        /// </summary>
        private static string CombinePath(string folder, string target)
        {
            if (string.IsNullOrEmpty(target))
            {
                return target;
            }
            if (target.StartsWith("/", StringComparison.Ordinal))
            {
                return target.Substring(1);
            }
            string basePath = folder ?? string.Empty;
            string relative = target;
            // Only "./" prefixes that come before any "../" are removed; a "./" following a "../"
            // stays in relative.
            while (relative.StartsWith("./", StringComparison.Ordinal))
            {
                relative = relative.Substring(2);
            }
            while (relative.StartsWith("../", StringComparison.Ordinal))
            {
                int slash = basePath.LastIndexOf('/');
                basePath = slash >= 0 ? basePath.Substring(0, slash) : string.Empty;
                relative = relative.Substring(3);
            }
            if (!string.IsNullOrEmpty(basePath))
            {
                return basePath + "/" + relative;
            }
            return relative;
        }
    }

    internal partial class RichValueTable
    {
        /// <summary>
        /// Each property returns the live list, so the loader and other callers fill and read the
        /// table directly.
        /// </summary>
        public List<RangeBounds> ValueMetadata
        {
            get { return valueMetadata; }
        }

        public List<RichValueStructure> Structures
        {
            get { return structures; }
        }

        public List<RowRecord> Values
        {
            get { return values; }
        }

        public List<int> RelIndexes
        {
            get { return relIndexes; }
        }

        public List<int> WebImageIndexes
        {
            get { return webImageIndexes; }
        }

        public List<object> ResolvedValues
        {
            get { return resolvedValues; }
        }

        public object GetResolvedValue(int index)
        {
            // The index is 1-based: GetResolvedValue(1) returns ResolvedValues[0], while 0,
            // negatives or indexes past the end return null.
            int position = index - 1;
            if (position < 0 || position >= ResolvedValues.Count)
            {
                return null;
            }
            return ResolvedValues[position];
        }

        private readonly List<RangeBounds> valueMetadata = new List<RangeBounds>();
        private readonly List<RichValueStructure> structures = new List<RichValueStructure>();
        private readonly List<RowRecord> values = new List<RowRecord>();
        private readonly List<int> relIndexes = new List<int>();
        private readonly List<int> webImageIndexes = new List<int>();
        private readonly List<object> resolvedValues = new List<object>();

        /// <summary>
        /// Holds a name, a required flag and a property dictionary created fresh for each instance.
        /// </summary>
        internal class PartRecord
        {
            public string Name;
            public bool IsRequired;

            public Dictionary<string, object> Properties
            {
                get { return properties; }
            }

            private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        }
    }

    /// <summary>
    /// Keeps the Owner of each IOwnedItem element pointing at this list while it is contained;
    /// other elements are stored without ownership tracking.
    /// </summary>
    internal class OwnedList<T> : ItemCollectionBase, IOwnedItem, IList<T>, ICloneable
    {
        private IOwnedItem owner;

        public Type ElementType
        {
            get { return typeof(T); }
        }

        public IOwnedItem Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        public T this[int index]
        {
            get { return items[index]; }
            // The old element is detached before it is replaced, so it does not keep pointing at
            // this list.
            set { Detach(items[index]); items[index] = value; Attach(value); }
        }

        public int Count
        {
            get { return items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        private void Attach(object item)
        {
            IOwnedItem ownedItem = item as IOwnedItem;
            if (ownedItem != null)
            {
                ownedItem.Owner = this;
            }
        }

        /// <summary>
        /// Clears the owner only if it still refers to this list, so an item already moved to
        /// another list keeps its new owner.
        /// </summary>
        private void Detach(object item)
        {
            IOwnedItem ownedItem = item as IOwnedItem;
            if (ownedItem != null && object.ReferenceEquals(ownedItem.Owner, this))
            {
                ownedItem.Owner = null;
            }
        }

        /// <summary>
        /// This non-generic overload casts first, so an item that is not a T throws
        /// InvalidCastException before anything is added.
        /// </summary>
        public void Add(object item)
        {
            items.Add((T)item);
            Attach(item);
        }

        public void Add(T item)
        {
            items.Add(item);
            Attach(item);
        }

        /// <summary>
        /// Unlike Detach, this clears the Owner of every IOwnedItem element without checking what
        /// it points to.
        /// </summary>
        public void Clear()
        {
            foreach (T item in items)
            {
                IOwnedItem ownedItem = item as IOwnedItem;
                if (ownedItem != null)
                {
                    ownedItem.Owner = null;
                }
            }
            items.Clear();
        }

        /// <summary>
        /// ICloneable elements are cloned into the copy. Other elements are shared, and because Add
        /// attaches them, their Owner moves to the copy while they also stay in this list. The
        /// copy's own Owner is left unset.
        /// </summary>
        public object Clone()
        {
            OwnedList<T> copy = new OwnedList<T>();
            foreach (T item in this)
            {
                ICloneable cloneable = item as ICloneable;
                if (cloneable != null)
                {
                    copy.Add((T)cloneable.Clone());
                }
                else
                {
                    copy.Add(item);
                }
            }
            return copy;
        }

        public bool Contains(T item)
        {
            return items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        public int IndexOf(T item)
        {
            return items.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            items.Insert(index, item);
            Attach(item);
        }

        /// <summary>
        /// Detach runs before removal, even when the item is absent; that only matters if the
        /// absent item's owner is this list.
        /// </summary>
        public bool Remove(T item)
        {
            Detach(item);
            return items.Remove(item);
        }

        /// <summary>
        /// An out-of-range index throws at items[index] before any owner or list change.
        /// </summary>
        public void RemoveAt(int index)
        {
            Detach(items[index]);
            items.RemoveAt(index);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        /// <summary>
        /// An empty list returns 0; otherwise the hash is the count XORed with each non-null
        /// element's hash. Order does not matter: count 2 with element hashes 5 and 3 gives 2^5^3 =
        /// 4 either way. Equal lists therefore always hash equally.
        /// </summary>
        public override int GetHashCode()
        {
            if (items.Count == 0)
            {
                return 0;
            }
            int hash = items.Count.GetHashCode();
            foreach (T item in items)
            {
                if (item != null)
                {
                    hash ^= item.GetHashCode();
                }
            }
            return hash;
        }

        /// <summary>
        /// Requires the exact same runtime type, then the same count and object.Equals element by
        /// element in order, so a subclass instance never compares equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != GetType())
            {
                return false;
            }
            OwnedList<T> other = obj as OwnedList<T>;
            if (Count != other.Count)
            {
                return false;
            }
            for (int i = 0; i < items.Count; i++)
            {
                if (!object.Equals(items[i], other.items[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Backing storage that every member reads and writes.
        /// </summary>
        private readonly List<T> items = new List<T>();
    }
}
