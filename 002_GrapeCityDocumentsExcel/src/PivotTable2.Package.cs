using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The pivot cache as the package's readers and writers and the pivot table model of the
    /// other version reach it (under the name PivotCache2, joined to this class by the global alias
    /// in PivotCaches.cs): made for a workbook's cache list (PivotCacheSet), with the definition's
    /// attributes by the reader's letters — those this class keeps under its own names read and
    /// write them (lno = IsInvalid, lnm = CreatedVersion, lnn = EnableRefresh, lnv = RefreshOnLoad,
    /// lnp = MinRefreshableVersion, lnq = MissingItemsLimit, lnr = OptimizeMemory, lns =
    /// RefreshedBy, lnt = RefreshedDate, lnu = RefreshedVersion, lnl = BackgroundQuery, lnw =
    /// SaveData, lnx = SupportAdvancedDrill, lny = SupportSubquery, lnz = TupleCache, loa =
    /// UpgradeOnRefresh, loi = ConnectionId, loj = RelationshipId, bb = SourceName) — and the parts
    /// the package reader fills in its own models: the source's type, table, consolidation and
    /// range (loh, lol, loo, bc, bd), the cache fields (be; those with a formula also in bf), their
    /// item groups (bg), the records (ar), the OLAP parts (aj, ak, al, am, an, ao, ap, aq), the
    /// extension's settings (bi) and the parts read along (au).
    /// </summary>
    internal partial class PivotTable2 : IPivotCache
    {
        private PivotCacheSet owner;

        public PivotTable2(PivotCacheSet owner, PrintSettings settings)
        {
            this.owner = owner;
            this.bi = settings ?? new PrintSettings();
        }

        public PivotCacheSet Owner
        {
            get { return this.owner; }
        }

        /// <summary>backgroundQuery</summary>
        public bool lnl { get { return this.BackgroundQuery; } set { this.BackgroundQuery = value; } }

        /// <summary>createdVersion</summary>
        public int lnm { get { return this.CreatedVersion; } set { this.CreatedVersion = value; } }

        /// <summary>enableRefresh</summary>
        public bool lnn { get { return this.EnableRefresh; } set { this.EnableRefresh = value; } }

        /// <summary>invalid</summary>
        public bool lno { get { return this.IsInvalid; } set { this.IsInvalid = value; } }

        /// <summary>minRefreshableVersion</summary>
        public int lnp { get { return this.MinRefreshableVersion; } set { this.MinRefreshableVersion = value; } }

        /// <summary>missingItemsLimit</summary>
        public int lnq { get { return this.MissingItemsLimit; } set { this.MissingItemsLimit = value; } }

        /// <summary>optimizeMemory</summary>
        public bool lnr { get { return this.OptimizeMemory; } set { this.OptimizeMemory = value; } }

        /// <summary>refreshedBy</summary>
        public string lns { get { return this.RefreshedBy; } set { this.RefreshedBy = value; } }

        /// <summary>refreshedDate (an OLE date)</summary>
        public double lnt { get { return this.RefreshedDate; } set { this.RefreshedDate = value; } }

        /// <summary>refreshedVersion</summary>
        public int lnu { get { return this.RefreshedVersion; } set { this.RefreshedVersion = value; } }

        /// <summary>refreshOnLoad</summary>
        public bool lnv { get { return this.RefreshOnLoad; } set { this.RefreshOnLoad = value; } }

        /// <summary>saveData</summary>
        public bool lnw { get { return this.SaveData; } set { this.SaveData = value; } }

        /// <summary>supportAdvancedDrill</summary>
        public bool lnx { get { return this.SupportAdvancedDrill; } set { this.SupportAdvancedDrill = value; } }

        /// <summary>supportSubquery</summary>
        public bool lny { get { return this.SupportSubquery; } set { this.SupportSubquery = value; } }

        /// <summary>tupleCache</summary>
        public bool lnz { get { return this.TupleCache; } set { this.TupleCache = value; } }

        /// <summary>upgradeOnRefresh</summary>
        public bool loa { get { return this.UpgradeOnRefresh; } set { this.UpgradeOnRefresh = value; } }

        /// <summary>
        /// The rows of the calculated result (RenderResult) without calculating it: 0 while the
        /// cache is not calculated yet, so a caller that needs the result lays the table out first.
        /// </summary>
        public int lyr
        {
            get { return this.renderResult == null ? 0 : this.renderResult.Groups.Count; }
        }

        /// <summary>the extension's uid</summary>
        public string lob;

        /// <summary>the extension's pivotCacheId (-1 when none is given)</summary>
        public int loe = -1;

        /// <summary>Whether the cache was read from a file (set for the whole load).</summary>
        public bool lof;

        /// <summary>cacheSource type</summary>
        public PivotCacheSourceType loh = PivotCacheSourceType.Worksheet;

        /// <summary>cacheSource connectionId</summary>
        public int loi { get { return this.ConnectionId; } set { this.ConnectionId = value; } }

        /// <summary>worksheetSource r:id</summary>
        public string loj { get { return this.RelationshipId; } set { this.RelationshipId = value; } }

        /// <summary>the source table</summary>
        public Core.Table.TableDefinition lol;

        /// <summary>consolidation</summary>
        public ReferenceTable loo;

        /// <summary>the source's extLst, kept as read</summary>
        public string lop;

        /// <summary>worksheetSource name (a named range or table)</summary>
        public string bb { get { return this.SourceName; } set { this.SourceName = value; } }

        /// <summary>worksheetSource ref</summary>
        public CellRange5 bc;

        /// <summary>worksheetSource sheet</summary>
        public string bd;

        /// <summary>The sheet the source range is on, once found.</summary>
        public Worksheet3 az;

        /// <summary>The data the cache was last filled from; cleared on copies.</summary>
        public object ay;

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

        // the package writers' names of the same data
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
        public string AdditionalMetadata => this.lop;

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
        /// A copy for another workbook's cache list: the cache as Clone copies it for another
        /// table manager (its fields, bindings, formats, records and settings copied), keeping its
        /// id, with the package parts' lists copied too.
        /// </summary>
        public PivotTable2 o(PivotCacheSet target)
        {
            PivotTable2 copy = this.Clone(this.tableManager);
            copy.cacheId = this.cacheId;
            copy.owner = target;
            copy.aj = new List<TableOptions>(this.aj);
            copy.ak = new List<ExternalLink>(this.ak);
            copy.am = new List<FormulaNode>(this.am);
            copy.an = new List<CalculatedMember>(this.an);
            copy.ao = new List<ValidationRule>(this.ao);
            copy.ap = new List<PrintTitle>(this.ap);
            copy.aq = new List<PageBreak>(this.aq);
            copy.au = new List<string>(this.au);
            copy.bf = new List<CellFormula>(this.bf);
            copy.bg = new Dictionary<int, List<KeyValuePair<int, CellValue2>>>(this.bg);
            return copy;
        }

        public PivotTable2 Clone(PivotCacheSet target)
        {
            return this.o(target);
        }

        /// <summary>
        /// Rebuilds the cache from its source (the pivot table model's name, PivotTableModel.Build,
        /// for BuildResult): the names of the fields whose groups came back.
        /// </summary>
        public List<QualifiedName> m()
        {
            return this.BuildResult();
        }
    }
}
