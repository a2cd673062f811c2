using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    internal static partial class PivotXmlWriter
    {
        /// <summary>
        /// Writes one pivot table's pivotTableDefinition element as <see cref="WritePivotTables"/>
        /// writes each one: the sections from the snapshot of a deferred table (whose deferred
        /// flag is cleared after), the extLst from the table itself.
        /// </summary>
        internal static void WritePivotTable(XmlWriter xmlWriter, SpreadsheetDocument document, PivotTableModel pivotTable)
        {
            PivotTableModel pivotTableToWrite = pivotTable.IsDeferred ? pivotTable.Snapshot : pivotTable;
            xmlWriter.WriteStartElement("pivotTableDefinition", "http://schemas.openxmlformats.org/spreadsheetml/2006/main");
            WritePivotTableDefinition(xmlWriter, document, pivotTableToWrite);
            WriteLocation(xmlWriter, pivotTableToWrite);
            WritePivotFields(xmlWriter, pivotTableToWrite);
            WriteRowFields(xmlWriter, pivotTableToWrite);
            WriteRowItems(xmlWriter, pivotTableToWrite);
            WriteColumnFields(xmlWriter, pivotTableToWrite);
            WriteColumnItems(xmlWriter, pivotTableToWrite);
            WritePageFields(xmlWriter, pivotTableToWrite);
            WriteDataFields(xmlWriter, pivotTableToWrite);
            WriteFormats(xmlWriter, pivotTableToWrite);
            WriteConditionalFormats(xmlWriter, pivotTableToWrite);
            WriteChartFormats(xmlWriter, pivotTableToWrite);
            WritePivotCacheHierarchies(xmlWriter, pivotTableToWrite);
            WritePivotTableStyleInfo(xmlWriter, pivotTableToWrite);
            WriteFilters(xmlWriter, pivotTableToWrite);
            WritePivotHierarchyUsage(xmlWriter, pivotTableToWrite, true);
            WritePivotHierarchyUsage(xmlWriter, pivotTableToWrite, false);
            WriteExtLst(xmlWriter, pivotTable);
            xmlWriter.WriteEndElement();
            if (pivotTable.IsDeferred)
            {
                pivotTable.IsDeferred = false;
            }
        }
    }

    /// <summary>
    /// A pivot table's part of the JSON package ("pivotTables/pivotTableN.json"): the
    /// pivotTableDefinition element the pivot part writer makes (PivotXmlWriter.WritePivotTable),
    /// in the part element form, with its relationship to its cache's definition under "rels"
    /// (the cache numbered by its place among the saved caches, as the package writer numbers the
    /// cache parts).
    /// </summary>
    internal class PivotTablePart : ExportPart, IXlsxPart
    {
        private const string CacheRelationship = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/pivotCacheDefinition";

        private readonly PivotTableModel table;

        private readonly SpreadsheetDocument document;

        public PivotTablePart(PivotTableModel table, SpreadsheetDocument document, WorkbookExportContext context)
            : base("pivotTableDefinition", context)
        {
            this.table = table;
            this.document = document;
        }

        public override bool IsStreamBased => true;

        public override void WriteContent(Stream stream)
        {
            JObject root;
            using (MemoryStream xml = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(xml, new XmlWriterSettings { Encoding = new UTF8Encoding(false), CloseOutput = false }))
                {
                    writer.WriteStartDocument(true);
                    WriteXml(writer);
                    writer.WriteEndDocument();
                }
                xml.Position = 0;
                using (XmlReader reader = XmlReader.Create(xml))
                {
                    reader.MoveToContent();
                    root = JObject.Parse(XmlElementForm.Read(reader, null).ToJson());
                }
            }
            JArray relationships = new JArray();
            foreach (string[] relationship in GetRelationships())
            {
                relationships.Add(new JObject
                {
                    [XmlNames.NodePrefix] = "Relationship",
                    ["Id"] = relationship[0],
                    ["Type"] = relationship[1],
                    ["Target"] = relationship[2]
                });
            }
            if (relationships.Count > 0)
            {
                root[XmlNames.RelsSuffix] = new JObject { [XmlNames.NodePrefix] = XmlNames.RelationshipsElement, [XmlNames.ColorPrefix] = relationships };
            }
            byte[] text = new UTF8Encoding(false).GetBytes(root.ToString(Newtonsoft.Json.Formatting.None));
            stream.Write(text, 0, text.Length);
        }

        /// <summary>The pivotTableDefinition element (a deferred table's snapshot is written once: its flag is cleared after).</summary>
        public void WriteXml(XmlWriter writer)
        {
            PivotXmlWriter.WritePivotTable(writer, this.document, this.table);
        }

        /// <summary>The relationship to the table's cache definition (id, type, target, mode).</summary>
        public IEnumerable<string[]> GetRelationships()
        {
            List<PivotCache2> caches = ((PivotCacheSet)this.document.Styles).CachesToSave;
            int number = caches.IndexOf(this.table.cache) + 1;
            if (number > 0)
            {
                yield return new[] { "rId1", CacheRelationship, "../pivotCache/pivotCacheDefinition" + number.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".xml", null };
            }
        }
    }
}
