/*
 * Declares an empty internal type that has only a parameterless constructor.
 */
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Fields
{
    internal class FieldPlaceholder
    {
        public FieldPlaceholder()
        {
        }
    }
}
