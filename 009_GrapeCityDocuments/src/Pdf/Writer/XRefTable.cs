using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Writer
{
    /// <summary>
    /// The objects of a file being written, by number: where each was written (its byte offset,
    /// or its index in an object stream) for the cross-reference table, and the run of objects
    /// written since the counters were reset (the parts of a linearized file). Entry 0 is the
    /// head of the free list.
    /// </summary>
    public class XRefTable
    {
        public class XRefEntry
        {
            /// <summary>Byte offset of the object, or its index inside object stream StreamIndex; -1 until written.</summary>
            public long Offset = -1;
            /// <summary>The object stream holding the object, -1 for an object written directly.</summary>
            public int StreamIndex = -1;
            public IPdfObject Object;
            /// <summary>Where the header of the object stands, to renumber it in place (0 when not kept).</summary>
            public long ObjectPosition;
            /// <summary>Where references to the object stand, to renumber them in place.</summary>
            public List<long> ReferencePositions;
            /// <summary>The offset the object's Offset counts from in a part written apart.</summary>
            public long StreamBase;
        }

        private readonly EldeRaDocument m_Doc;
        private readonly List<XRefEntry> m_Entries = new List<XRefEntry> { new XRefEntry() };
        private readonly List<int> m_Written = new List<int>();

        public XRefTable()
        {
        }

        public XRefTable(EldeRaDocument doc)
        {
            m_Doc = doc;
        }

        /// <summary>One more than the highest object number (the trailer's Size).</summary>
        public int Count => m_Entries.Count;

        public int ObjectCount => m_Entries.Count;

        /// <summary>The count of objects written since it was set to 0, and the first and last of them.</summary>
        public int WrittenCount { get; set; }

        public int FirstWrittenId { get; set; }

        public int LastWrittenId { get; set; }

        public XRefEntry GetEntry(int id) => id >= 0 && id < m_Entries.Count ? m_Entries[id] : null;

        /// <summary>
        /// The next free number; the numbers of a loaded file's objects stay theirs (written
        /// again, they keep them), so new objects are numbered after them.
        /// </summary>
        public int ReserveObjectId()
        {
            int fileCount = m_Doc?.incrementalState != null && m_Doc.objectPool != null ? m_Doc.objectPool.MaxNumber + 1 : 0;
            while (m_Entries.Count < fileCount)
                m_Entries.Add(new XRefEntry());
            m_Entries.Add(new XRefEntry());
            return m_Entries.Count - 1;
        }

        /// <summary>Gives the object the next free number.</summary>
        public PdfObjID Reserve(IPdfObject obj)
        {
            int id = ReserveObjectId();
            m_Entries[id].Object = obj;
            return new PdfObjID(id, 0);
        }

        /// <summary>Keeps the number the object has (an object of a loaded file written again).</summary>
        public PdfObjID Register(PdfObjID id, IPdfObject obj)
        {
            while (m_Entries.Count <= id.ID)
                m_Entries.Add(new XRefEntry());
            // A number another object holds already (a loaded object keeping its number, a new
            // one that took it first) is not shared: this object gets a new number.
            var owner = m_Entries[id.ID].Object;
            if (id.ID == 0 || (owner != null && !Holds(id.ID, obj)))
                return Reserve(obj);
            m_Entries[id.ID].Object = obj;
            return id;
        }

        /// <summary>Whether the number belongs to the object (or to the object it wraps, or that wraps it).</summary>
        public bool Holds(int id, IPdfObject obj)
        {
            var owner = GetEntry(id)?.Object;
            return owner != null && ReferenceEquals(Core(owner), Core(obj));
        }

        private static IPdfObject Core(IPdfObject obj)
        {
            while (obj is Wrappers.PdfWrapperBase w && w.PdfObject != null && !ReferenceEquals(w.PdfObject, obj))
                obj = w.PdfObject;
            return obj;
        }

        /// <summary>Gives an object its number now (it is written later): a new one, or the one it has.</summary>
        public PdfObjID Register(IPdfObject obj)
        {
            PdfObjID id = obj.ObjID.IsEmpty() || !obj.ObjIDGenerated ? (obj.ObjID.IsEmpty() ? Reserve(obj) : Register(obj.ObjID, obj)) : obj.ObjID;
            obj.ObjID = id;
            obj.ObjIDGenerated = true;
            return id;
        }

        public IPdfObject GetObject(int id) => GetEntry(id)?.Object;

        public long GetOffset(int id) => GetEntry(id)?.Offset ?? -1;

        public long GetObjectOffset(PdfObjID id) => GetOffset(id.ID);

        public void SetOffset(int id, long offset)
        {
            var e = GetEntry(id);
            if (e != null)
            {
                e.Offset = offset;
                e.StreamIndex = -1;
            }
        }

        /// <summary>
        /// Notes that what was written of an object so far went into a buffer copied into the
        /// file at streamBase: the places of its header and of the references to it (kept for the
        /// renumbering of a linearized file) move by it.
        /// </summary>
        public void SetStreamBase(int id, long streamBase)
        {
            var e = GetEntry(id);
            if (e == null)
                return;
            e.StreamBase = streamBase;
            // A written object has its offset (its header may stand at the buffer's start, 0).
            if (e.Offset >= 0 && e.StreamIndex < 0)
                e.ObjectPosition += streamBase;
            if (e.ReferencePositions != null)
                for (int i = 0; i < e.ReferencePositions.Count; i++)
                    e.ReferencePositions[i] += streamBase;
        }

        /// <summary>Notes that an object was written (the counters of the current part).</summary>
        internal void NoteWritten(int id)
        {
            if (WrittenCount == 0 || FirstWrittenId == 0)
                FirstWrittenId = id;
            LastWrittenId = id;
            WrittenCount++;
            m_Written.Add(id);
        }

        /// <summary>The numbers of the objects written so far, in the order they were written.</summary>
        public HashSet<int> GetPriorityIds() => new HashSet<int>(m_Written);

        /// <summary>Notes that the object is the index-th one of object stream streamIndex.</summary>
        public void SetStreamIndex(int id, int streamIndex, int index)
        {
            var e = GetEntry(id);
            if (e != null)
            {
                e.StreamIndex = streamIndex;
                e.Offset = index;
            }
        }

        private bool IsUsed(int id) => id > 0 && id < m_Entries.Count && m_Entries[id].Offset >= 0;

        /// <summary>The first number from start on that is not written (the end of a run of written objects).</summary>
        public int PostIncFreeListHead(int start)
        {
            int id = start;
            while (id < m_Entries.Count && IsUsed(id))
                id++;
            return id;
        }

        /// <summary>The first written number from start on (Count when there is none).</summary>
        public int VisitCountAsc(int start)
        {
            int id = start;
            while (id < m_Entries.Count && !IsUsed(id))
                id++;
            return id;
        }

        /// <summary>The highest generation, or index in an object stream, of the objects written.</summary>
        public int GetMaxObjectIndex()
        {
            int max = 0;
            foreach (var e in m_Entries)
            {
                if (e.StreamIndex >= 0)
                    max = System.Math.Max(max, (int)e.Offset);
                else if (e.Object != null)
                    max = System.Math.Max(max, e.Object.ObjID.Gen);
            }
            return max;
        }

        public long GetMaxOffset()
        {
            long max = 0;
            foreach (var e in m_Entries)
                if (e.StreamIndex < 0 && e.Offset > max)
                    max = e.Offset;
            return max;
        }

        /// <summary>Forgets where objects were written (a new save), keeping their numbers.</summary>
        public void ResetForSave()
        {
            foreach (var e in m_Entries)
            {
                e.Offset = -1;
                e.StreamIndex = -1;
                e.ObjectPosition = 0;
                e.ReferencePositions = null;
                e.StreamBase = 0;
            }
            WrittenCount = 0;
            FirstWrittenId = 0;
            LastWrittenId = 0;
            m_Written.Clear();
        }

        /// <summary>
        /// Ends a save: the objects keep their numbers and the offsets of this save (an
        /// incremental save appends after them), and the bookkeeping of the write (positions of
        /// references patched while writing, the list of objects written) is let go.
        /// </summary>
        public void MergeSharedResourcesToDocument()
        {
            foreach (var e in m_Entries)
                e.ReferencePositions = null;
            m_Written.Clear();
        }

        /// <summary>Forgets every object.</summary>
        public void Reset()
        {
            m_Entries.Clear();
            m_Entries.Add(new XRefEntry());
            WrittenCount = 0;
            FirstWrittenId = 0;
            LastWrittenId = 0;
            m_Written.Clear();
        }

        public void Clear() => Reset();
    }
}
