using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Writer;

namespace GrapeCity.Documents.Pdf.Spec
{
    /// <summary>
    /// An indirect object as read from a file ("N G obj value [stream ... endstream] endobj"):
    /// its number, its value and, for a stream, where the data starts. It reads as its value's
    /// dictionary (empty when the value is no dictionary).
    /// </summary>
    internal sealed class PdfIndirectObject : PdfObjectBase, IPdfDict
    {
        private readonly PdfTokenReader m_Reader;
        private readonly IPdfObject m_Value;
        private readonly IDictionary<PdfName, IPdfObject> m_Dict;

        /// <summary>The position of the stream data in the file; -1 when the object is no stream.</summary>
        public long DataOffset = -1;

        public PdfIndirectObject(PdfTokenReader reader, PdfObjID id, IPdfObject value)
        {
            m_Reader = reader;
            Id = id;
            m_Value = value;
            m_Dict = (value as IPdfDict)?.Dict ?? new Dictionary<PdfName, IPdfObject>();
        }

        /// <summary>The number and generation written before "obj".</summary>
        public PdfObjID Id { get; }

        public override PdfObjID ObjID
        {
            get => Id;
            set { }
        }

        public override bool Indirect => true;

        public IPdfObject Value => m_Value;

        public bool IsStream => DataOffset >= 0;

        public PdfTokenReader Reader => m_Reader;

        /// <summary>The length of the stream data found when the object was read.</summary>
        public long DataLength;

        public IDictionary<PdfName, IPdfObject> Dict => m_Dict;

        public bool Changed { get; set; }

        /// <summary>How the stream data is encrypted, by the stream's type.</summary>
        public EncryptionStreamType GetEncryptionType()
        {
            var type = this.Get<PdfName>(PdfName.Std.Type, true);
            if (type == PdfName.Std.XRef)
                return EncryptionStreamType.CrossReferenceStream;
            if (type == PdfName.Std.Metadata)
                return EncryptionStreamType.Metadata;
            if (type == PdfName.Std.EmbeddedFile)
                return EncryptionStreamType.EmbeddedFile;
            return EncryptionStreamType.Default;
        }

        /// <summary>The data of the stream as stored, decrypted when decrypt is set and the document is.</summary>
        public Stream OpenStoredData(EncryptionStreamType type, bool decrypt)
        {
            if (m_Reader is PdfCrossRefParser parser)
                return parser.OpenRawStream(this, type, decrypt);
            return DataOffset < 0 ? null : new RangeStream(m_Reader.m_Stream, DataOffset, DataLength);
        }

        public override void Write(PdfStreamWriterBase w)
        {
            if (m_Value == null)
                w.WriteNull();
            else
                m_Value.Write(w);
        }
    }

    /// <summary>The kinds of stream data that an encryption treats apart.</summary>
    public enum EncryptionStreamType
    {
        Default,
        Metadata,
        EmbeddedFile,
        CrossReferenceStream,
    }
}
