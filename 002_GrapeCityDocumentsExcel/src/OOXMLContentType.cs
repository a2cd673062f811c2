/*
 * Reads the content-type list of an OOXML package into ContentTypeEntry objects. ReadEntries finds
 * the [Content_Types].xml entry, opens it through an XmlReader and lets ParseContentTypes walk the
 * XML. ParseContentTypes hands each Default or Override element to its own parser, which reads the
 * attributes and appends one entry to a shared list. Entries keep document order.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Kind tells which of Extension or PartName the factories filled; the other one stays null.
    /// </summary>
    internal class ContentTypeEntry
    {
        private static readonly string c_Default = "Default";
        private static readonly string c_Override = "Override";

        private string _entryName;
        private string _partName;
        private string _extensionName;
        private string _contentType;

        public string Kind
        {
            get { return _entryName; }
            set { _entryName = value; }
        }

        public string PartName
        {
            get { return _partName; }
            set { _partName = value; }
        }

        public string Extension
        {
            get { return _extensionName; }
            set { _extensionName = value; }
        }

        public string ContentType
        {
            get { return _contentType; }
            set { _contentType = value; }
        }

        public static ContentTypeEntry CreateDefault(string extensionName, string contentType)
        {
            return new ContentTypeEntry
            {
                Kind = c_Default,
                Extension = extensionName,
                ContentType = contentType
            };
        }

        public static ContentTypeEntry CreateOverride(string partName, string contentType)
        {
            return new ContentTypeEntry
            {
                Kind = c_Override,
                PartName = partName,
                ContentType = contentType
            };
        }

        /// <summary>
        /// Only one of Extension and PartName is set, and null concatenates as empty, so a Default
        /// for "xml" with "application/xml" prints "Default xml application/xml".
        /// </summary>
        public override string ToString()
        {
            return this.Kind + " " + this.Extension + this.PartName + " " + this.ContentType;
        }
    }

    internal static class ContentTypesReader
    {
        private static readonly string s_contentTypesFileName = "[Content_Types].xml";

        /// <summary>
        /// 读取文件并解析为ContentTypeEntry
        /// </summary>
        public static IReadOnlyList<ContentTypeEntry> ReadEntries(IPackage pkg)
        {
            // The using blocks dispose the reader and the stream before the filled list is
            // returned.
            using (var stream = GetContentTypeEntry(pkg, s_contentTypesFileName).Open())
            using (var xr = XmlReader.Create(stream))
            {
                var result = new List<ContentTypeEntry>();
                ParseContentTypes(xr, result);
                return result;
            }
        }

        /// <summary>
        /// Falls back to scanning every entry with an ordinal case-insensitive name comparison, so
        /// "[content_types].XML" also matches; returns null when neither lookup finds one.
        /// </summary>
        private static IPackageEntry GetContentTypeEntry(IPackage pkg, string contentTypeFileName)
        {
            var fileItem = pkg.GetEntry(contentTypeFileName);
            if (fileItem != null)
            {
                return fileItem;
            }
            else
            {
                var files = pkg.GetEntries();
                foreach (var it in files)
                {
                    if (string.Equals(contentTypeFileName, it.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        return it;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Depth is 0 on a fresh reader. Depth-0 nodes such as the root start tag are passed over
        /// until a Default or Override is found; after that, the first node back at depth 0, the
        /// root end tag, ends the loop.
        /// </summary>
        private static void ParseContentTypes(XmlReader reader, List<ContentTypeEntry> entries)
        {
            var depth = reader.Depth;
            var find = false;

            while (reader.Read())
            {
                if (find && reader.Depth <= depth)
                {
                    break;
                }

                // Matched by local name, so a namespace prefix is ignored; every other element,
                // the root included, is skipped.
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if ("Default" == reader.LocalName)
                    {
                        find = true;
                        ParseContentTypeDefault(reader, entries);
                        // The reader now sits on an attribute node, and the next Read moves past
                        // the whole element.
                        continue;

                    }
                    else if ("Override" == reader.LocalName)
                    {
                        find = true;
                        ParseContentTypeOverride(reader, entries);
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// An element without attributes adds no entry. Otherwise unknown attributes are ignored
        /// and a missing PartName or ContentType stays null, but the entry is still added.
        /// </summary>
        private static void ParseContentTypeOverride(XmlReader reader, List<ContentTypeEntry> entries)
        {
            if (!reader.HasAttributes)
            {
                return;
            }

            string partName = null;
            string contentType = null;

            while (reader.MoveToNextAttribute())
            {
                if (reader.Name == "PartName")
                {
                    partName = reader.Value;
                }
                else if (reader.Name == "ContentType")
                {
                    contentType = reader.Value;
                }
            }

            var entry = ContentTypeEntry.CreateOverride(partName, contentType);
            entries.Add(entry);
        }

        /// <summary>
        /// Same pattern as the Override parser, reading Extension instead of PartName.
        /// </summary>
        private static void ParseContentTypeDefault(XmlReader reader, List<ContentTypeEntry> entries)
        {
            if (!reader.HasAttributes)
            {
                return;
            }

            string extensionName = null;
            string contentType = null;

            while (reader.MoveToNextAttribute())
            {
                if (reader.Name == "Extension")
                {
                    extensionName = reader.Value;
                }
                else if (reader.Name == "ContentType")
                {
                    contentType = reader.Value;
                }
            }

            var entry = ContentTypeEntry.CreateDefault(extensionName, contentType);
            entries.Add(entry);
        }
    }
}
