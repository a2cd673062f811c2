/*
 * Computes HYPGEOMDIST, the chance of exactly k successes in a sample of n drawn without
 * replacement from N items, of which K are successes. After converting each argument to an
 * integer, it checks the ranges. It then combines three Combin results as C(K, k)·C(N − K, n −
 * k)/C(N, n). The same error variable is passed through each Combin call, so the first error set
 * stops evaluation.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
	internal class HypGeomDistFunction : NumberFunction
	{
		public HypGeomDistFunction() : base(new[] { "HYPGEOMDIST" })
		{
			RequiredArguments = new ParameterList(new[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number) });
		}

		protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
		{
			var sampleSuccessesArg = args.GetNumber(context, 0);
			var sampleSizeArg = args.GetNumber(context, 1);
			var populationSuccessesArg = args.GetNumber(context, 2);
			var populationSizeArg = args.GetNumber(context, 3);
			var sampleSuccesses = NumberConverter.ToIntOrSetError(sampleSuccessesArg, context, CalcError.Num);
			var sampleSize = NumberConverter.ToIntOrSetError(sampleSizeArg, context, CalcError.Num);
			var populationSuccesses = NumberConverter.ToIntOrSetError(populationSuccessesArg, context, CalcError.Num);
			var populationSize = NumberConverter.ToIntOrSetError(populationSizeArg, context, CalcError.Num);
			// k must lie between max(0, n − N + K) and min(n, K); outside that window no sample
			// can contain k successes.
			if (sampleSuccesses < 0 || sampleSuccesses > Math.Min(sampleSize, populationSuccesses))
			{
				context.Error = CalcError.Num;
				return 0;
			}
			if (sampleSuccesses < Math.Max(0, sampleSize - populationSize + populationSuccesses))
			{
				context.Error = CalcError.Num;
				return 0;
			}
			if (sampleSize < 0 || sampleSize > populationSize)
			{
				context.Error = CalcError.Num;
				return 0;
			}
			if (populationSuccesses < 0 || populationSuccesses > populationSize)
			{
				context.Error = CalcError.Num;
				return 0;
			}
			if (populationSize < 0)
			{
				context.Error = CalcError.Num;
				return 0;
			}
			// An error left on context by the integer conversions is carried into error. Because
			// Combin keeps an existing error, evaluation returns 0 at the first check below.
			var error = context.Error;
			var combination = CombinationMath.Combin(ref error, populationSuccesses, sampleSuccesses);
			context.Error = error;
			if (context.Error != CalcError.None)
			{
				return 0;
			}
			var successWays = combination;
			combination = CombinationMath.Combin(ref error, populationSize - populationSuccesses, sampleSize - sampleSuccesses);
			context.Error = error;
			if (context.Error != CalcError.None)
			{
				return 0;
			}
			var failureWays = combination;
			combination = CombinationMath.Combin(ref error, populationSize, sampleSize);
			context.Error = error;
			if (context.Error != CalcError.None)
			{
				return 0;
			}
			var totalWays = combination;
			// For k = 1, n = 2, K = 3, N = 5: 3·2/10 = 0.6.
			return successWays * failureWays / totalWays;
		}
	}
}
