using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Writer
{
    /// <summary>
    /// Writes the body of a PDF file: each indirect object once as "N G obj ... endobj", with its
    /// byte offset kept for the cross-reference table. Inside an object, an indirect object is
    /// written as a reference and queued; at the top level Write writes the object itself.
    /// </summary>
    public class PdfDocStreamWriter : PdfStreamWriterBase
    {
        private readonly XRefTable m_XRef;
        private readonly Queue<IPdfObject> m_Pending = new Queue<IPdfObject>();
        private int m_ObjDepth;

        public PdfDocStreamWriter(EldeRaDocument doc, Stream stream)
            : this(doc, stream, new XRefTable())
        {
        }

        public PdfDocStreamWriter(EldeRaDocument doc, Stream stream, XRefTable xref)
            : base(doc, stream)
        {
            m_XRef = xref;
        }

        public XRefTable CrossReferences => m_XRef;

        /// <summary>False while strings are written as they are, whatever the encryption of the document.</summary>
        public bool EncryptStrings { get; set; } = true;

        /// <summary>The number of the indirect object being written (strings are encrypted with it).</summary>
        private PdfObjID m_Current;

        /// <summary>The encryption of the document being written; null when it is not encrypted.</summary>
        private Security.SecurityHandlerBase EncryptHandler => Doc?.Security.EncryptHandler;

        /// <summary>The data of a stream as written: encrypted with the object's key when the document is encrypted (never a cross-reference stream).</summary>
        public byte[] EncryptStreamData(byte[] data, EncryptionStreamType type)
        {
            var handler = EncryptHandler;
            if (handler == null || m_Current.IsEmpty || type == EncryptionStreamType.CrossReferenceStream || !handler.IsStreamTypeEncrypted(type))
                return data;
            return handler.EncryptBytes(data, data.Length, m_Current.ID, type, m_Current.Gen);
        }

        private protected override byte[] GetStringBytes(PdfString s)
        {
            var handler = EncryptHandler;
            if (handler == null || !EncryptStrings || (s.Flags & PdfStringFlags.NotEncrypt) != 0 || m_Current.IsEmpty)
                return s.Bytes;
            return handler.EncryptBytes(s.Bytes, s.Bytes.Length, m_Current.ID, EncryptionStreamType.Default, m_Current.Gen);
        }

        /// <summary>True while the body of an object is written.</summary>
        public bool InObject => m_ObjDepth > 0;

        /// <summary>
        /// The number of an indirect object, given out on first use; the object is queued to be
        /// written by WritePending.
        /// </summary>
        public PdfObjID GetObjID(IPdfObject obj)
        {
            if (!obj.ObjIDGenerated || obj.ObjID.IsEmpty)
            {
                var id = obj.ObjID.IsEmpty ? m_XRef.ReserveObjectId(obj) : m_XRef.Register(obj.ObjID, obj);
                obj.ObjID = id;
                obj.ObjIDGenerated = true;
                m_Pending.Enqueue(obj);
            }
            return obj.ObjID;
        }

        public override void WriteReference(IPdfObject obj) => WriteObjRef(GetObjID(obj));

        public override void Write(IPdfObject obj)
        {
            if (obj != null && obj.Indirect && m_ObjDepth == 0)
                WriteIndirect(obj);
            else
                base.Write(obj);
        }

        /// <summary>Writes an indirect object where the stream stands, unless it was written already.</summary>
        public void WriteIndirect(IPdfObject obj)
        {
            var id = GetObjID(obj);
            if (m_XRef.GetOffset(id.ID) >= 0)
                return;
            m_XRef.SetOffset(id.ID, GetPosition());
            var saved = m_Current;
            m_Current = id;
            BeginObj(id);
            obj.WriteIndirectObject(this);
            EndObj();
            m_Current = saved;
        }

        /// <summary>Writes every object queued by references, and the objects they refer to in turn.</summary>
        public void WritePending()
        {
            while (m_Pending.Count > 0)
            {
                var obj = m_Pending.Dequeue();
                if (m_XRef.GetOffset(obj.ObjID.ID) < 0)
                    WriteIndirect(obj);
            }
        }

        public void BeginObj(PdfObjID id)
        {
            WriteLongValue(id.ID);
            WriteLongValue(id.Gen);
            WriteKeyword("obj");
            WriteLF();
            m_ObjDepth++;
        }

        /// <summary>Begins a new object with the next free number (a cross-reference stream).</summary>
        public PdfObjID BeginObj(string comment, bool compressible)
        {
            var id = m_XRef.ReserveObjectId(null);
            m_XRef.SetOffset(id.ID, GetPosition());
            BeginObj(id);
            return id;
        }

        public void EndObj()
        {
            m_ObjDepth--;
            WriteLF();
            WriteKeyword("endobj");
            WriteLF();
        }

        /// <summary>
        /// Writes the data of a stream after its dictionary entries (the dictionary is open):
        /// the filter and Length entries, the dictionary end and the data.
        /// With a filter, the data is compressed by this writer.
        /// </summary>
        public void EndStream(Stream data, PdfName filter, PdfDict decodeParms, bool closeDict, EncryptionStreamType type = EncryptionStreamType.Default)
        {
            byte[] bytes;
            data.Seek(0, SeekOrigin.Begin);
            if (filter == PdfName.Std.FlateDecode)
            {
                using (var ms = new MemoryStream())
                {
                    using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true))
                        data.CopyTo(z);
                    bytes = ms.ToArray();
                }
            }
            else
            {
                using (var ms = new MemoryStream())
                {
                    data.CopyTo(ms);
                    bytes = ms.ToArray();
                }
            }
            bytes = EncryptStreamData(bytes, type);
            if (filter != null)
                AddDictEntry(PdfName.Std.Filter, filter);
            if (decodeParms != null)
                AddDictEntry(PdfName.Std.DecodeParms, decodeParms);
            AddDictEntry(PdfName.Std.Length, bytes.Length);
            if (closeDict)
                EndDict();
            WriteStreamData(bytes);
        }

        public void WriteStreamData(byte[] bytes)
        {
            WriteLF();
            WriteKeyword("stream");
            WriteCRLF();
            Write(bytes);
            WriteLF();
            WriteKeyword("endstream");
        }

        public void WriteCrossRefTableItem(int id)
        {
            long offset = m_XRef.GetOffset(id);
            var obj = m_XRef.GetObject(id);
            int gen = obj == null ? 0 : obj.ObjID.Gen;
            if (offset < 0)
                Write(string.Format("{0:D10} {1:D5} f\r\n", 0, 65535));
            else
                Write(string.Format("{0:D10} {1:D5} n\r\n", offset, gen));
        }

        /// <summary>
        /// Writes the classic cross-reference table of every object written, the trailer with
        /// Size, Root, Info, ID, Encrypt and Prev (where given), startxref and %%EOF.
        /// </summary>
        public void WriteXRefAndTrailer(IPdfObject root, IPdfObject info, PdfArray fileId, IPdfObject encrypt, long prev = -1)
        {
            long startxref = GetPosition();
            Write("xref");
            WriteLF();
            int count = m_XRef.Count;
            Write("0 " + count.ToString());
            WriteLF();
            Write("0000000000 65535 f\r\n");
            for (int i = 1; i < count; i++)
                WriteCrossRefTableItem(i);
            Write("trailer");
            WriteLF();
            BeginDict();
            AddDictEntry(PdfName.Std.Size, count);
            if (root != null)
                AddDictEntryObjRef(PdfName.Std.Root, root.ObjID);
            if (info != null)
                AddDictEntryObjRef(PdfName.Std.Info, info.ObjID);
            if (encrypt != null)
                AddDictEntryObjRef(PdfName.Std.Encrypt, encrypt.ObjID);
            if (fileId != null)
                AddDictEntry(PdfName.Std.ID, fileId);
            if (prev >= 0)
                AddDictEntry(PdfName.Std.Prev, prev);
            EndDict();
            WriteLF();
            Write("startxref");
            WriteLF();
            Write(startxref.ToString());
            WriteLF();
            Write("%%EOF");
            WriteLF();
        }
    }
}
