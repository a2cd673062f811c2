/*
 * Evaluates a cell-value conditional format, comparing the cell value under Operator with one or
 * two bound formulas held in Formulas. Matches first settles error values, text cells and text
 * bounds. It then evaluates the bounds and splits into two paths: a boolean path that ranks FALSE
 * below TRUE, and a numeric or string path. The second path hands the comparison to
 * NumericCondition or StringOrderCondition, or, for Between and NotBetween, to a
 * CompositeCondition pairing two of them. Context anchors every formula at the range's top-left
 * cell, and GetValues and SetValues convert the formulas to and from their parsed form by
 * position.
 */
namespace GrapeCity.Documents.Excel {
    #region CellValueRule
    internal class CellValueRule : ConditionalFormat2 {
        #region Properties
        public ComparisonOperator Operator;
        /// <summary>
        /// Index 0 holds the first bound and, for Between and NotBetween, index 1 the second;
        /// Matches reads index 0 unconditionally, so the list must not be empty.
        /// </summary>
        public System.Collections.Generic.List<ValidationValue> Formulas = new System.Collections.Generic.List<ValidationValue>();

        public override CellRangeList Context {
            set {
                _DataRange = value;
                if (_DataRange != null) {
                    _workSheet = _DataRange.ToGrid();
                    // Only formulas already in the list are anchored, so Formulas must be filled
                    // before Context is set.
                    foreach (ValidationValue formula in Formulas) {
                        formula.Row = _workSheet.Bounds.Row;
                        formula.Column = _workSheet.Bounds.Column;
                    }
                } else {
                    _workSheet = null;
                }
            }
        }

        #endregion

        #region Methods

        public override bool Matches(Worksheet3 context, int row, int col, object value) {
            // An error cell never matches, whatever the operator.
            if (value is CalcError)
                return false;
            var cell = Formulas[0];
            object result1;
            object result2;
            bool resultBool1;
            bool resultBool2;
            double? d1;
            // A text cell can only match Equal or NotEqual. It equals the bound only when the
            // bound's value is also text and Equals it; any non-text bound makes it unequal.
            if (CellTextFormatter.IsText(value)) {
                if (Operator == ComparisonOperator.Equal || Operator == ComparisonOperator.NotEqual) {
                    cell = Formulas[0];
                    var foundValue1 = GetCellValue(cell, context, row, col);
                    if (CellTextFormatter.IsText(foundValue1)) {
                        var result = value.Equals(foundValue1);
                        return Operator == ComparisonOperator.Equal ? result : !result;
                    }
                    return (Operator == ComparisonOperator.NotEqual);
                }
                return false;
            }

            result2 = null;
            // For a non-text cell a text bound is never equal, so NotEqual matches and Equal does
            // not, without the formula being evaluated.
            if (Operator == ComparisonOperator.Equal || Operator == ComparisonOperator.NotEqual) {
                if (CellTextFormatter.IsText(GetCellValue(cell, context, row, col))) {
                    var result = Operator == ComparisonOperator.NotEqual;
                    return result;
                }
            }
            try {
                // A bound that evaluates to an error makes the rule fail rather than throw; a
                // parse failure is rethrown naming the cell being tested.
                result1 = cell.Evaluate(context as ICalcHost, row, col, false, false);
                if (result1 is CalcError)
                    return false;
            } catch (GrapeCity.Documents.Excel.InvalidFormulaException e) {
                throw new GrapeCity.Documents.Excel.InvalidFormulaException($"The cell vaue rule's formula in {new GrapeCity.Documents.Excel.CellRange5(row, col, 1, 1).ToString()} is invalid! [{e.Message}]");
            }

            // The second bound is evaluated only if present; otherwise result2 stays null and
            // fails the later type tests.
            if (Formulas.Count > 1 && Formulas[1] != null) {
                var cell2 = Formulas[1];
                try {
                    result2 = cell2.Evaluate(context as ICalcHost, row, col, false, false);
                    if (result2 is CalcError)
                        return false;
                } catch (GrapeCity.Documents.Excel.InvalidFormulaException e) {
                    throw new GrapeCity.Documents.Excel.InvalidFormulaException($"The cell vaue rule's formula in {new GrapeCity.Documents.Excel.CellRange5(row, col, 1, 1).ToString()} is invalid! [{e.Message}]");
                }
            }
            if (result1 is bool) {
                if (Operator == ComparisonOperator.Equal || Operator == ComparisonOperator.NotEqual) {
                    // Under Equal and NotEqual a blank cell counts as FALSE, and any non-boolean
                    // value is unequal to the boolean bound.
                    if (value == null)
                        value = false;
                    bool isEqual = Operator == ComparisonOperator.Equal ? true : false;
                    if (value is bool ar) {
                        var result = result1.Equals(ar);
                        return isEqual ? result : !result;
                    }
                    return !isEqual;
                } else if (Operator == ComparisonOperator.Between || Operator == ComparisonOperator.NotBetween) {
                    // When the first bound is TRUE the bounds are swapped, so FALSE becomes the
                    // lower one. For bounds TRUE and FALSE, Between then tests value >= FALSE And
                    // value <= TRUE, while NotBetween joins < and > with Or.
                    if (result2 is bool res2) {
                        if ((bool)result1) {
                            bool tmp = (bool)result1;
                            result1 = res2;
                            result2 = tmp;
                        }
                        CompareOperator op1 = Operator == ComparisonOperator.Between ? GrapeCity.Documents.Excel.CompareOperator.GreaterThanOrEqualsTo : GrapeCity.Documents.Excel.CompareOperator.LessThan;
                        CompareOperator op2 = Operator == ComparisonOperator.Between ? GrapeCity.Documents.Excel.CompareOperator.LessThanOrEqualsTo : CompareOperator.GreaterThan;
                        bool tmpLeft = (bool)result1 ? true : false;
                        bool tmpRight = (bool)result2 ? true : false;
                        FilterJoin op = Operator == ComparisonOperator.Between ? GrapeCity.Documents.Excel.FilterJoin.And : GrapeCity.Documents.Excel.FilterJoin.Or;
                        ConditionBase left = new BooleanCondition(op1, tmpLeft);
                        ConditionBase right = new BooleanCondition(op2, tmpRight);
                        CompositeCondition formula = new CompositeCondition(op, left, right);
                        return formula.Evaluate(context as ICalcHost, row, col, value, true);
                    }
                } else {
                    // Ordering ranks TRUE as 2, FALSE as 1 and any non-boolean value, blank
                    // included, as 0. For GreaterThan with bound FALSE, a TRUE cell gives 2 > 1
                    // and matches, while a number gives 0 > 1 and does not.
                    var tmpresult1 = (bool)result1 ? 2 : 1;
                    var tmpdata = value is bool ? ((bool)value) ? 2 : 1 : 0;
                    if (Operator == ComparisonOperator.LessThan)
                        return tmpdata < tmpresult1;
                    if (Operator == ComparisonOperator.GreaterThan)
                        return tmpdata > tmpresult1;
                    if (Operator == ComparisonOperator.LessThanOrEqual)
                        return tmpdata <= tmpresult1;
                    if (Operator == ComparisonOperator.GreaterThanOrEqual)
                        return tmpdata >= tmpresult1;
                }
                // Reached for Between or NotBetween when the second bound is not boolean; the
                // result is then the first bound's own value.
                return ((bool)result1);
            } else {
                // A blank first bound is treated as the number 0.
                if (result1 == null)
                    result1 = (double)0;
                // resultBool1 marks a numeric bound with a numeric cell, and resultBool2 a bound
                // that is not a number; when both stay false no comparison below applies and the
                // method returns false.
                resultBool1 = false;
                resultBool2 = false;
                d1 = CellValueConverter.TryGetNumber(result1, context.Workbook.Culture);
                if (d1.HasValue) {
                    // With a numeric bound a blank cell is compared as 0. A text or boolean cell
                    // is treated as greater than every number: it matches NotEqual, GreaterThan,
                    // GreaterThanOrEqual and NotBetween only.
                    if (value == null)
                        value = (double)0;
                    if (CellValueConverter.IsNumber(value))
                        resultBool1 = true;
                    else if (value is string)
                        return (Operator == ComparisonOperator.NotEqual || Operator == ComparisonOperator.GreaterThan || Operator == ComparisonOperator.GreaterThanOrEqual || Operator == ComparisonOperator.NotBetween) ? true : false;
                    else if (value is bool)
                        return (Operator == ComparisonOperator.NotEqual || Operator == ComparisonOperator.GreaterThan || Operator == ComparisonOperator.GreaterThanOrEqual || Operator == ComparisonOperator.NotBetween) ? true : false;
                } else {
                    resultBool2 = true;
                }

                if (Operator == ComparisonOperator.Between || Operator == ComparisonOperator.NotBetween) {
                    FilterJoin op = FilterJoin.And;
                    ConditionBase left = null;
                    CompareOperator op1 = CompareOperator.EqualsTo;
                    ConditionBase right = null;
                    CompareOperator op2 = CompareOperator.EqualsTo;
                    // Between and NotBetween need two bounds; with fewer the rule never matches.
                    if (Formulas.Count < 2)
                        return false;
                    switch (Operator) {
                        case ComparisonOperator.Between:
                            op1 = CompareOperator.GreaterThanOrEqualsTo;
                            op2 = CompareOperator.LessThanOrEqualsTo;
                            op = FilterJoin.And;
                            break;
                        case ComparisonOperator.NotBetween:
                            op1 = CompareOperator.LessThan;
                            op2 = CompareOperator.GreaterThan;
                            op = FilterJoin.Or;
                            break;
                    }
                    if (resultBool1) {
                        double double1;
                        double double2;
                        ValidationValue formula1;
                        ValidationValue formula2;
                        try {
                            // Both bounds are converted to numbers only to order them; if the
                            // first is larger they are swapped, so under Between the bounds 10 and
                            // 5 still test value >= 5 And value <= 10.
                            double1 = CellValueConverter.ToNumber(Formulas[0].Evaluate(context as ICalcHost, row, col, false, false), context.Workbook.Culture);
                            double2 = CellValueConverter.ToNumber(Formulas[1].Evaluate(context as ICalcHost, row, col, false, false), context.Workbook.Culture);
                        } catch (GrapeCity.Documents.Excel.InvalidFormulaException e) {
                            throw new GrapeCity.Documents.Excel.InvalidFormulaException($"The cell vaue rule's formula in {new GrapeCity.Documents.Excel.CellRange5(row, col, 1, 1).ToString()} is invalid! [{e.Message}]");
                        }
                        formula1 = Formulas[0];
                        formula2 = Formulas[1];
                        if (ComparisonHelper.IsGreater(double1, double2)) {
                            formula1 = Formulas[1];
                            formula2 = Formulas[0];
                        }
                        left = new NumericCondition(op1, formula1);
                        right = new NumericCondition(op2, formula2);
                        CompositeCondition formula = new CompositeCondition(op, left, right);
                        return formula.Evaluate(context as ICalcHost, row, col, value, true);
                    } else if (resultBool2) {
                        ValidationValue formula1 = Formulas[0];
                        ValidationValue formula2 = Formulas[1];
                        // String bounds are ordered the same way with StringCompareHelper; if
                        // either bound is not a string they keep their given order.
                        if (result1 != null && result2 != null && result1 is string resultStr1 && result2 is string resultStr2) {
                            if (StringCompareHelper.Compare(resultStr1, resultStr2) > 0) {
                                ValidationValue tmp = formula1;
                                formula1 = formula2;
                                formula2 = tmp;
                            }
                        }

                        left = new StringOrderCondition(op1, formula1);
                        right = new StringOrderCondition(op2, formula2);
                        CompositeCondition formula = new CompositeCondition(op, left, right);
                        return formula.Evaluate(context as ICalcHost, row, col, value, true);
                    }

                } else {
                    CompareOperator op1 = CompareOperator.EqualsTo;
                    switch (Operator) {
                        case ComparisonOperator.Equal:
                            op1 = CompareOperator.EqualsTo;
                            break;
                        case ComparisonOperator.GreaterThan:
                            op1 = CompareOperator.GreaterThan;
                            break;
                        case ComparisonOperator.LessThan:
                            op1 = CompareOperator.LessThan;
                            break;
                        case ComparisonOperator.NotEqual:
                            op1 = CompareOperator.NotEqualsTo;
                            break;
                        case ComparisonOperator.GreaterThanOrEqual:
                            op1 = CompareOperator.GreaterThanOrEqualsTo;
                            break;
                        case ComparisonOperator.LessThanOrEqual:
                            op1 = CompareOperator.LessThanOrEqualsTo;
                            break;
                    }
                    // The single-bound operators use only Formulas[0]: a numeric bound with a
                    // numeric cell compares numerically, and a non-numeric bound compares by
                    // string order.
                    if (resultBool1) {
                        return new NumericCondition(op1, cell).Evaluate(context as ICalcHost, row, col, value, true);
                    } else if (resultBool2) {
                        return new StringOrderCondition(op1, cell).Evaluate(context as ICalcHost, row, col, value, true);
                    }
                }
                // Reached when no comparison applied, for example a Between whose bound and cell
                // kinds matched neither path.
                return false;
            }
        }

        /// <summary>
        /// Nothing is precomputed; the bounds are evaluated per cell in Matches.
        /// </summary>
        public override void Prepare(int row, int col, int rowCount, int colCount) {
        }

        public override ConditionalFormat2 Clone() {
            CellValueRule condition = (CellValueRule)base.Clone();
            // The copy gets a fresh list of CloneWithoutFormula results. Null entries are dropped,
            // so the copy may hold fewer bounds than the source.
            condition.Formulas = new System.Collections.Generic.List<ValidationValue>();
            foreach (ValidationValue formula2 in Formulas) {
                if (formula2 != null) {
                    condition.Formulas.Add(formula2.CloneWithoutFormula());
                }
            }
            return condition;
        }

        public override System.Collections.Generic.IEnumerable<object> GetValues(IWorksheet3 calcEngineContext) {
            foreach (ValidationValue item in Formulas) {
                ValidationValue formula = item;
                // Each formula bound yields its parsed form, which is skipped when empty, and each
                // literal bound yields its display value. Because empty parses are skipped, the
                // output lines up with Formulas only when nothing was skipped.
                if (formula.IsFormula) {
                    object f;
                    try {
                        f = formula.GetParsedFormula(calcEngineContext.Formulas);
                    } catch (GrapeCity.Documents.Excel.InvalidFormulaException e) {
                        throw new GrapeCity.Documents.Excel.InvalidFormulaException($"The cell value rule's formula in {new GrapeCity.Documents.Excel.CellRange5(Context.FirstRow, Context.FirstColumn, 1, 1).ToString()} is invalid! [{e.Message}]");
                    }

                    if (f != null && !string.IsNullOrEmpty(f.ToString())) {
                        yield return f;
                    }
                } else {
                    yield return formula.DisplayValue;
                }
            }
        }

        public override void SetValues(
            System.Collections.Generic.IEnumerable<object> value,
            IFormulaService resolver) {
            // Items pair with Formulas by position, so value may hold no more items than Formulas;
            // an item paired with a literal bound is consumed but ignored.
            int num = 0;
            foreach (object item in value) {
                ValidationValue formula = Formulas[num];
                if (formula.IsFormula) {
                    formula.SetFormula(item, resolver);
                }
                num++;
            }
        }

        /// <summary>
        /// Returns the value a bound refers to. When the formula is a single-cell reference, the
        /// referenced cell is read directly, with its relative row and column offset by the tested
        /// cell: a row-relative reference with StartRow 2 tested at row 3 reads row 5. Other
        /// formulas are evaluated, and any exception yields null. Literal bounds are evaluated
        /// without that guard.
        /// </summary>
        private static object GetCellValue(
            ValidationValue formula,
            Worksheet3 calcContext,
            int row,
            int col) {
            if (formula.IsFormula) {
                try {
                    string formulaStr = formula.DisplayValue as string;
                    if (formulaStr != null) {
                        // A leading '=' is removed before tokenizing; anything but exactly one
                        // token, or a range token, falls back to evaluating the formula.
                        formulaStr = formulaStr.StartsWith("=") ? formulaStr.Substring(1) : formulaStr;
                        System.Collections.Generic.List<CellReference> exprs = calcContext.Formulas.Tokenize(formulaStr);
                        if (exprs != null && exprs.Count == 1) {
                            CellReference expr = exprs[0];
                            if (!expr.IsRange) {
                                int rowOfExpr = expr.StartRow;
                                int columnOfExpr = expr.StartColumn;
                                if (expr.IsRowRelative) {
                                    rowOfExpr += row;
                                }
                                if (expr.IsColumnRelative) {
                                    columnOfExpr += col;
                                }
                                return calcContext.GetCellValue(rowOfExpr, columnOfExpr, false, true);
                            }
                        }
                    }

                    return formula.Evaluate(calcContext as ICalcHost, row, col, false, false);
                } catch (System.Exception) {
                    return null;
                }
            } else {
                return formula.Evaluate(calcContext as ICalcHost, row, col, false, false);
            }
        }
        #endregion
    }
    #endregion
}
