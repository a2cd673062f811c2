/*
 * Computes INTERCEPT, the y value where the least-squares line through paired known_y and known_x
 * values crosses x = 0. ValidateArguments first rejects mismatched or unsuitable operands. The
 * loop then accumulates sums over pairs where both sides are numbers. The closing formula is
 * mean(y) minus slope times mean(x).
 */
namespace GrapeCity.Documents.Excel.Functions
{
	internal class InterceptFunction : NumberFunction
	{
		public InterceptFunction() : base(new[] { "INTERCEPT" })
		{
			RequiredArguments = new ParameterList(new[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value) });
			AcceptsBlanks = true;
		}

		protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
		{
			var knownY = args.GetValue(context, 0);
			var knownX = args.GetValue(context, 1);
			var error = CalcError.None;
			ValidateArguments(knownY, knownX, ref error);
			if (error != CalcError.None)
			{
				context.Error = error;
				return 0;
			}
			var sumY = 0.0;
			var sumX = 0.0;
			var sumXX = 0.0;
			var sumXY = 0.0;
			var count = 0;
			knownX.Prepare();
			knownY.Prepare();
			// Both operands are read in step, so values pair by position. A pair with a non-number
			// side is skipped unless one side is an error, and an x error takes precedence over a
			// y error.
			while (knownX.IsEmpty() && knownY.IsEmpty())
			{
				if (knownX.SubType == CellValueType2.Number && knownY.SubType == CellValueType2.Number)
				{
					sumY += knownY.NumberValue;
					sumX += knownX.NumberValue;
					sumXX += knownX.NumberValue * knownX.NumberValue;
					sumXY += knownX.NumberValue * knownY.NumberValue;
					count++;
				}
				else
				{
					if (knownX.SubType == CellValueType2.Error)
					{
						context.Error = knownX.ErrorValue;
						return 0;
					}
					if (knownY.SubType == CellValueType2.Error)
					{
						context.Error = knownY.ErrorValue;
						return 0;
					}
				}
			}
			if (count == 0)
			{
				context.Error = CalcError.Div0;
				return 0;
			}
			// The denominator n·Σx² − (Σx)² is zero when all x values are equal.
			if (count * sumXX - sumX * sumX == 0)
			{
				context.Error = CalcError.Div0;
				return 0;
			}
			// For x = 1, 2, 3 and y = 2, 4, 6: slope = (3·28 − 6·12)/(3·14 − 36) = 2, so the
			// result is 12/3 − 2·6/3 = 0.
			return sumY / count - ((count * sumXY - sumX * sumY) / (count * sumXX - sumX * sumX) * (sumX / count));
		}

		public static void ValidateArguments(RangeReference knownY, RangeReference knownX, ref CalcError error)
		{
			if (FunctionArgumentChecks.AnyMissing(new[] { knownY, knownX }))
			{
				error = CalcError.Value;
				return;
			}
			// When either side is a single constant, the two non-empty counts must match,
			// otherwise the result is #N/A.
			if (knownX.IsSingleCell && knownX.Kind == OperandKind.Const || knownY.IsSingleCell && knownY.Kind == OperandKind.Const)
			{
				if (knownX.CountNonEmpty(CriteriaTypes.All) != knownY.CountNonEmpty(CriteriaTypes.All))
				{
					error = CalcError.NA;
					return;
				}
			}
			// If either operand is not a single cell, validation ends here: #DIV/0! when
			// AllMatchCriteria(1, Number, EqualsTo) holds for both, otherwise #VALUE!.
			if (!knownX.IsSingleCell || !knownY.IsSingleCell)
			{
				if (FunctionArgumentChecks.AllMatchCriteria(1, CriteriaTypes.Number, CompareOperator.EqualsTo, new[] { knownX, knownY }))
				{
					error = CalcError.Div0;
					return;
				}
				error = CalcError.Value;
				return;
			}
			// Two references must also hold the same number of non-empty values.
			if (knownX.Kind == OperandKind.Reference && knownY.Kind == OperandKind.Reference && knownX.CountNonEmpty(CriteriaTypes.All) != knownY.CountNonEmpty(CriteriaTypes.All))
			{
				error = CalcError.NA;
			}
		}
	}
}
