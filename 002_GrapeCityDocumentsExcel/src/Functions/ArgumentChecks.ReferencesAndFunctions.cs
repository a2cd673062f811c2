/*
 * Validates argument shapes and turns a bad reference shape into a CalcError, and tests whether an
 * invoker belongs to a group of database and conditional aggregate classes. The check methods take
 * error by ref and write it only while it is still None, so the first failure found in a call is
 * the one that survives.
 */
namespace GrapeCity.Documents.Excel.Functions;

internal static partial class ArgumentChecks
{
	/// <summary>
	/// Succeeds only for a reference with exactly one area. Otherwise a non-reference gives Value,
	/// a reference with no areas gives Null, and a reference with two or more areas gives Ref.
	/// </summary>
	public static bool CheckSingleReference(ref CalcError error, RangeReference argument)
	{
		if (argument.Kind == OperandKind.Reference && argument.AreaCount == 1)
		{
			return true;
		}
		if (error == CalcError.None)
		{
			if (argument.Kind != OperandKind.Reference)
			{
				error = CalcError.Value;
			}
			else if (argument.AreaCount == 0)
			{
				error = CalcError.Null;
			}
			else
			{
				error = CalcError.Ref;
			}
		}
		return false;
	}

	/// <summary>
	/// Any non-reference passes unchecked. A reference must have exactly one area: zero areas map
	/// to Null and several to Ref, as in CheckSingleReference.
	/// </summary>
	public static bool CheckReferenceOrValue(ref CalcError error, RangeReference argument)
	{
		if (argument.Kind != OperandKind.Reference || argument.AreaCount == 1)
		{
			return true;
		}
		if (error == CalcError.None)
		{
			if (argument.AreaCount == 0)
			{
				error = CalcError.Null;
			}
			else
			{
				error = CalcError.Ref;
			}
		}
		return false;
	}

	/// <summary>
	/// True when the invoker is one of the D-prefixed database classes listed, or SumIf, SumIfs,
	/// CountIf, CountIfs, AverageIf or AverageIfs. The is tests also accept derived types. Null
	/// gives false.
	/// </summary>
	public static bool IsArrayFunction(IFunctionInvoker function)
	{
		if (function == null)
		{
			return false;
		}
		bool flag = function is DMaxFunction || function is DMinFunction || function is DProductFunction || function is DCountAFunction || function is DGetFunction || function is DAverageFunction || function is DCountFunction || function is SumIfFunction || function is SumIfsFunction || function is CountIf || function is CountIfs || function is AverageIfFunction || function is AverageIfsFunction;
		bool flag2 = function is DVarFunction || function is DVarpFunction || function is DStdevFunction || function is DStdevpFunction || function is DSumFunction;
		return flag || flag2;
	}

	/// <summary>
	/// Matches only AverageIf, CountIf and SumIf, each of which is also matched by IsArrayFunction.
	/// </summary>
	public static bool IsLambdaType(IFunctionInvoker function)
	{
		if (function == null)
		{
			return false;
		}
		return function is AverageIfFunction || function is CountIf || function is SumIfFunction;
	}

	/// <summary>
	/// Because IsLambdaType accepts a subset of IsArrayFunction, this returns the same answer as
	/// IsArrayFunction for every input.
	/// </summary>
	public static bool IsArrayOrLambda(IFunctionInvoker function)
	{
		return IsArrayFunction(function) || IsLambdaType(function);
	}
}
