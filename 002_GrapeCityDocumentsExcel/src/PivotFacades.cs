using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The pivot tables of a worksheet as the public API shows them (IWorksheet.PivotTables): a
    /// view of the sheet's pivot table list (its pivot engine, PivotSheet) that gives each table
    /// one PivotTableImpl for as long as the table stands. A new table is made on the given cache
    /// at the destination's top-left cell.
    /// </summary>
    internal class PivotTablesImpl : IPivotTables
    {
        private readonly WorksheetImpl sheet;

        private readonly IPivotEngine engine;

        private readonly Dictionary<PivotTableModel, PivotTableImpl> wrappers = new Dictionary<PivotTableModel, PivotTableImpl>();

        public PivotTablesImpl(WorksheetImpl sheet, IPivotEngine engine)
        {
            this.sheet = sheet;
            this.engine = engine;
        }

        public int Count
        {
            get { return this.engine.Tables.Count; }
        }

        public IPivotTable this[int index]
        {
            get { return this.Wrap(this.engine.Tables[index]); }
        }

        /// <summary>The table of the name (compared ignoring case), or null.</summary>
        public IPivotTable this[string name]
        {
            get
            {
                foreach (PivotTableModel table in this.engine.Tables)
                {
                    if (string.Equals(table.customListName, name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        return this.Wrap(table);
                    }
                }
                return null;
            }
        }

        public IPivotTable Add(IPivotCache PivotCache, IRange TableDestination, string TableName = null)
        {
            PivotTableModel table = this.engine.AddTable((PivotTable2)PivotCache, TableName, TableDestination.Row, TableDestination.Column);
            return this.Wrap(table);
        }

        public IEnumerator<IPivotTable> GetEnumerator()
        {
            List<IPivotTable> tables = new List<IPivotTable>();
            foreach (PivotTableModel table in this.engine.Tables)
            {
                tables.Add(this.Wrap(table));
            }
            return tables.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private PivotTableImpl Wrap(PivotTableModel table)
        {
            PivotTableImpl wrapper;
            if (!this.wrappers.TryGetValue(table, out wrapper))
            {
                wrapper = new PivotTableImpl(this.sheet, table.cache, table);
                this.wrappers.Add(table, wrapper);
            }
            return wrapper;
        }
    }

    /// <summary>
    /// The pivot caches of a workbook as the public API shows them (Workbook.PivotCaches): the
    /// workbook and its cache list (each cache, PivotTable2, is itself the IPivotCache a new pivot
    /// table is made on).
    /// </summary>
    internal class PivotCacheCollection : IPivotCaches
    {
        public PivotCacheCollection(Workbook workbook, PivotCacheSet caches)
        {
            this.Workbook = workbook;
            this.Caches = caches;
        }

        public Workbook Workbook { get; }

        public PivotCacheSet Caches { get; }
    }
}
