/*
 * Decides whether a cell matches an above- or below-average conditional format. It delegates to an
 * AverageCondition built from the whole range. The condition is cached in checker and is dropped
 * when the range, Reversed, Inclusive or Threshold changes, or when ResetCache is called, so the
 * next Matches builds it again with the current settings.
 */
namespace GrapeCity.Documents.Excel {
    #region AboveOrBelowAverageConditionalFormattingRule
    internal class AverageRule : ConditionalFormat2 {
        /// <summary>
        /// Cached range-wide evaluator; null means the next Matches must build it again.
        /// </summary>
        AverageCondition checker = null;
        bool _AboveAverage = true;
        private bool _EqualAverage;
        private int _StdDev;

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

        /// <summary>
        /// Reads and writes _AboveAverage, which is passed as the AverageCondition's above flag;
        /// assigning the current value keeps the cache.
        /// </summary>
        public bool Reversed {
            get => _AboveAverage;
            set {
                if (_AboveAverage != value) {
                    _AboveAverage = value;
                    checker = null;
                }
            }
        }

        public bool Inclusive {
            get => _EqualAverage;
            set {
                if (_EqualAverage != value) {
                    _EqualAverage = value;
                    checker = null;
                }
            }
        }

        public int Threshold {
            get => _StdDev;
            set {
                if (_StdDev != value) {
                    _StdDev = value;
                    checker = null;
                }
            }
        }

        #region Methods

        public override bool Matches(Worksheet3 context, int row, int col, object value) {
            if (checker == null) {
                // Built once per cache lifetime from the full Context and the workbook, so later
                // cells reuse it; _individualCalc is cleared once this range-wide checker exists.
                checker = new AverageCondition(Context, _AboveAverage, _EqualAverage, _StdDev, context.Workbook);
                _individualCalc = false;
            }
            return checker.Evaluate(context as ICalcHost, row, col, value, true);
        }

        public override void ResetCache() {
            checker = null;
        }

        public override ConditionalFormat2 Clone() {
            AverageRule condition = base.Clone() as AverageRule;
            if (this.checker != null) {
                condition.checker = this.checker.Clone();
            }
            return condition;
        }
        #endregion

    }
    #endregion
}
