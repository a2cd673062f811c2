using System;
using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Writer;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// Writes a linearized file: the objects are written in parts (the first page, the other
    /// pages, the shared objects), as the filters let them through, with object headers and
    /// references written in fixed-width places so that they can be renumbered in file order
    /// once every object is written.
    /// </summary>
    internal sealed class LinearizedStreamWriter : PdfDocStreamWriter
    {
        public LinearizedStreamWriter(EldeRaDocument doc, Stream stream) : base(doc, stream)
        {
        }

        /// <summary>When set, WriteObject writes only the objects it accepts.</summary>
        public Func<LinearizedStreamWriter, IPdfObject, bool> ObjectFilter { get; set; }

        /// <summary>When set, objects reached through references are written only when it accepts them.</summary>
        public Func<LinearizedStreamWriter, IPdfObject, bool> IndirectSerializationFilter { get; set; }

        private protected override bool Accept(IPdfObject obj) => ObjectFilter == null || ObjectFilter(this, obj);

        private protected override bool WritesReferencedObjects => true;

        private protected override bool AcceptReferenced(IPdfObject obj) => IndirectSerializationFilter == null || IndirectSerializationFilter(this, obj);

        /// <summary>The header in the width of ObjHeaderPlaceholder; its position is kept for the renumbering.</summary>
        private protected override void WriteObjHeader(PdfObjID id)
        {
            var entry = CrossReferences.GetEntry(id.ID);
            if (entry != null)
                entry.ObjectPosition = GetPosition();
            Write(string.Format("{0} {1} obj\r\n", id.ID, id.Gen), ObjHeaderPlaceholder.Length);
        }

        /// <summary>The reference in the width of ObjRefPlaceholder; its position is kept for the renumbering.</summary>
        public override void WriteObjRef(PdfObjID id)
        {
            WriteByte(32);
            var entry = CrossReferences.GetEntry(id.ID);
            if (entry != null)
            {
                if (entry.ReferencePositions == null)
                    entry.ReferencePositions = new List<long>();
                entry.ReferencePositions.Add(GetPosition());
            }
            Write(string.Format("{0} {1} R", id.ID, id.Gen), ObjRefPlaceholder.Length);
        }
    }

    /// <summary>
    /// Writes an incremental update: only the objects that are new or changed since the file
    /// was loaded are appended; the others keep their place (and number) in the file.
    /// </summary>
    internal sealed class IncrementalStreamWriter : PdfDocStreamWriter
    {
        public IncrementalStreamWriter(EldeRaDocument doc, Stream stream) : base(doc, stream)
        {
        }

        private bool IsNewOrChanged(IPdfObject obj) => !obj.WasLoaded || obj.IsContentChanged(Doc);

        private protected override bool Accept(IPdfObject obj) => IsNewOrChanged(obj);

        private protected override bool AcceptReferenced(IPdfObject obj) => IsNewOrChanged(obj);
    }
}
