
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A binary part of the package kept as it was read and written back as it is (the attached
    /// toolbars part): its part name (PartName) and its bytes (Bytes).
    /// </summary>
    internal class NamedBinaryPart
    {
        public string PartName;

        public byte[] Bytes;

        public NamedBinaryPart(string partName, byte[] data)
        {
            this.PartName = partName;
            this.Bytes = data;
        }
    }

    /// <summary>
    /// A Default entry of the package's [Content_Types].xml: a file extension (Extension) and the content
    /// type of the parts that end with it (ContentType).
    /// </summary>
    internal class PartContentInfo
    {
        public string Extension;

        public string ContentType;

        /// <summary>
        /// The extension of a part name, the key the Default entries are found by: the text after
        /// the last dot of the name's last segment ("xl/embeddings/oleObject1.docx" gives "docx"),
        /// empty when it has none.
        /// </summary>
        public static string GetExtension(string partName)
        {
            if (string.IsNullOrEmpty(partName))
            {
                return string.Empty;
            }
            int slash = partName.LastIndexOf('/');
            int dot = partName.LastIndexOf('.');
            if (dot < 0 || dot < slash)
            {
                return string.Empty;
            }
            return partName.Substring(dot + 1);
        }
    }
}
