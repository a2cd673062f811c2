/*
 * Implements TYPE, which maps the argument to a numeric type code: 1 for numbers and empty, 2 for
 * text, 4 for logicals, 16 for errors and unlisted kinds, 64 for constants that report
 * IsSingleCell, and 128 for lambdas.
 */
using GrapeCity.Documents.Excel.Functions;
namespace GrapeCity.Documents.Excel {
    /// <summary>TYPE関数</summary>
    internal class TypeFunction : NumberFunction {
        public TypeFunction() : base(new string[] { "TYPE" }) {
            this.RequiredArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
        }
        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context) {
            RangeReference range = context.GetValue(state, 0);
            // An error raised while evaluating the argument is reported as the code 16 after
            // state.Push().
            if (state.Error != CalcError.None) {
                state.Push();
                return 16;
            }
            if (range.IsSingleCell && range.Kind == OperandKind.Const) {
                return 64;
            }
            CalcValue value = range.Evaluate(state);
            switch (value.RawKind) {
                case CellValueType2.Number:
                case CellValueType2.Empty:
                    return 1;
                case CellValueType2.Text:
                    return 2;
                case CellValueType2.Logical:
                    return 4;
                case CellValueType2.UserDefined:
                    // A user-defined value gives 128 only when state.Options.ja.GetBool accepts
                    // its UserIndex; otherwise the result is the Value error with 0.
                    if (state.Options.ja.GetBool(value.UserIndex)) {
                        return 128;
                    } else {
                        state.Error = CalcError.Value;
                        return 0;
                    }
                case CellValueType2.Lambda:
                    return 128;
            }
            return 16;
        }
    }
}
