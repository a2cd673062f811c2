/*
 * Holds three RunIndex instances, each created empty: Primary, Secondary and Tertiary.
 */
namespace GrapeCity.Documents.Excel
{
    internal class CacheSet
    {
        public RunIndex Primary = new RunIndex();
        public RunIndex Secondary = new RunIndex();
        public RunIndex Tertiary = new RunIndex();
    }
}
