/*
 * Computes HARMEAN, the count of positive numbers divided by the sum of their reciprocals. Single
 * cells and references are walked value by value, and only their number entries are counted. Other
 * operands go through MathHelper.AddReciprocals, which updates the same running sum and count
 * through ref parameters.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
	internal class HarMeanFunction : NumberFunction
	{
		public HarMeanFunction() : base(new[] { "HARMEAN" })
		{
			RepeatedArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
		}

		protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
		{
			if (FunctionArgumentChecks.HasMissingArgument(args))
			{
				context.Error = CalcError.Num;
				return 0;
			}
			// The repeated arguments are nested at index 0; an absent or zero-depth list throws
			// rather than setting a formula error.
			IEvaluationContext numbers = args.Nest(0);
			if (numbers == null || numbers.Depth < 1)
			{
				throw new ArgumentException("numbers");
			}
			var sum = 0.0;
			var count = 0;
			for (var i = 0; i < numbers.Depth; i++)
			{
				var value = numbers.GetValue(context, i);
				if (value.IsSingleCell || value.Kind == OperandKind.Reference)
				{
					value.Prepare();
					while (value.IsEmpty())
					{
						if (value.ValueType == CellValueType2.Number)
						{
							// Zero and negative values are rejected here, as they have no usable
							// reciprocal.
							if (value.NumberValue <= 0)
							{
								context.Error = CalcError.Num;
								return 0;
							}
							sum += 1 / value.NumberValue;
							count++;
						}
					}
				}
				else
				{
					var error = context.Error;
					// The helper's error is copied back and any error stops evaluation with 0.
					MathHelper.AddReciprocals(ref error, value, ref sum, ref count);
					context.Error = error;
					if (context.Error != CalcError.None)
					{
						return 0;
					}
				}
			}
			// A zero sum, as when no number was counted, yields #N/A. For 1, 2 and 4 the sum is
			// 1.75 and the result is 3/1.75 ≈ 1.714.
			if (sum == 0)
			{
				context.Error = CalcError.NA;
				return 0;
			}
			return count / sum;
		}
	}
}
