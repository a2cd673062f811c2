/*
 * Implements IFS over condition/value pairs passed as repeated arguments. Evaluate2 walks the
 * pairs in order and returns the value of the first true condition, or #N/A when none is true.
 * EvaluateRef hands over to Evaluate2 when every condition is a single cell. Otherwise it
 * broadcasts each pair into its own result range and merges those into one grid sized to the
 * largest condition. Earlier pairs take precedence because a grid cell is only written while its
 * kind is still Empty, and cells no pair filled end as #N/A.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// 1 つ以上の条件が TRUE になるかどうかを検査し、最初に TRUE になる条件に対応する値を返す。
    /// </summary>
    /// <see cref="https://support.office.com/ja-jp/article/IFS-%E9%96%A2%E6%95%B0-36329a26-37b2-467c-972b-4a39bd951d45?ui=ja-JP&rs=ja-JP&ad=JP"/>
    internal class IfsFunction : ValueFunction
    {
        public IfsFunction() : base(new string[] { "IFS" })
        {
            RepeatedArguments = new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Element),
                new ParameterDescriptor(ExpectedValueTypes.Value));
            this.ResultMode = LookupResultMode.LookResultAsSingleValue;
            this.ReturnsArray = true;
        }

        public override RangeReference Evaluate2(ICalcState a, IEvaluationContext b)
        {
            var resMr = new CellRange4(b.Settings, true);

            if (a.Error != CalcError.None) {
                return resMr;
            }

            // Nest(0) gives the repeated argument list, whose Depth counts conditions and values
            // together.
            var refMr = b.Nest(0);

            // An odd count leaves a condition without a value, and more than 254 arguments (127
            // pairs) is rejected; both cases set #VALUE! on the state.
            if (refMr.Depth % 2 != 0 || refMr.Depth > 254) {
                a.Error = CalcError.Value;
                return resMr;
            }

            // Pairs are checked in order, so IFS(FALSE,1,TRUE,2,TRUE,3) returns 2 at i=2 and never
            // evaluates the third pair.
            for (var i = 0; i < refMr.Depth; i += 2) {
                var orMr = refMr.GetValue(a, i);
                // A missing condition argument skips its pair entirely.
                if (orMr != null) {
                    bool cond = false;
                    var condKn = orMr.Evaluate(a); //or_logical
                    // Numbers go through NumberToBool, and text goes through TextToBool, whose
                    // error ends evaluation. Logicals are used as they are, and an error condition
                    // becomes the result. Any other kind leaves cond false, so that pair is passed
                    // over.
                    switch (condKn.Kind) {
                        case CellValueType2.Number:
                            cond = ValueConverter.NumberToBool(condKn.Number);
                            break;

                        case CellValueType2.Text:
                            var errRef = a.Error;
                            cond = ValueConverter.TextToBool(condKn.GetText(b.Scope), ref errRef);
                            a.Error = errRef;
                            if (a.Error != CalcError.None) {
                                return resMr;
                            }
                            break;

                        case CellValueType2.Logical:
                            cond = condKn.Logical;
                            break;

                        case CellValueType2.Error:
                            resMr.OnSetError(condKn.Error);
                            return resMr;

                        default:
                            break;
                    }

                    if (cond) {
                        var expVal = refMr.GetValue(a, i + 1);
                        // A true condition with a missing value argument yields 0.
                        if (expVal == null) {
                            resMr.OnSetNumber(0d);
                        } else {
                            resMr.OnAssign(a, expVal);
                        }

                        return resMr;
                    }
                }
            }

            // Reached when no pair matched, including when every condition was missing or of a
            // kind that left cond false.
            resMr.OnSetError(CalcError.NA);
            return resMr;
        }

        public override RangeReference EvaluateRef(ICalcState a, IEvaluationContext b)
        {
            var resMr = new CellRange4(b.Settings, true);

            if (a.Error != CalcError.None) {
                return resMr;
            }

            var refMr = b.Nest(0);

            if (refMr.Depth % 2 != 0 || refMr.Depth > 254) {
                a.Error = CalcError.Value;
                return resMr;
            }

            // 計算時に break できない形式なので、ベタに判定
            var isParamsScalar = true;
            for (var i = 0; i < refMr.Depth; i += 2) {
                var orMr = refMr.GetValue(a, i);
                if (orMr != null) {
                    if (orMr.RowCount > 1 || orMr.ColumnCount > 1) {
                        isParamsScalar = false;
                        break;
                    }
                }
            }

            if (isParamsScalar) {
                // Push precedes delegating to Evaluate2, which reads the arguments again from the
                // start.
                a.Push();
                return this.Evaluate2(a, b);
            }

            int max_x = 0;
            int max_y = 0;
            // max_x tracks the largest row count and max_y the largest column count among
            // conditions only; value sizes are not considered. Conditions of 3x1 and 1x4 give a
            // 3x4 grid.
            for (var i = 0; i < refMr.Depth; i += 2) {
                var ix_Mr = refMr.GetValue(a, i);
                if (ix_Mr != null) {
                    max_x = Math.Max(max_x, ix_Mr.RowCount);
                    max_y = Math.Max(max_y, ix_Mr.ColumnCount);
                }
            }

            // The merge helpers write only cells whose kind is still Empty, so this grid's default
            // cells mark positions no pair has claimed yet.
            var res_hf = new CellGrid3(max_x, max_y, default(CalcValue), ZOrderMode.Default, PoolMode.None);
            var res_cond_Mr_list = new List<RangeReference>();
            for (var i = 0; i < refMr.Depth; i += 2) {
                var ix_Mr = refMr.GetValue(a, i);
                if (ix_Mr != null) {
                    // Each pair is broadcast with its own indices i and i+1. A false element
                    // becomes #N/A, which the merge helpers treat as no match and leave for later
                    // pairs.
                    var cond_Mr = BroadcastHelper.Broadcast(a, b, false, (x, y) => // 要素処理
                    {
                        CalcError err = CalcError.None;
                        var cond = ValueConverter.ToBool(x, ref err, b.Scope);
                        if (err != CalcError.None) {
                            return new CalcValue() { Error = err };
                        }
                        if (cond) {
                            // TRUEの値
                            return y;
                        } else {
                            return IfsFunction.NotAvailable;
                        }
                    }, true, i, i + 1);

                    res_cond_Mr_list.Add(cond_Mr);
                }
            }

            // Merging in pair order gives earlier pairs priority, because once a cell is non-empty
            // later pairs leave it alone.
            for (var i = 0; i < res_cond_Mr_list.Count; i++) {
                var condMr = res_cond_Mr_list[i];
                var ix = condMr.RowCount;
                var iy = condMr.ColumnCount;

                // The helper is chosen by the broadcast result's shape: 1x1, a single row, a
                // single column, or a full area.
                if (ix == 1 && iy == 1) {
                    MergeScalar(condMr, res_hf);
                } else if (ix == 1) {
                    MergeRow(condMr, res_hf);
                } else if (iy == 1) {
                    MergeColumn(condMr, res_hf);
                } else {
                    MergeArea(condMr, res_hf);
                }
            }

            // Grid cells that stayed empty through every merge become #N/A.
            FillRemaining(res_hf);

            resMr.OnSetArea(res_hf);
            return resMr;
        }

        private static void FillRemaining(CellGrid3 a)
        {
            var rows = a.Rows;
            var cols = a.Columns;

            for (var i = 0; i < rows; i++) {
                for (var j = 0; j < cols; j++) {
                    if (a[i, j].Kind == CellValueType2.Empty) {
                        a[i, j] = NotAvailable;
                    }
                }
            }
        }

        /// <summary>
        /// Copies each cell of a 2-D pair result into the same still-empty grid position. NA cells,
        /// which come from false conditions, are skipped so a later pair can fill them. Positions
        /// outside this pair's size become #N/A immediately, and later pairs then cannot overwrite
        /// them because those cells are no longer empty.
        /// </summary>
        private static void MergeArea(RangeReference condMr, CellGrid3 res)
        {
            var rows = res.Rows;
            var cols = res.Columns;

            var cond_rows = condMr.RowCount;
            var cond_cols = condMr.ColumnCount;

            for (var i = 0; i < rows; i++) {
                for (var j = 0; j < cols; j++) {
                    if (res[i, j].Kind == CellValueType2.Empty) {
                        if (i < cond_rows && j < cond_cols) {
                            var cond_kn = condMr.GetCell(i, j);
                            if (cond_kn.Kind != CellValueType2.Error || cond_kn.Error != CalcError.NA) {
                                res[i, j] = cond_kn;
                            }
                        } else {
                            res[i, j] = NotAvailable;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For a column-vector pair result, row i of the vector fills every still-empty cell of
        /// grid row i, skipping NA. Grid rows beyond the vector's length become #N/A.
        /// </summary>
        private static void MergeColumn(RangeReference condMr, CellGrid3 res)
        {
            // condition とその結果は、1列のベクトルなので、列方向にブロードキャスト
            var rows = res.Rows;
            var cols = res.Columns;

            for (var i = 0; i < rows; i++) {
                for (var j = 0; j < cols; j++) {
                    if (res[i, j].Kind == CellValueType2.Empty) {
                        if (i < condMr.RowCount) {
                            var cond_kn = condMr.GetCell(i, 0);
                            if (cond_kn.Kind != CellValueType2.Error || cond_kn.Error != CalcError.NA) {
                                res[i, j] = cond_kn;
                            }
                        } else {
                            res[i, j] = NotAvailable;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For a row-vector pair result, column j of the vector fills every still-empty cell of
        /// grid column j, skipping NA. Grid columns beyond the vector's length become #N/A.
        /// </summary>
        private static void MergeRow(RangeReference condMr, CellGrid3 res)
        {
            // condition とその結果は、1行のベクトルなので、行方向にブロードキャスト
            var rows = res.Rows;
            var cols = res.Columns;

            for (var i = 0; i < rows; i++) {
                for (var j = 0; j < cols; j++) {
                    if (res[i, j].Kind == CellValueType2.Empty) {
                        if (j < condMr.ColumnCount) {
                            var cond_kn = condMr.GetCell(0, j);
                            if (cond_kn.Kind != CellValueType2.Error || cond_kn.Error != CalcError.NA) {
                                res[i, j] = cond_kn;
                            }
                        } else {
                            res[i, j] = NotAvailable;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A single non-NA value fills every still-empty cell of the grid, while an NA scalar,
        /// meaning a false condition, changes nothing.
        /// </summary>
        private static void MergeScalar(RangeReference condMr, CellGrid3 res)
        {
            var rows = res.Rows;
            var cols = res.Columns;

            var cond_kn = condMr.GetCell(0, 0);

            if (cond_kn.Kind != CellValueType2.Error || cond_kn.Error != CalcError.NA) {
                for (var i = 0; i < rows; i++) {
                    for (var j = 0; j < cols; j++) {
                        if (res[i, j].Kind == CellValueType2.Empty) {
                            res[i, j] = cond_kn;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Shared #N/A value, used both for false broadcast elements and for grid cells no pair
        /// filled.
        /// </summary>
        private static readonly CalcValue NotAvailable = new CalcValue() { Error = CalcError.NA }; //初期化用
    }
}
