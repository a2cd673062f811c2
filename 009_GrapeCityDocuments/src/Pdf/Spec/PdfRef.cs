using GrapeCity.Documents.Pdf.Writer;

namespace GrapeCity.Documents.Pdf.Spec
{
    /// <summary>
    /// A reference ("N G R") read from a file; the object it points to is looked up in the
    /// document when it is used.
    /// </summary>
    public sealed class PdfRef : PdfObjectBase, IPdfRef
    {
        private readonly EldeRaDocument m_Doc;
        private readonly PdfObjID m_ID;

        public PdfRef(EldeRaDocument doc, PdfObjID id)
        {
            m_Doc = doc;
            m_ID = id;
        }

        public override PdfObjID ObjID
        {
            get => m_ID;
            set { }
        }

        public EldeRaDocument Document => m_Doc;

        /// <summary>The object referred to; null when the document has no such object.</summary>
        public IPdfObject Ref => m_Doc?.GetObjectById(m_ID);

        public override IPdfObject CloneForMerge(MergeDocumentsData data) => Ref?.CloneForMerge(data);

        /// <summary>Where it is used, the object referred to is written (a reference again when indirect).</summary>
        public override void Write(PdfStreamWriterBase w)
        {
            var target = Ref;
            if (target == null)
                w.WriteNull();
            else
                w.Write(target);
        }

        public override string ToString() => m_ID.ToString();
    }
}
