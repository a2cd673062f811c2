/*
 * Computes binomial coefficients for COMBIN and for other functions that call Combin directly.
 * EvaluateNumber2 truncates both arguments, calls Combin and turns any result outside the normal
 * double range into #NUM!. Combin validates the inputs and folds chosen to the smaller side. It
 * then either multiplies a running ratio or, for large inputs, hands off to CombinByFactorization.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
	internal partial class CombinationMath : NumberFunction
	{
		public CombinationMath() : base(new[] { "COMBIN" })
		{
			RequiredArguments = new ParameterList(new[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number) });
		}

		protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
		{
			// Truncation toward zero means COMBIN(5.9, 2.1) is evaluated as C(5, 2) = 10.
			var number = Math.Truncate(args.GetNumber(context, 0));
			var chosen = Math.Truncate(args.GetNumber(context, 1));
			var error = context.Error;
			var result = Combin(ref error, number, chosen);
			context.Error = error;
			var magnitude = Math.Abs(result);
			// A zero result, which Combin returns on its error paths, falls below the lower bound,
			// and infinity or NaN fails the comparisons too, so each of these becomes #NUM!.
			if (magnitude <= double.MaxValue && magnitude >= 2.2250738585072014e-308)
			{
				return result;
			}
			context.Error = CalcError.Num;
			return 0;
		}

		public static double Combin(ref CalcError error, double number, double chosen)
		{
			var result = 1.0;
			if (number < 0 || chosen < 0 || number < chosen)
			{
				// An error already present is kept; only a clean state is overwritten.
				if (error == CalcError.None)
				{
					error = CalcError.Num;
				}
				return 0;
			}
			// C(n, k) equals C(n, n − k), so the shorter loop is used: for n = 5, k = 3 the loop
			// runs only to 2.
			chosen = Math.Min(number - chosen, chosen);
			if (number > LargeNumberThreshold && chosen > LargeChosenThreshold)
			{
				return CombinByFactorization(ref error, (int)number, (int)chosen);
			}
			// After step i the result equals C(n, i), so it stays whole: for n = 5, k = 2 it goes
			// 5/1 = 5, then 5·4/2 = 10.
			for (var i = 1.0; i <= chosen; i++)
			{
				result *= number - i + 1;
				result /= i;
			}
			return result;
		}

		private static double CombinByFactorization(ref CalcError error, int number, int chosen)
		{
			try
			{
				// Prime exponents of the quotient, indexed by prime: numerator factors n − k +
				// 1..n add to them and denominator factors 2..k subtract. For C(6, 2), 5·6 gives
				// 2¹3¹5¹ and dividing by 2 leaves 3·5 = 15.
				var exponents = new int[number + 1];
				for (var factor = number - chosen + 1; factor <= number; factor++)
				{
					var remainder = factor;
					// Composite divisors never match, because their prime factors have already
					// been divided out of remainder.
					for (var divisor = 2; divisor <= remainder; divisor++)
					{
						while (remainder % divisor == 0)
						{
							exponents[divisor]++;
							remainder /= divisor;
						}
					}
				}
				for (var factor = 2; factor <= chosen; factor++)
				{
					var remainder = factor;
					for (var divisor = 2; divisor <= remainder; divisor++)
					{
						while (remainder % divisor == 0)
						{
							exponents[divisor]--;
							remainder /= divisor;
						}
					}
				}
				var result = 1.0;
				// The quotient is an integer, so every exponent ends non-negative, and zero
				// entries are skipped.
				for (var prime = 2; prime <= number; prime++)
				{
					if (exponents[prime] != 0)
					{
						for (var i = 0; i < exponents[prime]; i++)
						{
							result *= prime;
							if (double.IsInfinity(result) || double.IsNaN(result))
							{
								if (error == CalcError.None)
								{
									error = CalcError.Num;
								}
								return 0;
							}
						}
					}
				}
				return result;
			}
			catch (Exception)
			{
				// Any exception while factoring ends as #NUM! with 0.
				if (error == CalcError.None)
				{
					error = CalcError.Num;
				}
				return 0;
			}
		}

		private static readonly double LargeNumberThreshold = 1000000.0;
		private static readonly int LargeChosenThreshold = 20;
	}
}
