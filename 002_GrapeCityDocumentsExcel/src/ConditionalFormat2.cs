using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A conditional formatting rule of a sheet, the base of the rule kinds (cell value, text,
    /// average, top/bottom, duplicates, dates, blanks/errors, colour scales, sparklines):
    /// its kind (r), priority (a), differential format id (s, -1 none), stop-if-true (t), the cells
    /// it applies to as a range list (bu, _DataRange, Context) and as a cell set (_workSheet, c,
    /// RangeSet), whether it was removed from some cells (u), whether it lies in a pivot table (y),
    /// and whether it must be evaluated cell by cell (_individualCalc; rules whose result depends
    /// on the whole range clear it once they cached that).
    /// </summary>
    internal class ConditionalFormat2
    {
        protected CellRangeList _DataRange;

        protected CalcOperand _workSheet;

        protected bool _individualCalc = true;

        public ConditionalRuleType r;

        /// <summary>The rule's kind (r) under the name the blank/error and duplicate rules use.</summary>
        public ConditionalRuleType _CondType
        {
            get { return this.r; }
            set { this.r = value; }
        }

        public int a;

        public int s = -1;

        public bool t;

        public bool u;

        public bool y;

        public string Id;

        /// <summary>The rule's own pivot-table format (a pivot conditional format), when it has one.</summary>
        public CellFormat4 NativeFormat;

        /// <summary>
        /// The cells the rule applies to. Setting it also sets the cell set; the rule kinds
        /// extend the setter to rebase their formulas and drop cached results.
        /// </summary>
        public virtual CellRangeList Context
        {
            get => _DataRange;
            set
            {
                _DataRange = value;
                _workSheet = value?.ToGrid();
            }
        }

        public CellRangeList bu
        {
            get => Context;
            set => Context = value;
        }

        public CellRangeList RangeList
        {
            get => Context;
            set => Context = value;
        }

        /// <summary>The cells as a cell set.</summary>
        public CalcOperand c => _workSheet;

        /// <summary>The cell set and the id under the letters the pivot table and the conditional formatting reader use.</summary>
        public CalcOperand by => _workSheet;

        public string d { get => Id; set => Id = value; }

        /// <summary>The range list, the cell set and the cell-by-cell flag under the letters ColorScaleRule uses.</summary>
        protected CellRangeList ijy { get => _DataRange; set => _DataRange = value; }

        protected CalcOperand q { get => _workSheet; set => _workSheet = value; }

        protected bool x { get => _individualCalc; set => _individualCalc = value; }

        public CalcOperand RangeSet => _workSheet;

        public CalcOperand Range => _workSheet;

        public CalcOperand Ranges
        {
            get => _workSheet;
            set => Context = value == null ? null : CellRangeList.FromGrid(value);
        }

        public ConditionalRuleType RuleType
        {
            get => r;
            set => r = value;
        }

        public int Priority
        {
            get => a;
            set => a = value;
        }

        /// <summary>The priority, under the letter the JSON rule readers set it by.</summary>
        public int b
        {
            get => a;
            set => a = value;
        }

        public int DxfId
        {
            get => s;
            set => s = value;
        }

        public bool StopIfTrue
        {
            get => t;
            set => t = value;
        }

        public bool IsPivot
        {
            get => y;
            set => y = value;
        }

        /// <summary>
        /// Whether the value of the cell (row, col) of the sheet meets the rule. The base rule has
        /// no condition of its own (colour scales, data bars, sparklines format every cell of their
        /// range), so every cell meets it.
        /// </summary>
        public virtual bool Matches(Worksheet3 context, int row, int col, object value)
        {
            return true;
        }

        /// <summary>The other version's name of Matches.</summary>
        public virtual bool CanApply(Worksheet3 wb, int row, int column, object value)
        {
            return Matches(wb, row, column, value);
        }

        /// <summary>Whether the rule has criteria (formulas or text) to evaluate.</summary>
        public virtual bool HasCriteria => false;

        /// <summary>Readies the rule for the block of cells about to be evaluated.</summary>
        public virtual void Prepare(int row, int col, int rowCount, int colCount)
        {
            _individualCalc = true;
        }

        /// <summary>Drops what the rule cached over its range (averages, ranks, counts).</summary>
        public virtual void ResetCache()
        {
            _individualCalc = true;
        }

        public virtual void ResetThresholds()
        {
            ResetCache();
        }

        /// <summary>Marks the rule changed: its cached results are dropped.</summary>
        public void da()
        {
            ResetThresholds();
        }

        /// <summary>The values of the rule's criteria (its formulas evaluated on the sheet).</summary>
        public virtual IEnumerable<object> GetValues(IWorksheet3 calcEngineContext)
        {
            yield break;
        }

        public virtual IEnumerable<object> EnumerateValues(IWorksheet3 col)
        {
            return GetValues(col);
        }

        /// <summary>Sets the rule's criteria from values (text, numbers, formulas).</summary>
        public virtual void SetValues(IEnumerable<object> value, IFormulaService resolver)
        {
            ResetCache();
        }

        public virtual void UpdateCriteria(IEnumerable<object> values, IFormulaService formulas)
        {
            SetValues(values, formulas);
        }

        /// <summary>
        /// The format the rule gives the cell (rowIdx, colIdx) holding v: an empty format here (the
        /// differential format of the rule is laid on by the sheet through DxfId); colour scales
        /// and data bars compute theirs.
        /// </summary>
        public virtual ConditionalFormat Evaluate(int rowIdx, int colIdx, object v, FormatContext context)
        {
            var result = new ConditionalFormat();
            result.UpdateFlags();
            return result;
        }

        /// <summary>
        /// A copy of the rule of the same kind, with its own range list; cached results are not
        /// carried over.
        /// </summary>
        public virtual ConditionalFormat2 Clone()
        {
            var copy = (ConditionalFormat2)MemberwiseClone();
            copy._individualCalc = true;
            if (_DataRange != null)
                copy.Context = CellRangeList.FromGrid(_DataRange.ToGrid());
            return copy;
        }

        public virtual ConditionalFormat2 Copy()
        {
            return Clone();
        }
    }
}
