using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The package parts the workbook keeps as read and writes back as they are, under the letters
    /// the package reader and the content types writer use (PackageModelReader.cs,
    /// ContentTypesWriter.cs): the letters follow the properties in their declared order.
    /// j the ActiveX control parts, k their relationships, l their binary parts, m the embedded
    /// objects, n the attached toolbars, o the VBA project, p/q/r its signatures (plain, agile,
    /// V3), s the VBA project's relationships, t/u/v/w whether p/q/r/s hold anything, x the data
    /// model item, a() whether x holds anything, y the string triples, z the label info.
    /// </summary>
    internal partial class SpreadsheetDocument
    {
        public Dictionary<string, byte[]> j
        {
            get { return this.BinaryPartMap; }
            set { this.BinaryPartMap = value; }
        }

        public List<KeyValuePair<string, byte[]>> k
        {
            get { return this.BinaryPartList1; }
            set { this.BinaryPartList1 = value; }
        }

        public List<KeyValuePair<string, byte[]>> l
        {
            get { return this.BinaryPartList2; }
            set { this.BinaryPartList2 = value; }
        }

        public List<KeyValuePair<string, byte[]>> m
        {
            get { return this.BinaryPartList3; }
            set { this.BinaryPartList3 = value; }
        }

        public NamedBinaryPart n
        {
            get { return this.ExtraInfo; }
            set { this.ExtraInfo = value; }
        }

        public byte[] o
        {
            get { return this.BlobA; }
            set { this.BlobA = value; }
        }

        public byte[] p
        {
            get { return this.BlobB; }
            set { this.BlobB = value; }
        }

        public byte[] q
        {
            get { return this.BlobC; }
            set { this.BlobC = value; }
        }

        public byte[] r
        {
            get { return this.BlobD; }
            set { this.BlobD = value; }
        }

        public byte[] s
        {
            get { return this.BlobE; }
            set { this.BlobE = value; }
        }

        public bool t => this.HasBlobB;

        public bool u => this.HasBlobC;

        public bool v => this.HasBlobD;

        public bool w => this.HasBlobE;

        public byte[] x
        {
            get { return this.BlobF; }
            set { this.BlobF = value; }
        }

        public bool a() => this.HasBlobF();

        public List<StringTriple> y
        {
            get { return this.StringTriples; }
            set { this.StringTriples = value; }
        }

        public string z
        {
            get { return this.ExtendedProperty0; }
            set { this.ExtendedProperty0 = value; }
        }

        /// <summary>The workbook's connections part (xl/connections.xml) as read, written back as it is; null when the file has none.</summary>
        public string ConnectionsXml;

        /// <summary>The JSON workbook's "dataManager" object kept as its JSON text, written back as it is; null when the file has none.</summary>
        public string hd;
    }
}
