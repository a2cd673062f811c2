/*
 * Evaluates _TRO_LEADING by forwarding to TrimRangeFunction. It builds a new argument list from
 * the caller's first operand followed by the numbers 1 and 1, and returns the TRIMRANGE result
 * unchanged. The evaluation context has to be a ParamList, because its CallInfo and Items are
 * reused directly.
 */
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel.Functions
{
    // TRIMRANGE(array) trimming leading rows and columns
    // This is equivalent to the Excel formula =TRIMRANGE(array,1,1)
    internal class LeadingPaddingFunction : ValueFunction
    {
        public LeadingPaddingFunction(): base(
            "_TRO_LEADING")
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
                        new NumberOperand(1d),
                        new NumberOperand(1d)
                    });
            return trimRangeFunction
                .Evaluate2(a,triple);
        }
    }
}
