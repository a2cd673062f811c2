/*
 * Implements IMAGINARY. It parses the argument with MathHelpers.ParseComplexArgument and returns
 * the imaginary coefficient, so 3+4i gives 4.
 */
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ImaginaryFunction : NumberFunction
    {
        public ImaginaryFunction()
          : base(new string[1]{"IMAGINARY"})
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Text, 1);
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context)
        {
            RangeReference argument = context.GetValue(state, 0);
            ArgumentReader.ThrowIfError(argument, state);
            CalcValue value = argument.GetValue();
            CalcError error = CalcError.None;
            string suffix;
            // A parse error is copied to state and 0 is returned. The suffix is not used, because
            // the result is a number.
            var complex = MathHelpers.ParseComplexArgument(value, out suffix, ref error, context.Scope);
            if (error != CalcError.None)
            {
                state.Error = error;
                return 0.0;
            }
            // A value parsed with no imaginary part yields 0 here.
            return complex.Imaginary;
        }
    }
}
