/*
 * Returns the natural log of the gamma function for positive inputs. LogGammaValue is also the
 * helper used by the gamma distribution and its inverse. A value at or below 0 gives #NUM!, set
 * only when no error is already held, and returns 0.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class LogGamma : NumberFunction
    {
        public LogGamma() : base(new string[]{"GAMMALN", "GAMMALN.PRECISE"})
        {
            this.RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
        }
        
        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            double value = args.GetNumber(context, 0);
            CalcError calcError = context.Error;
            double result = LogGamma.LogGammaValue(ref calcError, value);
            context.Error = calcError;
            return result;
        }
        
        public static double LogGammaValue(ref CalcError error, double value)
        {
            if (value <= 0.0)
            {
                if (error == CalcError.None)
                {
                    error = CalcError.Num;
                }
                return 0.0;
            }
            return MathHelper.GammaLn(value);
        }
    }
}
