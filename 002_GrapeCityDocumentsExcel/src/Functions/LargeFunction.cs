/*
 * Returns the k-th largest number for LARGE and for callers of GetLargest that pass several
 * ranges. GetLargest validates k against the non-empty cell count and gathers numbers into a list.
 * It then sorts the list ascending and indexes from the end.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Functions
{
	internal class LargeFunction : NumberFunction
	{
		public LargeFunction() : base(new[] { "LARGE" })
		{
			RequiredArguments = new ParameterList(new[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Number) });
		}

		protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
		{
			var ranges = new[] { args.GetValue(context, 0) };
			return GetLargest(context, ranges, args.GetNumber(context, 1));
		}

		public static double GetLargest(ICalcState context, RangeReference[] ranges, double k, bool useAllRanges = false)
		{
			var total = 0;
			if (FunctionArgumentChecks.AnyMissing(ranges))
			{
				context.Error = CalcError.Num;
				return 0;
			}
			foreach (var range in ranges)
			{
				total += range.CountNonEmpty(CriteriaTypes.All);
			}
			// The total covers every range and every non-empty value, not only numbers, so k is
			// checked again after sorting against the numbers actually collected.
			if (total < k || k <= 0)
			{
				context.Error = CalcError.Num;
				return 0;
			}
			var values = new List<double>();
			double value;
			// Only the first range is read unless useAllRanges is set, although all ranges were
			// counted above.
			var rangeCount = useAllRanges ? ranges.Length : 1;
			for (var i = 0; i < rangeCount; i++)
			{
				var current = ranges[i];
				if (current.IsMultiArea)
				{
					// A multi-area range contributes the single value returned by ri.
					value = current.ri(context);
					if (context.Error != CalcError.None)
					{
						return 0;
					}
					values.Add(value);
				}
				else
				{
					context.Error = current.Calculate(true);
					if (context.Error != CalcError.None)
					{
						return 0;
					}
					current.Prepare();
					while (current.TryGetNumber(out value))
					{
						values.Add(value);
					}
				}
			}
			values.Sort();
			if (NumberConverter.ToIntOrSetError(k, context, CalcError.Num) <= 0 || values.Count < k)
			{
				context.Error = CalcError.Num;
				return 0;
			}
			// Ascending order puts the k-th largest at Count − k: for 3, 5, 9 and k = 2 the index
			// is 1, giving 5.
			return values[values.Count - NumberConverter.ToIntOrSetError(k, context, CalcError.Num)];
		}
	}
}
