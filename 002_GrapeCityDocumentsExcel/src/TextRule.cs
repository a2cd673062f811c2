/*
 * Implements the text conditional formats ContainsText, NotContains, BeginsWith and EndsWith.
 * Setting Kind or Text marks the formula dirty. Once Context has anchored the expression at the
 * range's top-left cell, the next read of Formula rewrites it as a SEARCH, LEFT or RIGHT test.
 * Matches answers text cells with a literal criterion directly and otherwise evaluates the formula
 * through a cached FormulaCondition. A Text starting with '=' is a formula criterion, which
 * GetValues and SetValues carry as a second value beside the rule formula.
 */
using System;
using System.Linq;

namespace GrapeCity.Documents.Excel {
    #region TextConditionalFormattingConditionHandler
    internal class TextRule : ConditionalFormat2 {
        private TextRuleOperator _TextOperator;
        /// <summary>
        /// This flag and _textViewValueSet tell the next Formula read to regenerate the expression.
        /// </summary>
        private bool _textOperatorSet;
        private string _textViewValue;
        private bool _textViewValueSet;
        private FormulaCondition checker;

        #region Properties
        /// <summary>
        /// True when the stored expression is a formula or when Text is itself a formula criterion.
        /// </summary>
        public override bool HasCriteria => (this._Expression != null && this._Expression.IsFormula) || this.Text.StartsWith("=", StringComparison.Ordinal);
        public TextRuleOperator Kind {
            get => _TextOperator;
            set {
                _TextOperator = value;
                _textOperatorSet = true;
                this.checker = null;
            }
        }
        public string Text {
            // A null Text reads as empty.
            get => _textViewValue == null ? string.Empty : _textViewValue;
            set {
                _textViewValue = value;
                _textViewValueSet = true;
                this.checker = null;
            }
        }

        public ValidationValue Formula {
            get {
                if (_textOperatorSet || _textViewValueSet) {
                    // With no range the flags stay set, so the text is regenerated on the first
                    // read after Context is given a non-empty range.
                    if (_DataRange == null || _DataRange.Count == 0)
                        return _Expression;
                    var cellAddr = "";
                    cellAddr = CellReferenceHelper.GetColumnName(_Expression.Column) + (_Expression.Row + 1).ToString();
                    string formula = string.Empty;
                    string formula1 = string.Empty;
                    // A Text starting with '=' is inserted as an expression without the '='. Any
                    // other Text becomes a string literal with its quotes doubled, so ab"c becomes
                    // "ab""c".
                    if (this.Text.StartsWith("=", StringComparison.Ordinal)) {
                        formula1 = this.Text.Substring(1);
                    } else {
                        formula1 = "\"" + this.Text.Replace("\"", "\"\"") + "\"";
                    }
                    // For BeginsWith with Text ab the result is =LEFT(addr,LEN("ab"))="ab"; a Kind
                    // outside the four cases writes an empty formula.
                    switch (Kind) {
                        case TextRuleOperator.ContainsText:
                            formula = "=NOT(ISERROR(SEARCH(" + formula1 + "," + cellAddr + ")))";
                            break;
                        case TextRuleOperator.NotContains:
                            formula = "=ISERROR(SEARCH( " + formula1 + "," + cellAddr + "))";
                            break;
                        case TextRuleOperator.BeginsWith:
                            formula = "=LEFT(" + cellAddr + ",LEN(" + formula1 + "))=" + formula1;
                            break;
                        case TextRuleOperator.EndsWith:
                            formula = "=RIGHT(" + cellAddr + ",LEN(" + formula1 + "))=" + formula1;
                            break;
                        default:
                            break;
                    }

                    this._Expression.SetValue(formula, FormatContext.Default);
                    // The flags are cleared only after a rebuild, so later reads reuse the
                    // expression until Kind or Text changes.
                    this._textOperatorSet = false;
                    this._textViewValueSet = false;
                }
                return this._Expression;
            }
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

        public override bool Matches(Worksheet3 context, int row, int col, object value) {
            // Fast path for text cells with a literal criterion. All four operators are answered
            // here without reaching the formula.
            if (CellTextFormatter.IsText(value) && !this.Text.StartsWith("=", StringComparison.Ordinal)) {
                // The cell is compared by its default-formatted text, with null read as empty and
                // case ignored. An empty Text is found in every string, so ContainsText,
                // BeginsWith and EndsWith match and NotContains does not.
                string colValue = CellTextFormatter.Format(value, FormatContext.Default);
                if (colValue == null) {
                    colValue = string.Empty;
                }
                string tmpValue = this.Text;
                switch (_TextOperator) {
                    case TextRuleOperator.ContainsText:
                        return (colValue.IndexOf(tmpValue, StringComparison.OrdinalIgnoreCase) >= 0);
                    case TextRuleOperator.NotContains:
                        return (colValue.IndexOf(tmpValue, StringComparison.OrdinalIgnoreCase) < 0);
                    case TextRuleOperator.BeginsWith:
                        return colValue.StartsWith(tmpValue, StringComparison.OrdinalIgnoreCase);
                    case TextRuleOperator.EndsWith:
                        return colValue.EndsWith(tmpValue, StringComparison.OrdinalIgnoreCase);
                }
            }
            // The checker is built on first use and built again after Kind or Text changes.
            if (this.checker == null) {
                this.checker = new FormulaCondition(this.Formula);
            }
            return checker.Evaluate(context as ICalcHost, row, col, value, true);
        }

        /// <summary>
        /// Nothing is precomputed; each cell is evaluated in Matches.
        /// </summary>
        public override void Prepare(int row, int col, int rowCount, int colCount) {
        }

        public override ConditionalFormat2 Clone() {
            TextRule condition = (TextRule)base.Clone();
            // The copy's expression comes from CloneWithoutFormula, and a checker that was already
            // built is cloned too.
            condition._Expression = this._Expression.CloneWithoutFormula();
            if (this.checker != null) {
                condition.checker = checker.Clone();
            }
            return condition;
        }

        public override System.Collections.Generic.IEnumerable<object> GetValues(IWorksheet3 calcEngineContext) {
            if (Formula.IsFormula) {
                var results = new System.Collections.Generic.List<object>();
                object f;
                try {
                    // A parse failure in either formula is rethrown naming the range's first cell,
                    // and an empty rule formula yields null.
                    f = Formula.GetParsedFormula(calcEngineContext.Formulas);
                } catch (GrapeCity.Documents.Excel.InvalidFormulaException e) {
                    throw new GrapeCity.Documents.Excel.InvalidFormulaException($"The condition's formula in {new GrapeCity.Documents.Excel.CellRange5(base.Context.FirstRow, base.Context.FirstColumn, 1, 1).ToString()} is invalid! [{e.Message}]");
                }

                if (f != null && !string.IsNullOrEmpty(f.ToString())) {
                    results.Add(f);
                    // A formula criterion in Text is parsed at the same anchor as the rule formula
                    // and returned as the second item; a literal Text adds nothing.
                    var tmpCell = new ValidationValue(this.Text, FormatContext.Default, ValidationType.Custom);
                    if (tmpCell.IsFormula) {
                        tmpCell.Row = _Expression.Row;
                        tmpCell.Column = _Expression.Column;
                        object f1;
                        try {
                            f1 = tmpCell.GetParsedFormula(calcEngineContext.Formulas);
                        } catch (GrapeCity.Documents.Excel.InvalidFormulaException e) {
                            throw new GrapeCity.Documents.Excel.InvalidFormulaException($"The condition's formula in {new GrapeCity.Documents.Excel.CellRange5(base.Context.FirstRow, base.Context.FirstColumn, 1, 1).ToString()} is invalid! [{e.Message}]");
                        }
                        if (f1 != null && !string.IsNullOrEmpty(f1.ToString())) {
                            results.Add(f1);
                        }
                    }
                    return results;
                }

                return null;
            }
            return new System.Collections.Generic.List<object> { Formula.DisplayValue };
        }

        public override void SetValues(
            System.Collections.Generic.IEnumerable<object> value,
            IFormulaService resolver) {
            if (this._Expression.IsFormula) {
                // The anchor is read before SetFormula runs and is used to render the second item
                // back to text.
                var rowOrigin = this._Expression.Row;
                var colOrigin = this._Expression.Column;
                var list = value.ToList();
                this._Expression.SetFormula(list[0], resolver);
                // The second item restores Text with a leading '=' so it stays a formula
                // criterion. Writing the field instead of Text leaves _textViewValueSet false, so
                // the next Formula read keeps the expression just set rather than rebuilding it.
                if (list.Count > 1) {
                    this._textViewValue = resolver.ToText(list[1], rowOrigin, colOrigin, null, OutputFormat.General, true, false, false);
                    if (!string.IsNullOrEmpty(this._textViewValue) && this._textViewValue[0] != '=') {
                        this._textViewValue = "=" + this._textViewValue;
                    }
                }
            }
        }

        private ValidationValue _Expression = new ValidationValue(string.Empty, FormatContext.Default, ValidationType.Custom);
    }
    #endregion
}
