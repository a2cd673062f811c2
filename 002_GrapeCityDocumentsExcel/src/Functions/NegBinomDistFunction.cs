/*
 * Computes NEGBINOMDIST from three arguments. The first is read through ArgumentReader and the
 * other two through ReadNumber, and the first two are floored to whole numbers. After the range
 * checks, the result is the value from CombinationMath.a times the third argument raised to the
 * second, times one minus it raised to the first. Each read ends evaluation as soon as the state
 * holds an error.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class NegBinomDistFunction : NumberFunction
    {
        public NegBinomDistFunction() : base(new[] { "NEGBINOMDIST" })
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] {
                new ParameterDescriptor(ExpectedValueTypes.Element),
                new ParameterDescriptor(ExpectedValueTypes.Element),
                new ParameterDescriptor(ExpectedValueTypes.Element),
            });
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            double number_s = System.Math.Floor(ArgumentReader.GetNumberArgument(a, b, 0));
            if (a.Error != CalcError.None)
                return 0d;
            double number_f = System.Math.Floor(NegBinomDistFunction.ReadNumber(a, b, 1));
            if (a.Error != CalcError.None)
                return 0d;
            double probability_s = NegBinomDistFunction.ReadNumber(a, b, 2);
            if (a.Error != CalcError.None)
                return 0d;
            // The probability must lie strictly between 0 and 1, and the floored counts must give
            // number_s + number_f - 1 > 0. For example, 1 and 0 give 0 and are rejected with
            // #NUM!.
            if ((probability_s <= 0d) || (1.0 <= probability_s) || ((number_s + number_f) - 1d <= 0.0))
            {
                a.Error = CalcError.Num;
                return 0d;
            }
            // The call takes a ref error, so the state's error is copied out and written back
            // afterwards. The product below is returned whatever that error holds.
            CalcError error = a.Error;
            double combin = CombinationMath.a(ref error, number_s + number_f - 1d, number_f - 1d);
            a.Error = error;
            double num2 = System.Math.Pow(probability_s, number_f);
            double num3 = System.Math.Pow(1 - probability_s, number_s);
            return ((combin * num2) * num3);
        }

        private static double ReadNumber(ICalcState a, IEvaluationContext b, int c)
        {
            // Converts one argument. Empty gives #NUM!, an error passes through, text is parsed
            // with ValueConverter.ParseNumberOrZero, a number is used as is, and any other kind
            // gives #VALUE!. On any error, 0 is returned.
            CalcValue oVar = b.GetCellInfo(a, c);
            if (a.Error != CalcError.None)
                return 0d;

            double d = 0;
            switch (oVar.Kind)
            {
                case CellValueType2.Empty:
                    a.Error = CalcError.Num;
                    break;
                case CellValueType2.Error:
                    a.Error = oVar.Error;
                    break;
                case CellValueType2.Text:
                    {
                        var innerError = CalcError.None;
                        d = ValueConverter.ParseNumberOrZero(oVar.GetText(a.Options.ja), ref innerError, a.Options.hq);
                        if (innerError != CalcError.None)
                            a.Error = innerError;
                    }
                    break;
                case CellValueType2.Number:
                    d = oVar.Number;
                    break;
                default:
                    a.Error = CalcError.Value;
                    break;
            }
            return d;
        }
    }
}
