/*
 * Matches cells for the unique-values or duplicate-values conditional format through a
 * DuplicateCondition built from the whole range. The rule type lives in _CondType, which
 * Duplicates reads and flips. The cached condition is dropped when the range or that type changes,
 * or on ResetCache, and is rebuilt on the next Matches.
 */
namespace GrapeCity.Documents.Excel {
    #region UniqueOrDuplicateValueConditionalFormattingRule
    internal class DuplicateRule : ConditionalFormat2 {
        DuplicateCondition checker = null;
        public override CellRangeList Context {
            set {
                _DataRange = value;
                if (_DataRange != null) {
                    _workSheet = _DataRange.ToGrid();
                } else {
                    _workSheet = null;
                }
                checker = null;
            }
        }

        public bool Duplicates {
            get => _CondType == ConditionalRuleType.DuplicateValues;

            set {
                if (this.Duplicates != value) {
                    // true selects DuplicateValues and false UniqueValues; assigning the current
                    // value keeps the cached condition.
                    _CondType = value ? GrapeCity.Documents.Excel.ConditionalRuleType.DuplicateValues : GrapeCity.Documents.Excel.ConditionalRuleType.UniqueValues;
                    checker = null;
                }
            }
        }

        #region Methods
        /// <summary>
        /// The condition is built from the whole Context and the Duplicates setting, and
        /// _individualCalc is cleared once it exists.
        /// </summary>
        public override bool Matches(Worksheet3 context, int row, int col, object value) {
            if (this.checker == null) {
                this.checker = new DuplicateCondition(Context, Duplicates);
                _individualCalc = false;
            }
            return checker.Evaluate(context as ICalcHost, row, col, value, true);
        }

        public override void ResetCache() {
            checker = null;
        }

        public override ConditionalFormat2 Clone() {
            DuplicateRule condition = base.Clone() as DuplicateRule;
            if (this.checker != null) {
                condition.checker = this.checker.Clone();
            }
            return condition;
        }
        #endregion

    }
    #endregion
}
