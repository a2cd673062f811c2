/*
 * A plain mutable pair of strings, compared by reference.
 */
namespace GrapeCity.Documents.Excel
{
    internal class NamePair
    {
        public string First;

        public string Second;
    }
}
