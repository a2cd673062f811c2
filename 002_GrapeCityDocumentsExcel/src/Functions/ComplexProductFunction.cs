/*
 * Evaluates IMPRODUCT over a variable list of arguments, folding them into a running complex
 * product that starts at 1 + 0i. Each argument from the nested list is screened, parsed through
 * TryGetComplexArgument and multiplied in. The first non-empty suffix seen becomes the result's
 * suffix, and a later, different, non-empty suffix gives the Value error. One error local is
 * carried across every argument and copied to p.Error after each accepted value.
 */
using System;
using System.Numerics;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ComplexProductFunction:TextFunction
    {
        public ComplexProductFunction():base(new string[] { "IMPRODUCT" })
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

            // 1 + 0i is the multiplicative identity, so a single argument comes out unchanged.
            double real = 1;
            double immag = 0;

            string sufix = string.Empty;
            Complex num;
            CalcError error = p.Error;

            for (int i = 0; i < queue.Depth; i++)
            {
                string defSufix = string.Empty;

                var val1 = queue.GetValue(p, i);

                // A missing first argument gives NA; missing later arguments are skipped and leave
                // the product as it is.
                if (val1 == null)
                {
                    if (i == 0)
                    {
                        p.Error = CalcError.NA;
                        return string.Empty;
                    }
                    continue;
                }

                // A reference spanning more than one area cannot supply a single complex value, so
                // it gives the Value error.
                if(val1.AreaCount>1)
                {
                    p.Error = CalcError.Value;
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

                        // sufix stays empty until some argument brings a non-empty suffix; from
                        // then on it is fixed for the rest of the fold.
                        if (sufix == string.Empty)
                            sufix = defSufix;

                        if (!string.IsNullOrEmpty(defSufix) && !sufix.Equals(defSufix))
                        {
                            p.Error = CalcError.Value;
                            return string.Empty;
                        }

                        p.Error = error;

                        // The old parts are copied because real is overwritten before immag is
                        // computed from the previous values.
                        var real2 = real;
                        var immag2 = immag;

                        var real1 = num.Real;
                        var immag1 = num.Imaginary;

                        // (a + bi)(c + di) = (ac - bd) + (ad + bc)i. For example, 1+2i times 3+4i
                        // gives 3 - 8 = -5 and 4 + 6 = 10, that is -5+10i.
                        real = real2 * real1 - immag2 * immag1;
                        immag = real2 * immag1 + immag2 * real1;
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

                    real = real2 * real1 - immag2 * immag1;
                    immag = real2 * immag1 + immag2 * real1;
                }


            }

            // The accumulated parts are formatted with the suffix agreed on during the fold, or
            // with none if no argument had one.
            var result = new Complex(real, immag);

            return MathHelpers.FormatComplex(result.Real, result.Imaginary, sufix);
        }
    }
}
