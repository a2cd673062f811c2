/*
 * Holds a group of sparklines that share display settings, plus an optional group formula that is
 * cached the same way as Sparkline2's. Much of the class tests whether the members' location
 * ranges and data references form unbroken runs. CanUseRangeAddress joins those tests so
 * GetLocationText can emit one merged address instead of a comma-separated list. GetRowColKind and
 * SetRowColKind use the same tests to classify the group, or to re-split one source block across
 * the members by rows or by columns. The group formula is always placed at the first sparkline's
 * Range, so formula work needs at least one member. SetSheet and Clone pass the name store on to
 * every sparkline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace GrapeCity.Documents.Excel
{
    internal partial class SparklineGroup
    {
        #region fields
        /// <summary>
        /// Group formula item, attached through AttachFormula with false as the fourth aho
        /// argument.
        /// </summary>
        private CellItem formula;
        /// <summary>
        /// Created on first use by the Sparklines getter. List order drives the adjacency checks
        /// and the merged location text, and SortByPosition reorders it.
        /// </summary>
        private List<Sparkline2> sparklines;
        private readonly RangeCursorOptions cursorOptions;
        private LinkedNameStore nameStore;
        /// <summary>
        /// Cached cells of the group formula. It holds a single Empty entry whenever there is no
        /// formula.
        /// </summary>
        private List<CellResult> cells;
        private ColorValue seriesFormat;
        private ColorValue negativeFormat;
        private ColorValue axisFormat;
        private ColorValue firstMarkerFormat;
        private ColorValue lastMarkerFormat;
        private ColorValue highMarkerFormat;
        private ColorValue lowMarkerFormat;
        private ColorValue markerFormat;
        private bool showFirst;
        private bool showLast;
        private bool showNegative;
        private bool showHigh;
        private bool showLow;
        private bool showMarkers;
        private double manualMin;
        private double manualMax;
        private double lineWeight;
        private DisplayBlanksAs displayBlanksAs;
        private SparkType sparkType;
        private bool isRightToLeft;
        private bool showAxis;
        private bool showHiddenData;
        private string minScale;
        private string maxScale;
        private bool isCustomized;
        /// <summary>
        /// This starts true, so the first GetCells calls RefreshCells.
        /// </summary>
        private bool cellsDirty = true;
        #endregion
        public CellItem Formula {
            get { return formula; }
            set { formula = value; }
        }
        public List<Sparkline2> Sparklines {
            get {
                if (sparklines == null)
                    sparklines = new List<Sparkline2>();
                return sparklines;
            }
            set { sparklines = value; }
        }
        /// <summary>
        /// Returns the single cached cell after a refresh. Several cells or none yield a new Empty
        /// entry.
        /// </summary>
        public CellResult Cell {
            get {
                this.GetCells();
                if (ExcelReferenceHelper.TryGetSingleCell(this.cells, out CellResult cell))
                    return cell;
                return SparklineGroup.CreateEmptyCell();
            }
            // A missing iwe is filled with cg_.Name. The formula is then rebuilt from this single
            // cell at the first sparkline's position.
            set {
                CellResult cell = value;
                if (cell.iwe == null)
                    cell.iwe = this.nameStore.cg_.Name;
                this.cells = new List<CellResult>(new CellResult[] { cell });
                this.UpdateFormulaFromCell();
            }
        }
        public ColorValue SeriesFormat {
            get { return seriesFormat; }
            set { seriesFormat = value; }
        }
        public ColorValue NegativeFormat {
            get { return negativeFormat; }
            set { negativeFormat = value; }
        }
        public ColorValue AxisFormat {
            get { return axisFormat; }
            set { axisFormat = value; }
        }
        public ColorValue FirstMarkerFormat {
            get { return firstMarkerFormat; }
            set { firstMarkerFormat = value; }
        }
        public ColorValue LastMarkerFormat {
            get { return lastMarkerFormat; }
            set { lastMarkerFormat = value; }
        }
        public ColorValue HighMarkerFormat {
            get { return highMarkerFormat; }
            set { highMarkerFormat = value; }
        }
        public ColorValue LowMarkerFormat {
            get { return lowMarkerFormat; }
            set { lowMarkerFormat = value; }
        }
        public ColorValue MarkerFormat {
            get { return markerFormat; }
            set { markerFormat = value; }
        }
        public bool ShowFirst {
            get { return showFirst; }
            set { showFirst = value; }
        }
        public bool ShowLast {
            get { return showLast; }
            set { showLast = value; }
        }
        public bool ShowNegative {
            get { return showNegative; }
            set { showNegative = value; }
        }
        public bool ShowHigh {
            get { return showHigh; }
            set { showHigh = value; }
        }
        public bool ShowLow {
            get { return showLow; }
            set { showLow = value; }
        }
        public bool ShowMarkers {
            get { return showMarkers; }
            set { showMarkers = value; }
        }
        public double ManualMin {
            get { return manualMin; }
            set { manualMin = value; }
        }
        public double ManualMax {
            get { return manualMax; }
            set { manualMax = value; }
        }
        public double LineWeight {
            get { return lineWeight; }
            set { lineWeight = value; }
        }
        public DisplayBlanksAs DisplayBlanksAs {
            get { return displayBlanksAs; }
            set { displayBlanksAs = value; }
        }
        public SparkType SparkType {
            get { return sparkType; }
            set { sparkType = value; }
        }
        public bool IsRightToLeft {
            get { return isRightToLeft; }
            set { isRightToLeft = value; }
        }
        public bool ShowAxis {
            get { return showAxis; }
            set { showAxis = value; }
        }
        public bool ShowHiddenData {
            get { return showHiddenData; }
            set { showHiddenData = value; }
        }
        public string MinScale {
            get { return minScale; }
            set { minScale = value; }
        }
        public string MaxScale {
            get { return maxScale; }
            set { maxScale = value; }
        }
        public bool IsCustomized {
            get { return this.isCustomized; }
            set { this.isCustomized = value; }
        }
        /// <summary>dateAxis: the points are laid out by the dates of the group's date range (its Cell) rather than evenly.</summary>
        public bool DateAxis { get; set; }

        /// <summary>
        /// Sets defaults: line weight .75, Line type, blanks not plotted and "individual" for both
        /// scales. The direct cast to LinkedNameStore throws for any other store type, and the
        /// marker and negative formats all share one parsed color value.
        /// </summary>
        public SparklineGroup(CommentStore a) {
            this.LineWeight = .75;
            this.SparkType = SparkType.Line;
            this.DisplayBlanksAs = DisplayBlanksAs.NotPlotted;
            this.MinScale = "individual";
            this.MaxScale = "individual";
            this.nameStore = a as LinkedNameStore;
            this.cursorOptions = ((LinkedNameStore) a).cf_;
            var seriesColor = ColorValue.Parse("");
            var defaultColor = ColorValue.Parse("");
            var axisColor = ColorValue.Parse("");
            this.SeriesFormat = seriesColor;
            this.NegativeFormat = defaultColor;
            this.AxisFormat = axisColor;
            this.FirstMarkerFormat = defaultColor;
            this.LastMarkerFormat = defaultColor;
            this.HighMarkerFormat = defaultColor;
            this.LowMarkerFormat = defaultColor;
            this.MarkerFormat = defaultColor;
        }

        /// <summary>A copy of the group for another sheet's groups (its sparklines belong to that sheet), added to them.</summary>
        public SparklineGroup CloneTo(SparklineGroupCollection target) {
            SparklineGroup clone = this.Clone(target);
            target.Groups.Add(clone);
            return clone;
        }

        /// <summary>
        /// Sparklines are cloned with the new store so each renames its own sheet references, and
        /// then every setting is copied across. SetLocation comes last because it returns without
        /// effect until the clone has sparklines to position the formula.
        /// </summary>
        public SparklineGroup Clone(CommentStore a) {
            var clone = new SparklineGroup(a);
            foreach (var sparkline in this.Sparklines)
                clone.Sparklines.Add(sparkline.Clone(a));
            clone.AxisFormat = this.AxisFormat;
            clone.IsRightToLeft = this.IsRightToLeft;
            clone.DisplayBlanksAs = this.DisplayBlanksAs;
            clone.ShowHiddenData = this.ShowHiddenData;
            clone.ShowAxis = this.ShowAxis;
            clone.LastMarkerFormat = this.LastMarkerFormat;
            clone.LowMarkerFormat = this.LowMarkerFormat;
            clone.HighMarkerFormat = this.HighMarkerFormat;
            clone.LineWeight = this.LineWeight;
            clone.MarkerFormat = this.MarkerFormat;
            clone.ManualMin = this.ManualMin;
            clone.ManualMax = this.ManualMax;
            clone.FirstMarkerFormat = this.FirstMarkerFormat;
            clone.MaxScale = this.MaxScale;
            clone.MinScale = this.MinScale;
            clone.NegativeFormat = this.NegativeFormat;
            clone.IsCustomized = this.IsCustomized;
            clone.DateAxis = this.DateAxis;
            clone.SeriesFormat = this.SeriesFormat;
            clone.ShowHigh = this.ShowHigh;
            clone.ShowLast = this.ShowLast;
            clone.ShowLow = this.ShowLow;
            clone.ShowNegative = this.ShowNegative;
            clone.ShowFirst = this.ShowFirst;
            clone.ShowMarkers = this.ShowMarkers;
            clone.SparkType = this.SparkType;
            if (this.Formula != null && this.Formula.Formula != null)
                clone.SetLocation(this.GetFormulaText(), false);
            return clone;
        }

        /// <summary>
        /// Returns "" when there are no sparklines, no cached cells, or a first cell whose iwg is
        /// zero. A multi-cell cache with a formula returns the formula text at the first
        /// sparkline's position. A single cell is rendered by g there, leaving out its iwe when it
        /// matches cg_.Name.
        /// </summary>
        public string GetFormulaText() {
            if (this.Sparklines.Count <= 0)
                return "";
            var cellList = this.GetCells();
            if (cellList == null || cellList.Count <= 0)
                return "";
            if (cellList.Count > 1 && this.Formula != null && this.Formula.Formula != null)
                return ExcelReferenceHelper.GetText(this.Formula, ExcelReferenceHelper.GetReference(this.nameStore.cg_), this.Sparklines[0].Range.g, this.Sparklines[0].Range.h);
            var first = this.Sparklines[0];
            var cell = cellList[0];
            if (cell.iwg == 0)
                return "";
            if (this.nameStore.cg_.Name == cell.iwe) {
                var localCell = cell;
                localCell.iwe = null;
                return localCell.g(first.Range.g, first.Range.h, null);
            }
            return cell.g(first.Range.g, first.Range.h, null);
        }

        /// <summary>
        /// One sparkline never counts as adjacent. Two or more pass if their ranges chain in either
        /// direction.
        /// </summary>
        private bool AreRangesAdjacent() {
            if (this.Sparklines.Count < 2)
                return false;
            if (this.AreRangesAdjacentByColumn() || this.AreRangesAdjacentByRow())
                return true;
            return false;
        }

        /// <summary>
        /// Each range's h plus j must equal the next range's h, in list order. For example, h = 2
        /// and j = 3 need the next h to be 5, and any gap or overlap returns false.
        /// </summary>
        private bool AreRangesAdjacentByColumn() {
            var ranges = new List<CellRange>();
            foreach (var sparkline in this.Sparklines)
                ranges.Add(sparkline.Range);
            for (int index = 0; index < ranges.Count - 1; index++) {
                var current = ranges[index];
                var next = ranges[index + 1];
                if (current.h + current.j != next.h)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the same chaining rule on g and i. For example, g = 1 and i = 1 need the next g to
        /// be 2.
        /// </summary>
        private bool AreRangesAdjacentByRow() {
            var ranges = new List<CellRange>();
            foreach (var sparkline in this.Sparklines)
                ranges.Add(sparkline.Range);
            for (int index = 0; index < ranges.Count - 1; index++) {
                var current = ranges[index];
                var next = ranges[index + 1];
                if (current.g + current.i != next.g)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Each sparkline's formula text is parsed at position 0,0, and the first reference is
        /// kept. A parse result of another type, or one with no references, throws. Consecutive
        /// references must satisfy p == next n - 1, so p = 4 needs the next n to be 5.
        /// </summary>
        private bool AreDataColumnsAdjacent() {
            var dataCells = new List<CellResult>();
            foreach (var sparkline in this.Sparklines) {
                var result = (CalcReferenceResult) ((IFormulaService)this.nameStore.cg_.Formulas).Parse(sparkline.GetFormulaText(null), 0, 0);
                dataCells.Add(result.jc.ToList()[0]);
            }
            for (int index = 0; index < dataCells.Count - 1; index++) {
                var current = dataCells[index];
                var next = dataCells[index + 1];
                if (current.p != next.n - 1)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the same test as AreDataColumnsAdjacent on o and m. For example, o = 7 needs the
        /// next m to be 8.
        /// </summary>
        private bool AreDataRowsAdjacent() {
            var dataCells = new List<CellResult>();
            foreach (var sparkline in this.Sparklines) {
                var result = (CalcReferenceResult) ((IFormulaService)this.nameStore.cg_.Formulas).Parse(sparkline.GetFormulaText(null), 0, 0);
                dataCells.Add(result.jc.ToList()[0]);
            }
            for (int index = 0; index < dataCells.Count - 1; index++) {
                var current = dataCells[index];
                var next = dataCells[index + 1];
                if (current.o != next.m - 1)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// True when the data references chain either way, and never true for fewer than two
        /// sparklines.
        /// </summary>
        private bool AreDataRangesAdjacent() {
            if (this.Sparklines.Count < 2)
                return false;
            if (this.AreDataColumnsAdjacent() || this.AreDataRowsAdjacent())
                return true;
            return false;
        }

        /// <summary>
        /// Uses only the first and last sparklines. Each Cell is rendered without iwe at its own
        /// Range position, parsed back into a CellRange and unioned with the other. The first
        /// cell's iwe is prefixed with "!" only when it is non-empty and differs from cg_.Name.
        /// This relies on CanUseRangeAddress having shown that the members between them are
        /// contiguous.
        /// </summary>
        private string GetMergedLocationText() {
            CellResult firstCell = this.Sparklines[0].Cell;
            CellResult lastCell = this.Sparklines[this.Sparklines.Count - 1].Cell;
            var firstRange = this.Sparklines[0].Range;
            var lastRange = this.Sparklines[this.Sparklines.Count - 1].Range;
            string sheetName = firstCell.iwe;
            firstCell.iwe = null;
            lastCell.iwe = null;
            CellRange merged = CellRange.Parse(firstCell.g(firstRange.g, firstRange.h, null));
            CellRange lastLocation = CellRange.Parse(lastCell.g(lastRange.g, lastRange.h, null));
            merged = CellRange.Union(merged, lastLocation);
            if (sheetName != null && sheetName != "" && sheetName != this.nameStore.cg_.Name)
                return sheetName + "!" + merged.ToString();
            return merged.ToString();
        }

        /// <summary>
        /// Every sparkline's Cell must have the same iwg as the first, and both the data and
        /// location adjacency tests must pass. An empty group throws when it reads index 0.
        /// </summary>
        internal bool CanUseRangeAddress() {
            CellResultKind kind = this.Sparklines[0].Cell.iwg;
            foreach (var sparkline in this.Sparklines)
                if (sparkline.Cell.iwg != kind)
                    return false;
            return this.AreDataRangesAdjacent() && this.AreRangesAdjacent();
        }

        /// <summary>
        /// When the merged address is not allowed, each sparkline's own formula text is joined with
        /// commas and no trailing comma. An empty group throws inside CanUseRangeAddress before
        /// reaching the loop.
        /// </summary>
        internal string GetLocationText() {
            if (this.CanUseRangeAddress())
                return this.GetMergedLocationText();
            var builder = new System.Text.StringBuilder("");
            for (int index = 0; index < this.Sparklines.Count; index++) {
                builder.Append(this.Sparklines[index].GetFormulaText(null));
                if (index != this.Sparklines.Count - 1)
                    builder.Append(',');
            }
            return builder.ToString();
        }

        /// <summary>
        /// The data references must chain, and the first Cell's z or y must equal the sparkline
        /// count. y &gt; 1 is tested before z &gt; 1. For example, three sparklines whose first
        /// cell has y = 3 and z = 1 give ColumnsSquare.
        /// </summary>
        internal SparklineRowCol GetRowColKind() {
            if (!this.AreDataRangesAdjacent())
                return SparklineRowCol.NonSquare;
            if (this.Sparklines[0].Cell.z != this.Sparklines.Count)
                if (this.Sparklines[0].Cell.y != this.Sparklines.Count)
                    return SparklineRowCol.NonSquare;
            if (this.Sparklines[0].Cell.y > 1)
                return SparklineRowCol.ColumnsSquare;
            if (this.Sparklines[0].Cell.z > 1)
                return SparklineRowCol.RowsSquare;
            return SparklineRowCol.NonSquare;
        }

        /// <summary>
        /// Throws InvalidOperationException for NonSquare, non-adjacent data, or a count that
        /// matches neither z nor y, and does nothing if the kind already matches. Otherwise the
        /// whole location is parsed to one reference and split into single rows or columns. Part i
        /// is then assigned to sparkline i through the Sparkline2.Cell setter, which rebuilds that
        /// sparkline's formula.
        /// </summary>
        internal void SetRowColKind(SparklineRowCol column) {
            if (!this.AreDataRangesAdjacent() || column == SparklineRowCol.NonSquare)
                throw new InvalidOperationException();
            if (this.Sparklines[0].Cell.z != this.Sparklines.Count && this.Sparklines[0].Cell.y != this.Sparklines.Count)
                throw new InvalidOperationException();
            if (this.GetRowColKind() == column)
                return;
            string location = this.GetLocationText();
            var source = ((CalcReferenceResult) ((IFormulaService)this.nameStore.cg_.Formulas).Parse(location, 0, 0)).jc.ToList()[0];
            Orientation2 orientation = Orientation2.Column;
            if (column == SparklineRowCol.RowsSquare)
                orientation = Orientation2.Row;
            var parts = source.SplitToSingles(orientation == Orientation2.Row ? AxisKind.Row : AxisKind.Column);
            for (int index = 0; index < this.Sparklines.Count; index++) {
                var sparkline = this.Sparklines[index];
                // Each part is parsed at that sparkline's own Range position, not at 0,0.
                var result = (CalcReferenceResult) ((IFormulaService)this.nameStore.cg_.Formulas).Parse(parts[index].g(0, 0, null), sparkline.Range.g, sparkline.Range.h);
                sparkline.Cell = result.jc.ToList()[0];
            }
        }

        /// <summary>
        /// Selection sort in which Range.l decides whether a later range replaces the current
        /// minimum. It does n² comparisons, and a swap with itself is harmless.
        /// </summary>
        internal void SortByPosition() {
            for (int index = 0; index < this.Sparklines.Count; index++) {
                int minIndex = index;
                for (int other = index + 1; other < this.Sparklines.Count; other++) {
                    if (this.Sparklines[other].Range.l(this.Sparklines[minIndex].Range))
                        minIndex = other;
                }
                var swap = this.Sparklines[index];
                this.Sparklines[index] = this.Sparklines[minIndex];
                this.Sparklines[minIndex] = swap;
            }
        }

        internal void SetSheet(CommentStore a) {
            this.nameStore = a as LinkedNameStore;
            foreach (var sparkline in this.Sparklines)
                sparkline.SetSheet(a);
        }

        /// <summary>
        /// Detaches when there are no sparklines or the cache is not a single cell. Otherwise the
        /// cell's f text is attached at the first sparkline's position, and AttachFormula returns
        /// without a formula if that text is empty.
        /// </summary>
        private void UpdateFormulaFromCell() {
            if (this.Sparklines.Count <= 0)
                this.DetachFormula();
            else if (!ExcelReferenceHelper.TryGetSingleCell(this.cells, out CellResult newCell))
                this.DetachFormula();
            else this.AttachFormula(newCell.f(null, null), this.Sparklines[0].Range.g, this.Sparklines[0].Range.h, true);
        }

        /// <summary>
        /// A formula item without a Formula detaches and caches Empty, leaving cellsDirty
        /// unchanged. No referenced cells caches Empty. No Sheet, or a Sheet named like cg_,
        /// refreshes the cache. Every path past the first marks the cache clean, so a formula on
        /// another sheet keeps the old cells.
        /// </summary>
        private void OnSparkSourceChanged(object sender, EventArgs e) {
            if (this.Formula.Formula == null) {
                this.DetachFormula();
                CellResult emptyCell;
                emptyCell = default(CellResult);
                emptyCell.iwg = CellResultKind.Empty;
                this.cells = new List<CellResult>(new CellResult[] { emptyCell });
                return;
            } else if (!this.Formula.Formula.ReferencedCells.Any()) {
                CellResult emptyCell;
                emptyCell = default(CellResult);
                emptyCell.iwg = CellResultKind.Empty;
                this.cells = new List<CellResult>(new CellResult[] { emptyCell });
                this.cellsDirty = false;
                return;
            } else if (this.Formula.Sheet == null || !(this.Formula.Sheet.Name != this.nameStore.cg_.Name)) {
                this.RefreshCells();
            }
            this.cellsDirty = false;
        }

        /// <summary>
        /// Only the sparklines' cells are renamed, and the group's own cached cells keep their
        /// names.
        /// </summary>
        public void RenameSheetReference(string a, string b) {
            foreach (Sparkline2 sparkline in this.Sparklines)
                sparkline.ReplaceSheetName(a, b);
        }

        /// <summary>
        /// No-op for an empty group, since the position comes from Sparklines[0]. The cache is
        /// reset to Empty and marked dirty so the next GetCells recomputes.
        /// </summary>
        internal void SetLocation(string a, bool b = false)
        {
            if (this.Sparklines.Count <= 0)
                return;
            this.AttachFormula(a, this.Sparklines[0].Range.g, this.Sparklines[0].Range.h, b);
            CellResult emptyCell;
            emptyCell = default(CellResult);
            emptyCell.iwg = CellResultKind.Empty;
            this.cells = new List<CellResult>(new CellResult[] { emptyCell });
            this.cellsDirty = true;
        }

        /// <summary>
        /// RefreshCells clears cellsDirty itself, so this does not reset the flag.
        /// </summary>
        internal List<CellResult> GetCells() {
            if (this.cellsDirty)
                this.RefreshCells();
            return this.cells;
        }

        /// <summary>
        /// Same flow as Sparkline2.AttachFormula, except the fourth aho argument is false. Only a
        /// non-error result gets the change handler.
        /// </summary>
        private void AttachFormula(string a, int b, int c, bool d)
        {
            this.DetachFormula();
            if (string.IsNullOrEmpty(a))
                return;
            this.Formula = ((Drawing.IDrawingHost)this.nameStore.cg_).aho(a, b, c, false, d);
            if (this.Formula != null && !this.Formula.Formula.IsError)
                this.Formula.l += OnSparkSourceChanged;
        }

        private void DetachFormula()
        {
            if (this.Formula != null)
            {
                ((Drawing.IDrawingHost)this.nameStore.cg_).ahp(this.Formula);
                this.Formula.l -= OnSparkSourceChanged;
                this.Formula = null;
            }
        }

        /// <summary>
        /// The flag is cleared first, so every exit leaves the cache clean, unlike Sparkline2,
        /// which stays dirty without a formula. The calculated fallback reads Sparklines[0].Range,
        /// so it needs at least one member.
        /// </summary>
        private void RefreshCells() {
            this.cellsDirty = false;
            if (this.Formula == null || this.Formula.Formula == null)
            {
                CellResult emptyCell;
                emptyCell = default(CellResult);
                emptyCell.iwg = CellResultKind.Empty;
                this.cells = new List<CellResult>(new CellResult[] { emptyCell });
                return;
            }
            else if (this.Formula.Formula.ReferencedCells != null)
            {
                List<CellResult> results;
                results = this.Formula.Formula.ReferencedCells.ToList();
                if (results.Count > 0)
                {
                    this.cells = ExcelReferenceHelper.FillEmptyText(results, this.nameStore.cg_.Name);
                    this.cellsDirty = false;
                    return;
                }
            }
            var refreshed = ExcelReferenceHelper.FillEmptyText(ExcelReferenceHelper.ToCellList(ExcelReferenceHelper.GetCalcResult(this.Formula, ExcelReferenceHelper.GetReference(this.nameStore.cg_), this.Sparklines[0].Range.g, this.Sparklines[0].Range.h)), this.nameStore.cg_.Name);
            this.cells = refreshed;
        }

        private static CellResult CreateEmptyCell() {
            return new CellResult() {iwg = CellResultKind.Empty};
        }
    }
}
