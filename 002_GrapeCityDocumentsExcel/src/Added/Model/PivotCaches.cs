// The workbook's pivot cache list is typed PivotCacheRegistry where the document declares it
// (SpreadsheetDocument.Styles) and cast to PivotCacheSet where the cache reader fills it: one class.
global using PivotCacheRegistry = GrapeCity.Documents.Excel.PivotCacheSet;

using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A pivot cache definition (pivotCacheDefinition part) as the cache reader fills it and the
    /// writers and pivot tables read it: the definition's attributes (ln*/lo* in the order the
    /// reader takes them), its source (a worksheet range bc on sheet bd or a named range bb, an
    /// external connection, a consolidation loo or a table lol), its fields (be; those with a
    /// formula also in bf), records (ar), OLAP parts (hierarchies aj, KPIs ak, calculated items am
    /// and members an, dimensions ao, measure groups ap, maps aq, the tuple cache al), the extra
    /// definition settings of the extension (bi) and the parts it brought along (au). The named
    /// properties are the same data under the names the other version's writers use.
    /// </summary>
    internal class PivotCache2
    {
        private PivotCacheSet owner;

        public PivotCache2(PivotCacheSet owner, PrintSettings settings)
        {
            this.owner = owner;
            this.bi = settings ?? new PrintSettings();
        }

        public PivotCacheSet Owner
        {
            get { return this.owner; }
        }

        // pivotCacheDefinition attributes
        /// <summary>backgroundQuery</summary>
        public bool lnl;
        /// <summary>createdVersion</summary>
        public int lnm;
        /// <summary>enableRefresh</summary>
        public bool lnn = true;
        /// <summary>invalid</summary>
        public bool lno;
        /// <summary>minRefreshableVersion</summary>
        public int lnp;
        /// <summary>missingItemsLimit</summary>
        public int lnq;
        /// <summary>optimizeMemory</summary>
        public bool lnr;
        /// <summary>refreshedBy</summary>
        public string lns;
        /// <summary>refreshedDate (an OLE date)</summary>
        public double lnt;
        /// <summary>refreshedVersion</summary>
        public int lnu;
        /// <summary>refreshOnLoad</summary>
        public bool lnv;
        /// <summary>saveData</summary>
        public bool lnw = true;
        /// <summary>supportAdvancedDrill</summary>
        public bool lnx;
        /// <summary>supportSubquery</summary>
        public bool lny;
        /// <summary>tupleCache</summary>
        public bool lnz;
        /// <summary>upgradeOnRefresh</summary>
        public bool loa;
        /// <summary>the extension's uid</summary>
        public string lob;
        /// <summary>the extension's pivotCacheId (-1 when none is given)</summary>
        public int loe = -1;
        /// <summary>Whether the cache was read from a file (set for the whole load).</summary>
        public bool lof;

        // cacheSource
        /// <summary>type</summary>
        public PivotCacheSourceType loh = PivotCacheSourceType.Worksheet;
        /// <summary>connectionId</summary>
        public int loi;
        /// <summary>worksheetSource r:id</summary>
        public string loj;
        /// <summary>the source table</summary>
        public Core.Table.TableDefinition lol;
        /// <summary>consolidation</summary>
        public ReferenceTable loo;
        /// <summary>the source's extLst, kept as read</summary>
        public string lop;
        /// <summary>worksheetSource name (a named range or table)</summary>
        public string bb;
        /// <summary>worksheetSource ref</summary>
        public CellRange5 bc;
        /// <summary>worksheetSource sheet</summary>
        public string bd;
        /// <summary>The sheet the source range is on, once found.</summary>
        public Worksheet3 az;
        /// <summary>The data the cache was last filled from; cleared on copies.</summary>
        public object ay;

        // content
        public List<TableOptions> aj = new List<TableOptions>();
        public List<ExternalLink> ak = new List<ExternalLink>();
        public SnapshotState al;
        public List<FormulaNode> am = new List<FormulaNode>();
        public List<CalculatedMember> an = new List<CalculatedMember>();
        public List<ValidationRule> ao = new List<ValidationRule>();
        public List<PrintTitle> ap = new List<PrintTitle>();
        public List<PageBreak> aq = new List<PageBreak>();
        public IndexGroups ar;
        public List<string> au = new List<string>();
        public List<CellFormula> be = new List<CellFormula>();
        public List<CellFormula> bf = new List<CellFormula>();
        public Dictionary<int, List<KeyValuePair<int, CellValue2>>> bg = new Dictionary<int, List<KeyValuePair<int, CellValue2>>>();
        public PrintSettings bi;

        /// <summary>The pivotCacheId the workbook's slicers find the cache by (loe).</summary>
        public int bj
        {
            get { return this.loe; }
        }

        /// <summary>The workbook's cacheId of the cache (pivotCache element).</summary>
        public int CacheId { get; set; }

        // the other version's names of the same data
        public List<CellFormula> CacheFields => this.be;
        public List<TableOptions> CacheHierarchies => this.aj;
        public List<ExternalLink> Kpis => this.ak;
        public List<FormulaNode> CalculatedItems => this.am;
        public List<CalculatedMember> CalculatedMembers => this.an;
        public List<ValidationRule> Dimensions => this.ao;
        public List<PrintTitle> MeasureGroups => this.ap;
        public List<PageBreak> Maps => this.aq;
        public IndexGroups Records => this.ar;
        public PrintSettings PrivateData => this.bi;
        public int PivotCacheId => this.loe;

        public PivotCacheSourceType SourceType
        {
            get { return this.loh; }
            set { this.loh = value; }
        }

        public string SourceName
        {
            get { return this.bb; }
            set { this.bb = value; }
        }

        public string SourceSheetName
        {
            get { return this.bd; }
            set { this.bd = value; }
        }

        public Worksheet3 SourceSheet
        {
            get { return this.az; }
            set { this.az = value; }
        }

        public object SourceData
        {
            get { return this.ay; }
            set { this.ay = value; }
        }

        /// <summary>
        /// A copy for another workbook's cache list: the definition, source and settings, with the
        /// field list copied (the fields are shared items of this cache's definition).
        /// </summary>
        public PivotCache2 o(PivotCacheSet target)
        {
            PivotCache2 copy = (PivotCache2)this.MemberwiseClone();
            copy.owner = target;
            copy.aj = new List<TableOptions>(this.aj);
            copy.ak = new List<ExternalLink>(this.ak);
            copy.am = new List<FormulaNode>(this.am);
            copy.an = new List<CalculatedMember>(this.an);
            copy.ao = new List<ValidationRule>(this.ao);
            copy.ap = new List<PrintTitle>(this.ap);
            copy.aq = new List<PageBreak>(this.aq);
            copy.au = new List<string>(this.au);
            copy.be = new List<CellFormula>(this.be);
            copy.bf = new List<CellFormula>(this.bf);
            copy.bg = new Dictionary<int, List<KeyValuePair<int, CellValue2>>>(this.bg);
            copy.bi = this.bi != null ? this.bi.Copy() : null;
            return copy;
        }

        public PivotCache2 Clone(PivotCacheSet target)
        {
            return this.o(target);
        }
    }

    /// <summary>
    /// The workbook's pivot caches (SpreadsheetDocument.Styles): the list (ox, oy and Caches are
    /// one list), the release of a cache no pivot table uses any more, and the worksheet sources
    /// following the rows, columns and cells inserted into or deleted from their sheet.
    /// </summary>
    internal class PivotCacheSet
    {
        private readonly SpreadsheetDocument document;
        private readonly List<PivotCache2> caches = new List<PivotCache2>();

        public PivotCacheSet(SpreadsheetDocument document)
        {
            this.document = document;
        }

        public List<PivotCache2> ox => this.caches;

        public List<PivotCache2> oy => this.caches;

        public List<PivotCache2> Caches => this.caches;

        /// <summary>Drops the cache from the list when no pivot table of any sheet uses it any more.</summary>
        public void aez(PivotCache2 cache)
        {
            if (cache == null)
            {
                return;
            }
            foreach (Worksheet2 sheet in this.document.GetAllSheets())
            {
                foreach (PivotTableModel table in sheet.Conditions.Tables)
                {
                    if (table.cache == cache)
                    {
                        return;
                    }
                }
            }
            this.caches.Remove(cache);
        }

        private IEnumerable<PivotCache2> SourcesOn(Worksheet2 sheet)
        {
            foreach (PivotCache2 cache in this.caches)
            {
                if (cache.bb == null && cache.bd != null && string.Equals(cache.bd, sheet.Name, System.StringComparison.OrdinalIgnoreCase))
                {
                    yield return cache;
                }
            }
        }

        /// <summary>Rows inserted into the sheet: the sources on it below them move down (or grow).</summary>
        public void InsertRows(int row, int count, Worksheet2 sheet)
        {
            foreach (PivotCache2 cache in this.SourcesOn(sheet))
            {
                cache.bc.InsertRows(row, count);
            }
        }

        /// <summary>Rows deleted from the sheet (Worksheet2.HideColumns): the sources on it shrink or move up.</summary>
        public void afb(int row, int count, Worksheet2 sheet)
        {
            foreach (PivotCache2 cache in this.SourcesOn(sheet))
            {
                cache.bc.RemoveRows(row, count);
            }
        }

        /// <summary>Columns inserted (Worksheet2.ShowRows): the sources on the sheet right of them move (or grow).</summary>
        public void afc(int column, int count, Worksheet2 sheet)
        {
            foreach (PivotCache2 cache in this.SourcesOn(sheet))
            {
                cache.bc.InsertColumns(column, count);
            }
        }

        /// <summary>Columns deleted (Worksheet2.ShowColumns): the sources on the sheet shrink or move left.</summary>
        public void afd(int column, int count, Worksheet2 sheet)
        {
            foreach (PivotCache2 cache in this.SourcesOn(sheet))
            {
                cache.bc.RemoveColumns(column, count);
            }
        }

        /// <summary>Cells inserted in a block, shifting right or down: the sources follow the shift.</summary>
        public void afe(int row, int column, int rowCount, int columnCount, bool shiftRight, Worksheet2 sheet)
        {
            CellRange5 block = new CellRange5(row, column, rowCount, columnCount);
            foreach (PivotCache2 cache in this.SourcesOn(sheet))
            {
                cache.bc.ApplyInsert(block, shiftRight);
            }
        }

        /// <summary>Cells deleted in a block, shifting left or up: the sources follow the shift.</summary>
        public void aff(int row, int column, int rowCount, int columnCount, bool shiftLeft, Worksheet2 sheet)
        {
            CellRange5 block = new CellRange5(row, column, rowCount, columnCount);
            foreach (PivotCache2 cache in this.SourcesOn(sheet))
            {
                cache.bc.ApplyRemove(block, shiftLeft);
            }
        }
    }
}
