/*
 * Computes the standard normal cumulative distribution for NORMSDIST using only double arithmetic.
 * The argument is scaled by InvSqrt2 and evaluated through Erf or Erfc, each a piecewise set of
 * rational polynomial approximations chosen by the magnitude of the input. ErfcTail supplies the
 * large-magnitude pieces for both. The error reference threaded from context.jz through NormalCdf
 * is never changed there, so context.jz ends as it began.
 */
using System;
namespace GrapeCity.Documents.Excel.Functions
{
internal class NormSDistFunction : FunctionBase2
{
	/// <summary>
	/// Erx and Efx8 enter Erf and Erfc directly. The Pp/Qq set is evaluated in x squared below
	/// SmallThreshold, and the Pa/Qa set in |x| - 1 up to MidThreshold. The Ra/Sa and Rb/Sb sets
	/// are evaluated in 1/x² inside ErfcTail, on either side of TailSplit.
	/// </summary>
	const double Erx = 0.8450629115104675d;
	const double Efx8 = 1.0270333367641007d;
	const double Pp0 = 0.12837916709551256d;
	const double Pp1 = -0.3250421072470015d;
	const double Pp2 = -0.02848174957559851d;
	const double Pp3 = -0.005770270296489442d;
	const double Pp4 = -2.3763016656650163e-05d;
	const double Qq1 = 0.39791722395915535d;
	const double Qq2 = 0.0650222499887673d;
	const double Qq3 = 0.005081306281875766d;
	const double Qq4 = 0.00013249473800432164d;
	const double Qq5 = -3.960228278775368e-06d;
	const double Pa0 = -0.0023621185607526594d;
	const double Pa1 = 0.41485611868374833d;
	const double Pa2 = -0.3722078760357013d;
	const double Pa3 = 0.31834661990116175d;
	const double Pa4 = -0.11089469428239668d;
	const double Pa5 = 0.03547830431952019d;
	const double Pa6 = -0.0021663755998325407d;
	const double Qa1 = 0.10642088040084423d;
	const double Qa2 = 0.540397917702171d;
	const double Qa3 = 0.07182865441419625d;
	const double Qa4 = 0.12617121980876164d;
	const double Qa5 = 0.01363708391202905d;
	const double Qa6 = 0.011984499846799107d;
	const double Ra0 = -0.009864944034847148d;
	const double Ra1 = -0.6938585727071818d;
	const double Ra2 = -10.558626225323291d;
	const double Ra3 = -62.375332450326006d;
	const double Ra4 = -162.39666946257307d;
	const double Ra5 = -184.60509290671104d;
	const double Ra6 = -81.2874355063066d;
	const double Ra7 = -9.814329344169145d;
	const double Sa1 = 19.651271667439257d;
	const double Sa2 = 137.6577541435197d;
	const double Sa3 = 434.56587747522923d;
	const double Sa4 = 645.3872717332679d;
	const double Sa5 = 429.00814002756783d;
	const double Sa6 = 108.63500554177944d;
	const double Sa7 = 6.570249770319282d;
	const double Sa8 = -0.0604244152148581d;
	const double Rb0 = -0.0098649429247001d;
	const double Rb1 = -0.799283237680523d;
	const double Rb2 = -17.757954917754752d;
	const double Rb3 = -160.63638485555794d;
	const double Rb4 = -637.5664433683891d;
	const double Rb5 = -1025.0951316110772d;
	const double Rb6 = -483.5191916086514d;
	const double Sb1 = 30.33806078756258d;
	const double Sb2 = 325.7925129965739d;
	const double Sb3 = 1536.729586084437d;
	const double Sb4 = 3199.8582195085955d;
	const double Sb5 = 2553.0504064331644d;
	const double Sb6 = 474.52854120695537d;
	const double Sb7 = -22.44095244658582d;
	
	public NormSDistFunction() : base(new string[] { "NORMSDIST" })
	{
		m = new ArgSpecList(ArgType.Number, 1);
	}
	
	protected override double ComputeNumber(CalcContext2 context, Dependency args)
	{
		var z = args.oo(context, 0);
		CalcError error = context.jz;
		double result;
		result = NormSDistFunction.NormalCdf(ref error, z);
		context.jz = error;
		return result;
	}

	/// <summary>
	/// Used twice: as the factor turning x into the erf argument, and as the cutoff in NormalCdf,
	/// where |scaled| &lt; InvSqrt2 amounts to |x| &lt; 1.
	/// </summary>
	const double InvSqrt2 = 0.7071067811865476d;
	const double TinyThreshold = 3.725290298461914e-09d;

	const double QuarterThreshold = 0.25d;
	
	const double SmallThreshold = 0.84375d;

	const double MidThreshold = 1.25d;

	const double ErfcTinyThreshold = 5.551115123125783e-17d;

	const double ErfcUpperLimit = 28d;
	
	const double TailSplit = 2.857142857142857d;
	
	const double ErfUpperLimit = 6d;
	
	public static double NormalCdf(ref CalcError error, double x)
	{
		var scaled = x * InvSqrt2;
		var magnitude = System.Math.Abs(scaled);
		double result;

		// Near zero, 0.5 + 0.5*erf is accurate. Beyond it the erfc form keeps a small tail
		// probability without the cancellation 0.5 + 0.5*erf would suffer near -1. For example, x
		// = 0.5 gives scaled 0.354 and the Erf path, while x = 2 gives 1.414 and the result 1 -
		// 0.5*Erfc(1.414).
		if (magnitude < InvSqrt2)
		{
			result = 0.5d + 0.5d * NormSDistFunction.Erf(scaled);
		}
		else
		{
			result = 0.5d * NormSDistFunction.Erfc(magnitude);

			if (scaled > 0d)
			{
				result = 1d - result;
			}
		}

		return result;
	}

	private static double Erf(double x)
	{
		var absX = System.Math.Abs(x);

		// Branches by magnitude. Tiny values are linear, below SmallThreshold it uses an odd
		// rational term in x², and up to MidThreshold a correction around 1 added to Erx. From
		// ErfUpperLimit on the result is exactly ±1, and in between it uses 1 - ErfcTail.
		if (absX < SmallThreshold)
		{
			if (absX < TinyThreshold)
			{
				// A linear approximation in x, equal to x + x*Efx8/8, for magnitudes below
				// TinyThreshold.
				return 0.125d * (8d * x + Efx8 * x);
			}

			var z = x * x;
			var numerator = Pp0 + z * (Pp1 + z * (Pp2 + z * (Pp3 + z * Pp4)));
			var denominator = 1d + z * (Qq1 + z * (Qq2 + z * (Qq3 + z * (Qq4 + z * Qq5))));
			return x + x * (numerator / denominator);
		}

		if (absX < MidThreshold)
		{
			var shifted = absX - 1d;
			var numerator = Pa0 + shifted * (Pa1 + shifted * (Pa2 + shifted * (Pa3 + shifted * (Pa4 + shifted * (Pa5 + shifted * Pa6)))));
			var denominator = 1d + shifted * (Qa1 + shifted * (Qa2 + shifted * (Qa3 + shifted * (Qa4 + shifted * (Qa5 + shifted * Qa6)))));

			if (x >= 0d)
			{
				return Erx + numerator / denominator;
			}
			else
			{
				return -Erx - numerator / denominator;
			}
		}

		if (absX >= ErfUpperLimit)
		{
			if (x >= 0d)
			{
				return 1d;
			}
			else
			{
				return -1d;
			}
		}

		absX = 1d - NormSDistFunction.ErfcTail(absX);

		if (x >= 0d)
		{
			return absX;
		}
		else
		{
			return -absX;
		}
	}

	private static double Erfc(double x)
	{
		var absX = System.Math.Abs(x);
		bool isNegative = x < 0d;

		// Uses the same pieces as Erf but returns 1 - erf, with the sign handled by isNegative.
		// Above ErfcUpperLimit the result is the limiting 0 or 2.
		if (absX < SmallThreshold)
		{
			if (absX < ErfcTinyThreshold)
			{
				return 1d - x;
			}

			var z = x * x;
			var numerator = Pp0 + z * (Pp1 + z * (Pp2 + z * (Pp3 + z * Pp4)));
			var denominator = 1d + z * (Qq1 + z * (Qq2 + z * (Qq3 + z * (Qq4 + z * Qq5))));

			var ratio = numerator / denominator;

			// For x from 0.25 up to SmallThreshold, x - 0.5 is exact in double arithmetic. So 0.5
			// - (x - 0.5 + x*ratio) loses less to rounding than 1 - (x + x*ratio), although the
			// two are equal in exact arithmetic.
			if (isNegative || absX < QuarterThreshold)
			{
				return 1d - (x + x * ratio);
			}
			else
			{
				return 0.5d - (x - 0.5d + x * ratio);
			}
		}
		else if (absX < MidThreshold)
		{
			var shifted = absX - 1d;
			var numerator = Pa0 + shifted * (Pa1 + shifted * (Pa2 + shifted * (Pa3 + shifted * (Pa4 + shifted * (Pa5 + shifted * Pa6)))));
			var denominator = 1d + shifted * (Qa1 + shifted * (Qa2 + shifted * (Qa3 + shifted * (Qa4 + shifted * (Qa5 + shifted * Qa6)))));

			if (isNegative)
			{
				return 1d + Erx + numerator / denominator;
			}
			else
			{
				return 1d - Erx - numerator / denominator;
			}
		}
		else if (absX < ErfcUpperLimit)
		{
			// Negative inputs use the identity erfc(-x) = 2 - erfc(x).
			var tail = ErfcTail(absX);

			if (!isNegative)
			{
				return tail;
			}
			else
			{
				return 2d - tail;
			}
		}
		else
		{
			if (!isNegative)
			{
				return 0d;
			}
			else
			{
				return 2d;
			}
		}
	}

	private static double ErfcTail(double x)
	{
		// Both callers reach this only with a magnitude of at least MidThreshold, so x is positive
		// and both divisions are defined. For example, x = 2 gives inverseSquare 0.25 and, being
		// below TailSplit, uses the Ra/Sa pair.
		var inverseSquare = 1d / (x * x);
		double numerator, denominator;
		if (x < TailSplit)
		{
			numerator = Ra0 + inverseSquare * (Ra1 + inverseSquare * (Ra2 + inverseSquare * (Ra3 + inverseSquare * (Ra4 + inverseSquare * (Ra5 + inverseSquare * (Ra6 + inverseSquare * Ra7))))));
			denominator = 1d + inverseSquare * (Sa1 + inverseSquare * (Sa2 + inverseSquare * (Sa3 + inverseSquare * (Sa4 + inverseSquare * (Sa5 + inverseSquare * (Sa6 + inverseSquare * (Sa7 + inverseSquare * Sa8)))))));
		}
		else
		{
			numerator = Rb0 + inverseSquare * (Rb1 + inverseSquare * (Rb2 + inverseSquare * (Rb3 + inverseSquare * (Rb4 + inverseSquare * (Rb5 + inverseSquare * Rb6)))));
			denominator = 1d + inverseSquare * (Sb1 + inverseSquare * (Sb2 + inverseSquare * (Sb3 + inverseSquare * (Sb4 + inverseSquare * (Sb5 + inverseSquare * (Sb6 + inverseSquare * Sb7))))));
		}

		// Clearing the low 32 bits keeps the sign, the exponent and the top 20 mantissa bits, so
		// truncated*truncated is exact. Since (t - x)(t + x) = t² - x², the two exponentials
		// multiply to exp(-x² - 0.5625 + numerator/denominator), with the large x² part computed
		// without rounding. For x = 3 nothing is cleared and the correction term is 0.
		var truncated = System.BitConverter.Int64BitsToDouble(System.BitConverter.DoubleToInt64Bits(x) & (-4294967296L));

		return System.Math.Exp(-truncated * truncated - 0.5625d) * System.Math.Exp((truncated - x) * (truncated + x) + numerator / denominator) / x;
	}
}
}
