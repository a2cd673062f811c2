/*
 * Writes the package-level relationships part "_rels/.rels" as UTF-8 XML without a byte order
 * mark. It links the workbook part and, depending on the workbook state, the core and extended
 * document properties, the custom properties and a classification label part.
 * WriteRootRelationships numbers the entries rId1, rId2 and so on in the order it writes them, and
 * WriteRelationship emits each Relationship element. WriteRelationship is internal, so it can be
 * called with any XmlWriter.
 */
using System.IO;
using System.Text;
using System.Xml;


namespace GrapeCity.Documents.Excel
{
  static class PackageRelationshipsWriter
  {
    private const string C_CLASSIFICATION_LABELS = "http://schemas.microsoft.com/office/2020/02/relationships/classificationlabels";

    internal static void WriteRootRelationships(OutputPackage package, Workbook2 state)
    {
      var relsPart = package.GetPart("_rels/.rels");
      XmlWriterSettings writerSettings = new XmlWriterSettings();
      writerSettings.Encoding = new UTF8Encoding(false);

      using (var stream = relsPart.OpenStream())
      using (var writer = XmlWriter.Create(stream, writerSettings))
      {
        writer.WriteStartDocument(true);
        writer.WriteStartElement("Relationships", "http://schemas.openxmlformats.org/package/2006/relationships");

        //ワークブック
        int relIndex = 1;
        // The workbook link is always written first and so always gets rId1. The optional entries
        // take the next free numbers, so when only custom properties are present they become rId2.
        WriteRelationship(writer, $"rId{relIndex++}",
          "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument",
          "xl/workbook.xml");

        // Core and extended properties are written as a pair, and both depend only on the built-in
        // property count.
        if (state.BuiltInDocumentProperties.Count > 0)
        {
          WriteRelationship(writer, $"rId{relIndex++}",
            "http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties",
            "docProps/core.xml");

          WriteRelationship(writer, $"rId{relIndex++}",
            "http://schemas.openxmlformats.org/officeDocument/2006/relationships/extended-properties",
            "docProps/app.xml");
        }

        if (state.CustomDocumentProperties.Count > 0)
        {
          WriteRelationship(writer, $"rId{relIndex++}",
            "http://schemas.openxmlformats.org/officeDocument/2006/relationships/custom-properties",
            "docProps/custom.xml");
        }

        if (!string.IsNullOrEmpty(state.ClassificationMarkingMetadata))
        {
          // There is no post-increment here because this is the last entry; with every optional
          // part present it receives rId5.
          WriteRelationship(writer, $"rId{relIndex}",
            C_CLASSIFICATION_LABELS,
            "docMetadata/LabelInfo.xml");
        }

        writer.WriteEndDocument();
      }
    }

    /// <summary>
    /// The TargetMode attribute is written only when targetMode is non-null, so leaving the
    /// argument out omits the attribute.
    /// </summary>
    static internal void WriteRelationship(XmlWriter writer, string rsId, string type, string target, string targetMode = null)
    {
      writer.WriteStartElement("Relationship");
      writer.WriteAttributeString("Id", rsId);
      writer.WriteAttributeString("Type", type);
      writer.WriteAttributeString("Target", target);
      if (targetMode != null)
      {
        writer.WriteAttributeString("TargetMode", targetMode);
      }
      writer.WriteEndElement(); // Relationship
    }
  }
}
