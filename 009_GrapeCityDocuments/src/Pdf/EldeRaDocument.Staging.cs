using System;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// Members of the document that stand in DS.Documents.Pdf.pl.cs, kept here while that file is
    /// out of the build (see staging.props); each one leaves this file when pl.cs comes in.
    /// </summary>
    public partial class EldeRaDocument
    {
        /// <summary>The log of the document being read on this thread; null when nothing is read.</summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [ThreadStatic]
        public static Log.Log ParserLog;
    }

    /// <summary>
    /// The state of a merge of documents. It stands in EldeRaDocument.8.cs; while that file is out
    /// of the build the object map below (the same members there) keeps copies unique, and
    /// leaves this file when EldeRaDocument.8.cs comes in.
    /// </summary>
    public partial class MergeDocumentsData
    {
        /// <summary>Keyed by source object; each copied object is registered once.</summary>
        internal readonly System.Collections.Generic.Dictionary<Spec.IPdfObject, Spec.IPdfObject> objectMap = new System.Collections.Generic.Dictionary<Spec.IPdfObject, Spec.IPdfObject>();

        internal void RegisterMapping(Spec.IPdfObject source, Spec.IPdfObject dest)
        {
            objectMap.Add(source, dest);
        }

        internal bool TryGetMapped(Spec.IPdfObject source, out Spec.IPdfObject dest)
        {
            return objectMap.TryGetValue(source, out dest);
        }
    }
}
