/*
 * BYCOL: splits the first argument into column slices, resolves the lambda in the second argument
 * once per column, and returns a one-row array of the results. Validation reuses
 * ByRowFunction.CanEvaluateByRow, and the loop is ByRowFunction.ApplyPerRow with byRow false. Each
 * failed check returns a CalcError.Value error range.
 */
using System.Linq;

namespace GrapeCity.Documents.Excel.Functions;

internal class ByColFunction : GrapeCity.Documents.Excel.ValueFunction
{
	public ByColFunction()
		: base(new string[1] { "BYCOL" })
	{
		RequiredArguments = new ParameterList(new GrapeCity.Documents.Excel.ParameterDescriptor(ExpectedValueTypes.Value), new GrapeCity.Documents.Excel.ParameterDescriptor(ExpectedValueTypes.Value));
		AcceptsBlanks = true;
	}

	public override RangeReference Evaluate2(ICalcState context, IEvaluationContext args)
	{
		if (!ByRowFunction.CanEvaluateByRow(context, args))
		{
			context.Error = CalcError.Value;
			return ArrayHelpers.ErrorResult(context);
		}
		RangeReference source = args.GetValue(context, 0);
		if (source == null || (!source.IsSingleCell && source.IsBlank) || source.Cells.Count() > 1)
		{
			context.Error = CalcError.Value;
			return ArrayHelpers.ErrorResult(context);
		}
		// One element per column slice of the source.
		RangeReference[] array = source.GetPrecedents(AxisKind.Column, context);
		if (array == null || array.Length == 0)
		{
			context.Error = CalcError.Value;
			return ArrayHelpers.ErrorResult(context);
		}
		// One row, with one column per slice: a source with four columns gives a 1-by-4 result.
		CellGrid3 results = new CellGrid3(1, array.Length, default(CalcValue), ZOrderMode.Default, PoolMode.None);
		RangeReference function = args.GetValue(context, 1);
		if (function == null || !function.IsWhole)
		{
			context.Error = CalcError.Value;
			return ArrayHelpers.ErrorResult(context);
		}
		// With byRow false, ApplyPerRow fills slot [0, i]. It fails with CalcError.Calc if any
		// column's result spans more than one row.
		return ByRowFunction.ApplyPerRow(context, array, function, results, byRow: false);
	}
}
