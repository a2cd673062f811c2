/*
 * Represents one sparkline: a data-source formula tied to a location range, with a lazily
 * refreshed cache of the cells that formula references. Setting Cell or Range goes through
 * UpdateFormula. UpdateFormula has the host detach the old formula item and attach a new one, and
 * it subscribes OnSparkSourceChanged to the new item's l event. While cellsDirty is set, GetCells
 * and GetText first call RefreshCells, which reads ReferencedCells or falls back to a calculated
 * result. The nameStore from the constructor or SetSheet must be a LinkedNameStore before any
 * formula work, since every path dereferences its cg_.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace GrapeCity.Documents.Excel
{
    internal partial class Sparkline2
    {
        #region fields
        /// <summary>
        /// The attached formula item. The Formula setter assigns it directly, without the handler
        /// wiring that AttachFormula and DetachFormula do.
        /// </summary>
        private CellItem formula;
        /// <summary>
        /// Cached source cells. The constructor seeds this with a single Error entry, and reads go
        /// through GetCells or GetText so a dirty cache is refreshed first.
        /// </summary>
        private List<CellResult> cells;
        private CellRange range;
        private LinkedNameStore nameStore;
        #endregion
        public CellItem Formula {
            get { return this.formula; }
            set { this.formula = value; }
        }
        /// <summary>
        /// Refreshes the cache and returns its single entry. If the cache holds several cells or
        /// none, a new Empty entry is returned instead.
        /// </summary>
        public CellResult Cell {
            get {
                this.GetCells();
                if (ExcelReferenceHelper.TryGetSingleCell(this.cells, out CellResult cell))
                    return cell;
                return Sparkline2.CreateEmptyCell();
            }
            // A missing iwe is filled with cg_.Name before caching. The formula is then rebuilt
            // from this one cell, and cellsDirty is left as it was.
            set {
                CellResult cell = value;
                if (cell.iwe == null)
                    cell.iwe = this.nameStore.cg_.Name;
                this.cells = new List<CellResult>(new CellResult[] { cell });
                this.UpdateFormula();
            }
        }
        public CellRange Range {
            get { return this.range; }
            set {
                this.range = value;
                this.UpdateFormula(true);
            }
        }
        internal void SetSheet(CommentStore a) {
            nameStore = a as LinkedNameStore;
        }
        /// <summary>
        /// The formula text is read before DetachFormula, which nulls the field. If that text is
        /// non-empty and the range changed, the same text is reattached at the new Range position.
        /// Otherwise the formula is rebuilt from the single cached cell's f text. It stays detached
        /// if the cache is not a single cell or that text is "".
        /// </summary>
        private void UpdateFormula(bool rangeChanged = false) {
            string formulaText = null;
            if (this.formula != null && this.formula.Formula != null)
                formulaText = this.formula.Formula.Text;
            DetachFormula();
            if (!String.IsNullOrEmpty(formulaText) & rangeChanged) {
                AttachFormula(formulaText, this.Range.g, this.Range.h, true);
            } else {
                if (!ExcelReferenceHelper.TryGetSingleCell(this.cells, out CellResult cell))
                    return;
                if (cell.f(null, null) == "")
                    return;
                this.AttachFormula(cell.f(null, null), this.Range.g, this.Range.h, true);
            }
        }
        /// <summary>
        /// A formula item with no Formula detaches and drops this Range from the name store. A
        /// formula with no referenced cells caches one clean Empty entry. Otherwise, if the formula
        /// has no Sheet or the same name as cg_, the cache is refreshed and Range g and h take the
        /// formula's Row and Column.
        /// </summary>
        private void OnSparkSourceChanged(object sender, EventArgs e) {
            if (this.formula.Formula == null) {
                this.DetachFormula();
                this.nameStore.DropInRanges(new List<CellRange>(new CellRange[] { this.Range }));
                return;
            } else if (!this.formula.Formula.ReferencedCells.Any()) {
                CellResult emptyCell;
                emptyCell = default(CellResult);
                emptyCell.iwg = CellResultKind.Empty;
                this.cells = new List<CellResult>(new CellResult[] { emptyCell });
                this.cellsDirty = false;
                return;
            } else if (this.formula.Sheet == null || !(this.formula.Sheet.Name != this.nameStore.cg_.Name)) {
                this.RefreshCells();
                this.range.g = this.formula.Row;
                this.range.h = this.formula.Column;
            }
        }

        /// <summary>
        /// This starts true, so the first GetCells or GetText calls RefreshCells.
        /// </summary>
        private bool cellsDirty = true;
        /// <summary>
        /// The as-cast leaves nameStore null for any store that is not a LinkedNameStore, and later
        /// calls that use cg_ would then throw.
        /// </summary>
        public Sparkline2(CommentStore a) {
            this.nameStore = a as LinkedNameStore;
            CellResult errorCell;
            errorCell = default(CellResult);
            errorCell.iwg = CellResultKind.Error;
            this.cells = new List<CellResult>(new CellResult[] { errorCell });
        }

        /// <summary>
        /// The clone gets this range and a new list of the cached cells. When the two stores' cg_
        /// names differ, cell names are renamed from the old name to the new one. SetFormula runs
        /// last, so it replaces whatever ReplaceSheetName attached and resets the clone's cache to
        /// Error and dirty. The text comes from this instance's store, so same-name cells render
        /// without their iwe.
        /// </summary>
        public Sparkline2 Clone(CommentStore a = null) {
            if (a == null)
                a = this.nameStore;
            var clone = new Sparkline2(a);
            clone.range = this.range;
            if (this.cells != null)
                clone.cells = new System.Collections.Generic.List<CellResult>(this.cells);
            else clone.cells = null;
            string oldSheetName = this.nameStore.cg_.Name;
            string newSheetName = ((LinkedNameStore) a).cg_.Name;
            if (oldSheetName != newSheetName)
                clone.ReplaceSheetName(oldSheetName, newSheetName);
            if (this.formula != null && this.formula.Formula != null)
                clone.SetFormula(this.GetFormulaText(null), false);
            return clone;
        }

        /// <summary>
        /// An error formula returns the formula item's own text. An empty cache is replaced by one
        /// Error entry, and a multi-cell cache with a formula returns the formula text. In every
        /// other case the first cell is rendered by g at the Range position.
        /// </summary>
        public string GetFormulaText(string a = null)
        {
            if (this.formula != null && this.formula.Formula != null && this.formula.Formula.IsError)
                return ExcelReferenceHelper.GetText(this.formula, ExcelReferenceHelper.GetReference(this.nameStore.cg_), this.formula.Row, this.formula.Column);
            var cellList = this.GetCells();
            if (cellList == null || cellList.Count <= 0)
                this.cells = cellList = new List<CellResult>(new CellResult[] { new CellResult() {iwg = CellResultKind.Error} });
            if (cellList.Count > 1 && this.formula != null && this.formula.Formula != null)
                return ExcelReferenceHelper.GetText(this.formula, ExcelReferenceHelper.GetReference(this.nameStore.cg_), this.formula.Row, this.formula.Column);
            var cell = cellList[0];
            if (this.nameStore.cg_.Name == cell.iwe) {
                // This edits a copy of the struct, so the cached entry keeps its iwe while the
                // rendered text leaves out the matching name.
                var localCell = cell;
                localCell.iwe = null;
                return localCell.g(this.range.g, this.range.h, a);
            }
            return cell.g(this.range.g, this.range.h, a);
        }

        /// <summary>
        /// Unlike GetFormulaText, this clears iwe on the rendered copy whatever its value. An empty
        /// or null cache yields "".
        /// </summary>
        public string GetText() {
            if (this.cellsDirty) {
                this.RefreshCells();
                this.cellsDirty = false;
            }
            if (this.cells != null && this.cells.Count > 0) {
                var firstCell = this.cells[0];
                firstCell.iwe = null;
                return firstCell.g(this.Range.g, this.Range.h, null);
            }
            return "";
        }

        /// <summary>
        /// iwe and iwf are checked separately, and each match writes a modified copy back into the
        /// list. Each match also rebuilds the formula, so a cell matching both names triggers two
        /// rebuilds.
        /// </summary>
        public void ReplaceSheetName(string a, string b)
        {
            if (this.cells != null)
            {
                for (int index = 0; index < this.cells.Count; index++)
                {
                    var cell = this.cells[index];
                    if (cell.iwe != null && cell.iwe == a)
                    {
                        var renamed = cell;
                        renamed.iwe = b;
                        this.cells[index] = renamed;
                        this.UpdateFormula();
                    }
                    if (cell.iwf != null && cell.iwf == a)
                    {
                        // This re-reads from the list, so an iwe change made just above is not
                        // lost.
                        var renamed = this.cells[index];
                        renamed.iwf = b;
                        this.cells[index] = renamed;
                        this.UpdateFormula();
                    }
                }
            }
        }

        /// <summary>
        /// Attaches the text at the Range position and forwards b as the last aho argument. The
        /// cache is reset to Error and marked dirty so the next read recomputes from the new
        /// formula.
        /// </summary>
        internal void SetFormula(string a, bool b = false)
        {
            this.AttachFormula(a, this.Range.g, this.Range.h, b);
            CellResult errorCell;
            errorCell = default(CellResult);
            errorCell.iwg = CellResultKind.Error;
            this.cells = new List<CellResult>(new CellResult[] { errorCell });
            this.cellsDirty = true;
        }

        internal List<CellResult> GetCells()
        {
            if (this.cellsDirty) {
                this.RefreshCells();
                this.cellsDirty = false;
            }
            return this.cells;
        }

        /// <summary>
        /// Detaching first keeps at most one item registered with the host, and null or empty text
        /// leaves no formula. The fourth aho argument is true here but false in SparklineGroup.
        /// Only a non-error result is subscribed, so an error formula never raises
        /// OnSparkSourceChanged.
        /// </summary>
        private void AttachFormula(string a, int b, int c, bool d) {
            this.DetachFormula();
            if (string.IsNullOrEmpty(a))
                return;
            this.formula = ((GrapeCity.Documents.Excel.Drawing.IDrawingHost)this.nameStore.cg_).aho(a, b, c, true, d);
            if (this.formula != null && !this.formula.Formula.IsError)
                this.formula.l += OnSparkSourceChanged;
        }

        private void DetachFormula()
        {
            if (this.formula != null)
            {
                ((GrapeCity.Documents.Excel.Drawing.IDrawingHost)this.nameStore.cg_).ahp(this.formula);
                this.formula.l -= OnSparkSourceChanged;
                this.formula = null;
            }
        }

        /// <summary>
        /// With no formula, the cache becomes a single Error entry and stays dirty, so every read
        /// retries. Non-empty ReferencedCells are used as they are. Otherwise the formula is
        /// calculated at the Range position and turned into a cell list, and both paths pass the
        /// result through FillEmptyText with cg_.Name.
        /// </summary>
        private void RefreshCells() {
            if (this.formula == null || this.formula.Formula == null) {
                CellResult errorCell;
                errorCell = default(CellResult);
                errorCell.iwg = CellResultKind.Error;
                this.cells = new List<CellResult>(new CellResult[] { errorCell });
                this.cellsDirty = true;
                return;
            } 
            else if (this.formula.Formula.ReferencedCells != null) {
                List<CellResult> results = this.formula.Formula.ReferencedCells.ToList();
                if (results.Count > 0) {
                    this.cells = ExcelReferenceHelper.FillEmptyText(results, this.nameStore.cg_.Name);
                    this.cellsDirty = false;
                    return;
                }
            }
            this.cells = ExcelReferenceHelper.FillEmptyText(ExcelReferenceHelper.ToCellList(ExcelReferenceHelper.GetCalcResult(this.formula, ExcelReferenceHelper.GetReference(this.nameStore.cg_), this.Range.g, this.Range.h)), this.nameStore.cg_.Name);
            this.cellsDirty = false;
        }

        private static CellResult CreateEmptyCell() {
            return new CellResult() {iwg = CellResultKind.Empty};
        }
    }
}
