using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Writer
{
    /// <summary>
    /// Writes the body of a PDF file. Each indirect object writes itself ("N G obj ... endobj",
    /// see IPdfObject.WriteIndirectObject) through BeginObj and EndObj, which keep its byte offset
    /// in the cross-reference table. Inside an object, an indirect object is written as a
    /// reference and queued; at the top level Write writes the object itself.
    /// </summary>
    public class PdfDocStreamWriter : PdfStreamWriterBase
    {
        /// <summary>The room kept for an object header or a reference renumbered after writing (a linearized file).</summary>
        public const string ObjHeaderPlaceholder = "                 0 obj\r\n";
        public const string ObjRefPlaceholder = "          0 R";

        private readonly XRefTable m_XRef;
        private readonly Queue<IPdfObject> m_Pending = new Queue<IPdfObject>();
        private readonly Stack<PdfObjID> m_Objects = new Stack<PdfObjID>();
        /// <summary>The number of the indirect object being written (strings are encrypted with it).</summary>
        private PdfObjID m_Current;

        /// <summary>A writer of the document's file: objects are numbered in the document's cross-reference table.</summary>
        public PdfDocStreamWriter(EldeRaDocument doc, Stream stream)
            : this(doc, stream, doc?.CrossReferences ?? new XRefTable(doc))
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

        /// <summary>True while the embedded files of a linearized file are written.</summary>
        public bool WritingEmbeddedFiles { get; set; }

        /// <summary>The object streams written (each holds compressed objects); empty when none is used.</summary>
        public List<ObjectStreamData> WriteDataList { get; } = new List<ObjectStreamData>();

        /// <summary>The outline dictionaries collected before a save, which the catalog writes.</summary>
        public HashSet<IPdfDict> OutlineObjects { get; set; }

        /// <summary>True while the body of an object is written.</summary>
        public bool InObject => m_Objects.Count > 0;

        /// <summary>
        /// The number of an indirect object, given out on first use; the object is queued to be
        /// written by WritePending.
        /// </summary>
        public PdfObjID GetObjID(IPdfObject obj)
        {
            // A number from an earlier save or from the loaded file counts only once this
            // table holds it for the object; each object is queued once per writer.
            if (!obj.ObjIDGenerated || obj.ObjID.IsEmpty() || !m_XRef.Holds(obj.ObjID.ID, obj))
            {
                var id = obj.ObjID.IsEmpty() ? m_XRef.Reserve(obj) : m_XRef.Register(obj.ObjID, obj);
                obj.ObjID = id;
                obj.ObjIDGenerated = true;
            }
            if (m_Queued.Add(obj))
            {
                m_Pending.Enqueue(obj);
                m_Referenced?.Add(obj);
            }
            return obj.ObjID;
        }

        private readonly HashSet<IPdfObject> m_Queued = new HashSet<IPdfObject>(ReferenceEqualityComparer.Instance);

        public override void WriteReference(IPdfObject obj) => WriteObjRef(GetObjID(obj));

        /// <summary>
        /// Inside an object (or the trailer), writes a value (an indirect object as a reference). At the top level
        /// (the body of the file) writes an indirect object and then the objects it refers to;
        /// nothing else stands in the body, so a missing or direct object writes nothing there.
        /// </summary>
        public override void Write(IPdfObject obj)
        {
            if (InObject || NestingDepth > 0)
            {
                base.Write(obj);
                return;
            }
            if (obj == null || !obj.Indirect)
                return;
            WriteObject(obj);
            WritePending();
        }

        /// <summary>Writes an indirect object where the stream stands, unless it was written already or the filter refuses it.</summary>
        public void WriteObject(IPdfObject obj)
        {
            if (obj == null || obj.Empty)
                return;
            if (!WritesReferencedObjects && !Accept(obj))
                return;
            var id = GetObjID(obj);
            if (m_XRef.GetOffset(id.ID) >= 0)
                return;
            if (!WritesReferencedObjects)
            {
                obj.WriteIndirectObject(this);
                return;
            }
            // The object, then (depth first, in the order they are met) the objects it refers to
            // that were not met before and that the filters let through; those refused stay
            // queued, for the caller to write where they belong.
            var outer = m_Referenced;
            var referenced = new List<IPdfObject>();
            m_Referenced = referenced;
            try
            {
                obj.WriteIndirectObject(this);
                for (int i = 0; i < referenced.Count; i++)
                {
                    var r = referenced[i];
                    if (r.Empty || m_XRef.GetOffset(r.ObjID.ID) >= 0 || !Accept(r) || !AcceptReferenced(r))
                        continue;
                    r.WriteIndirectObject(this);
                }
            }
            finally
            {
                m_Referenced = outer;
            }
        }

        /// <summary>The objects referred to for the first time while WriteObject writes one (a writer of parts only).</summary>
        private List<IPdfObject> m_Referenced;

        /// <summary>
        /// Whether WriteObject writes the given object whatever the filter says and then the
        /// objects it refers to as the filters let them through (a writer of parts, the linearized
        /// one); else it writes only the object, when the filter accepts it.
        /// </summary>
        private protected virtual bool WritesReferencedObjects => false;

        public void WriteIndirect(IPdfObject obj) => WriteObject(obj);

        /// <summary>Whether WriteObject writes the object now (all objects, unless a writer of parts says else).</summary>
        private protected virtual bool Accept(IPdfObject obj) => true;

        /// <summary>Whether WritePending writes a referenced object now; refused objects stay queued.</summary>
        private protected virtual bool AcceptReferenced(IPdfObject obj) => true;

        /// <summary>Writes the objects queued by references (and those they refer to in turn) that may be written now.</summary>
        public void WritePending()
        {
            int refused = 0;
            while (m_Pending.Count > refused)
            {
                var obj = m_Pending.Dequeue();
                if (m_XRef.GetOffset(obj.ObjID.ID) >= 0)
                    continue;
                if (obj.Empty || !AcceptReferenced(obj))
                {
                    m_Pending.Enqueue(obj);
                    refused++;
                    continue;
                }
                refused = 0;
                obj.WriteIndirectObject(this);
            }
        }

        #region objects
        /// <summary>
        /// Begins object id: keeps its offset and writes "N G obj". A compressible object could
        /// stand in an object stream; streams cannot.
        /// </summary>
        public void BeginObj(PdfObjID id, bool compressible)
        {
            if (compressible && id.Gen == 0 && m_Capture == null && (Doc?.ObjectStreamLimit ?? 0) > 0 && !(this is LinearizedStreamWriter))
            {
                BeginCapture(id);
                return;
            }
            m_XRef.SetOffset(id.ID, GetPosition());
            m_XRef.NoteWritten(id.ID);
            m_Objects.Push(m_Current);
            m_Current = id;
            WriteObjHeader(id);
        }

        /// <summary>Writes "N G obj" and the end of line.</summary>
        private protected virtual void WriteObjHeader(PdfObjID id)
        {
            WriteLongValue(id.ID);
            WriteLongValue(id.Gen);
            WriteKeyword("obj");
            WriteLF();
        }

        public void BeginObj(int id, string comment, bool compressible)
        {
            WriteComment(comment);
            BeginObj(new PdfObjID(id, 0), compressible);
        }

        /// <summary>Begins a new object with the next free number (a cross-reference stream).</summary>
        public PdfObjID BeginObj(string comment, bool compressible)
        {
            var id = new PdfObjID(m_XRef.ReserveObjectId(), 0);
            BeginObj(id.ID, comment, compressible);
            return id;
        }

        public void EndObj()
        {
            if (m_Capture != null && m_Objects.Count == m_Capture.Depth)
            {
                EndCapture();
                return;
            }
            WriteLF();
            WriteKeyword("endobj");
            WriteLF();
            m_Current = m_Objects.Count > 0 ? m_Objects.Pop() : PdfObjID.Empty;
        }

        #region object streams
        /// <summary>The object being written into the open object stream.</summary>
        private sealed class Capture
        {
            public PdfObjID ID;
            public Stream Output;
            public int Depth;
        }

        /// <summary>The objects gathered for the next object stream: their numbers and bodies.</summary>
        private sealed class OpenObjectStream
        {
            public readonly List<int> Numbers = new List<int>();
            public readonly List<long> Offsets = new List<long>();
            public readonly MemoryStream Bodies = new MemoryStream();
        }

        private Capture m_Capture;
        private OpenObjectStream m_Open;

        /// <summary>
        /// Writes the body of a compressible object into the open object stream rather than the
        /// file: no header, no encryption of its own (the object stream is encrypted as a whole).
        /// </summary>
        private void BeginCapture(PdfObjID id)
        {
            if (m_Open == null)
                m_Open = new OpenObjectStream();
            m_Objects.Push(m_Current);
            m_Current = PdfObjID.Empty;
            m_Capture = new Capture { ID = id, Output = Stream, Depth = m_Objects.Count };
            m_Open.Numbers.Add(id.ID);
            m_Open.Offsets.Add(m_Open.Bodies.Length);
            Stream = m_Open.Bodies;
            m_XRef.SetStreamIndex(id.ID, WriteDataList.Count, m_Open.Numbers.Count - 1);
            m_XRef.NoteWritten(id.ID);
        }

        private void EndCapture()
        {
            WriteLF();
            Stream = m_Capture.Output;
            m_Current = m_Objects.Count > 0 ? m_Objects.Pop() : PdfObjID.Empty;
            m_Capture = null;
            if (m_Open.Numbers.Count >= (Doc?.ObjectStreamLimit ?? 0))
                FlushObjectStream();
        }

        /// <summary>
        /// Writes the open object stream (/Type /ObjStm with N pairs of number and offset, then
        /// the bodies) as a compressed stream object, and notes it in WriteDataList.
        /// </summary>
        private void FlushObjectStream()
        {
            var open = m_Open;
            m_Open = null;
            if (open == null || open.Numbers.Count == 0)
                return;
            var header = new StringBuilder();
            for (int i = 0; i < open.Numbers.Count; i++)
                header.Append(open.Numbers[i]).Append(' ').Append(open.Offsets[i]).Append(' ');
            var headerBytes = Encoding.ASCII.GetBytes(header.ToString());
            var data = new MemoryStream();
            data.Write(headerBytes, 0, headerBytes.Length);
            open.Bodies.Position = 0;
            open.Bodies.CopyTo(data);
            var id = new PdfObjID(m_XRef.ReserveObjectId(), 0);
            WriteDataList.Add(new ObjectStreamData { ObjID = id.ID, ObjectCount = open.Numbers.Count });
            BeginObj(id, false);
            BeginDict();
            AddDictEntry(PdfName.Std.Type, PdfName.Std.ObjStm);
            AddDictEntry(PdfName.Std.N, open.Numbers.Count);
            AddDictEntry(PdfName.Std.First, headerBytes.Length);
            EndStream(data, PdfName.Std.FlateDecode, null, true, EncryptionStreamType.Default, true);
            EndObj();
        }

        /// <summary>
        /// Ends the use of object streams before the cross-reference data: the open object stream
        /// is written and its buffers are let go.
        /// </summary>
        public void DeleteContentReferenceToIndirectObjects()
        {
            FlushObjectStream();
        }
        #endregion

        /// <summary>Writes a comment line when the document asks for comments.</summary>
        public void WriteComment(string text)
        {
            if (string.IsNullOrEmpty(text) || Doc == null || !Doc.WriteComments)
                return;
            WriteLF();
            Write("%" + text.Replace('\r', ' ').Replace('\n', ' '));
            WriteLF();
        }

        /// <summary>The entries of a stream's dictionary but those the writer sets (Length, Filter, DecodeParms).</summary>
        public void AddDictEntriesSkipStreamProps(IPdfDict dict) => AddDictEntries(dict, PdfName.Std.Length, PdfName.Std.Filter, PdfName.Std.DecodeParms);

        /// <summary>An entry whose value is written as it is given (a number kept as text).</summary>
        public void AddDictEntryRaw(PdfName key, string value)
        {
            BeginEntry(key);
            WriteKeyword(value);
        }

        /// <summary>Reserves room for a number written later (spaces until then).</summary>
        public void WritePlaceHolder(int length, out long position)
        {
            WriteByte(32);
            position = GetPosition();
            for (int i = 0; i < length; i++)
                WriteByte(32);
        }

        /// <summary>Writes text padded with spaces to width (where a place holder stands).</summary>
        public void Write(string text, int width)
        {
            Write(text.Length >= width ? text : text.PadRight(width));
        }
        #endregion

        #region streams
        /// <summary>The data of a stream as written: encrypted with the object's key when the document is encrypted (never a cross-reference stream).</summary>
        public byte[] EncryptStreamData(byte[] data, EncryptionStreamType type)
        {
            var handler = SecurityHandler;
            if (handler == null || m_Current.IsEmpty() || type == EncryptionStreamType.CrossReferenceStream || !handler.IsStreamTypeEncrypted(type))
                return data;
            return handler.EncryptBytes(data, data.Length, m_Current.ID, type, m_Current.Gen);
        }

        private protected override byte[] GetStringBytes(PdfString s)
        {
            var handler = SecurityHandler;
            if (handler == null || !EncryptStrings || (s.Flags & PdfStringFlags.NotEncrypt) != 0 || m_Current.IsEmpty())
                return s.Bytes;
            return handler.EncryptBytes(s.Bytes, s.Bytes.Length, m_Current.ID, EncryptionStreamType.Default, m_Current.Gen);
        }

        /// <summary>
        /// Ends the dictionary of a stream (it is open) with its Filter, DecodeParms and Length, and
        /// writes the data. With filter FlateDecode, or with no filter when compress is set and the
        /// document compresses, the data is compressed here; directLength is kept for the callers
        /// that need the Length in the dictionary itself, which this writer always does.
        /// </summary>
        public void EndStream(Stream data, PdfName filter, PdfDict decodeParms, bool compress, EncryptionStreamType type, bool directLength)
        {
            byte[] bytes;
            data.Seek(0, SeekOrigin.Begin);
            var level = Doc?.CompressionLevel ?? CompressionLevel.Optimal;
            if (filter == null && compress && level != CompressionLevel.NoCompression)
                filter = PdfName.Std.FlateDecode;
            if (filter == PdfName.Std.FlateDecode)
            {
                using (var ms = new MemoryStream())
                {
                    using (var z = new ZLibStream(ms, level == CompressionLevel.NoCompression ? CompressionLevel.Optimal : level, true))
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
        #endregion

        #region cross-reference table
        /// <summary>One line of a classic cross-reference table (20 bytes).</summary>
        public void WriteCrossRefTableItem(int id)
        {
            var entry = m_XRef.GetEntry(id);
            if (entry == null || entry.Offset < 0 || entry.StreamIndex >= 0)
                Write("0000000000 65535 f\r\n");
            else
                Write(string.Format("{0:D10} {1:D5} n\r\n", entry.Offset, entry.Object?.ObjID.Gen ?? 0));
        }

        /// <summary>"xref" and the first subsection line; with the free head the entry of object 0 too.</summary>
        public void WriteCrossRefTableHeader(int first, int count, bool withFreeHead)
        {
            Write("xref");
            WriteLF();
            Write(first.ToString() + " " + count.ToString());
            WriteLF();
            if (withFreeHead)
                Write("0000000000 65535 f\r\n");
        }

        /// <summary>
        /// The trailer: Size, Prev (when not negative), Root and Encrypt (when positive), Info
        /// and ID (when asked and the document has them); then startxref and %%EOF, unless
        /// padding asks for a trailer only, padded with spaces to that many bytes (the first
        /// page trailer of a linearized file).
        /// </summary>
        public void WriteCrossRefTableTrailer(long startxref, int size, long prev, int rootId, int encryptId, bool writeInfo, bool writeId, int padding)
        {
            long start = GetPosition();
            Write("trailer");
            WriteLF();
            BeginDict();
            AddDictEntry(PdfName.Std.Size, size);
            if (prev >= 0)
                AddDictEntry(PdfName.Std.Prev, prev);
            if (rootId > 0)
                AddDictEntryObjRef(PdfName.Std.Root, rootId);
            if (encryptId > 0)
                AddDictEntryObjRef(PdfName.Std.Encrypt, encryptId);
            if (writeInfo && Doc?.DocumentInfo is IPdfObject info && !info.ObjID.IsEmpty())
                AddDictEntryObjRef(PdfName.Std.Info, info.ObjID);
            if (writeId && Doc?.FileID is IPdfObject fileId)
                AddDictEntry(PdfName.Std.ID, fileId);
            EndDict();
            WriteLF();
            if (padding > 0)
            {
                while (GetPosition() - start < padding)
                    WriteByte(32);
                return;
            }
            Write("startxref");
            WriteLF();
            Write(startxref.ToString());
            WriteLF();
            Write("%%EOF");
            WriteLF();
        }

        /// <summary>
        /// Writes the classic cross-reference table of every object written, the trailer with
        /// Size, Root, Info, ID, Encrypt and Prev (where given), startxref and %%EOF.
        /// </summary>
        public void WriteXRefAndTrailer(IPdfObject root, IPdfObject info, IPdfObject fileId, IPdfObject encrypt, long prev = -1)
        {
            long startxref = GetPosition();
            int count = m_XRef.Count;
            int first = m_XRef.PostIncFreeListHead(1);
            WriteCrossRefTableHeader(0, first, true);
            for (int i = 1; i < first; i++)
                WriteCrossRefTableItem(i);
            while (first < count)
            {
                int start = m_XRef.VisitCountAsc(first);
                if (start >= count)
                    break;
                first = m_XRef.PostIncFreeListHead(start);
                Write(start.ToString() + " " + (first - start).ToString());
                WriteLF();
                for (int i = start; i < first; i++)
                    WriteCrossRefTableItem(i);
            }
            Write("trailer");
            WriteLF();
            BeginDict();
            AddDictEntry(PdfName.Std.Size, count);
            if (prev >= 0)
                AddDictEntry(PdfName.Std.Prev, prev);
            if (root != null)
                AddDictEntryObjRef(PdfName.Std.Root, root.ObjID);
            if (info != null)
                AddDictEntryObjRef(PdfName.Std.Info, info.ObjID);
            if (encrypt != null)
                AddDictEntryObjRef(PdfName.Std.Encrypt, encrypt.ObjID);
            if (fileId != null)
                AddDictEntry(PdfName.Std.ID, fileId);
            EndDict();
            WriteLF();
            Write("startxref");
            WriteLF();
            Write(startxref.ToString());
            WriteLF();
            Write("%%EOF");
            WriteLF();
        }
        #endregion
    }

    /// <summary>An object stream being written: its number and the count of objects it holds.</summary>
    public class ObjectStreamData
    {
        public int ObjID;
        public int ObjectCount;
    }
}
