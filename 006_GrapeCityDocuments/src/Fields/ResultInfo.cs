/*
 * Mutable struct of four public fields, copied by value on assignment.
 */
namespace GrapeCity.Documents.Fields
{
    internal struct ResultInfo
    {
        public object Value;
        public @in Source;
        public LinkInfo Info;
        public BorderKind Kind;
    }
}
