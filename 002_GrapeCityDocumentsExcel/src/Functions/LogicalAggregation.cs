/*
 * Folds the arguments of a logical function into one bool, using a caller-supplied combiner and
 * seed. In a first pass, arguments classified by ValueType are combined immediately. Arguments
 * with a non-default Kind, or that are single cells, are buffered and scanned afterwards cell by
 * cell. Any error ends the fold, sets the state error and returns false, and #VALUE! is set when
 * no argument contributed a value.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Functions
{
    internal static class LogicalAggregation
    {
        /// <summary>
        /// c is the starting value, and d combines the running result with each element; OR passes
        /// false with |, XOR passes false with ^. XOR of TRUE, 1, FALSE traces as false^true=true,
        /// true^true=false, false^false=false.
        /// </summary>
        public static bool AggregateLogical(ICalcState a, IEvaluationContext b, bool c, Func<bool, bool, bool> d)
        {
            var hasvalue = false;
            var res = c;

            //一時的に値を持つ
            var mr_buffer = new List<RangeReference>();

            for (var i = 0; i < b.Depth; i++) {
                var p1_mr = b.GetValue(a, i);
                // A missing argument counts as FALSE and marks that a value was seen.
                if (p1_mr == null) {
                    // missing
                    hasvalue = true;
                    res = d(res, false);
                    continue;
                }

                // Buffered arguments are read only after the whole first pass, so an error found
                // in the first pass wins over any error inside a buffered argument.
                if (p1_mr.Kind != default || p1_mr.IsSingleCell) {
                    mr_buffer.Add(p1_mr);
                    continue;
                }

                bool val = false;
                switch (p1_mr.ValueType) {
                    // In the first pass an Empty argument contributes FALSE and still counts as a
                    // value.
                    case CellValueType2.Empty:
                        hasvalue = true;
                        res = d(res, val);
                        break;

                    case CellValueType2.Number:
                        // Numbers count as true when their magnitude is at least 1e-15, so 1e-16
                        // is false and -2 is true.
                        val = Math.Abs(p1_mr.ri(a)) >= 1.0E-15;
                        hasvalue = true;
                        res = d(res, val);
                        break;

                    case CellValueType2.Text:
                        var text = p1_mr.rj(a);

                        // Only the text true or false, matched case-insensitively, contributes;
                        // any other text is ignored and does not count as a value.
                        if (string.Equals(text, "true", StringComparison.InvariantCultureIgnoreCase)) {
                            val = true;
                            hasvalue = true;
                            res = d(res, val);
                        } else if (string.Equals(text, "false", StringComparison.InvariantCultureIgnoreCase)) {
                            val = false;
                            hasvalue = true;
                            res = d(res, val);
                        }
                        break;

                    case CellValueType2.Logical:
                        val = p1_mr.rk(a);
                        hasvalue = true;
                        res = d(res, val);
                        break;

                    case CellValueType2.Error:
                        a.Error = p1_mr.ErrorValue;
                        return false;

                    default:
                        a.Error = CalcError.Value;
                        return false;
                }
            }

            foreach (var p1_mr in mr_buffer) {
                // FindMatch is asked for number, error and logical cells; the grid it returns
                // through disposables is released after this argument has been scanned.
                var p1_hf = p1_mr.FindMatch(PoolMode.PoolAllocatedItems, out CellGrid3 disposables, new CellValueType2[] { CellValueType2.Number, CellValueType2.Error, CellValueType2.Logical });
                bool _done = false;
                if (p1_hf != null) {
                    // With a chunk cursor, RowCount times ColumnCount cells are visited. Text and
                    // empty cells are skipped here, unlike in the first pass.
                    var en3 = p1_hf.GetChunkCursor();
                    if (en3 != null) {
                        _done = true;
                        var num = p1_hf.RowCount * p1_hf.ColumnCount;
                        for (var i = 0; i < num; i++) {
                            en3.Advance();
                            var mr_kn = en3.Current2;
                            bool val = false;
                            switch (mr_kn.Kind) {
                                case CellValueType2.Number:
                                    val = Math.Abs(mr_kn.Number) >= 1.0E-15;
                                    hasvalue = true;
                                    res = d(res, val);
                                    break;

                                case CellValueType2.Logical:
                                    val = mr_kn.Logical;
                                    hasvalue = true;
                                    res = d(res, val);
                                    break;

                                case CellValueType2.Error:
                                    a.Error = mr_kn.Error;
                                    return false;

                                default:
                                    break;
                            }
                        }
                    }
                }

                // Without a cursor, the reference is walked with Prepare and TryGetValue until no
                // value remains, then reset with OnReset.
                if (!_done) {
                    p1_mr.Prepare();
                    while (true) {
                        bool val = false;
                        if (!p1_mr.TryGetValue(out var rp3)) {
                            break;
                        }
                        else {
                            switch (rp3.Kind) {
                                case CellValueType2.Number:
                                    val = Math.Abs(rp3.Number) >= 1.0E-15;
                                    hasvalue = true;
                                    res = d(res, val);
                                    break;

                                case CellValueType2.Logical:
                                    val = rp3.Logical;
                                    hasvalue = true;
                                    res = d(res, val);
                                    break;

                                case CellValueType2.Error:
                                    a.Error = rp3.Error;
                                    return false;

                                default:
                                    break;
                            }
                        }
                    }
                    p1_mr.OnReset();
                }

                if (disposables != null) {
                    disposables.Release();
                }
            }

            // hasvalue stays false when nothing contributed, for example when every buffered cell
            // is text; the result is then #VALUE! instead of the seed.
            if (!hasvalue) {
                a.Error = CalcError.Value;
                return false;
            }

            return res;
        }
    }
}
