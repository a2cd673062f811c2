/*
 * Base for functions that compute a double. Subclasses implement EvaluateNumber2, and every other
 * path goes through FunctionBase.EvaluateNumber. As a result, a non-finite result reaches the
 * range, value, text and bool paths as 0 with a Div0 error. EvaluateArguments is a shared helper
 * for reading and vetting scalar arguments.
 */
namespace GrapeCity.Documents.Excel
{
    internal abstract class NumberFunction : FunctionBase
    {
        protected NumberFunction(params string[] names) : base(names)
        {
            ExpectedTypes = ExpectedValueTypes.Number;
        }

        public override bool IsDeterministic
        {
            get { return false; }
        }

        public override RangeReference Evaluate2(ICalcState state, IEvaluationContext context)
        {
            double number = EvaluateNumber(state, context);
            CellRange4 range = new CellRange4(context.Settings, true);
            range.OnSetNumber(number);
            return range;
        }

        protected override CalcValue EvaluateValue(ICalcState state, IEvaluationContext context)
        {
            double number = EvaluateNumber(state, context);
            return new CalcValue() { Number = number };
        }

        public override string EvaluateText(ICalcState state, IEvaluationContext context)
        {
            // The text form uses context.Settings.Culture.
            return ValueConverter.NumberToText(EvaluateNumber(state, context), context.Settings.Culture);
        }

        public override bool EvaluateBool(ICalcState state, IEvaluationContext context)
        {
            return ValueConverter.NumberToBool(EvaluateNumber(state, context));
        }

        /// <summary>
        /// Reads count arguments in order, and at the first problem sets state.Error and returns
        /// null. Each argument except the last must be omitted, or the result is NA. A fetched
        /// argument that is an error passes its own error on. An argument that is not empty,
        /// number, text or array, or that has more than one area, or that is a reference spanning
        /// more than one cell, gives Value. With count 0 an empty array is returned.
        /// </summary>
        protected static RangeReference[] EvaluateArguments(ICalcState state, IEvaluationContext context, int count)
        {
            RangeReference[] arguments = new RangeReference[count];
            for (int i = 0; i < count; i++)
            {
                if (i != count - 1 && !context.IsOmitted(i))
                {
                    state.Error = CalcError.NA;
                    return null;
                }

                arguments[i] = context.GetValue(state, i);
                if (arguments[i].ValueType == CellValueType2.Error)
                {
                    state.Error = arguments[i].ErrorValue;
                    return null;
                }

                if (arguments[i].ValueType != CellValueType2.Empty && arguments[i].ValueType != CellValueType2.Number && arguments[i].ValueType != CellValueType2.Text && arguments[i].ValueType != CellValueType2.Array)
                {
                    state.Error = CalcError.Value;
                    return null;
                }

                if (arguments[i].AreaCount > 1 || (arguments[i].Kind == OperandKind.Reference && (arguments[i].RowCount > 1 || arguments[i].ColumnCount > 1)))
                {
                    state.Error = CalcError.Value;
                    return null;
                }
            }

            return arguments;
        }
    }
}
