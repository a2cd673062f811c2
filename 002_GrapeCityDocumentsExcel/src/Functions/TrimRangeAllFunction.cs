/*
 * Evaluates _TRO_ALL by forwarding its first argument to TrimRangeFunction with 3 as both the row
 * and the column trim code, so the leading and trailing sides are trimmed in both directions.
 */
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel.Functions
{
	internal class TrimRangeAllFunction : ValueFunction
	{
		public TrimRangeAllFunction() : base(new[] { "_TRO_ALL" })
		{
			RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value) });
			this.AcceptsBlanks = true;
        }

		public override RangeReference Evaluate2(ICalcState context, IEvaluationContext args)
		{
			var trimRange = new TrimRangeFunction();

			var sourceArgs = args as ParamList;
			var trimArgs = new ParamList(sourceArgs.CallInfo, new List<Operand>()
			{
				sourceArgs.Items.First(),
				new NumberOperand(3.0),
				new NumberOperand(3.0)
			});

			return trimRange.Evaluate2(context, trimArgs);
		}
	}
}
