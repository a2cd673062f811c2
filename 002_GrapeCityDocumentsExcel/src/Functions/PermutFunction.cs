/*
 * Computes PERMUT as a running product over the truncated inputs.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class PermutFunction : NumberFunction
    {
        public PermutFunction() : base(new[] { "PERMUT" })
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] {
                new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number)
            });
        }

        /// <summary>
        /// The product runs from number - number_chosen + 1 up to number. For example, 5 and 2 give
        /// 4 * 5 = 20. Fractional inputs are truncated to integers.
        /// </summary>
        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            double number = System.Math.Truncate(b.GetNumber(a, 0));
            double number_chosen = System.Math.Truncate(b.GetNumber(a, 1));
            double product = 1;
            // Negative inputs, or choosing more than are available, give #NUM!. Choosing 0 starts
            // num3 at number + 1, so nothing is multiplied and the result is 1; for 5 and 0, num3
            // starts at 6.
            if ((number < 0) || (number_chosen < 0) || (number < number_chosen))
            {
                a.Error = CalcError.Num;
                return 0d;
            }
            double num3 = number - number_chosen + 1;
            while (num3 <= number)
            {
                product *= num3;
                num3++;
            }
            return product;
        }
    }
}
