/*
 * Matches cells for the top or bottom N, or N percent, conditional format through a
 * TopBottomCondition built from the whole range with the current Bottom, Percent and Rank.
 * Evaluator creates that condition on demand, and both Matches and CountMatching use it. A change
 * to the range or to any of those three settings, or a call to ResetCache, drops it so the next
 * use rebuilds it.
 */
namespace GrapeCity.Documents.Excel {
    #region TopNConditionalFormattingRule
    internal class TopBottomRule : ConditionalFormat2 {
        TopBottomCondition checker = null;
        private bool _Percent;
        private bool _Bottom;
        public bool Bottom {
            get => _Bottom;
            set {
                if (_Bottom != value) {
                    _Bottom = value;
                    checker = null;
                }
            }
        }

        public int Rank {
            get => _Rank;
            set {
                if (_Rank != value) {
                    _Rank = value;
                    checker = null;
                }
            }
        }

        public bool Percent {
            get => _Percent;
            set {
                if (_Percent != value) {
                    _Percent = value;
                    checker = null;
                }
            }
        }

        internal TopBottomCondition Evaluator {
            get {
                if (checker == null) {
                    checker = new TopBottomCondition(Context, _Bottom, _Percent, _Rank);
                    _individualCalc = false;
                }
                return checker;
            }
        }

        /// <summary>
        /// Rank is 10 until it is set.
        /// </summary>
        private int _Rank = 10;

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

        public int CountMatching(Worksheet3 context) {
            // Counts through the same cached condition that Matches uses, building it first if
            // needed.
            return Evaluator.GetCount(context as ICalcHost);
        }

        #region Methods

        public override bool Matches(Worksheet3 context, int row, int col, object value) {
            return Evaluator.Evaluate(context as ICalcHost, row, col, value, true);
        }

        public override void ResetCache() {
            checker = null;
        }

        public override ConditionalFormat2 Clone() {
            TopBottomRule condition = base.Clone() as TopBottomRule;
            if (this.checker != null) {
                condition.checker = this.checker.Clone();
            }
            return condition;
        }

        #endregion

    }
    #endregion
}
