/*
 * Implements the date-occurring conditional format. Setting Period writes a worksheet formula that
 * tests the range's top-left cell against TODAY(), and Matches evaluates it through a cached
 * FormulaCondition. Period reads the anchor Row and Column at the moment it is set, so Context
 * must be set first; setting Context later moves the anchor but does not rewrite the formula text.
 * GetValues and SetValues move the expression to and from its parsed form.
 */
using System;
using System.Linq;

namespace GrapeCity.Documents.Excel {
    #region DateConditionalFormattingConditionHandler
    internal class DateOccurringRule : ConditionalFormat2 {
        private DateRange2 _DateOccurring;
        private FormulaCondition checker;
        private ValidationValue _Expression = new ValidationValue(string.Empty, FormatContext.Default, ValidationType.Custom);
        #region Properties
        public ValidationValue Formula => _Expression;

        public DateRange2 Period {
            get => _DateOccurring;
            set {
                string formula = string.Empty;
                // An anchor with Row 4, for example, puts row number 5 in the address.
                var cellAddr = CellReferenceHelper.GetColumnName(Formula.Column) + (this.Formula.Row + 1).ToString();
                switch (value) {
                    case DateRange2.Today:
                        formula = "=FLOOR(" + cellAddr + ",1)=TODAY()";
                        break;
                    case DateRange2.Yesterday:
                        formula = "=FLOOR(" + cellAddr + ",1)=TODAY()-1";
                        break;
                    case DateRange2.Last7Days:
                        // FLOOR(...,1) drops the time of day, so Last7Days covers today and the
                        // six days before it: differences 0 through 6, with future dates excluded.
                        formula = "=AND(TODAY()-FLOOR(" + cellAddr + ",1)<=6,FLOOR(" + cellAddr + ",1)<=TODAY())";
                        break;
                    case DateRange2.ThisWeek:
                        // WEEKDAY numbers Sunday as 1, so a Wednesday today (4) accepts dates up
                        // to 3 days back and 3 days ahead, Sunday through Saturday of the current
                        // week.
                        formula = "=AND(TODAY()-ROUNDDOWN(" + cellAddr + ",0)<=WEEKDAY(TODAY())-1,ROUNDDOWN(" + cellAddr + ",0)-TODAY()<=7-WEEKDAY(TODAY()))";
                        break;
                    case DateRange2.LastWeek:
                        // For a Wednesday today (4) the date must lie 4 to 10 days back, from the
                        // previous Saturday back to the previous Sunday.
                        formula = "=AND(TODAY()-ROUNDDOWN(" + cellAddr + ",0)>=(WEEKDAY(TODAY())),TODAY()-ROUNDDOWN(" + cellAddr + ",0)<(WEEKDAY(TODAY())+7))";
                        break;
                    case DateRange2.LastMonth:
                        // EDATE moves by whole months and the year is compared too, so in January
                        // LastMonth means December of the previous year.
                        formula = "=AND(MONTH(" + cellAddr + ")=MONTH(EDATE(TODAY(),0-1)),YEAR(" + cellAddr + ")=YEAR(EDATE(TODAY(),0-1)))";
                        break;
                    case DateRange2.Tomorrow:
                        formula = "=FLOOR(" + cellAddr + ",1)=TODAY()+1";
                        break;
                    case DateRange2.NextWeek:
                        // For a Wednesday today (4) the date must lie more than 3 and fewer than
                        // 11 days ahead, next Sunday through next Saturday.
                        formula = "=AND(ROUNDDOWN(" + cellAddr + ",0)-TODAY()>(7-WEEKDAY(TODAY())),ROUNDDOWN(" + cellAddr + ",0)-TODAY()<(15-WEEKDAY(TODAY())))";
                        break;
                    case DateRange2.NextMonth:
                        formula = "=AND(MONTH(" + cellAddr + ")=MONTH(EDATE(TODAY(),0+1)),YEAR(" + cellAddr + ")=YEAR(EDATE(TODAY(),0+1)))";
                        break;
                    case DateRange2.ThisMonth:
                        formula = "=AND(MONTH(" + cellAddr + ")=MONTH(TODAY()),YEAR(" + cellAddr + ")=YEAR(TODAY()))";
                        break;
                    case DateRange2.ThisYear:
                        formula = "=YEAR(" + cellAddr + ")=YEAR(TODAY())";
                        break;
                    case DateRange2.LastYear:
                        formula = "=YEAR(" + cellAddr + ")=YEAR(TODAY())-1";
                        break;
                    case DateRange2.NextYear:
                        formula = "=YEAR(" + cellAddr + ")=YEAR(TODAY())+1";
                        break;
                    case DateRange2.LastQuarter:
                        // ROUNDUP(MONTH/3,0) gives the quarter number, so May gives 5/3 rounded up
                        // to 2. Shifting TODAY() by three months with EDATE also carries the year
                        // across a year boundary.
                        formula = "=AND(ROUNDUP(MONTH(" + cellAddr + ")/3, 0)=ROUNDUP(MONTH(EDATE(TODAY(),0-3))/3, 0),YEAR(" + cellAddr + ")=YEAR(EDATE(TODAY(),0-3)))";
                        break;
                    case DateRange2.ThisQuarter:
                        formula = "=AND(ROUNDUP(MONTH(" + cellAddr + ")/3, 0)=ROUNDUP(MONTH(TODAY())/3, 0), YEAR(" + cellAddr + ")=YEAR(TODAY()))";
                        break;
                    case DateRange2.NextQuarter:
                        formula = "=AND(ROUNDUP(MONTH(" + cellAddr + ")/3, 0)=ROUNDUP(MONTH(EDATE(TODAY(),0+3))/3, 0),YEAR(" + cellAddr + ")=YEAR(EDATE(TODAY(),0+3)))";
                        break;
                    default:
                        // An unknown period throws before _DateOccurring or the formula is
                        // changed.
                        throw new ArgumentOutOfRangeException();
                }

                this._DateOccurring = value;
                Formula.SetValue(formula, FormatContext.Default);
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
            // A blank cell never matches, and the formula is not evaluated for it.
            if (value == null)
                return false;
            if (checker == null) {
                this.checker = new FormulaCondition(this.Formula);
            }
            return checker.Evaluate(context as ICalcHost, row, col, value, true);
        }

        /// <summary>
        /// Nothing is precomputed; the formula is evaluated per cell.
        /// </summary>
        public override void Prepare(int row, int col, int rowCount, int colCount) {
        }

        public override ConditionalFormat2 Clone() {
            DateOccurringRule condition = (DateOccurringRule)base.Clone();
            // The copy's expression comes from CloneWithoutFormula, and a checker that was already
            // built is cloned too.
            condition._Expression = this._Expression.CloneWithoutFormula();
            if (checker != null) {
                condition.checker = checker.Clone();
            }
            return condition;
        }

        public override System.Collections.Generic.IEnumerable<object> GetValues(IWorksheet3 calcEngineContext) {
            if (_Expression.IsFormula) {
                object f;
                try {
                    // A parse failure is rethrown naming the range's first cell. An empty parse
                    // result returns null, and a literal expression returns its display value.
                    f = _Expression.GetParsedFormula(calcEngineContext.Formulas);
                } catch (GrapeCity.Documents.Excel.InvalidFormulaException e) {
                    throw new GrapeCity.Documents.Excel.InvalidFormulaException($"The DateOcurringRule's formula in {new GrapeCity.Documents.Excel.CellRange5(base.Context.FirstRow, base.Context.FirstColumn, 1, 1).ToString()} is invalid! [{e.Message}]");
                }


                if (f != null && !string.IsNullOrEmpty(f.ToString())) {

                    return new System.Collections.Generic.List<object> { f };
                }
                return null;
            }
            return new System.Collections.Generic.List<object> { Formula.DisplayValue };
        }

        public override void SetValues(
            System.Collections.Generic.IEnumerable<object> value,
            IFormulaService resolver) {
            // Only the first item is used, and only when the expression already holds a formula.
            if (_Expression.IsFormula) {
                _Expression.SetFormula(value.ElementAt(0), resolver);
            }
        }
    }
    #endregion
}
