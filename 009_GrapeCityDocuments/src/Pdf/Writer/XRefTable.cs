using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Writer
{
    /// <summary>
    /// The objects of a file being written, by number: where each was written (its byte offset,
    /// or its index in an object stream) for the cross-reference table. Entry 0 is the head of
    /// the free list.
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
        }

        private readonly List<XRefEntry> m_Entries = new List<XRefEntry> { new XRefEntry() };

        /// <summary>One more than the highest object number (the trailer's Size).</summary>
        public int Count => m_Entries.Count;

        public XRefEntry GetAt(int id) => id >= 0 && id < m_Entries.Count ? m_Entries[id] : null;

        /// <summary>Gives the object the next free number.</summary>
        public PdfObjID ReserveObjectId(IPdfObject obj)
        {
            m_Entries.Add(new XRefEntry { Object = obj });
            return new PdfObjID(m_Entries.Count - 1, 0);
        }

        /// <summary>Keeps the number the object has (an object of a loaded file written again).</summary>
        public PdfObjID Register(PdfObjID id, IPdfObject obj)
        {
            while (m_Entries.Count <= id.ID)
                m_Entries.Add(new XRefEntry());
            m_Entries[id.ID].Object = obj;
            return id;
        }

        public IPdfObject GetObject(int id) => GetAt(id)?.Object;

        public long GetOffset(int id) => GetAt(id)?.Offset ?? -1;

        public void SetOffset(int id, long offset)
        {
            var e = GetAt(id);
            if (e != null)
            {
                e.Offset = offset;
                e.StreamIndex = -1;
            }
        }

        /// <summary>Notes that the object is the index-th one of object stream streamIndex.</summary>
        public void SetStreamIndex(int id, int streamIndex, int index)
        {
            var e = GetAt(id);
            if (e != null)
            {
                e.StreamIndex = streamIndex;
                e.Offset = index;
            }
        }

        public long GetMaxOffset()
        {
            long max = 0;
            foreach (var e in m_Entries)
                if (e.StreamIndex < 0 && e.Offset > max)
                    max = e.Offset;
            return max;
        }

        public void Clear()
        {
            m_Entries.Clear();
            m_Entries.Add(new XRefEntry());
        }
    }
}
