/*
 * Plain holder of an id, a set flag, a count and an int array, with no methods.
 */
namespace GrapeCity.Documents.Excel
{
    internal class IndexBlock
    {
        public int Id;
        public bool IsSet;
        public int Count;
        public int[] Items;
    }
}
