/*
 * Implements SWITCH. Argument 0 is the expression, and the repeated list holds value/result pairs
 * with an optional trailing default. Pairs are compared in order by value kind, and the first
 * match returns its result reference directly. An odd list length supplies the default; otherwise
 * the result is #N/A. An error in the expression, or in a value reached during comparison, becomes
 * the result.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    using System;

    /// <summary>
    /// 値のリストに対する式を評価し、リスト内の最初に一致する式に対応する結果を返します。一致するものがない場合は、オプションの既定値を返します。
    /// </summary>
    /// <see cref="https://support.office.com/ja-jp/article/switch-%E9%96%A2%E6%95%B0-47AB33C0-28CE-4530-8A45-D532EC3DBDC2?ui=ja-JP&rs=ja-JP&ad=JP"/>
    internal class SwitchFunction : ValueFunction
    {
        public SwitchFunction() : base(new string[] { "SWITCH" })
        {
            RequiredArguments = new ParameterList(
                ExpectedValueTypes.Element); // expression
            RepeatedArguments = new ParameterList(
                ExpectedValueTypes.Value); // value1,result1,..., default
            this.ResultMode = LookupResultMode.LookResultAsSingleValue;
        }

        public override RangeReference Evaluate2(ICalcState a, IEvaluationContext b)
        {
            var exp = b.GetCellInfo(a, 0);

            var res = new CellRange4(b.Settings, true);

            if (a.Error != CalcError.None) {
                return res;
            }

            // Nest(1) is the list that follows the expression; fewer than two entries cannot form
            // a pair and gives #VALUE!.
            var list = b.Nest(1);
            var len = list.Depth;

            if (len < 2) {
                a.Error = CalcError.Value;
                return res;
            }

            // エラーの持ち方がよくわからないので、エラー値を結果にしている。
            if (exp.RawKind == CellValueType2.Error) {
                res.OnSetError(exp.Error);
                return res;
            }

            // The bound len-1 keeps a trailing default from being read as a match value; with five
            // entries, i takes 0 and 2.
            for (var i = 0; i < len - 1; i += 2) {
                if (list.GetValue(a, i) != null) {
                    var lis = list.GetValue(a, i).Evaluate(a);
                    switch (lis.RawKind) {
                        case CellValueType2.Empty:
                            // An empty match value equals an empty expression or the number 0, and
                            // symmetrically a number 0 matches an empty expression.
                            if (exp.Kind == CellValueType2.Empty || (exp.Kind == CellValueType2.Number && exp.Number == 0)) {
                                return list.GetValue(a, i + 1);
                            }
                            continue;
                        case CellValueType2.Number:
                            if ((exp.Kind == CellValueType2.Number && exp.Number == lis.Number) || (lis.Number == 0d && exp.Kind == CellValueType2.Empty)) {
                                return list.GetValue(a, i + 1);
                            }
                            continue;
                        case CellValueType2.Text:
                            // Text compares ordinally ignoring case, so "ab" matches "AB"; text
                            // never matches a number.
                            if (exp.Kind == CellValueType2.Text && string.Equals(exp.GetText(b.Scope), lis.GetText(b.Scope), StringComparison.OrdinalIgnoreCase)) {
                                return list.GetValue(a, i + 1);
                            }
                            continue;
                        case CellValueType2.Logical:
                            if (exp.Kind == CellValueType2.Logical && exp.Logical == lis.Logical) {
                                return list.GetValue(a, i + 1);
                            }
                            continue;
                        case CellValueType2.UserDefined:
                            // User-defined values match only when their UserIndex is equal.
                            if (exp.RawKind == CellValueType2.UserDefined && exp.UserIndex == lis.UserIndex) {
                                return list.GetValue(a, i + 1);
                            }
                            continue;
                        // An error in a compared value ends the search with that error, even when
                        // a later pair would have matched.
                        case CellValueType2.Error:
                            res.OnSetError(lis.Error);
                            return res;
                        default:
                            res.OnSetError(CalcError.Value);
                            return res;
                    }
                } else {
                    // A missing match value is treated as matching when the expression's Number is
                    // 0.
                    if (exp.Number == 0) {
                        return list.GetValue(a, i + 1);
                    }
                }
            }

            // With an odd count the last entry is the default, so SWITCH(3,1,"a",2,"b","z") gives
            // "z".
            if (len % 2 != 0) {
                res.OnAssign(a, list.GetValue(a, len - 1));
                return res;
            }

            res.OnSetError(CalcError.NA);
            return res;
        }
    }
}
