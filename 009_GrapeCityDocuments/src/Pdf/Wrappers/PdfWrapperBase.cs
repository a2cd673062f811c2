using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Writer;

namespace GrapeCity.Documents.Pdf.Wrappers
{
    /// <summary>
    /// A typed view (font, page, annotation...) over the PDF object that holds its data. Where the
    /// wrapper is used as an object (in a dictionary, an array) it stands for the wrapped object.
    /// </summary>
    public abstract class PdfWrapperBase : IPdfObject
    {
        /// <summary>The object that holds the data of the wrapper.</summary>
        public abstract IPdfObject PdfObject { get; internal set; }

        /// <summary>
        /// Makes the wrapper that will hold the merged copy; by default a shallow copy of this one.
        /// </summary>
        private protected virtual PdfWrapperBase CreateForMerge(MergeDocumentsData data) => (PdfWrapperBase)MemberwiseClone();

        /// <summary>
        /// Fills this wrapper (made by CreateForMerge) from the source wrapper; by default the
        /// wrapped object is cloned for the target document.
        /// </summary>
        private protected virtual void MergeInto(PdfWrapperBase source, MergeDocumentsData data)
        {
            PdfObject = source.PdfObject?.CloneForMerge(data);
        }

        internal virtual IPdfObject CloneForMerge(MergeDocumentsData data)
        {
            var result = CreateForMerge(data);
            if (result == null)
                return PdfObject?.CloneForMerge(data);
            result.MergeInto(this, data);
            return result;
        }

        /// <summary>A copy of the wrapper made as for a merge into the same document.</summary>
        internal PdfWrapperBase CloneWrapper(MergeDocumentsData data) => CreateForMerge(data);

        /// <summary>An empty wrapper is not written.</summary>
        internal virtual bool Empty => PdfObject == null || PdfObject.Empty;

        /// <summary>True when the wrapper wraps nothing or an object without entries.</summary>
        internal bool IsEmpty => PdfObject == null || PdfObject.Empty;

        /// <summary>
        /// True when the wrapper's content is at hand: made in memory, or read from a file and set
        /// up from its dictionary (a dictionary wrapper read but not yet set up is not loaded).
        /// </summary>
        internal bool IsLoaded => !(this is PdfDictWrapper d) || !d.IsParsed || d.IsInitialized;

        internal virtual void WriteIndirectObject(PdfDocStreamWriter w)
        {
            PdfObject.WriteIndirectObject(w);
        }

        /// <summary>
        /// Writes the body of the object; with encrypt false its strings are written as they are
        /// (an encryption dictionary, a signature's contents).
        /// </summary>
        internal void WriteIndirectObject(PdfDocStreamWriter w, bool encrypt)
        {
            bool saved = w.EncryptStrings;
            w.EncryptStrings = encrypt && saved;
            try
            {
                PdfObject.WriteIndirectObject(w);
            }
            finally
            {
                w.EncryptStrings = saved;
            }
        }

        internal virtual bool IsContentChanged(EldeRaDocument doc) => PdfObject != null && PdfObject.IsContentChanged(doc);

        internal virtual void ResetContentChanged(EldeRaDocument doc)
        {
            PdfObject?.ResetContentChanged(doc);
        }

        internal virtual void Write(PdfStreamWriterBase w)
        {
            if (PdfObject == null)
                w.WriteNull();
            else if (PdfObject.Indirect)
                w.WriteReference(this);
            else
                PdfObject.Write(w);
        }

        internal PdfObjID ObjID
        {
            get => PdfObject?.ObjID ?? PdfObjID.Empty;
            set
            {
                if (PdfObject != null)
                    PdfObject.ObjID = value;
            }
        }

        internal bool Indirect => PdfObject != null && PdfObject.Indirect;

        bool IPdfObject.WasLoaded
        {
            get => PdfObject != null && PdfObject.WasLoaded;
            set
            {
                if (PdfObject != null)
                    PdfObject.WasLoaded = value;
            }
        }

        bool IPdfObject.Indirect => Indirect;

        PdfObjID IPdfObject.ObjID
        {
            get => ObjID;
            set => ObjID = value;
        }

        bool IPdfObject.ObjIDGenerated
        {
            get => PdfObject != null && PdfObject.ObjIDGenerated;
            set
            {
                if (PdfObject != null)
                    PdfObject.ObjIDGenerated = value;
            }
        }

        bool IPdfObject.Empty => Empty;

        /// <summary>
        /// Before a save (of the given generation): the number the object had is confirmed again
        /// by that save's writer, which keeps it when no other object holds it.
        /// </summary>
        internal void UpdateObjID(int saveGeneration)
        {
            if (saveGeneration > 0 && PdfObject != null)
                PdfObject.ObjIDGenerated = false;
        }

        int IPdfObject.DocID => PdfObject?.DocID ?? int.MaxValue;

        IPdfObject IPdfObject.CloneForMerge(MergeDocumentsData data) => CloneForMerge(data);

        bool IPdfObject.IsContentChanged(EldeRaDocument doc) => IsContentChanged(doc);

        void IPdfObject.ResetContentChanged(EldeRaDocument doc) => ResetContentChanged(doc);

        void IPdfObject.WriteIndirectObject(PdfDocStreamWriter w) => WriteIndirectObject(w);

        void IPdfObject.Write(PdfStreamWriterBase w) => Write(w);
    }
}
