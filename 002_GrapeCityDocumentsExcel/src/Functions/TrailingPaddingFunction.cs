/*
 * Evaluates _TRO_TRAILING by forwarding to TrimRangeFunction. It builds a new argument list from
 * the caller's first operand followed by the numbers 2 and 2, and returns the TRIMRANGE result
 * unchanged. The evaluation context has to be a ParamList, because its CallInfo and Items are
 * reused directly.
 */
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel.Functions
{
    // TRIMRANGE(array) trimming trailing rows and columns
    // This is equivalent to the Excel formula =TRIMRANGE(array,2,2)
    internal class TrailingPaddingFunction : ValueFunction
    {
        public TrailingPaddingFunction(): base(
            "_TRO_TRAILING")
        {
            RequiredArguments=new ParameterList(
                new[]
                {
                    new ParameterDescriptor(ExpectedValueTypes.Value),
                }
            );
            AcceptsBlanks=true;
        }
        public override RangeReference Evaluate2(ICalcState a,IEvaluationContext b)
        {
            TrimRangeFunction trimRangeFunction=
                new TrimRangeFunction();

            // Only the first operand is passed on, and the two fixed numbers take the places of
            // TRIMRANGE's second and third arguments.
            ParamList
            triple=new ParamList(
                (b as ParamList).CallInfo,
                new List<Operand>
                    {
                        (b as ParamList).Items.First(),
                        new NumberOperand(2d),
                        new NumberOperand(2d)
                    });
            return trimRangeFunction
                .Evaluate2(a,triple);
        }
    }
}
