/*
 * Evaluates IMSUM over a variable list of arguments, folding them into a running complex sum that
 * starts at 0 + 0i. Each argument from the nested list is screened, parsed through
 * TryGetComplexArgument and added in. The first non-empty suffix becomes the result's suffix, and
 * a later, different, non-empty suffix gives the Value error. One error local is carried across
 * all arguments and copied to p.Error after each accepted value.
 */
using System;
using System.Numerics;
namespace GrapeCity.Documents.Excel.Functions
{
    internal class ComplexSumFunction : TextFunction
    {
        public ComplexSumFunction() : base(new string[] { "IMSUM" })
        {
            RepeatedArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
        }

        public override string EvaluateText(ICalcState p, IEvaluationContext c)
        {
            var queue = c.Nest(0);

            // An absent or empty argument list is thrown as an exception rather than reported as a
            // cell error.
            if (queue == null || queue.Depth < 1)
                throw new ArgumentException("values");

            // 0 + 0i is the additive identity, so a single argument comes out unchanged.
            double real = 0;
            double immag = 0;
           
            CalcError error = p.Error;

            string sufix = string.Empty;

            Complex num;

            for (int i = 0; i < queue.Depth; i++)
            {
                string defSufix = string.Empty;

                var val1 = queue.GetValue(p, i);

                // A missing first argument gives NA; missing later arguments are skipped and leave
                // the sum as it is.
                if (val1 == null)
                {
                    if (i == 0)
                    {
                        p.Error = CalcError.NA;
                        return string.Empty;
                    }
                    continue;
                }
                    
                // A reference covering more than one area gives the Value error instead of being
                // summed.
                if(val1.AreaCount>1)
                {
                    p.Error= CalcError.Value;
                    return string.Empty;
                }

                if (val1.IsSingleCell)
                {
                    val1.Prepare();
                    while (val1.IsEmpty())
                    {
                        if (!MathHelpers.TryGetComplexArgument(ref error, val1, out num, ref defSufix))
                        {
                            p.Error = error;
                            return string.Empty;
                        }

                        // sufix stays empty until an argument supplies one; after that, an
                        // argument with no suffix is still accepted, but a different non-empty
                        // suffix gives the Value error.
                        if (sufix == string.Empty)
                            sufix = defSufix;

                        else if (!string.IsNullOrEmpty(defSufix) && !sufix.Equals(defSufix))
                        {
                            p.Error = CalcError.Value;
                            return string.Empty;
                        }

                        p.Error = error;
                        var real2 = real;
                        var immag2 = immag;

                        var real1 = num.Real;
                        var immag1 = num.Imaginary;

                        real = real2 + real1;
                        immag = immag2 + immag1;
                    }
                }

                else
                {
                    if (!MathHelpers.TryGetComplexArgument(ref error, val1, out num, ref defSufix))
                    {
                        p.Error = error;
                        return string.Empty;
                    }

                    if (sufix == string.Empty)
                        sufix = defSufix;

                    else if (!string.IsNullOrEmpty(defSufix) && !sufix.Equals(defSufix))
                    {
                        p.Error = CalcError.Value;
                        return string.Empty;
                    }

                    p.Error = error;

                    var real2 = real;
                    var immag2 = immag;

                    var real1 = num.Real;
                    var immag1 = num.Imaginary;

                    // Addition works part by part: 1+2i plus 3-i gives 4+i.
                    real = real2 + real1;
                    immag = immag2 + immag1;
                }
                
            }
            
            // The totals are formatted with the suffix agreed on during the loop, or with none if
            // no argument had one.
            var result = new Complex(real, immag);

            return MathHelpers.FormatComplex(result.Real, result.Imaginary, sufix);
        }
    }
}
