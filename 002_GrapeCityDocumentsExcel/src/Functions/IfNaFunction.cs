/*
 * Implements IFNA. Only the #N/A error redirects to the second argument; other errors propagate,
 * and non-error values pass through unchanged.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// 式が #N/A エラーと評価されるかどうかを判断する。
    /// </summary>
    /// <see cref="https://support.office.com/ja-jp/article/ifna-%E9%96%A2%E6%95%B0-6626c961-a569-42fc-a49c-e791fb4f4804?ui=ja-JP&rs=ja-JP&ad=JP"/>
    internal class IfNaFunction: ElementFunction
    {
        public IfNaFunction() : base(new string[] { "IFNA" })
        {
            this.RequiredArguments = new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Element),
                new ParameterDescriptor(ExpectedValueTypes.Element)); // value, value_if_na
        }

        protected override CalcValue EvaluateValue(ICalcState a, IEvaluationContext b)
        {
            var val = b.GetCellInfo(a, 0);

            // An error already on the state is handled first: NA pushes the state and returns the
            // fallback, while any other error returns a default value and leaves the state error
            // in place.
            if (a.Error != CalcError.None) {
                if (a.Error == CalcError.NA) {
                    a.Push();
                    return b.GetCellInfo(a, 1);
                } else {
                    return default(CalcValue);
                }
            }

            if (val.ResolveKind(a) == CellValueType2.Error) {
                if (val.Error == CalcError.NA) {
                    return b.GetCellInfo(a, 1);
                }
                // A non-NA error value is moved onto the state so the caller sees it, and a
                // default value is returned.
                a.Error = val.Error;
                return default(CalcValue);
            }

            return val;
        }
    }
}
