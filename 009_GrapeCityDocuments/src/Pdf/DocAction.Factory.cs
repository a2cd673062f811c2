#nullable enable

using GrapeCity.Documents.Pdf.Actions;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf
{
    public abstract partial class DocAction
    {
        /// <summary>
        /// Makes the action or destination an entry (OpenAction, A, Dest) holds: a dictionary is an
        /// action, anything else a destination.
        /// </summary>
        internal static DocAction? Create(EldeRaDocument? doc, IPdfObject? value)
        {
            if (value is IPdfRef r)
                value = r.Ref;
            if (value is IPdfDict dict && !(value is IPdfArray))
                return ActionBase.FromPdfDict(doc, dict);
            return value == null ? null : CreateDestination(doc, value);
        }

        /// <summary>Makes the destination of an entry: an explicit array, or a name or string naming one.</summary>
        internal static DocAction? CreateDestination(EldeRaDocument? doc, IPdfObject? value)
        {
            if (value is IPdfRef r)
                value = r.Ref;
            return value == null ? null : DestinationBase.FromObject(doc, value);
        }
    }
}
