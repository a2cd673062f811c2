/*
 * Implements COMPLEX. It builds the text of a complex number from a real and an imaginary
 * coefficient. The third argument is a text suffix for the imaginary unit and defaults to "i".
 * MathHelpers.FormatComplex produces the final text.
 */
using System.Numerics;
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ComplexFunction : TextFunction
    {
        public ComplexFunction()
          : base(new string[1]{"COMPLEX"})
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[3]
            {
        new ParameterDescriptor(ExpectedValueTypes.Number),
        new ParameterDescriptor(ExpectedValueTypes.Number),
        new ParameterDescriptor(ExpectedValueTypes.Text, (object) "i", false, false)
            });
        }

        public override string EvaluateText(ICalcState state, IEvaluationContext context)
        {
            double realPart = context.GetNumber(state, 0);
            double imaginaryPart = context.GetNumber(state, 1);
            string suffix = context.GetText(state, 2);
            // Only lowercase "i" or "j" is accepted, because string equality is case-sensitive.
            // Any other text, including "I" or an empty string, gives #VALUE!.
            if (!(suffix == "i") && !(suffix == "j"))
            {
                state.Error = CalcError.Value;
                return string.Empty;
            }
            // The parts pass unchanged through a Complex value into the formatter.
            Complex complex = new Complex(realPart, imaginaryPart);
            return MathHelpers.FormatComplex(complex.Real, complex.Imaginary, suffix);
        }
    }
}
