/*
 * Reads the rich value parts under xl/richData into a new RichValueTable and attaches it to
 * workbook.kn.u. LoadRichData clears that slot first and leaves it null unless both the rich value
 * part and the structure part exist. Every other part is optional, and its reader returns early
 * when the part is absent. The web image and rich value relationship readers write to
 * workbook.kn.dc and workbook.kn.dd directly. They pair ids read from the XML with the part's
 * relationships through small matcher objects used as FindIndex predicates. Three readers wrap any
 * failure in an ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    // RichData obj
    internal class RichDataLoader
    {
        // Metadataファイルを読み導き出した値をrichDataに格納
        internal static void LoadRichData(OutputPackage package, Workbook2 workbook)
        {
            // Cleared first so that a load which stops early, or throws in a later reader, leaves
            // null here rather than the previous table; the new table is attached only as the last
            // step.
            workbook.kn.u = null;
            RichValueTable table = new RichValueTable();
            table.Cells = RichDataLoader.ReadRichValues(package);
            // Null means the rich value part is missing. A part with no rv elements gives an
            // empty, non-null list, and loading continues with it.
            if (table.Cells == null)
            {
                return;
            }
            table.job = RichDataLoader.ReadStructures(package);
            // The same rule holds for the structure part: only its absence stops the load, and
            // workbook.kn.u stays null.
            if (table.job == null)
            {
                return;
            }
            RichDataLoader.ReadRichValueTypes(package, table);
            RichDataLoader.ReadRichStyles(package, table);
            // These two write into workbook.kn before the table is attached, so what they store
            // stays in place even if ReadArrays or a later reader throws.
            RichDataLoader.ReadWebImages(package, workbook);
            RichDataLoader.ReadRichValueRels(package, workbook);
            // RichValues and ReferenceTypes stay null when their parts are missing.
            // ReadPropertyBags fills ArrayValues and PropertyBagRefs on the table in place rather
            // than returning them.
            table.RichValues = RichDataLoader.ReadArrays(package);
            table.ReferenceTypes = RichDataLoader.ReadPropertyBagStructures(package);
            RichDataLoader.ReadPropertyBags(package, table);
            workbook.kn.u = table;
        }

        // "xl/richData/rdrichvalue.xml" から値を読み導出
        private static List<CellRecord> ReadRichValues(OutputPackage package)
        {
            PackagePart part;
            if ((part = package.f("xl/richData/rdrichvalue.xml")) == null)
            {
                return null;
            }
            // DTD processing is prohibited, so a DOCTYPE in this part makes XmlReader throw. No
            // resolver is set.
            XmlReaderSettings xmlReaderSettings;
            (xmlReaderSettings = new XmlReaderSettings()).DtdProcessing = DtdProcessing.Prohibit;
            xmlReaderSettings.XmlResolver = null;
            List<CellRecord> list;
            (list = new List<CellRecord>()).Clear();
            using (Stream stream = part.b())
            {
                using (XmlReader reader = XmlReader.Create(stream, xmlReaderSettings))
                {
                    // Each rv element becomes one CellRecord, appended in document order, so a
                    // record's position in the list matches its rv's position in the part.
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "rv")
                        {
                            CellRecord item = new CellRecord();
                            // A missing s attribute passes null to int.Parse, which throws.
                            // Nothing here catches it, so the load ends with workbook.kn.u still
                            // null.
                            item.DescriptorIndex = int.Parse(reader.GetAttribute("s"));
                            int depth = reader.Depth;
                            // Covers every descendant of rv, not only direct children, and stops
                            // on the first node back at rv's depth, normally the rv end tag.
                            while (reader.Read() && reader.Depth > depth)
                            {
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    if (reader.LocalName == "fb")
                                    {
                                        // Steps onto fb's content. A text node becomes Label; any
                                        // other node, such as fb's own end tag, gives an empty
                                        // Label.
                                        reader.Read();
                                        if (reader.NodeType == XmlNodeType.Text)
                                        {
                                            item.Label = reader.Value;
                                        }
                                        else
                                        {
                                            item.Label = string.Empty;
                                        }
                                    }
                                    else if (reader.LocalName == "v")
                                    {
                                        // An empty v is not read past, so the reader stays on the
                                        // element and an empty string is recorded. Each v adds
                                        // exactly one value, which keeps Values in v order.
                                        if (!reader.IsEmptyElement)
                                        {
                                            reader.Read();
                                        }
                                        if (reader.NodeType == XmlNodeType.Text)
                                        {
                                            item.Values.Add(reader.Value);
                                        }
                                        else
                                        {
                                            item.Values.Add(string.Empty);
                                        }
                                    }
                                }
                            }
                            list.Add(item);
                        }
                    }
                }
            }
            return list;
        }

        // "xl/richData/rdRichValueTypes.xml" から値を読み導出
        private static void ReadRichValueTypes(OutputPackage package, RichValueTable table)
        {
            PackagePart part;
            if ((part = package.f("xl/richData/rdRichValueTypes.xml")) == null)
            {
                return;
            }
            // The set is assigned to table.Metadata only if IsEmpty is false once the part is
            // read; otherwise table.Metadata keeps its previous value.
            MetadataSet metadataSet = new MetadataSet();
            using (Stream stream = part.b())
            {
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    while (reader.Read())
                    {
                        // ReadKeys consumes the whole global element. A later global element that
                        // has keys replaces Entries, so the last non-empty one is the one kept.
                        if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "global")
                        {
                            List<MetadataEntry> list = RichDataLoader.ReadKeys(reader);
                            if (list.Count > 0)
                            {
                                metadataSet.Entries = list;
                            }
                        }
                        else if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "type")
                        {
                            // A type element is kept when it has a non-empty name or at least one
                            // key. A type with keys but no name attribute is stored with a null
                            // name.
                            string name = reader.GetAttribute("name");
                            List<MetadataEntry> list2 = RichDataLoader.ReadKeys(reader);
                            if (!string.IsNullOrEmpty(name) || list2.Count > 0)
                            {
                                metadataSet.Extensions.Add(new MetadataExtension(name, list2));
                            }
                        }
                    }
                }
            }
            if (!metadataSet.IsEmpty)
            {
                table.Metadata = metadataSet;
            }
        }

        /// <summary>
        /// Collects key elements at any depth below the element the reader is on, each with its
        /// flag children as name and value pairs. It returns with the reader on that element's end
        /// tag, so the caller's next Read moves past it. An empty element returns an empty list
        /// without moving the reader.
        /// </summary>
        private static List<MetadataEntry> ReadKeys(XmlReader reader)
        {
            List<MetadataEntry> list;
            (list = new List<MetadataEntry>()).Clear();
            if (reader.IsEmptyElement)
            {
                return list;
            }
            int depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "key")
                {
                    // GetAttribute returns null for an absent name or value, and that null is
                    // stored as is.
                    MetadataEntry entry = new MetadataEntry(reader.GetAttribute("name"));
                    if (!reader.IsEmptyElement)
                    {
                        int depth2 = reader.Depth;
                        while (reader.Read() && reader.Depth > depth2)
                        {
                            if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "flag")
                            {
                                entry.Attributes.Add(new MetadataAttribute(reader.GetAttribute("name"), reader.GetAttribute("value")));
                            }
                        }
                    }
                    list.Add(entry);
                }
            }
            return list;
        }

        // "xl/richData/richStyles.xml" から値を読み導出
        private static void ReadRichStyles(OutputPackage package, RichValueTable table)
        {
            PackagePart part;
            if ((part = package.f("xl/richData/richStyles.xml")) == null)
            {
                return;
            }
            // The part is not parsed. Its whole text, decoded as UTF-8 unless a byte order mark
            // selects another encoding, is kept in table.SourceId.
            using (Stream stream = part.b())
            {
                using (StreamReader streamReader = new StreamReader(stream, Encoding.UTF8, true))
                {
                    table.SourceId = streamReader.ReadToEnd();
                }
            }
        }

        // "xl/richData/rdrichvaluestructure.xml" から値を読み導出
        private static List<ValueDescriptor> ReadStructures(OutputPackage package)
        {
            PackagePart part;
            if ((part = package.f("xl/richData/rdrichvaluestructure.xml")) == null)
            {
                return null;
            }
            // A part with no s elements gives an empty, non-null list, which LoadRichData treats
            // the same as a filled one.
            List<ValueDescriptor> list;
            (list = new List<ValueDescriptor>()).Clear();
            using (Stream stream = part.b())
            {
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    while (reader.Read())
                    {
                        // Each s becomes a ValueDescriptor named by its t attribute, with one
                        // PropertyDescriptor per k below it (n as Name, t as Code), in document
                        // order. Absent attributes give null.
                        if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "s")
                        {
                            ValueDescriptor descriptor;
                            (descriptor = new ValueDescriptor()).Name = reader.GetAttribute("t");
                            int depth = reader.Depth;
                            while (reader.Read() && reader.Depth > depth)
                            {
                                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "k")
                                {
                                    PropertyDescriptor item = new PropertyDescriptor
                                    {
                                        Name = reader.GetAttribute("n"),
                                        Code = reader.GetAttribute("t")
                                    };
                                    descriptor.Properties.Add(item);
                                }
                            }
                            list.Add(descriptor);
                        }
                    }
                }
            }
            return list;
        }

        // "xl/richData/rdRichValueWebImage.xml" から値を読み導出
        private static void ReadWebImages(OutputPackage package, Workbook2 workbook)
        {
            PackagePart part;
            if ((part = package.f("xl/richData/rdRichValueWebImage.xml")) == null)
            {
                return;
            }
            // The two lists are parallel. The tuple at position i holds the r:id values of the
            // address, moreImagesAddress and blip children of the i-th webImageSrd, and images[i]
            // is the jd that collects what those ids lead to.
            List<Tuple<string, string, string>> list = new List<Tuple<string, string, string>>();
            List<jd> images = new List<jd>();
            using (XmlReader reader = XmlReader.Create(part.b()))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "webImageSrd")
                    {
                        string addressId = null;
                        string moreImagesId = null;
                        string blipId = null;
                        int depth = reader.Depth;
                        while (reader.Read() && reader.Depth > depth)
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                if (reader.LocalName == "address")
                                {
                                    // GetAttribute with r:id matches by qualified name, so an id
                                    // written under another prefix is not found. A missing child
                                    // leaves null in its tuple slot, and a repeated child
                                    // overwrites the earlier id.
                                    addressId = reader.GetAttribute("r:id");
                                }
                                if (reader.LocalName == "moreImagesAddress")
                                {
                                    moreImagesId = reader.GetAttribute("r:id");
                                }
                                if (reader.LocalName == "blip")
                                {
                                    blipId = reader.GetAttribute("r:id");
                                }
                            }
                        }
                        Tuple<string, string, string> item = new Tuple<string, string, string>(addressId, moreImagesId, blipId);
                        list.Add(item);
                        images.Add(new jd());
                    }
                }
            }
            IList<PackageRelationship> source;
            // When PromptText.j gives null or PromptText.r gives -1, the method returns before the
            // final loop, so no jd from this part reaches workbook.kn.dc.
            if ((source = PromptText.j(package, part)) == null)
            {
                return;
            }
            string partName = part.e;
            int index;
            string path;
            if ((index = PromptText.r(partName, out path)) == -1)
            {
                return;
            }
            // folder is partName cut at the index PromptText.r returned. It is passed with each
            // relationship's c to PromptText.i to get target.
            string folder = partName.Remove(index);
            using (IEnumerator<PackageRelationship> enumerator = source.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    RichDataLoader.WebImageRelMatcher matcher = new RichDataLoader.WebImageRelMatcher();
                    matcher.Relationship = enumerator.Current;
                    string target = PromptText.i(folder, matcher.Relationship.c);
                    // Hyperlink-type relationships, and any relationship whose target came back
                    // null, take this branch. For example, an image-type relationship with a null
                    // target is compared only with address and moreImagesAddress ids and is never
                    // looked up as a part.
                    if (matcher.Relationship.b == "http://schemas.openxmlformats.org/officeDocument/2006/relationships/hyperlink" || target == null)
                    {
                        // FindIndex returns the first match, so when two entries share an id only
                        // the earlier one is filled. The address and moreImagesAddress lookups are
                        // independent, so one relationship can fill e of one entry and f of
                        // another.
                        int found = list.FindIndex(new Predicate<Tuple<string, string, string>>(matcher.MatchAddress));
                        if (found != -1)
                        {
                            images[found].e = matcher.Relationship.c;
                        }
                        found = list.FindIndex(new Predicate<Tuple<string, string, string>>(matcher.MatchMoreImagesAddress));
                        if (found != -1)
                        {
                            images[found].f = matcher.Relationship.c;
                        }
                    }
                    else if (matcher.Relationship.b == "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image")
                    {
                        int found = list.FindIndex(new Predicate<Tuple<string, string, string>>(matcher.MatchBlip));
                        if (found != -1)
                        {
                            // Whatever package.f returns for target is passed with the package to
                            // PromptText.m, and that result is stored in g of the entry whose blip
                            // id matched.
                            PackagePart imagePart = package.f(target);
                            images[found].g = PromptText.m(imagePart, package);
                        }
                    }
                }
            }
            // Every jd is handed on in webImageSrd order. Entries that no relationship matched
            // keep whatever fields new jd() gave them.
            foreach (jd image in images)
            {
                workbook.kn.dc.g(image, 1);
            }
        }

        // "xl/richData/richValueRel.xml" から値を読み導出
        private static void ReadRichValueRels(OutputPackage package, Workbook2 workbook)
        {
            PackagePart part;
            if ((part = package.f("xl/richData/richValueRel.xml")) == null)
            {
                return;
            }
            // Rel ids and their jd objects are kept in parallel lists in document order. Only rel
            // elements below a richValueRels element are collected.
            List<string> list = new List<string>();
            List<jd> images = new List<jd>();
            using (XmlReader reader = XmlReader.Create(part.b()))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "richValueRels")
                    {
                        string relId = null;
                        int depth = reader.Depth;
                        while (reader.Read() && reader.Depth > depth)
                        {
                            if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "rel")
                            {
                                relId = reader.GetAttribute("r:id");
                                list.Add(relId);
                                images.Add(new jd());
                            }
                        }
                    }
                }
            }
            IList<PackageRelationship> source;
            if ((source = PromptText.j(package, part)) == null)
            {
                return;
            }
            string partName = part.e;
            int index;
            string path;
            if ((index = PromptText.r(partName, out path)) == -1)
            {
                return;
            }
            string folder = partName.Remove(index);
            using (IEnumerator<PackageRelationship> enumerator = source.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    RichDataLoader.RichValueRelMatcher matcher = new RichDataLoader.RichValueRelMatcher();
                    matcher.Relationship = enumerator.Current;
                    string target = PromptText.i(folder, matcher.Relationship.c);
                    // Only image-type relationships are used here; hyperlinks and every other type
                    // are ignored. target is computed for each relationship but read only in this
                    // branch.
                    if (matcher.Relationship.b == "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image")
                    {
                        // The first rel whose id equals Relationship.a receives the result, so a
                        // duplicated id fills only its earliest jd.
                        int found = list.FindIndex(new Predicate<string>(matcher.MatchRelId));
                        if (found != -1)
                        {
                            PackagePart imagePart = package.f(target);
                            images[found].g = PromptText.m(imagePart, package);
                        }
                    }
                }
            }
            // Each jd, matched or not, goes to workbook.kn.dd in rel order, provided neither early
            // return above was taken.
            foreach (jd image in images)
            {
                workbook.kn.dd.g(image, 1);
            }
        }

        // "xl/richData/rdarray.xml" から値を読み導出
        private static List<RichArrayDescriptor> ReadArrays(OutputPackage package)
        {
            PackagePart part;
            if ((part = package.f("xl/richData/rdarray.xml")) == null)
            {
                return null;
            }
            List<RichArrayDescriptor> list;
            // Any exception raised in this block is rethrown as an ArgumentException with the
            // original as its inner exception. That covers opening the stream, malformed XML and
            // int.Parse on r or c.
            try
            {
                list = new List<RichArrayDescriptor>();
                list.Clear();
                using (XmlReader reader = XmlReader.Create(part.b()))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "a")
                        {
                            RichArrayDescriptor item = new RichArrayDescriptor();
                            string rows;
                            // r and c are optional. When absent, item.a or item.b is not assigned
                            // here; when present, the value must parse as an int.
                            if ((rows = reader.GetAttribute("r")) != null)
                            {
                                item.a = int.Parse(rows);
                            }
                            string columns;
                            if ((columns = reader.GetAttribute("c")) != null)
                            {
                                item.b = int.Parse(columns);
                            }
                            int depth = reader.Depth;
                            while (reader.Read() && reader.Depth > depth)
                            {
                                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "v")
                                {
                                    RichArrayItem arrayItem;
                                    (arrayItem = new RichArrayItem()).a = reader.GetAttribute("t");
                                    // ReadString collects v's text. Each v adds one RichArrayItem
                                    // with its t attribute, so the items keep v order.
                                    arrayItem.b = reader.ReadString();
                                    item.c.Add(arrayItem);
                                }
                            }
                            list.Add(item);
                        }
                    }
                }
            }
            catch (Exception inner)
            {
                throw new ArgumentException("Invalid rich data.", inner);
            }
            return list;
        }

        //  "xl/richData/rdsupportingpropertybagstructure.xml" から値を読み導出
        private static List<ValueDescriptor> ReadPropertyBagStructures(OutputPackage package)
        {
            PackagePart part;
            if ((part = package.f("xl/richData/rdsupportingpropertybagstructure.xml")) == null)
            {
                return null;
            }
            List<ValueDescriptor> list;
            try
            {
                list = new List<ValueDescriptor>();
                list.Clear();
                using (XmlReader reader = XmlReader.Create(part.b()))
                {
                    while (reader.Read())
                    {
                        // Same shape as the structure part: one ValueDescriptor per s and one
                        // PropertyDescriptor per k below it. Here, though, any failure surfaces as
                        // the wrapped ArgumentException.
                        if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "s")
                        {
                            ValueDescriptor descriptor;
                            (descriptor = new ValueDescriptor()).Name = reader.GetAttribute("t");
                            int depth = reader.Depth;
                            while (reader.Read() && reader.Depth > depth)
                            {
                                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "k")
                                {
                                    PropertyDescriptor item = new PropertyDescriptor
                                    {
                                        Name = reader.GetAttribute("n"),
                                        Code = reader.GetAttribute("t")
                                    };
                                    descriptor.Properties.Add(item);
                                }
                            }
                            list.Add(descriptor);
                        }
                    }
                }
            }
            catch (Exception inner)
            {
                throw new ArgumentException("Invalid rich data.", inner);
            }
            return list;
        }

        // "xl/richData/rdsupportingpropertybag.xml" から値を読み導出
        private static void ReadPropertyBags(OutputPackage package, RichValueTable table)
        {
            PackagePart part;
            if ((part = package.f("xl/richData/rdsupportingpropertybag.xml")) == null)
            {
                return;
            }
            try
            {
                // Each list stays null unless its container element appears. Both are assigned to
                // the table only after the whole part is read, so a failure midway leaves
                // ArrayValues and PropertyBagRefs as they were.
                List<List<ArrayItem>> list = null;
                List<StringListRecord> list2 = null;
                using (XmlReader reader = XmlReader.Create(part.b()))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.LocalName == "spbArrays")
                            {
                                // A fresh list is made for each spbArrays, so if the element
                                // occurs twice only the arrays of the last one remain. spbData
                                // below follows the same rule.
                                list = new List<List<ArrayItem>>();
                                list.Clear();
                                int depth = reader.Depth;
                                while (reader.Read() && reader.Depth > depth)
                                {
                                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "a")
                                    {
                                        // Each a becomes one inner list with an ArrayItem per v,
                                        // holding its t attribute and its text, in order.
                                        List<ArrayItem> item;
                                        (item = new List<ArrayItem>()).Clear();
                                        int depth2 = reader.Depth;
                                        while (reader.Read() && reader.Depth > depth2)
                                        {
                                            if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "v")
                                            {
                                                ArrayItem arrayItem;
                                                (arrayItem = new ArrayItem()).a = reader.GetAttribute("t");
                                                arrayItem.b = reader.ReadString();
                                                item.Add(arrayItem);
                                            }
                                        }
                                        list.Add(item);
                                    }
                                }
                            }
                            else if (reader.LocalName == "spbData")
                            {
                                list2 = new List<StringListRecord>();
                                list2.Clear();
                                int depth = reader.Depth;
                                while (reader.Read() && reader.Depth > depth)
                                {
                                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "spb")
                                    {
                                        StringListRecord item2 = new StringListRecord();
                                        string structureIndex;
                                        // s is parsed as an int only when present. Every v below
                                        // the spb adds its text to Strings in document order.
                                        if ((structureIndex = reader.GetAttribute("s")) != null)
                                        {
                                            item2.Index = int.Parse(structureIndex);
                                        }
                                        int depth2 = reader.Depth;
                                        while (reader.Read() && reader.Depth > depth2)
                                        {
                                            if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "v")
                                            {
                                                item2.Strings.Add(reader.ReadString());
                                            }
                                        }
                                        list2.Add(item2);
                                    }
                                }
                            }
                        }
                    }
                }
                table.ArrayValues = list;
                table.PropertyBagRefs = list2;
            }
            catch (Exception inner)
            {
                throw new ArgumentException("Invalid rich data.", inner);
            }
        }

        /// <summary>
        /// Holds one relationship so that its methods can serve as FindIndex predicates, each
        /// comparing one slot of a webImageSrd tuple with Relationship.a. string.Equals treats two
        /// nulls as equal, so a missing id matches a relationship whose a is null.
        /// </summary>
        private sealed class WebImageRelMatcher
        {
            public PackageRelationship Relationship;

            internal bool MatchAddress(Tuple<string, string, string> ids)
            {
                return string.Equals(ids.Item1, this.Relationship.a);
            }

            internal bool MatchMoreImagesAddress(Tuple<string, string, string> ids)
            {
                return string.Equals(ids.Item2, this.Relationship.a);
            }

            internal bool MatchBlip(Tuple<string, string, string> ids)
            {
                return string.Equals(ids.Item3, this.Relationship.a);
            }
        }

        /// <summary>
        /// The same predicate pattern, applied to the rel ids collected from richValueRels.
        /// </summary>
        private sealed class RichValueRelMatcher
        {
            public PackageRelationship Relationship;

            internal bool MatchRelId(string relId)
            {
                return string.Equals(relId, this.Relationship.a);
            }
        }
    }
}
