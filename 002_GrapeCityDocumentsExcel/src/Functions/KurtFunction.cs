/*
 * Computes KURT, the sample excess kurtosis, in two passes over the same arguments. The first pass
 * collects the count, sum and sum of squares to get the mean and the sample standard deviation.
 * The second pass re-reads every value and sums the fourth powers of the standardized values. The
 * final formula scales that sum by sample-size corrections.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
	internal class KurtFunction : NumberFunction
	{
		public KurtFunction() : base(new[] { "KURT" })
		{
			RepeatedArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
		}

		protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
		{
			var sum = 0.0;
			var sumSquares = 0.0;
			var fourthPowerSum = 0.0;
			double mean, standardDeviation;
			var count = 0;
			if (FunctionArgumentChecks.HasMissingArgument(args))
			{
				context.Error = CalcError.Div0;
				return 0;
			}
			var values = args.Nest(0);
			for (var i = 0; i < values.Depth; i++)
			{
				var item = values.GetValue(context, i);
				// Single cells are walked value by value: numbers count, errors propagate and
				// anything else is skipped.
				if (item.IsSingleCell)
				{
					item.Prepare();
					while (item.IsEmpty())
					{
						if (item.SubType == CellValueType2.Number)
						{
							sum += item.NumberValue;
							sumSquares += item.NumberValue * item.NumberValue;
							count++;
						}
						else if (item.SubType == CellValueType2.Error)
						{
							context.Error = item.ErrorValue;
							return 0;
						}
					}
				}
				else
				{
					var number = 0.0;
					var error = context.Error;
					// Other operands must yield one double, otherwise the result is #VALUE!.
					if (MathHelpers.TryGetDoubleArgument(ref error, item, out number))
					{
						context.Error = error;
						sum += number;
						sumSquares += number * number;
						count++;
					}
					else
					{
						context.Error = CalcError.Value;
						return 0;
					}
				}
			}
			// The final formula divides by (n − 1)(n − 2)(n − 3), so at least four numbers are
			// needed.
			if (count <= 3)
			{
				context.Error = CalcError.Div0;
				return 0;
			}
			mean = sum / count;
			// Sample standard deviation from sums, √((nΣx² − (Σx)²)/(n(n − 1))); identical values
			// make it zero and give #DIV/0!.
			standardDeviation = Math.Sqrt((count * sumSquares - sum * sum) / ((double)count * (count - 1)));
			if (standardDeviation == 0)
			{
				context.Error = CalcError.Div0;
				return 0;
			}
			for (var i = 0; i < values.Depth; i++)
			{
				var item = values.GetValue(context, i);
				if (item.IsSingleCell)
				{
					item.Prepare();
					while (item.IsEmpty())
					{
						if (item.SubType == CellValueType2.Number)
						{
							fourthPowerSum += Math.Pow((item.NumberValue - mean) / standardDeviation, 4);
						}
					}
				}
				else
				{
					var number = 0.0;
					var error = context.Error;
					if (MathHelpers.TryGetDoubleArgument(ref error, item, out number))
					{
						context.Error = error;
						fourthPowerSum += Math.Pow((number - mean) / standardDeviation, 4);
					}
					context.Error = error;
				}
			}
			// n(n + 1)/((n − 1)(n − 2)(n − 3))·Σz⁴ − 3(n − 1)²/((n − 2)(n − 3)). For 1, 2, 3, 4:
			// Σz⁴ = 3.69, so 20/6·3.69 − 13.5 = −1.2.
			return (double)count * (count + 1) * fourthPowerSum / ((double)(count - 1) * (count - 2) * (count - 3)) - (3.0 * (count - 1) * (count - 1) / ((double)(count - 2) * (count - 3)));
		}
	}
}
