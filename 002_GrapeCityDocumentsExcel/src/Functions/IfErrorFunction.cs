/*
 * Implements IFERROR with two element arguments. The first argument's value is returned unless it
 * is an error; in that case the second argument is read and returned instead. An error can show up
 * either on the state's Error field or as an error-kind value, and both paths fall back to the
 * second argument.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// 式にエラーがある場合は、指定された値を返します。それ以外の場合は式の結果を返します。
    /// </summary>
    /// <see cref="https://support.office.com/ja-jp/article/iferror-%E9%96%A2%E6%95%B0-c526d943-d32d-48e8-8b02-1a94c373c603?ui=ja-JP&rs=ja-JP&ad=JP"/>
    internal class IfErrorFunction : ElementFunction
    {
        public IfErrorFunction() : base(new string[] { "IFERROR" })
        {
            RequiredArguments = new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Element),
                new ParameterDescriptor(ExpectedValueTypes.Element));
        }
        protected override CalcValue EvaluateValue(ICalcState a, IEvaluationContext b)
        {
            var val = b.GetCellInfo(a, 0);

            CalcValue? alt = null;

            // In array context, an error already on the state yields a default value instead of
            // the fallback.
            var isParamErrorIgnoreMode = a.IsArrayContext;

            var arg1 = b.GetValue(a, 0);
            // A whole-range first argument, as reported by IsWhole, is rejected with a calc error
            // before any fallback is considered.
            if (arg1 != null && arg1.IsWhole) {
                return new CalcValue { Error = CalcError.Calc };
            }

            if (a.Error != CalcError.None) {
                if (isParamErrorIgnoreMode) {
                    return default(CalcValue);
                }
                val = default(CalcValue);
                val.Error = a.Error;
                // Push is called on the state before reading argument 1 only when the state
                // already carries an error; the error-value branch below reads argument 1 without
                // pushing.
                a.Push();
                alt = b.GetCellInfo(a, 1);
            } else if (val.ResolveKind(a) == CellValueType2.Error) {
                alt = b.GetCellInfo(a, 1);
            } else {
                alt = val;
            }

            if (alt == null) {
                alt = new CalcValue() { Number = 0 }; //implicit intersect されて、値を取得できなかった場合は 0 として扱う
            }

            return alt.Value;

        }
    }
}
