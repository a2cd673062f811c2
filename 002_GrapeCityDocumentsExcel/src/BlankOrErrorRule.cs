/*
 * Implements the blank, non-blank, error and non-error conditional formats. _CondType is turned
 * into a worksheet formula aimed at the top-left cell of the range, which is evaluated through a
 * cached FormulaCondition. Setting Context anchors the expression's Row and Column, and reading
 * Formula then rewrites its text from that anchor, so Context must be set before Formula is read
 * for the address to be right. Text values are answered directly, and GetValues and SetValues move
 * the formula to and from its parsed form.
 */
using System.Linq;

namespace GrapeCity.Documents.Excel {
    #region BlankOrErrorConditionalFormattingRule
    internal class BlankOrErrorRule : ConditionalFormat2 {
        /// <summary>
        /// Built from Formula on the first non-text Matches and rebuilt by SetValues; Context
        /// changes leave it in place.
        /// </summary>
        private FormulaCondition checker;

        #region Properties
        public ValidationValue Formula {
            get {
                // The text is regenerated on every read while the range is non-empty. For example,
                // an anchor with Row 2 puts row number 3 in the address, and ContainsBlanks yields
                // =LEN(TRIM(addr))=0, so a cell of spaces counts as blank.
                if (_DataRange != null && _DataRange.Count != 0) {
                    string str = CellReferenceHelper.GetColumnName(_Expression.Column) + (this._Expression.Row + 1).ToString();
                    switch (_CondType) {
                        case ConditionalRuleType.ContainsBlanks:
                            _Expression.SetValue("=LEN(TRIM(" + str + "))=0", FormatContext.Default);
                            break;
                        case ConditionalRuleType.ContainsErrors:
                            _Expression.SetValue("=ISERROR(" + str + ")", FormatContext.Default);
                            break;
                        case ConditionalRuleType.NotContainsBlanks:
                            // An error cell counts as non-blank: the IF returns TRUE before LEN
                            // and TRIM ever see the error.
                            _Expression.SetValue("=IF(ISERROR(" + str + "), TRUE, LEN(TRIM(" + str + "))>0)", FormatContext.Default);
                            break;
                        case ConditionalRuleType.NotContainsErrors:
                            _Expression.SetValue("=NOT(ISERROR(" + str + "))", FormatContext.Default);
                            break;
                    }
                }
                return _Expression;
            }

            // A value written here lasts only until the next read regenerates the text for one of
            // the four rule types.
            set => _Expression.SetValue(value.DisplayValue, FormatContext.Default);
        }

        public override CellRangeList Context {
            set {
                _DataRange = value;
                if (_DataRange != null) {
                    _workSheet = _DataRange.ToGrid();
                    this._Expression.Row = _workSheet.Bounds.Row;
                    this._Expression.Column = _workSheet.Bounds.Column;
                } else {
                    _workSheet = null;
                }
            }
        }
        #endregion

        #region Methods

        public override bool Matches(Worksheet3 context, int row, int col, object value) {
            // A text value is neither blank nor an error, so the four rule types are answered
            // without evaluating the formula; other types fall through to it.
            if (CellTextFormatter.IsText(value)) {
                switch (_CondType) {
                    case ConditionalRuleType.ContainsBlanks:
                        return (false);

                    case ConditionalRuleType.NotContainsBlanks:
                        return (true);

                    case ConditionalRuleType.ContainsErrors:
                        return (false);

                    case ConditionalRuleType.NotContainsErrors:
                        return (true);
                }
            }
            if (this.checker == null) {
                this.checker = new FormulaCondition(this.Formula);
            }
            return checker.Evaluate(context as ICalcHost, row, col, value, true);
        }


        /// <summary>
        /// Nothing is precomputed; every cell is evaluated on its own in Matches.
        /// </summary>
        public override void Prepare(int row, int col, int rowCount, int colCount) {
        }

        public override ConditionalFormat2 Clone() {
            BlankOrErrorRule condition = (BlankOrErrorRule)base.Clone();
            // The copy's expression comes from CloneWithoutFormula, and a checker that was already
            // built is cloned along with it.
            condition._Expression = this._Expression.CloneWithoutFormula();
            if (this.checker != null) {
                condition.checker = checker.Clone();
            }
            return condition;
        }

        public override System.Collections.Generic.IEnumerable<object> GetValues(IWorksheet3 calcEngineContext) {
            if (_Expression.IsFormula) {
                object f;
                try {
                    // A parse failure is rethrown naming the range's first cell. An empty parse
                    // result yields null rather than an empty list, and a literal expression
                    // yields its display value.
                    f = _Expression.GetParsedFormula(calcEngineContext.Formulas);
                } catch (GrapeCity.Documents.Excel.InvalidFormulaException e) {
                    throw new GrapeCity.Documents.Excel.InvalidFormulaException($"The formula rule's formula  in {new GrapeCity.Documents.Excel.CellRange5(base.Context.FirstRow, base.Context.FirstColumn, 1, 1).ToString()} is invalid! [{e.Message}]");
                }

                if (f != null && !string.IsNullOrEmpty(f.ToString())) {

                    return new System.Collections.Generic.List<object> { f };
                }

                return null;
            }
            return new System.Collections.Generic.List<object> { _Expression.DisplayValue };
        }

        public override void SetValues(
            System.Collections.Generic.IEnumerable<object> value,
            IFormulaService resolver) {
            // Only the first item is used, and only when the expression already holds a formula;
            // the checker is rebuilt at once so Matches sees the new formula.
            if (_Expression.IsFormula) {
                _Expression.SetFormula(value.ElementAt(0), resolver);
                checker = new FormulaCondition(this.Formula);
            }
        }

        private ValidationValue _Expression = new ValidationValue(string.Empty, FormatContext.Default, ValidationType.Custom);
        #endregion
    }
    #endregion
}
