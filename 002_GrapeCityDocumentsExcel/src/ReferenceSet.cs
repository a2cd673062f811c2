/*
 * Groups three RangeMap<string> fields, First to Third, which start null.
 */
namespace GrapeCity.Documents.Excel
{
    internal class ReferenceSet
    {
        public RangeMap<string> First;
        public RangeMap<string> Second;
        public RangeMap<string> Third;
    }
}
