using GrapeCity.Documents.Pdf.Writer;

namespace GrapeCity.Documents.Pdf.Spec
{
    /// <summary>
    /// Common state of the objects of the model. Direct values are written where they are used;
    /// an indirect object gets a number when the document is saved and is written once.
    /// </summary>
    public abstract class PdfObjectBase : IPdfObject
    {
        private const int FlagLoaded = 1;
        private const int FlagIdGenerated = 2;
        private int flags;
        private PdfObjID objID;

        public virtual bool WasLoaded
        {
            get => (flags & FlagLoaded) != 0;
            set => flags = value ? flags | FlagLoaded : flags & ~FlagLoaded;
        }

        public virtual bool Indirect => false;

        public virtual PdfObjID ObjID
        {
            get => objID;
            set => objID = value;
        }

        public virtual bool ObjIDGenerated
        {
            get => (flags & FlagIdGenerated) != 0;
            set => flags = value ? flags | FlagIdGenerated : flags & ~FlagIdGenerated;
        }

        public virtual bool Empty => false;

        /// <summary>The save generation; int.MaxValue (the default) means the object belongs to every save.</summary>
        public int DocID { get; set; } = int.MaxValue;

        /// <summary>Immutable values are shared between documents; containers override this.</summary>
        public virtual IPdfObject CloneForMerge(MergeDocumentsData data) => this;

        public virtual bool IsContentChanged(EldeRaDocument doc) => false;

        public virtual void ResetContentChanged(EldeRaDocument doc)
        {
        }

        public abstract void Write(PdfStreamWriterBase w);

        /// <summary>Writes the object as an indirect object: "N G obj", the value, "endobj".</summary>
        public virtual void WriteIndirectObject(PdfDocStreamWriter w)
        {
            w.BeginObj(ObjID, true);
            Write((PdfStreamWriterBase)w);
            w.EndObj();
        }

        /// <summary>The object in PDF syntax (an indirect object as its reference; one not yet numbered by its type).</summary>
        public override string ToString()
        {
            using (var ms = new System.IO.MemoryStream())
            {
                var w = new PdfStreamWriterBase(null, ms);
                try
                {
                    w.WriteValue(this);
                }
                catch (System.InvalidOperationException)
                {
                    return GetType().Name;
                }
                w.Flush();
                return System.Text.Encoding.Latin1.GetString(ms.ToArray());
            }
        }
    }
}
