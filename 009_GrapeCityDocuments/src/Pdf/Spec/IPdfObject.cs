using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Writer;

namespace GrapeCity.Documents.Pdf.Spec
{
    /// <summary>
    /// Any PDF object: a direct value (name, number, string, ...), a container (dictionary,
    /// array) or an object that stands alone in the file with its own number (Indirect).
    /// </summary>
    public interface IPdfObject
    {
        /// <summary>True when the object was read from a file rather than built in memory.</summary>
        bool WasLoaded { get; set; }
        /// <summary>True for objects that are written once as "N G obj" and referenced elsewhere.</summary>
        bool Indirect { get; }
        PdfObjID ObjID { get; set; }
        /// <summary>True once ObjID was given out for the current save.</summary>
        bool ObjIDGenerated { get; set; }
        /// <summary>An empty object is left out when the document is written.</summary>
        bool Empty { get; }
        /// <summary>The save generation the object was stamped with; int.MaxValue means every one.</summary>
        int DocID { get; }
        IPdfObject CloneForMerge(MergeDocumentsData data);
        bool IsContentChanged(EldeRaDocument doc);
        void ResetContentChanged(EldeRaDocument doc);
        /// <summary>Writes the object where it is used: the value itself, or a reference for indirect objects.</summary>
        void Write(PdfStreamWriterBase w);
        /// <summary>Writes the body of an indirect object (between "obj" and "endobj").</summary>
        void WriteIndirectObject(PdfDocStreamWriter w);
    }

    public interface IPdfDict : IPdfObject
    {
        IDictionary<PdfName, IPdfObject> Dict { get; }
        bool Changed { get; set; }
    }

    public interface IPdfArray : IPdfObject
    {
        IList<IPdfObject> Array { get; }
        bool Changed { get; set; }
        /// <summary>True when the array is a view over another collection and cannot be resized.</summary>
        bool IsCollection { get; }
    }

    public interface IPdfName : IPdfObject
    {
        PdfName Name { get; }
    }

    public interface IPdfNumber : IPdfObject
    {
        double Number { get; }
    }

    public interface IPdfString : IPdfObject
    {
        byte[] Bytes { get; }
        string AsString();
    }

    public interface IPdfBool : IPdfObject
    {
        bool Bool { get; }
    }

    public interface IPdfNull : IPdfObject
    {
        string Null { get; }
    }

    /// <summary>
    /// A reference ("N G R") to an indirect object; Ref is the object it points to, loaded on demand.
    /// </summary>
    public interface IPdfRef : IPdfObject
    {
        IPdfObject Ref { get; }
    }
}
