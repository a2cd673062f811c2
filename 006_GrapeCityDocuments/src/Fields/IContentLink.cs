/*
 * Contract for an object that attaches to a ContentObject, reports whether it is enabled and
 * returns a snapshot as object.
 */
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    internal interface IContentLink
    {
        void Attach(ContentObject thisContentObject, bool createNew);

        object Snapshot();

        bool IsEnabled { get; }
    }

}
