/*
 * Maps an index to a style index through lookups in the load options. It returns 0 whenever a
 * lookup misses.
 */
namespace GrapeCity.Documents.Excel
{
    internal class StyleIndexLookup
    {
        public static int GetRowStyleIndex(LoadOptions options, int index)
        {
            if (options.bh.TryGetValue(index, out var styleIndex))
            {
                return styleIndex;
            }
            return 0;
        }

        public static int GetCellStyleIndex(LoadOptions options, int index)
        {
            // Indexes in bw return 0 at once. Otherwise bf maps the index and bh maps that result,
            // and both lookups must succeed to return anything other than the fallback 0.
            if (options.bw.Contains(index))
            {
                return 0;
            }
            if (options.bf.TryGetValue(index, out var mapped))
            {
                if (options.bh.TryGetValue(mapped, out int styleIndex))
                {
                    return styleIndex;
                }
                return 0;
            }
            return 0;
        }
    }
}
