using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf
{
    public partial class EldeRaDocument
    {
        /// <summary>The wrappers made for objects read from the file, by object number.</summary>
        private readonly System.Collections.Generic.Dictionary<PdfObjID, object> m_ParsedObjects = new System.Collections.Generic.Dictionary<PdfObjID, object>();

        /// <summary>Keeps the wrapper made for an object read from the file, so the object is wrapped once.</summary>
        internal void AddParsedObject(IPdfObject obj, object wrapper)
        {
            if (obj != null && obj.Indirect && !obj.ObjID.IsEmpty())
                m_ParsedObjects[obj.ObjID] = wrapper;
        }

        /// <summary>The wrapper kept for an object number; null when there is none.</summary>
        internal object GetParsedObject(PdfObjID id) => m_ParsedObjects.TryGetValue(id, out var wrapper) ? wrapper : null;

        /// <summary>The count of reads of the loaded file under way (see ar).</summary>
        private int m_FileReads;

        /// <summary>
        /// Begins a read of the loaded file. When another read is under way, returns the position
        /// of the file to go back to (and the read must copy what it needs); else -1, and the data
        /// can be read later through a view of the file.
        /// </summary>
        internal long BeginRead()
        {
            var file = incrementalState?.m_Stream;
            long position = m_FileReads > 0 && file != null ? file.Position : -1L;
            m_FileReads++;
            return position;
        }

        /// <summary>Ends a read begun by BeginRead, putting the file back where the other read left it.</summary>
        internal void EndRead(long position)
        {
            if (m_FileReads > 0)
                m_FileReads--;
            if (position >= 0 && incrementalState != null)
                incrementalState.m_Stream.Position = position;
        }

        /// <summary>
        /// The indirect object of a number as it stands in the file (an object stream, a
        /// cross-reference stream), not converted; null when the file has no such object.
        /// </summary>
        internal IPdfObject GetStoredObject(PdfObjID id)
        {
            if (!(objectPool?.Find(id) is IndirectObjectRef slot))
                return null;
            if (slot.Stream != null)
                return slot.Stream.ReadObject(slot.StreamIndex);
            var parser = incrementalState;
            if (parser == null || slot.Offset < 0)
                return null;
            long position = parser.SavePosition();
            parser.MoveTo(slot.Offset);
            var obj = parser.ReadAnyObject();
            parser.RestorePosition(position);
            return obj;
        }
    }
}
