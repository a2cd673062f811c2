using System.Globalization;
using System.IO;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Reads a workbook's cell metadata part (xl/metadata.xml) into its RichValueMetadata
    /// (SpreadsheetDocument.Renderer), the inverse of MetadataXmlWriter: the metadata types
    /// (Parts), the future metadata blocks in their order (Entries: dynamic array properties,
    /// rich value blocks, any other kept as written), and the cell and value metadata records
    /// (Links, PendingLinks: t the 1-based type, v the index in its block). A cell's vm attribute
    /// indexes PendingLinks; Workbook.Open resolves the rich values through them
    /// (DataManager.Load.cs, ResolveRichValues).
    /// </summary>
    internal static class MetadataXmlReader
    {
        private const string DynamicArrayUri = "{bdbb8cdc-fa1e-496e-a857-3c3f30c029c3}";

        private const string RichValueUri = "{3e2802c4-a4d2-4d8b-9148-e3be6c30e623}";

        private static readonly XmlReaderSettings Settings = new XmlReaderSettings
        {
            IgnoreComments = true,
            IgnoreProcessingInstructions = true,
            IgnoreWhitespace = true,
            DtdProcessing = DtdProcessing.Prohibit,
        };

        /// <summary>
        /// Reads the part when the package has one; a workbook without it keeps no metadata.
        /// </summary>
        internal static void ReadMetadataPart(IPackage package, SpreadsheetDocument document)
        {
            IPackageEntry entry = package.GetEntry(MetadataXmlWriter.MetadataPartPath);
            if (entry == null)
            {
                return;
            }
            RichValueMetadata metadata = new RichValueMetadata();
            using (Stream stream = entry.Open())
            using (XmlReader reader = XmlReader.Create(stream, Settings))
            {
                ReadMetadataContent(reader, metadata);
            }
            document.Renderer = metadata;
        }

        internal static void ReadMetadataContent(XmlReader reader, RichValueMetadata metadata)
        {
            reader.Read();
            while (!reader.EOF)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Depth == 1)
                {
                    switch (reader.LocalName)
                    {
                        case "metadataTypes":
                            ReadChildren(reader, "metadataType", () => metadata.Parts.Add(ReadMetadataType(reader)));
                            break;
                        case "futureMetadata":
                            // The block is read whole, which leaves the reader on the node after it.
                            metadata.Entries.Add(ReadFutureMetadata(reader));
                            continue;
                        case "cellMetadata":
                            ReadChildren(reader, "rc", () => metadata.Links.Add(ReadRecord(reader)));
                            break;
                        case "valueMetadata":
                            ReadChildren(reader, "rc", () => metadata.PendingLinks.Add(ReadRecord(reader)));
                            break;
                    }
                }
                reader.Read();
            }
        }

        /// <summary>
        /// Calls read for each descendant element of the given name of the element the reader
        /// stands on, and ends on that element's end.
        /// </summary>
        private static void ReadChildren(XmlReader reader, string name, System.Action read)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }
            int depth = reader.Depth;
            while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth))
            {
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == name)
                {
                    read();
                }
            }
        }

        /// <summary>
        /// A metadataType: its name, the lowest version that understands it, and the flags that
        /// tell how it travels with its cells (copy, paste, merge, shifts, clears, assign, coerce,
        /// cell metadata), under the names the writer keeps them.
        /// </summary>
        private static MetadataType ReadMetadataType(XmlReader reader)
        {
            MetadataType type = new MetadataType();
            type.FormatCode = reader.GetAttribute("name");
            string version = reader.GetAttribute("minSupportedVersion");
            if (!string.IsNullOrEmpty(version))
            {
                type.FontId = int.Parse(version, NumberStyles.Integer, CultureInfo.InvariantCulture);
            }
            type.IsBold = IsOn(reader, "copy");
            type.IsItalic = IsOn(reader, "pasteAll");
            type.IsUnderline = IsOn(reader, "pasteValues");
            type.IsStrikethrough = IsOn(reader, "merge");
            type.IsWrapped = IsOn(reader, "splitFirst");
            type.IsShrunk = IsOn(reader, "rowColShift");
            type.IsLocked = IsOn(reader, "clearFormats");
            type.IsHiddenFormula = IsOn(reader, "clearComments");
            type.HasBorder = IsOn(reader, "assign");
            type.HasFill = IsOn(reader, "coerce");
            type.HasAlignment = IsOn(reader, "cellMeta");
            return type;
        }

        /// <summary>
        /// A futureMetadata block: dynamic array properties (one flag pair per ext), rich value
        /// blocks (one index per bk), or, for any other kind, the block's markup kept as written.
        /// </summary>
        private static ContentPart ReadFutureMetadata(XmlReader reader)
        {
            string name = reader.GetAttribute("name");
            string markup = reader.ReadOuterXml();
            DynamicArrayMetadata dynamicArray = new DynamicArrayMetadata { PartName = name };
            RichValueMetadata2 richValue = new RichValueMetadata2 { PartName = name };
            bool known = false;
            using (XmlReader block = XmlReader.Create(new StringReader(markup), Settings))
            {
                while (block.Read())
                {
                    if (block.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    if (block.LocalName == "dynamicArrayProperties")
                    {
                        known = true;
                        dynamicArray.Entries.Add(new FlagPair2 { First = IsOn(block, "fDynamic"), Second = IsOn(block, "fCollapsed") });
                    }
                    else if (block.LocalName == "rvb")
                    {
                        known = true;
                        string index = block.GetAttribute("i");
                        richValue.Entries.Add(new IndexEntry { Value = string.IsNullOrEmpty(index) ? 0 : int.Parse(index, NumberStyles.Integer, CultureInfo.InvariantCulture) });
                    }
                }
            }
            if (!known)
            {
                return new ContentPart { PartName = name, PartValue = markup };
            }
            if (dynamicArray.Entries.Count > 0)
            {
                return dynamicArray;
            }
            return richValue;
        }

        /// <summary>
        /// A cell or value metadata record (bk/rc): t the 1-based metadata type, v the index of
        /// the record in that type's block.
        /// </summary>
        private static RangeBounds ReadRecord(XmlReader reader)
        {
            RangeBounds record = new RangeBounds();
            record.FirstIndex = int.Parse(reader.GetAttribute("t") ?? "0", NumberStyles.Integer, CultureInfo.InvariantCulture);
            record.LastIndex = int.Parse(reader.GetAttribute("v") ?? "0", NumberStyles.Integer, CultureInfo.InvariantCulture);
            return record;
        }

        private static bool IsOn(XmlReader reader, string attribute)
        {
            string value = reader.GetAttribute(attribute);
            return value == "1" || value == "true";
        }
    }
}
