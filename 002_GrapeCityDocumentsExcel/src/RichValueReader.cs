/*
 * Builds and reads the rich-value tables behind spreadsheet cells, alongside plain data holders
 * and a loader for embedded resources. On the writing side, objects are first registered with
 * GetOrAddObject. BuildRecords then turns each registered error, web image, local image or
 * RichValueRecord into a positional list of strings, which it pairs with a deduplicated type
 * descriptor, and adds default metadata when none is copied in. On the reading side,
 * RichValueReader turns a table's stored string records back into typed property values by walking
 * the descriptors in order. It resolves references to other records, property bags and arrays
 * lazily, caches each result by index, and redirects linked-entity records to their core records.
 * The writer and reader agree only by position, so a descriptor's property order must match the
 * order in which its record's strings are written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Holds a version number next to a list of cell styles; nothing in this code reads or fills
    /// it.
    /// </summary>
    internal class StyleBundle
    {
        public int Version;

        public List<GrapeCity.Documents.Excel.Core.Style.CellStyle> Styles = new List<GrapeCity.Documents.Excel.Core.Style.CellStyle>();
    }
    /// <summary>
    /// Groups an image, a table section, a size and a range with an index and a layout kind;
    /// nothing in this code reads or fills it.
    /// </summary>
    internal class SheetPackage
    {
        public ImagePart Image;

        public TableSection Table;

        public SizeInfo Size;

        public RangeInfo Range;

        public int Index;

        public RelationTargetKind Layout;
    }

    internal class RangeInfo
    {
        public int Start;

        public int End;

        public PartKind Limits;
    }

    internal class SizeInfo
    {
        public int Width;

        public int Height;
    }
    /// <summary>
    /// Holds image bytes, a preview, pixel sizes and storage flags, together with a list of item
    /// entries.
    /// </summary>
    internal class ImagePart
    {
        public int Id;

        public string Name;

        public int PixelWidth;

        public int PixelHeight;

        public byte[] Data;
        public byte[] PreviewData;

        public bool IsEmbedded;

        public bool IsLinked;
        public bool IsCompressed;

        public bool IsDefault;

        public List<ItemEntry> Items = new List<ItemEntry>();
    }
    internal class TableSection
    {
        public int RowCount;

        public int ColumnCount;

        public List<ItemEntry> Entries = new List<ItemEntry>();

        public ObjectKind Header;
    }

    internal class ItemEntry
    {
        public int Index;

        public bool IsSelected;
    }
    
    internal class DisplayOptions
    {
        public string Title;

        public int Level;

        public bool IsVisible;

        public bool IsReadOnly;

        public bool IsEnabled;

        public bool IsPrintable;

        public bool ShowGridlines;

        public bool ShowHeaders;

        public bool AllowResize;

        public bool AllowFilter;

        public bool IsFrozen;

        public bool IsExpanded;
        public bool IsCollapsed;
    }
internal class TextEntryBase
{
    public string Key;

    public string Value;
}

/// <summary>
/// Text entry whose key is preset by the constructor, so each instance starts with the same key and
/// an empty permission list.
/// </summary>
internal class ProtectionRecord : TextEntryBase
{
    public List<PermissionFlags> Permissions = new List<PermissionFlags>();

    public ProtectionRecord()
    {
        Key = "XLDAPR";
    }
}
internal class PermissionFlags
{
    public bool CanRead;

    public bool CanWrite;
}internal class IndexHolder
{
    public int Position;
}

    /// <summary>
    /// Opens resources embedded in the assembly that contains this class.
    /// </summary>
    internal class EmbeddedResourceLoader : ResourceLoaderBase
    {
        /// <summary>
        /// The static constructor creates the single instance, which only this class can do because
        /// its constructor is private, and stores it in b.
        /// </summary>
        static EmbeddedResourceLoader()
        {
            b = new EmbeddedResourceLoader();
        }

        private EmbeddedResourceLoader()
        {
        }

        /// <summary>
        /// Has an empty body on purpose: calling a static method runs the static constructor if it
        /// has not run yet. NoInlining keeps the call from being optimized away, so callers can use
        /// this method to force the instance to exist.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void EnsureInitialized()
        {
        }

        /// <summary>
        /// Looks the name up among the assembly's manifest resources and returns null when no
        /// resource has that name.
        /// </summary>
        public override Stream OpenResource(string a)
        {
            return typeof(EmbeddedResourceLoader).Assembly.GetManifestResourceStream(a);
        }
    }
    internal partial class RichValueTable
    {
        /// <summary>
        /// Registered objects in insertion order; an object's position here is the index
        /// GetOrAddObject hands out.
        /// </summary>
        private List<object> objects = new List<object>();

        /// <summary>
        /// Reverse lookup from object to position, kept in step with objects so that registering
        /// the same object twice yields one entry.
        /// </summary>
        private Dictionary<object, int> objectIndices = new Dictionary<object, int>();

        public List<CellRecord> Cells;

        public List<ValueDescriptor> ValueTypes;

        /// <summary>The value types of the cell blocks (ValueTypes; ReferenceTypes keeps the property bags'), made empty when none were read.</summary>
        public List<ValueDescriptor> job
        {
            get
            {
                if (ValueTypes == null)
                {
                    ValueTypes = new List<ValueDescriptor>();
                }
                return ValueTypes;
            }
        }

        public MetadataSet Metadata;

        public List<RichArrayDescriptor> RichValues;

        public List<ValueDescriptor> ReferenceTypes;

        public List<List<ArrayItem>> ArrayValues;

        public List<StringListRecord> PropertyBagRefs;

        public string SourceId;

        public object GetObjectAt(int a)
        {
            return objects[a];
        }

        /// <summary>
        /// Returns the existing index when the dictionary's default equality finds the object
        /// already registered, otherwise appends it. Example: registering A, B, then A again
        /// returns 0, 1, 0, and objects holds two items.
        /// </summary>
        public int GetOrAddObject(object a)
        {
            int k = 0;
            if (objectIndices.TryGetValue(a, out k))
            {
                return k;
            }

            k = objects.Count;
            objects.Add(a);
            objectIndices.Add(a, k);

            return k;
        }

        /// <summary>
        /// Rebuilds Cells, ValueTypes and Metadata from scratch out of the registered objects and
        /// returns the index of each cell record created. An error kind that AddError does not
        /// handle produces no record and no entry in the result, so result positions can fall
        /// behind object positions. The optional table supplies metadata and a source id to carry
        /// over.
        /// </summary>
        public List<int> BuildRecords(RichValueTable a = null)
        {
            List<int> klist = new List<int>();
            // With nothing registered, returns an empty list and leaves the previous Cells,
            // ValueTypes and Metadata untouched.
            if (objects == null || objects.Count == 0)
            {
                return klist;
            }

            // These collections are replaced rather than cleared, so records and descriptors from
            // an earlier build never mix with the new ones.
            ValueTypes = new List<ValueDescriptor>();

            Cells = new List<CellRecord>();

            Metadata = null;

            // The serializer receives this table, so records it produces for RichValueRecord
            // objects become part of the same build.
            RichValueSerializer stockHandler = new RichValueSerializer(this);

            foreach (var value in objects)
            {
                int key = -1;
                // The descriptor is registered before the record is written, because the record
                // stores its index. For a RichValueRecord this is -1 and the serializer handles that
                // value.
                int num2 = GetDescriptorIndex(value);
                if (value is CalcError)
                {
                    key = AddError(value, num2);
                }
                else
                {
                    WebImageValue iconSet = value as WebImageValue;
                    if (iconSet != null)
                    {
                        key = AddWebImage(num2, iconSet);
                    }
                    else
                    {
                        LocalImageValue localImage = value as LocalImageValue;
                        if (localImage != null)
                        {
                            key = AddLocalImage(num2, localImage);
                        }
                        else
                        {
                            RichValueRecord stockValue = value as RichValueRecord;
                            if (stockValue != null)
                            {
                                key = stockHandler.GetEntityIndex(stockValue);
                            }
                        }
                    }
                }

                // A negative key means no record was written for this object, so it is left out of
                // the result.
                if (key >= 0)
                {
                    klist.Add(key);
                }
            }

            // Copying runs after the loop, so metadata from the other table replaces the cleared
            // Metadata before the check below decides whether defaults are needed.
            CopyMetadataFrom(a);

            // Default metadata is generated only when at least one record exists and nothing
            // non-empty was copied in.
            if (this.Cells != null && this.Cells.Count > 0 && (this.Metadata == null || this.Metadata.IsEmpty))
            {
                this.BuildMetadata();
            }

            return klist;
        }

        /// <summary>
        /// A null source table leaves Metadata as it is. A source with empty or missing metadata
        /// still passes on its SourceId.
        /// </summary>
        private void CopyMetadataFrom(RichValueTable a)
        {
            if (a == null)
            {
                return;
            }
            // Metadata is cloned deeply, so later edits to either table do not reach the other.
            if (a.Metadata != null && !a.Metadata.IsEmpty)
            {
                Metadata = a.Metadata.Clone();
            }
            SourceId = a.SourceId;
        }

        /// <summary>
        /// Writes the strings in exactly the order CreateWebImage lists properties for the same
        /// value, so each string lands under the right property name. Returns the new record's
        /// index.
        /// </summary>
        private int AddWebImage(int a, WebImageValue b)
        {
            CellRecord richValue = new CellRecord(a);
            richValue.Values.Add(b.i.ToString());
            richValue.Values.Add(b.CalcOrigin.ToString());
            richValue.Values.Add(b.IsComputed ? "1" : "0");
            // When l is 3, the optional m value goes before the l value and the optional n value
            // after it. This matches the ImageHeight, ImageSizing, ImageWidth order in
            // CreateWebImage. In every other case, only l is written in the ImageSizing slot.
            if (b.l == 3)
            {
                if (b.m.HasValue)
                {
                    richValue.Values.Add(b.m.ToString());
                }
                richValue.Values.Add(b.l.ToString());
                if (b.n.HasValue)
                {
                    richValue.Values.Add(b.n.ToString());
                }
            }
            else
            {
                richValue.Values.Add(b.l.ToString());
            }
            // Text is written only when present, in step with the optional Text property of the
            // descriptor.
            if (b.o != null)
            {
                richValue.Values.Add(b.o);
            }
            this.Cells.Add(richValue);
            return this.Cells.Count - 1;
        }

        /// <summary>
        /// Mirrors CreateLocalImage: identifier, CalcOrigin, then Text only when f is set. Returns
        /// the new record's index.
        /// </summary>
        private int AddLocalImage(int a, LocalImageValue b)
        {
            CellRecord richValue = new CellRecord(a);
            richValue.Values.Add(b.d.ToString());
            richValue.Values.Add(b.CalcOrigin.ToString());
            if (b.f != null)
            {
                richValue.Values.Add(b.f);
            }
            this.Cells.Add(richValue);
            return this.Cells.Count - 1;
        }

        /// <summary>
        /// Writes the two integers the _error descriptor expects, errorType then subType, for the
        /// five error kinds handled here. Every other error returns -1 and writes nothing, although
        /// its descriptor has already been registered by GetDescriptorIndex.
        /// </summary>
        private int AddError(object a, int b)
        {
            if ((CalcError)a == CalcError.Spill)
            {
                CellRecord richValue = new CellRecord(b);
                richValue.Values.Add("8");
                richValue.Values.Add("0");
                Cells.Add(richValue);
                return Cells.Count - 1;
            }

            if ((CalcError)a == CalcError.Calc)
            {
                CellRecord richValue2 = new CellRecord(b);
                richValue2.Values.Add("13");
                richValue2.Values.Add("0");
                Cells.Add(richValue2);
                return Cells.Count - 1;
            }

            if ((CalcError)a == CalcError.Busy)
            {
                CellRecord richValue3 = new CellRecord(b);
                richValue3.Values.Add("15");
                richValue3.Values.Add("0");
                Cells.Add(richValue3);
                return Cells.Count - 1;
            }

            if ((CalcError)a == CalcError.Connect)
            {
                CellRecord richValue4 = new CellRecord(b);
                richValue4.Values.Add("9");
                richValue4.Values.Add("0");
                Cells.Add(richValue4);
                return Cells.Count - 1;
            }

            // Blocked is the only kind here whose second value is not "0".
            if ((CalcError)a == CalcError.Blocked)
            {
                CellRecord richValue5 = new CellRecord(b);
                richValue5.Values.Add("10");
                richValue5.Values.Add("13");
                Cells.Add(richValue5);
                return Cells.Count - 1;
            }

            return -1;
        }

        /// <summary>
        /// Replaces the entry list with a fixed set of ten named entries but keeps any existing
        /// Extensions when Metadata already exists.
        /// </summary>
        internal void BuildMetadata()
        {
            if (Metadata == null)
            {
                Metadata = new MetadataSet();
            }

            Metadata.Entries = new List<MetadataEntry>();

            // _Self is the only entry that also carries ExcludeFromFile; each of the ten entries
            // carries ExcludeFromCalcComparison.
            MetadataEntry item = new MetadataEntry("_Self");
            item.Attributes.Add(new MetadataAttribute("ExcludeFromFile", "1"));
            item.Attributes.Add(new MetadataAttribute("ExcludeFromCalcComparison", "1"));
            Metadata.Entries.Add(item);
            item = new MetadataEntry("_DisplayString");
            item.Attributes.Add(new MetadataAttribute("ExcludeFromCalcComparison", "1"));
            Metadata.Entries.Add(item);
            item = new MetadataEntry("_Flags");
            item.Attributes.Add(new MetadataAttribute("ExcludeFromCalcComparison", "1"));
            Metadata.Entries.Add(item);
            item = new MetadataEntry("_Format");
            item.Attributes.Add(new MetadataAttribute("ExcludeFromCalcComparison", "1"));
            Metadata.Entries.Add(item);
            item = new MetadataEntry("_SubLabel");
            item.Attributes.Add(new MetadataAttribute("ExcludeFromCalcComparison", "1"));
            Metadata.Entries.Add(item);
            item = new MetadataEntry("_Attribution");
            item.Attributes.Add(new MetadataAttribute("ExcludeFromCalcComparison", "1"));
            Metadata.Entries.Add(item);
            item = new MetadataEntry("_Icon");
            item.Attributes.Add(new MetadataAttribute("ExcludeFromCalcComparison", "1"));
            Metadata.Entries.Add(item);
            item = new MetadataEntry("_Display");
            item.Attributes.Add(new MetadataAttribute("ExcludeFromCalcComparison", "1"));
            Metadata.Entries.Add(item);
            item = new MetadataEntry("_CanonicalPropertyNames");
            item.Attributes.Add(new MetadataAttribute("ExcludeFromCalcComparison", "1"));
            Metadata.Entries.Add(item);
            item = new MetadataEntry("_ClassificationId");
            item.Attributes.Add(new MetadataAttribute("ExcludeFromCalcComparison", "1"));
            Metadata.Entries.Add(item);
        }

        /// <summary>
        /// Picks the descriptor for the object's kind and returns its index in ValueTypes. Objects
        /// of any other kind, including RichValueRecord, return -1 and add no descriptor.
        /// </summary>
        private int GetDescriptorIndex(object a)
        {
            if (a is CalcError)
            {
                return AddDescriptor(ValueDescriptor.ErrorDescriptor);
            }

            WebImageValue ics = a as WebImageValue;
            if (ics != null)
            {
                return AddDescriptor(ValueDescriptor.CreateWebImage(ics));
            }

            LocalImageValue il = a as LocalImageValue;
            if (il != null)
            {
                return AddDescriptor(ValueDescriptor.CreateLocalImage(il));
            }

            return -1;
        }

        /// <summary>
        /// Deduplicates by ValueDescriptor.Equals, so two web images with the same optional parts
        /// share one descriptor. Example: a web image with Text and another without Text yield two
        /// descriptors, at indices 0 and 1.
        /// </summary>
        private int AddDescriptor(ValueDescriptor a)
        {
            // A linear scan keeps descriptors in the order they were first needed, which is the
            // order their indices were handed out.
            int num = ValueTypes.FindIndex((ValueDescriptor c) => c.Equals(a));
            if (num == -1)
            {
                ValueTypes.Add(a);

                return ValueTypes.Count - 1;
            }
            return num;
        }
    }

    /// <summary>
    /// One stored value: the index of its descriptor and its property values as strings, in
    /// descriptor property order.
    /// </summary>
    internal class CellRecord
    {
        public int DescriptorIndex;

        public string Label;
        public List<string> Values = new List<string>();

        public CellRecord()
        {
        }

        public CellRecord(int a)
        {
            DescriptorIndex = a;
        }
    }

    /// <summary>
    /// Named type of a rich value: an ordered list of property names with type codes, which
    /// ParseDataKind reads back.
    /// </summary>
    internal class ValueDescriptor
    {
        public string Name;
        public List<PropertyDescriptor> Properties = new List<PropertyDescriptor>();

        public ValueDescriptor()
        {
        }

        public ValueDescriptor(string a)
        {
            Name = a;
        }

        /// <summary>
        /// Builds a fresh instance on each access, so changes made by one caller do not reach the
        /// next; AddDescriptor still deduplicates copies by value.
        /// </summary>
        public static ValueDescriptor ErrorDescriptor => new ValueDescriptor("_error")
        {
            Properties = {
                new PropertyDescriptor("errorType", "i"),
                new PropertyDescriptor("subType", "i")
            }
        };

        /// <summary>
        /// The property list depends on the value, because which optional properties appear varies
        /// per image; AddWebImage must write values in this same order. ImageHeight and ImageWidth
        /// get a null code, which ParseDataKind reads back as RealNumber.
        /// </summary>
        public static ValueDescriptor CreateWebImage(WebImageValue a)
        {
            ValueDescriptor richValueType = new ValueDescriptor("_webimage");
            richValueType.Properties.Add(new PropertyDescriptor("WebImageIdentifier", "i"));
            richValueType.Properties.Add(new PropertyDescriptor("CalcOrigin", "i"));
            richValueType.Properties.Add(new PropertyDescriptor("ComputedImage", "b"));
            if (a.l == 3)
            {
                if (a.m.HasValue)
                {
                    richValueType.Properties.Add(new PropertyDescriptor("ImageHeight", null));
                }

                richValueType.Properties.Add(new PropertyDescriptor("ImageSizing", "i"));
                if (a.n.HasValue)
                {
                    richValueType.Properties.Add(new PropertyDescriptor("ImageWidth", null));
                }
            }
            else
            {
                richValueType.Properties.Add(new PropertyDescriptor("ImageSizing", "i"));
            }
            if (a.o != null)
            {
                richValueType.Properties.Add(new PropertyDescriptor("Text", "s"));
            }
            return richValueType;
        }

        public static ValueDescriptor CreateLocalImage(LocalImageValue a)
        {
            ValueDescriptor richValueType = new ValueDescriptor("_localImage");
            richValueType.Properties.Add(new PropertyDescriptor("_rvRel:LocalImageIdentifier", "i"));
            richValueType.Properties.Add(new PropertyDescriptor("CalcOrigin", "i"));
            if (a.f != null)
            {
                richValueType.Properties.Add(new PropertyDescriptor("Text", "s"));
            }
            return richValueType;
        }

        /// <summary>
        /// Combines the name, the property count and each property's hash in order, consistent with
        /// Equals, which compares the same parts in the same order.
        /// </summary>
        public override int GetHashCode()
        {
            int num = 17;
            num = (num * 23) + ((Name != null) ? Name.GetHashCode() : 0);
            num = (num * 23) + Properties.Count;
            foreach (var item in Properties)
            {
                num = (num * 23) + item.GetHashCode();
            }
            return num;
        }

        /// <summary>
        /// Equal only when names match and the properties are pairwise equal at the same positions,
        /// so the same properties in a different order count as a different descriptor.
        /// </summary>
        public override bool Equals(object a)
        {
            ValueDescriptor richValueType = a as ValueDescriptor;
            if (richValueType != null && string.Equals(Name, richValueType.Name) && Properties.Count == richValueType.Properties.Count)
            {
                for (int i = 0; i < Properties.Count; i++)
                {
                    if (!Properties[i].Equals(richValueType.Properties[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
    }
    /// <summary>
    /// A property name with its type code; the code may be null.
    /// </summary>
    internal class PropertyDescriptor
    {
        public string Name;

        public string Code;

        public PropertyDescriptor()
        {

        }
        public PropertyDescriptor(string a, string b)
        {
            Name = a;
            Code = b;
        }

        public override bool Equals(object a)
        {
            PropertyDescriptor rvs = a as PropertyDescriptor;
            return rvs != null && Name == rvs.Name && Code == rvs.Code;
        }

        /// <summary>
        /// Combines the hashes of Name and Code, treating null as hash 0, so it stays consistent
        /// with Equals, which compares both fields.
        /// </summary>
        public override int GetHashCode()
        {
            return (unchecked(-243844509 * -1521134295) + EqualityComparer<string>.Default.GetHashCode(Name)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Code);
        }
    }

    internal class MetadataAttribute
    {
        public string Name;

        public string Value;

        public MetadataAttribute()
        {
        }

        public MetadataAttribute(string a, string b)
        {
            Name = a;
            Value = b;
        }

        /// <summary>
        /// Returns an independent copy; both fields are strings, so a field-by-field copy is a full
        /// copy.
        /// </summary>
        public MetadataAttribute Clone()
        {
            return new MetadataAttribute
            {
                Name = Name,
                Value = Value
            };
        }
    }
    internal class MetadataEntry
    {
        public string Name;

        public List<MetadataAttribute> Attributes = new List<MetadataAttribute>();

        public MetadataEntry()
        {
        }

        public MetadataEntry(string a)
        {
            Name = a;
        }

        /// <summary>
        /// Copies the name and clones each attribute, so the copy shares no attribute objects with
        /// the source.
        /// </summary>
        public MetadataEntry Clone()
        {
            MetadataEntry schemaKeyFlagItem = new MetadataEntry
            {
                Name = Name
            };
            foreach (MetadataAttribute item in Attributes)
            {
                schemaKeyFlagItem.Attributes.Add(item.Clone());
            }

            return schemaKeyFlagItem;
        }
    }

    /// <summary>
    /// Reads a RichValueTable back into RichValueRecord objects and lists. Each distinct cell,
    /// property bag or array index becomes one object, cached, so shared references resolve to the
    /// same instance.
    /// </summary>
    internal sealed class RichValueReader
    {
        private readonly RichValueTable table;

        private readonly List<DescriptorDefinition> descriptors;

        private readonly List<DescriptorDefinition> bagDescriptors;

        /// <summary>
        /// Cache of converted cell records by record index, filled before the properties are
        /// converted so that reference loops end.
        /// </summary>
        private readonly Dictionary<int, RichValueRecord> cellValues = new Dictionary<int, RichValueRecord>();

        private readonly Dictionary<int, RichValueRecord> bagValues = new Dictionary<int, RichValueRecord>();
        /// <summary>
        /// Cache of converted rich arrays, indexed into table.RichValues; the bag-array cache below
        /// indexes table.ArrayValues in the same way.
        /// </summary>
        private readonly Dictionary<int, IList<object>> arrayValues = new Dictionary<int, IList<object>>();

        private readonly Dictionary<int, IList<object>> bagArrayValues = new Dictionary<int, IList<object>>();

        /// <summary>
        /// Map from entity key to the index of the first _linkedentity2core record with that key;
        /// stays null until a _linkedentity2 record is resolved.
        /// </summary>
        private Dictionary<string, int> coreIndex;

        /// <summary>
        /// Cell records use definitions built from ValueTypes; property bags use definitions built
        /// from ReferenceTypes, marked as bags.
        /// </summary>
        private RichValueReader(RichValueTable a)
        {
            table = a;
            descriptors = BuildDefinitions(a.ValueTypes, false);
            bagDescriptors = BuildDefinitions(a.ReferenceTypes, true);
        }

        /// <summary>
        /// Returns null instead of a reader when the table, its Cells or its ValueTypes are
        /// missing. The other methods rely on this check when they index Cells.
        /// </summary>
        internal static RichValueReader Create(RichValueTable a)
        {
            if (a == null || a.Cells == null || a.ValueTypes == null)
            {
                return null;
            }
            return new RichValueReader(a);
        }
        /// <summary>
        /// Returns the record to use for a cell index. Linked-entity records are redirected to
        /// their core record when one is found; otherwise, or for any other descriptor, the record
        /// at that index is returned. An out-of-range index or a missing descriptor yields null.
        /// </summary>
        internal RichValueRecord ResolveLinkedCell(int a)
        {
            if (a < 0 || a >= table.Cells.Count)
            {
                return null;
            }

            CellRecord richValueData = table.Cells[a];
            DescriptorDefinition item = null;
            if (richValueData.DescriptorIndex >= 0 && richValueData.DescriptorIndex < descriptors.Count)
            {
                item = descriptors[richValueData.DescriptorIndex];
            }

            if (item == null)
            {
                return null;
            }

            // _linkedentity2 records point to their core by content: the matching core is found
            // through the key from BuildEntityKey, not through a stored index.
            if ("_linkedentity2".Equals(item.Name))
            {
                int num = FindLinkedCoreIndex(richValueData, item);
                if (num >= 0)
                {
                    return GetCellValue(num);
                }

                return GetCellValue(a);
            }

            if ("_linkedentity".Equals(item.Name))
            {
                // _linkedentity records store the core's index in %cvi. The index is followed only
                // when the record it names really is a _linkedentitycore.
                int num2 = GetPropertyInt(richValueData, item, "%cvi");
                if (num2 >= 0 && HasDescriptorName(num2, "_linkedentitycore"))
                {
                    return GetCellValue(num2);
                }
                return GetCellValue(a);
            }

            return GetCellValue(a);
        }

        /// <summary>
        /// Converts one cell record on first request and returns the cached object on later
        /// requests for the same index.
        /// </summary>
        private RichValueRecord GetCellValue(int a)
        {
            if (a < 0 || table.Cells == null || a >= table.Cells.Count)
            {
                return null;
            }

            if (cellValues.TryGetValue(a, out var value))
            {
                return value;
            }

            CellRecord richValueData = table.Cells[a];
            DescriptorDefinition item = null;
            if (richValueData.DescriptorIndex >= 0 && richValueData.DescriptorIndex < descriptors.Count)
            {
                item = descriptors[richValueData.DescriptorIndex];
            }

            if (item == null)
            {
                return null;
            }

            RichValueRecord val = new RichValueRecord(item);
            val.Label = richValueData.Label;
            // Caching before FillProperties matters: a property that refers back to this record,
            // directly or through other records, gets this same object instead of recursing
            // without end.
            cellValues.Add(a, val);

            FillProperties(val, richValueData.Values);

            return val;
        }

        /// <summary>
        /// Same pattern as GetCellValue for property bags. Bag definitions come from
        /// ReferenceTypes, and the bag's Index selects one of them.
        /// </summary>
        private RichValueRecord GetPropertyBag(int a)
        {
            if (table.PropertyBagRefs == null || a < 0 || a >= table.PropertyBagRefs.Count)
            {
                return null;
            }

            if (bagValues.TryGetValue(a, out var value))
            {
                return value;
            }

            StringListRecord propertyBagValue = table.PropertyBagRefs[a];
            DescriptorDefinition item = null;
            if (propertyBagValue.Index >= 0 && propertyBagValue.Index < bagDescriptors.Count)
            {
                item = bagDescriptors[propertyBagValue.Index];
            }

            if (item == null)
            {
                return null;
            }
            RichValueRecord val = new RichValueRecord(item);
            bagValues.Add(a, val);
            FillProperties(val, propertyBagValue.Strings);

            return val;
        }

        /// <summary>
        /// Converts each item by its own type code, so one array can mix kinds; the list is cached
        /// before it is filled, for the same reason as cell records.
        /// </summary>
        private IList<object> GetRichArray(int a)
        {
            if (table.RichValues == null || a < 0 || a >= table.RichValues.Count)
            {
                return null;
            }

            if (arrayValues.TryGetValue(a, out var value))
            {
                return value;
            }

            List<object> list = new List<object>();
            arrayValues.Add(a, list);
            foreach (RichArrayItem item in table.RichValues[a].Values)
            {
                RichDataKind propertyDataType = ParseDataKind(item.a);
                list.Add(ConvertValue(propertyDataType, item.b));
            }
            return list;
        }

        /// <summary>
        /// Same as GetRichArray, but over table.ArrayValues and with its own cache, so equal
        /// indices in the two sources do not collide.
        /// </summary>
        private IList<object> GetPropertyBagArray(int a)
        {
            if (table.ArrayValues == null || a < 0 || a >= table.ArrayValues.Count)
            {
                return null;
            }

            if (bagArrayValues.TryGetValue(a, out var value))
            {
                return value;
            }

            List<object> list = new List<object>();
            bagArrayValues.Add(a, list);
            foreach (ArrayItem item in table.ArrayValues[a])
            {
                RichDataKind propertyDataType = ParseDataKind(item.a);
                list.Add(ConvertValue(propertyDataType, item.b));
            }

            return list;
        }

        /// <summary>
        /// Pairs values with the descriptor's properties by position. Values beyond the property
        /// count are ignored. Properties without a value get an empty string, which ConvertValue
        /// turns into 0.0, 0 or a null reference depending on the type.
        /// </summary>
        private void FillProperties(RichValueRecord a, IList<string> b)
        {
            int count = a.Descriptor.Properties.Count;
            for (int i = 0; i < count; i++)
            {
                CustomProperty2 item = a.Descriptor.Properties[i];
                string kstring = string.Empty;
                if (i < b.Count)
                {
                    kstring = b[i];
                }
                a.Values[item] = ConvertValue(item.e, kstring);
            }
        }

        /// <summary>
        /// Turns one stored string into a typed value. Numbers that fail to parse become zero and
        /// unparsable errors become CalcError.None. Reference kinds parse an index and resolve it
        /// through the matching lazy, cached lookup, which gives null for a bad index.
        /// </summary>
        private object ConvertValue(RichDataKind a, string b)
        {
            switch (a)
            {
                case RichDataKind.RealNumber:
                    {
                        double result;
                        // Invariant culture makes "1.5" parse the same way whatever the current
                        // culture is.
                        if (double.TryParse(b, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out result))
                        {
                            return result;
                        }
                        return 0.0;
                    }
                case RichDataKind.Integer:
                    {
                        int result;
                        if (int.TryParse(b, out result))
                        {
                            return result;
                        }
                        return 0;
                    }
                case RichDataKind.Boolean:
                    return FormulaDecoder.IsTrueString(b);
                case RichDataKind.String:
                    return b;
                case RichDataKind.CalcError:
                    {
                        CalcError result;
                        if (ErrorText.b(b, out result))
                        {
                            return result;
                        }
                        return CalcError.None;
                    }
                // A referenced cell goes through ResolveLinkedCell, so linked entities inside
                // properties also reach their core records.
                case RichDataKind.RichValue:
                    {
                        int result;
                        if (int.TryParse(b, out result))
                        {
                            return this.ResolveLinkedCell(result);
                        }
                        return null;
                    }
                case RichDataKind.PropertyBag:
                    {
                        int result;
                        if (int.TryParse(b, out result))
                        {
                            return this.GetPropertyBag(result);
                        }
                        return null;
                    }
                case RichDataKind.RichArray:
                    {
                        int result;
                        if (int.TryParse(b, out result))
                        {
                            return this.GetRichArray(result);
                        }
                        return null;
                    }
                case RichDataKind.PropertyBagArray:
                    {
                        int result;
                        if (int.TryParse(b, out result))
                        {
                            return GetPropertyBagArray(result);
                        }
                        return null;
                    }
                // Kinds produced by ParseDataKind are all handled above, so this is reached only
                // by values set some other way.
                default:
                    throw new NotSupportedException("Unsupported rich data property type: " + a.ToString());
            }
        }

        /// <summary>
        /// Returns the index of the core record whose key matches this record's key, or -1 when the
        /// record lacks a required key part or no core matches.
        /// </summary>
        private int FindLinkedCoreIndex(CellRecord a, DescriptorDefinition b)
        {
            string text = BuildEntityKey(a, b);
            if (text == null)
            {
                return -1;
            }

            EnsureCoreIndex();

            if (coreIndex.TryGetValue(text, out var value))
            {
                return value;
            }

            return -1;
        }

        /// <summary>
        /// Builds the key index once, on first use, by scanning every cell record; later calls
        /// return at once.
        /// </summary>
        private void EnsureCoreIndex()
        {
            if (coreIndex != null)
            {
                return;
            }

            coreIndex = new Dictionary<string, int>();
            for (int i = 0; i < table.Cells.Count; i++)
            {
                CellRecord richValueData = table.Cells[i];
                DescriptorDefinition item = null;
                if (richValueData.DescriptorIndex >= 0 && richValueData.DescriptorIndex < descriptors.Count)
                {
                    item = descriptors[richValueData.DescriptorIndex];
                }

                if (item != null && "_linkedentity2core".Equals(item.Name))
                {
                    string text = BuildEntityKey(richValueData, item);
                    // When several cores share a key, the one with the lowest index wins.
                    if (text != null && !coreIndex.ContainsKey(text))
                    {
                        coreIndex.Add(text, i);
                    }
                }
            }
        }

        private static string BuildEntityKey(CellRecord a, DescriptorDefinition b)
        {
            string text = GetPropertyText(a, b, "%EntityServiceId");
            string text2 = GetPropertyText(a, b, "%EntityId");
            string text3 = GetPropertyText(a, b, "%EntityCulture");
            string text4 = GetPropertyText(a, b, "_DisplayString");
            string text5 = GetPropertyText(a, b, "_Icon");
            // Any of the three required parts missing means the record cannot be matched, so null
            // is returned and no core is used.
            if (text == null || text2 == null || text3 == null)
            {
                return null;
            }

            string text6 = text + "\u001f" + text2 + "\u001f" + text3;
            if (text4 != null)
            {
                text6 = text6 + "\u001f" + text4;
            }

            if (text5 != null)
            {
                text6 = text6 + "\u001f" + text5;
            }

            return text6;
        }

        /// <summary>
        /// Finds the first property with the given name and returns the value at the same position.
        /// Returns null when the name is absent or the record has fewer values than that position.
        /// </summary>
        private static string GetPropertyText(CellRecord a, DescriptorDefinition b, string c)
        {
            for (int i = 0; i < b.Properties.Count && i < a.Values.Count; i++)
            {
                if (c.Equals(b.Properties[i].d))
                {
                    return a.Values[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns -1 for a missing property or a value that is not an integer, so callers can
        /// treat any negative result as absent.
        /// </summary>
        private static int GetPropertyInt(CellRecord a, DescriptorDefinition b, string c)
        {
            if (int.TryParse(GetPropertyText(a, b, c), out var result))
            {
                return result;
            }

            return -1;
        }

        /// <summary>
        /// Tells whether the record at an index uses a descriptor with the given name; a bad index
        /// or descriptor index gives false.
        /// </summary>
        private bool HasDescriptorName(int a, string b)
        {
            if (table.Cells == null || a < 0 || a >= table.Cells.Count)
            {
                return false;
            }

            CellRecord richValueData = table.Cells[a];
            DescriptorDefinition item = null;
            if (richValueData.DescriptorIndex >= 0 && richValueData.DescriptorIndex < descriptors.Count)
            {
                item = descriptors[richValueData.DescriptorIndex];
            }

            if (item != null)
            {
                return b.Equals(item.Name);
            }

            return false;
        }

        /// <summary>
        /// Converts stored descriptors into reader definitions, keeping property order. The flag
        /// marks whether the set belongs to property bags. A null list gives an empty set, so every
        /// descriptor lookup then fails its range check.
        /// </summary>
        private static List<DescriptorDefinition> BuildDefinitions(IList<ValueDescriptor> a, bool b)
        {
            List<DescriptorDefinition> list = new List<DescriptorDefinition>();
            if (a == null)
            {
                return list;
            }

            foreach (ValueDescriptor item in a)
            {
                DescriptorDefinition val = new DescriptorDefinition(item.Name);
                val.IsPropertyBag = b;
                foreach (PropertyDescriptor item2 in item.Properties)
                {
                    CustomProperty2 val2 = new CustomProperty2();
                    val2.d = item2.Name;
                    val2.e = ParseDataKind(item2.Code);
                    // Names beginning with '_' or '%' get f set to false; all other properties
                    // keep the value CustomProperty2's constructor gives f.
                    if (!string.IsNullOrEmpty(item2.Name) && (item2.Name[0] == '_' || item2.Name[0] == '%'))
                    {
                        val2.f = false;
                    }
                    val.Properties.Add(val2);
                }
                list.Add(val);
            }
            return list;
        }

        /// <summary>
        /// Maps a stored type code to a kind. Null, empty and unknown codes all fall back to
        /// RealNumber; for example, the null code on ImageHeight reads back as a number.
        /// </summary>
        private static RichDataKind ParseDataKind(string a)
        {
            if (string.IsNullOrEmpty(a))
            {
                return RichDataKind.RealNumber;
            }

            switch (a)
            {
                case "i":
                    return RichDataKind.Integer;
                case "d":
                    return RichDataKind.RealNumber;
                case "s":
                    return RichDataKind.String;
                case "b":
                    return RichDataKind.Boolean;
                case "e":
                    return RichDataKind.CalcError;
                case "r":
                    return RichDataKind.RichValue;
                case "a":
                    return RichDataKind.RichArray;
                case "spb":
                    return RichDataKind.PropertyBag;
                case "spba":
                    return RichDataKind.PropertyBagArray;
                default:
                    return RichDataKind.RealNumber;
            }
        }
    }
    /// <summary>
    /// Metadata entries plus extensions; the table treats a set with neither as absent.
    /// </summary>
    internal class MetadataSet
    {
        public List<MetadataEntry> Entries = new List<MetadataEntry>();
        public List<MetadataExtension> Extensions = new List<MetadataExtension>();

        public bool IsEmpty => Entries.Count == 0 && Extensions.Count == 0;
        /// <summary>
        /// Deep copy: entries are cloned, and each extension is copied through its own Clone.
        /// </summary>
        public MetadataSet Clone()
        {
            MetadataSet schemaKeyFlags = new MetadataSet();
            foreach (MetadataEntry entry in Entries)
            {
                schemaKeyFlags.Entries.Add(entry.Clone());
            }
            foreach (MetadataExtension item in Extensions)
            {
                schemaKeyFlags.Extensions.Add(item.Clone());
            }
            return schemaKeyFlags;
        }
    }
}
