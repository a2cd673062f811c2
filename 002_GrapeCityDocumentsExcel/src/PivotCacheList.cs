/*
 * Builds the pivotCaches node by adding one cache reference part for each filtered table whose lyq
 * flag is set, and exposes a settable id counter.
 */
using GrapeCity.Documents.Common;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The pivot caches write node.
    /// </summary>
    internal class PivotCacheList:ExcelPartBase, IIdSequence
    {
        private int m_sheedId = 0;

        public PivotCacheList(TableManager book)
            :base("pivotCaches")
        {
            int ipcIndex = 0;
            foreach (var pivotCache in book.FilteredTables)
            {
                if (!pivotCache.lyq)
                    continue;

                // Only included tables advance ipcIndex, so the references are numbered 0, 1, 2
                // with no gaps for skipped tables.
                this.oc.Add(new PivotCacheRefPart(ipcIndex++));
            }
        }

    public int NextId
    {
      get
      {
        return this.m_sheedId;
      }
      set
      {
        this.m_sheedId = value;
      }
    }
  }
}
