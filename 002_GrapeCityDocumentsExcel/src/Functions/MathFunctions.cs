/*
 * Implements worksheet math functions, from QUOTIENT to CSCH, as classes built on NumberFunction,
 * TextFunction or ValueFunction. Each constructor registers the function name and declares its
 * parameter shapes. Each evaluate method reads its arguments through the evaluation context and
 * reports a failure by setting ctx.Error and returning 0, an empty string or null, so callers have
 * to check ctx.Error as well as the value. The volatile random functions draw from RandomSource.
 * ACOT, COT, COTH and CSC build a ParamList and evaluate ATAN, TAN, TANH or SIN through those
 * classes, and SUBTOTAL rewrites its references in two passes before passing them to shared
 * aggregate helpers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rnx = System.Math;

namespace GrapeCity.Documents.Excel.Functions
{
	/// <summary>
	/// QUOTIENT
	/// </summary>
	internal class QuotientFunction : NumberFunction
	{
		#region Constructor

		public QuotientFunction()
			: base(new string[] { "QUOTIENT" })
		{
			RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number) });
		}
		#endregion

		/// <summary>
		/// Both operands must pass IntegerHelpers.IsScalarCell before either one is evaluated;
		/// otherwise the result is #VALUE!. The quotient x / y then goes to
		/// NumberConverter.ToIntOrSetError, which gives the integer result and may set #NUM! on
		/// ctx.
		/// </summary>
		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			RangeReference xNum = fe.GetValue(ctx, 0);
			RangeReference yNum = fe.GetValue(ctx, 1);
			if (!IntegerHelpers.IsScalarCell(xNum) || !IntegerHelpers.IsScalarCell(yNum))
			{
				ctx.Error = CalcError.Value;
				return 0;
			}
			double x = xNum.EvaluateNumber(ctx);
			double y = yNum.EvaluateNumber(ctx);
			// The error is checked once, after both reads, so an error from either operand stops
			// evaluation before the division and before the zero-divisor test.
			if (ctx.Error != CalcError.None) return 0;
			if (y == 0D)
			{
				ctx.Error = CalcError.Div0;
				return 0;
			}
			return NumberConverter.ToIntOrSetError(x / y, ctx, CalcError.Num);
		}
	}

	/// <summary>
	/// RADIANS
	/// </summary>
	internal class RadiansFunction : NumberFunction
	{
		#region Constructor

		public RadiansFunction()
			: base(new string[] { "RADIANS" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
		}
		#endregion

		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			double dAngle = fe.GetNumber(ctx, 0);
			// Degrees are scaled by π/180. For example, 180 gives π and 90 gives π/2.
			return Rnx.PI * dAngle / 180D;
		}
	}

	/// <summary>
	/// RANDBETWEEN
	/// </summary>
	internal class RandBetweenFunction : NumberFunction
	{
		#region Constructor

		public RandBetweenFunction()
			: base(new string[] { "RANDBETWEEN" })
		{
			RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number) });
			// Marked volatile, like RAND and RANDARRAY, because the result depends on a fresh
			// random draw and not only on the inputs.
			IsVolatile2 = true;
		}
		#endregion

		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			double min = IntegerHelpers.GetNumberFromCell(ctx, fe, 0);
			double max = IntegerHelpers.GetNumberFromCell(ctx, fe, 1);
			if (ctx.Error != CalcError.None) return 0;
			// Bounds are compared before any rounding, so RANDBETWEEN(5, 3) gives #NUM! even
			// though rounding could have brought them closer together.
			if (max < min)
			{
				ctx.Error = CalcError.Num;
				return 0;
			}
			{
				// The lower bound is rounded up and the upper bound rounded down to get the
				// integer range. If no integer lies between them, max is raised to min. For
				// example, min 2.3 and max 2.7 give ceiling 3, which is greater than 2.7, so max
				// becomes 3 and the draw Floor(r * 1 + 3) always returns 3.
				min = Rnx.Ceiling(min);
				if (min > max)
					max = min;
				else
					max = Rnx.Floor(max);

				// Floor over max - min + 1 equal slots gives every integer in [min, max] the same
				// chance.
				return Rnx.Floor(RandomSource.GetRandom().NextDouble() * (max - min + 1) + min);
			}
		}
	}

	/// <summary>
	/// RAND
	/// </summary>
	internal class RandFunction : NumberFunction
	{
		#region Constructor

		public RandFunction()
			: base(new string[] { "RAND" })
		{
			IsVolatile2 = true;
		}
		#endregion

		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			// NextDouble returns a value in [0, 1). The function takes no arguments, so nothing is
			// read from fe.
			return RandomSource.GetRandom().NextDouble();
		}
	}

	/// <summary>
	/// RANDARRAY
	/// </summary>
	internal class RandArrayFunction : ValueFunction
	{
		#region Constructor

		public RandArrayFunction()
			: base(new string[] { "RANDARRAY" })
		{
			RequiredArguments = new ParameterList(new ParameterDescriptor[] {
				new ParameterDescriptor(ExpectedValueTypes.Number, 1, false, false),//rows
				new ParameterDescriptor(ExpectedValueTypes.Number, 1, false, false),//columns
				new ParameterDescriptor(ExpectedValueTypes.Number, 0, false, false),//min
				new ParameterDescriptor(ExpectedValueTypes.Number, 1, false, false),//max
				new ParameterDescriptor(ExpectedValueTypes.Logical),//whole_number
			});
			// AcceptsBlanks lets empty arguments through to evaluation, where the trailing
			// parameters can be left out.
			AcceptsBlanks = true;
			IsVolatile2 = true;
		}
		#endregion

		public override RangeReference Evaluate2(ICalcState ctx, IEvaluationContext fe)
		{
			// Rows and columns are converted to integers with #NUM! as the conversion error. The
			// three checks that follow use the converted counts and the raw min and max.
			int rows = NumberConverter.ToIntOrSetError(fe.GetNumber(ctx, 0), ctx, CalcError.Num);//rows
			int columns = NumberConverter.ToIntOrSetError(fe.GetNumber(ctx, 1), ctx, CalcError.Num);//columns
			double min = fe.GetNumber(ctx, 2);//min
			double max = fe.GetNumber(ctx, 3);//max
			bool bWholeNumber = fe.GetFlag(ctx, 4);//whole_number
			// Negative sizes give #VALUE!, a zero size gives #CALC!, and min above max gives
			// #VALUE!. When min equals max, every cell gets min, because max - min is 0.
			if (rows < 0 || columns < 0)
			{
				ctx.Error = CalcError.Value;
				return null;
			}
			if (rows == 0 || columns == 0)
			{
				ctx.Error = CalcError.Calc;
				return null;
			}
			if (min > max)
			{
				ctx.Error = CalcError.Value;
				return null;
			}

			int lRow = rows;
			int lColumn = columns;
			CalcValue f = default(CalcValue);//empty cell
			// The grid is prefilled with the default (empty) CalcValue. The nested loops then
			// overwrite every cell, so no empty value is left in the result.
			CellGrid3 ca = new CellGrid3(lRow, lColumn, f, ZOrderMode.Default, PoolMode.None);
			for (int i = 0; i < rows; i++)
			{
				for (int j = 0; j < columns; j++)
				{
					// The continuous case scales NextDouble into [min, max). For example, min 10
					// and max 20 with a draw of 0.25 give 12.5.
					double val = min + RandomSource.GetRandom().NextDouble() * (max - min);
					if(bWholeNumber)
					{
						// In the whole-number case a second random draw replaces the continuous
						// value. It is floored over max - min + 1 equal slots. For example, min 1
						// and max 6 map r * 6 + 1 onto [1, 7), which floors to 1 through 6.
						val = NumberConverter.ToIntOrSetError(Rnx.Floor(min + RandomSource.GetRandom().NextDouble() * (max - min + 1)), ctx, CalcError.Num);
					}
					ca[i, j] = new CalcValue() { Number = val };
				}
			}
			// The filled grid is handed to a CellRange4 through OnSetArea, so the function returns
			// an array-shaped range reference instead of a scalar.
			CellRange4 matrix = new CellRange4(ctx.Options, true);
			matrix.OnSetArea(ca);
			return matrix;
		}
	}

	/// <summary>
	/// ROMAN
	/// </summary>
	internal class RomanFunction : TextFunction
	{
		#region Constructor

		public RomanFunction()
			: base(new string[] { "ROMAN" })
		{
			RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Element, null, false, false) });
		}
		#endregion

		public override string EvaluateText(ICalcState ctx, IEvaluationContext fe)
		{
			// The number argument goes through ToInt32Checked using a copy of the current error.
			// Any conversion error is written back, and the function returns an empty string.
			CalcError err = ctx.Error;
			double iNum = IntegerHelpers.ToInt32Checked(ref err, fe.GetNumber(ctx, 0));
			if (err != CalcError.None)
			{
				ctx.Error = err;
				return string.Empty;
			}
			// The form argument is optional. When it is absent the mode stays 0. Logical TRUE maps
			// to 0 and FALSE maps to 4. Any other value is converted with ToInt64Checked, and a
			// failure ends with an empty string.
			RangeReference form = fe.GetValue(ctx, 1);
			long iMode = 0;
			if (form != null)
			{
				CalcValue arg = form.Evaluate(ctx);
				if (arg.Kind == CellValueType2.Logical)
				{
					iMode = arg.Logical ? 0 : 4;
				}
				else
				{
					iMode = IntegerHelpers.ToInt64Checked(ref err, form.EvaluateNumber(ctx));
					ctx.Error = err;
					if (ctx.Error != CalcError.None)
					{
						return string.Empty;
					}
				}
			}
			// Only numbers 0 through 3999 and modes 0 through 4 are accepted. A number of 0 passes
			// this check and produces an empty string, because no figure value can be subtracted
			// from it.
			if (iNum < 0 || 3999 < iNum || iMode < 0 || 4 < iMode)
			{
				ctx.Error = CalcError.Value;
				return string.Empty;
			}
			List<char> roman_number = new List<char>();
			// Integer arithmetic in this block is checked, so an overflow throws OverflowException
			// instead of wrapping.
			checked
			{
				int arabic_size = 7;
				// The first seven pairs of IntegerHelpers.RomanNumeralValues are split into a
				// value array and a figure array that share indices. The loop reads even indices
				// as the figures it may repeat, and index i - 1 as the single figure that lies
				// between i - 2 and i.
				int[] arabic_number = IntegerHelpers.RomanNumeralValues.Values.Take(arabic_size).ToArray();
				char[] roman_figure = IntegerHelpers.RomanNumeralValues.Keys.Take(arabic_size).ToArray();
				// The index i steps over the even positions 0, 2, 4 and 6. Each pass emits, in
				// order: a subtractive pair headed by i - 2, at most one i - 1 figure, a
				// subtractive pair headed by i - 1, and then repeated i figures while they still
				// fit.
				for (int i = 0; i < arabic_size; i = i + 2)
				{
					//subtle combination
					if (2 <= i && arabic_number[i - 2] - arabic_number[i] <= iNum)
					{
						int x = i, y = i - 2, j;
						// The loop has an empty body. Its header alone slides x to smaller
						// figures, at most iMode times, while the pair y then x+1 still fits. Mode
						// 0 never slides, which gives the classic pair; higher modes can choose a
						// shorter, less conventional form.
						for (j = 0; j < iMode && x + 1 < arabic_size && arabic_number[y] - arabic_number[x + 1] <= iNum; x++, j++)
						{
							//If you can use the advanced rule, calculate the next value in advance
						}
						roman_number.Add(roman_figure[x]);
						roman_number.Add(roman_figure[y]);
						// Adding value[x] and subtracting value[y] removes the pair's net value
						// from the remaining number. Because of the fit test above, the remaining
						// number cannot drop below zero.
						iNum = iNum + arabic_number[x] - arabic_number[y];
					}
					// The middle figure at i - 1 is written at most once per pass.
					if (1 <= i && arabic_number[i - 1] <= iNum)
					{
						roman_number.Add(roman_figure[i - 1]);
						iNum = iNum - arabic_number[i - 1];
					}
					// This is the same pair rule with the odd figure i - 1 as the larger member,
					// for remainders just below it.
					if (1 <= i && arabic_number[i - 1] - arabic_number[i] <= iNum)
					{
						int x = i, y = i - 1, j;
						for (j = 0; j < iMode && x + 1 < arabic_size && arabic_number[y] - arabic_number[x + 1] <= iNum; x++, j++)
						{
							//If you can use the advanced rule, calculate the next value in advance
						}
						roman_number.Add(roman_figure[x]);
						roman_number.Add(roman_figure[y]);
						iNum = iNum + arabic_number[x] - arabic_number[y];
					}
					// Whatever is left at this level is written as repeats of figure i until it no
					// longer fits.
					while (arabic_number[i] <= iNum)
					{
						roman_number.Add(roman_figure[i]);
						iNum = iNum - arabic_number[i];
					}
				}
			}
			return new string(roman_number.ToArray());
		}
	}

	/// <summary>
	/// ROUNDDOWN
	/// </summary>
	internal class RoundDownFunction : NumberFunction
	{
		#region Constructor

		public RoundDownFunction()
			: base(new string[] { "ROUNDDOWN" })
		{
			RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number) });
		}
		#endregion

		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			double n = fe.GetNumber(ctx, 0);
			double dDigits = fe.GetNumber(ctx, 1);
			// Truncating toward zero is handled in DateFunctions.RoundDown, which receives ctx so
			// it can report its own errors.
			return DateFunctions.RoundDown(n, dDigits, ctx);
		}
	}

	/// <summary>
	/// ROUND
	/// </summary>
	internal class RoundFunction : NumberFunction
	{
		#region Constructor

		public RoundFunction()
			: base(new string[] { "ROUND" })
		{
			RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number) });
		}
		#endregion

		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			double num = fe.GetNumber(ctx, 0);
			double dDigits = fe.GetNumber(ctx, 1);
			// A digit count above 2147483637 returns 0 without setting an error, before the
			// integer conversion is attempted.
			if (dDigits > 2147483637D)
				return 0;
			CalcError err = ctx.Error;
			int iDigits = IntegerHelpers.ToInt32Checked(ref err, dDigits);
			if (err != CalcError.None)
			{
				ctx.Error = err;
				return 0;
			}
			// A request for more than 15 digits returns the number unchanged. This also keeps the
			// count within the 0–15 range that Math.Round with a digit count accepts.
			if (iDigits > 15)
				return num;
			// The value passes through MathHelpers.RoundTo15Digits before the requested rounding
			// is applied.
			num = MathHelpers.RoundTo15Digits(num);
			if (dDigits >= 0)
			{
				return RoundHalfAwayFromZero(num, iDigits);
			}
			else
			{
				// Negative digit counts divide by the power of ten, round to an integer away from
				// zero, and multiply back. For example, ROUND(1250, -2) gives 1250 / 100 = 12.5,
				// which rounds to 13 and then becomes 1300.
				double d1 = MathHelpers.PowerOfTen(Rnx.Abs(iDigits));
				num = num / d1;
				num = Rnx.Round(num, 0, MidpointRounding.AwayFromZero);
				return num *= d1;
			}
		}

		/// <summary>
		/// TryClipNonFinite does the rounding in most cases. Math.Round with
		/// MidpointRounding.AwayFromZero runs only when the shifted exponent would leave the ±292
		/// window, and the caller keeps iDigits between 0 and 15 for that call.
		/// </summary>
		internal static double RoundHalfAwayFromZero(double num, int iDigits)
		{
			double fbitsCC = 0;
			if (TryClipNonFinite(num, iDigits, ref fbitsCC))
				return fbitsCC;

			return Rnx.Round(num, iDigits, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// NaN and infinities are returned as they are. Other values are rounded as a positive
		/// magnitude and the sign is put back afterwards, so midpoints move away from zero on both
		/// sides.
		/// </summary>
		private static bool TryClipNonFinite(double a, int digits, ref double fbits)
		{
			if (double.IsNaN(a) || double.IsInfinity(a))
			{
				fbits = a;
				return true;
			}
			var neg = a < 0;
			a = neg ? -a : a;
			if (digits == 0)
			{
				a = Rnx.Round(a, MidpointRounding.AwayFromZero);
				fbits = neg ? -a : a;
				return true;
			}

			// The value is shifted by rewriting the exponent of its invariant-culture text instead
			// of multiplying by a power of ten. The rounding then acts on the decimal digits as
			// printed. For example, 2.675 with 2 digits has no 'E', so newexp is 2; "2.675E2"
			// parses to 267.5, which rounds to 268.
			var s = a.ToString(CultureInfo.InvariantCulture).Split('E');
			var newexp = s.Length >= 2 ? Convert.ToInt32(s[1], CultureInfo.InvariantCulture) + digits : digits;
			// A shifted exponent beyond ±292 returns false, leaving the caller to round with
			// Math.Round. For example, 1E-300 with 2 digits gives newexp -298, which takes this
			// path.
			if (newexp > 292 || newexp < -292) // double.MaxValue is 10^308
				return false;
			a = Convert.ToDouble(s[0] + "E" + Convert.ToString(newexp, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
			a = Rnx.Round(a, MidpointRounding.AwayFromZero);
			a = neg ? -a : a;
			// The rounded integer is printed again, and its exponent is lowered by digits to undo
			// the shift. Continuing the example, "268" becomes "268E-2", which is 2.68.
			s = a.ToString(CultureInfo.InvariantCulture).Split('E');
			fbits = Convert.ToDouble(s[0] + "E" + Convert.ToString(s.Length >= 2 ? Convert.ToInt32(s[1], CultureInfo.InvariantCulture) - digits : -digits, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
			return true;
		}
	}

	/// <summary>
	/// ROUNDUP
	/// </summary>
	internal class RoundUpFunction : NumberFunction
	{
		#region Constructor

		public RoundUpFunction()
			: base(new string[] { "ROUNDUP" })
		{
			RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number) });
		}
		#endregion

		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			double n = fe.GetNumber(ctx, 0);
			double dDigits = fe.GetNumber(ctx, 1);
			// Rounding away from zero is handled in DateFunctions.RoundUp, which receives ctx for
			// error reporting.
			return DateFunctions.RoundUp(n, dDigits, ctx);
		}
	}

	/// <summary>
	/// SERIESSUM
	/// </summary>
	internal class SeriesSumFunction : NumberFunction
	{
		#region Constructor

		public SeriesSumFunction()
			: base(new string[] { "SERIESSUM" })
		{
			RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Value) });
		}
		#endregion

		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			// x, n and m are each read with GetNumberFromCell. ctx.Error is checked once after all
			// three, so any of them can stop evaluation.
			double x = IntegerHelpers.GetNumberFromCell(ctx, fe, 0);
			double n = IntegerHelpers.GetNumberFromCell(ctx, fe, 1);
			double m = IntegerHelpers.GetNumberFromCell(ctx, fe, 2);
			if (ctx.Error != CalcError.None) return 0;

			//If x is 0 and n is negative, a zero-division error occurs
			if (x == 0)
			{
				if (n <= 0)
					ctx.Error = CalcError.Num;
				return 0;
			}

			//Third argument is an array or cell reference（1-dimensional)
			//If the array is a cell or a row or a column, the array is not fixed
			RangeReference coefficients = fe.GetValue(ctx, 3);
			// A missing coefficient argument throws ArgumentException instead of setting an error
			// value. A reference made of more than one area gives #VALUE!.
			if (coefficients == null) throw new ArgumentException("coefficients");
			if (coefficients.Kind == OperandKind.Reference && 1 < coefficients.AreaCount)
			{
				ctx.Error = CalcError.Value;
				return 0;
			}

			double dSum = 0;
			// When IsSingleCell is true, the coefficients are walked with Prepare and the
			// IsEmpty() loop. The value at position i is multiplied by x raised to n + i * m. For
			// example, x 2, n 1, m 1 and coefficients {1, 2, 3} give 1*2 + 2*4 + 3*8 = 34.
			if (coefficients.IsSingleCell)
			{
				coefficients.Prepare();
				int i = 0;
				while (coefficients.IsEmpty())
				{
					if (coefficients.ValueType == CellValueType2.Empty) continue;
					CalcError err2 = ctx.Error;
					if (!MathHelpers.TryGetDoubleArgument(ref err2, coefficients, out var fResult))
					{
						if (err2 == CalcError.None)
							err2 = CalcError.Value;
						ctx.Error = err2;
						return 0;
					}
					dSum += fResult * Rnx.Pow(x, n + i * m);
					++i;
				}
			}
			else
			{
				// In the other branch there is a single coefficient. Empty returns 0; otherwise
				// the result is coefficient * x^n. A failed conversion keeps any error it reported
				// and otherwise uses #VALUE!.
				if (coefficients.ValueType == CellValueType2.Empty)
					return 0;
				CalcError err = ctx.Error;
				if (!MathHelpers.TryGetDoubleArgument(ref err, coefficients, out var fResult))
				{
					if (err == CalcError.None)
						err = CalcError.Value;
					ctx.Error = err;
					return 0;
				}
				dSum += fResult * Rnx.Pow(x, n);
			}

			// An overflowing or undefined power sum becomes #NUM!, unless an earlier error is
			// already set on ctx.
			if (Double.IsNaN(dSum) || Double.IsInfinity(dSum))
			{
				if (ctx.Error == CalcError.None)
					ctx.Error = CalcError.Num;
				return 0;
			}
			return dSum;
		}
	}

	/// <summary>
	/// SIGN
	/// </summary>
	internal class SignFunction : NumberFunction
	{
		#region Constructor

		public SignFunction()
			: base(new string[] { "SIGN" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
		}
		#endregion
		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			return Math.Sign(fe.GetNumber(ctx, 0));
		}
	}

	/// <summary>
	/// SIN
	/// </summary>
	internal class SinFunction : NumberFunction
	{
		#region Constructor

		public SinFunction()
			: base(new string[] { "SIN" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
		}
		#endregion

		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			double dNumber = fe.GetNumber(ctx, 0);

			// Inputs with magnitude 2^27 (134217728) or more are rejected with #NUM!. An error
			// that is already set is not overwritten.
			if (Rnx.Abs(dNumber) < 134217728D)
			{
				dNumber = Rnx.Sin(dNumber);
				// Results smaller in magnitude than the smallest normal double are flushed to 0,
				// so values near multiples of π do not come back as subnormal noise.
				return Rnx.Abs(dNumber) >= 2.2250738585072014E-308 ? dNumber : 0;
			}
			else
			{ //loss of precision threshold overstepped
				if (ctx.Error == CalcError.None)
					ctx.Error = CalcError.Num; //loss of precision due to extreme value
				return 0;
			}
		}
	}

	/// <summary>
	/// SINH
	/// </summary>
	internal class SinhFunction : NumberFunction
	{
		#region Constructor

		public SinhFunction()
			: base(new string[] { "SINH" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
		}
		#endregion

		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			// Large inputs make Math.Sinh overflow to infinity, and the check below turns that
			// into #NUM! while keeping any earlier error.
			double n = Rnx.Sinh(fe.GetNumber(ctx, 0));
			if (Double.IsNaN(n) || Double.IsInfinity(n))
			{
				if (ctx.Error == CalcError.None)
					ctx.Error = CalcError.Num;
				return 0;
			}
			return n;
		}
	}

	/// <summary>
	/// SQRT
	/// </summary>
	internal class SqrtFunction : NumberFunction
	{
		#region Constructor

		public SqrtFunction()
			: base(new string[] { "SQRT" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
		}
		#endregion

		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			double dNumber = fe.GetNumber(ctx, 0);
			// Negative inputs give #NUM! because the square root of a negative number is not real
			// here. SQRT(0) returns 0.
			if (dNumber < 0)
			{
				ctx.Error = CalcError.Num;
				return 0;
			}
			return Rnx.Sqrt(dNumber);
		}
	}

	/// <summary>
	/// SQRTPI
	/// </summary>
	internal class SqrtPiFunction : NumberFunction
	{
		#region Constructor

		public SqrtPiFunction()
			: base(new string[] { "SQRTPI" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
		}
		#endregion

		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			// Unlike SQRT, the argument is read with GetNumberFromCell, and any error it sets ends
			// evaluation before the sign test. SQRTPI(1) returns √π, about 1.7725.
			double dNumber = IntegerHelpers.GetNumberFromCell(ctx, fe, 0);
			if (ctx.Error != CalcError.None) return 0;

			if (dNumber < 0)
			{
				ctx.Error = CalcError.Num;
				return 0;
			}
			return Rnx.Sqrt(dNumber * Rnx.PI);
		}
	}

	/// <summary>
	/// SUBTOTAL
	/// </summary>
	internal class SubtotalFunction : NumberFunction
	{
		#region Constructor

		public SubtotalFunction()
			: base(new string[] { "SUBTOTAL" })
		{
			RequiredArguments = new ParameterList(new[] { ExpectedValueTypes.Number });
			RepeatedArguments = new ParameterList(new[] { ExpectedValueTypes.Value });
		}
		#endregion

		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			// Function codes above 100 set the flag that makes CollectSubtotalRanges remove extra
			// rows. Codes 1–11 remove them only on protected sheets.
			double dFunctionType = fe.GetNumber(ctx, 0);
			RangeReference[] args = fe.GetValues(ctx, 1);
			// The reference passes run in this order: the first splits references around each
			// sheet's union ranges, and the second drops non-reference arguments by failing. A
			// null result means some argument was not a reference, which becomes #VALUE!.
			args = ResolveVisibleRanges(ctx, args);
			args = CollectSubtotalRanges(ctx, args, dFunctionType > 100);
			if (args == null)
			{
				ctx.Error = CalcError.Value;
				return 0;
			}
			// The local err collects failures from the err-based aggregate helpers and is copied
			// to ctx only when it is set. The COUNT and COUNTA helpers take ctx directly instead.
			var err = CalcError.None;
			double r = 0;//result
			// Each code and its 100-offset partner dispatch to the same aggregate. Any other
			// integer sets #VALUE! through err and returns 0.
			switch (NumberConverter.ToIntOrSetError(dFunctionType, ctx, CalcError.Num))
			{
				case 1://AVERAGE
				case 101://AVERAGE
					r = AverageFunction.ComputeAverage(ref err, args);
					break;
				case 2://COUNT
				case 102://COUNT
					r = CountNumbers.CountNumericValues(ctx, args);
					break;
				case 3://COUNTA
				case 103://COUNTA
					r = CountNonEmpty.CountNonEmptyValues(ctx, args);
					break;
				case 4://MAX
				case 104://MAX
					r = MaxFunction.ComputeMax(ref err, args);
					break;
				case 5://MIN
				case 105://MIN
					r = MinFunction.ComputeMin(ref err, args);
					break;
				case 6://PRODUCT
				case 106://PRODUCT
					r = ProductFunction.ComputeProduct(ctx, ref err, args);
					break;
				case 7://STDEV
				case 107://STDEV
					r = StdDevFunction.ComputeStdDev(ref err, args);
					break;
				case 8://STDEVP
				case 108://STDEVP
					r = PopulationStdevFunction.ComputePopulationStdev(ref err, args);
					break;
				case 9://SUM
				case 109://SUM
					r = SumFunction.ComputeSum(ref err, args, false);
					break;
				case 10://VAR
				case 110://VAR
					r = VarianceFunction.ComputeSampleVariance(ref err, args);
					break;
				case 11://VARP
				case 111://VARP
					r = MathHelper.ComputeVarP(ref err, args, true, true);
					break;
				default:
					err = CalcError.Value;
					break;
			}
			if (err != CalcError.None)
			{
				ctx.Error = err;
			}
			return r;
		}

		#region Private Methods
		/// <summary>
		/// Return an array with references expanded
		/// </summary>
		/// <param name="ctx">The context</param>
		/// <param name="args">Target array</param>
		/// <returns>The array with references expanded</returns>
		public static RangeReference[] ResolveVisibleRanges(ICalcState ctx, RangeReference[] args)
		{
			// Null and non-reference arguments are passed through unchanged. For each area of a
			// reference, the absolute rectangle is built, and whatever sheet.GetUnionRange reports
			// for it is removed. If no area of the reference overlapped a union range, the
			// original reference is kept as it is.
			List<RangeReference> flst = new List<RangeReference>();
			foreach (RangeReference f in args)
			{
				if (f == null || f.Kind != OperandKind.Reference)
				{
					flst.Add(f);
					continue;
				}
				var srLst = new List<string>();
				var recalcMapList = new List<CalcOperand>();
				bool bResExpandRef = false;
				foreach (CellReference addr in f.Cells)
				{
					IWorksheet3 sheet;
					int x1, y1, x2, y2;
					ResolveReference(ctx, addr, out sheet, out x1, out y1, out x2, out y2);
					// CellRange5 takes the start row and column followed by counts. For example,
					// rows 3..7 and columns 2..4 give (3, 2, 5, 3).
					var range = new CellRange5(x1, y1, x2 - x1 + 1, y2 - y1 + 1);
					CalcOperand refMap = new CalcOperand();
					refMap.Add(range);

					CalcOperand refList = sheet.GetUnionRange(range);
					if (refList != null && !refList.IsEmpty)
					{
						refMap.Remove(refList);
						bResExpandRef = true;
					}
					// An area that was fully removed leaves refMap empty and is not recorded, so
					// it contributes nothing once the reference is rebuilt.
					if (!refMap.IsEmpty)
					{
						recalcMapList.Add(refMap);
						srLst.Add(sheet.Name);
					}
				}
				if (!bResExpandRef)
				{
					flst.Add(f);
				}
				else
				{
					// srLst and recalcMapList are filled together, so index i matches each
					// remaining region with its sheet name.
					for (int i = 0; i < recalcMapList.Count; i++)
					{
						foreach (CellRun relation in recalcMapList[i])
						{
							foreach (IndexSpan p2 in relation.Items)
							{
								// A CellRun gives the column span and each IndexSpan gives a row
								// span, both with exclusive ends. For this reason End - 1 becomes
								// the inclusive end row or column.
								var srAddr = new CellReference
								{
									Flags = CellReferenceFlags.Row | CellReferenceFlags.Column | CellReferenceFlags.Range,
									SheetName = srLst[i],
									StartRow = p2.Min,
									StartColumn = relation.Start,
									EndRow = p2.End - 1,
									EndColumn = relation.End - 1
								};
								// Each rebuilt piece gets ctx.Options as its owner and is turned
								// into a range before it is added.
								RangeReference f2 = ctx.Sheet.Workbook.GetRangeReference(srAddr, false);
								f2.Owner = ctx.Options;
								f2.ToRange(true);
								flst.Add(f2);
							}
						}
					}
				}
			}
			return flst.ToArray();
		}

		/// <summary>
		/// Return an array with cell or reference values adjusted
		/// </summary>
		/// <param name="ctx">The context</param>
		/// <param name="args">Target array</param>
		/// <param name="bAndSubtotalResult">
		/// Determines to exclude cells or references containing subtotal results from the target array
		/// <para>Do not exclude if False</para>
		/// </param>
		/// <returns>The array whose cell or reference values are adjusted</returns>
		public static RangeReference[] CollectSubtotalRanges(ICalcState ctx, RangeReference[] args, bool bAndSubtotalResult)
		{
			// Null arguments are skipped. The first non-reference argument makes the whole call
			// return null, which SUBTOTAL reports as #VALUE!.
			var flst = new List<RangeReference>();
			foreach (RangeReference f in args)
			{
				if (f == null) continue;
				if (f.Kind != OperandKind.Reference)
				{
					return null;
				}
				foreach (CellReference addr in f.Cells)
				{
					IWorksheet3 sheet; int x1, y1, x2, y2;
					ResolveReference(ctx, addr, out sheet, out x1, out y1, out x2, out y2);
					var intervaList = new CellRefSet();
					// The rows of each area are stored as a span. For example, rows 3..7 become
					// Min 3 and Count 5.
					intervaList.Add(new IndexSpan { Min = x1, Count = x2 - x1 + 1 }, true);
					// When rows are being excluded, or the sheet is protected, the row set from
					// sheet.GetPageSetup() is taken out of the span. This can split one area into
					// several row runs.
					if (bAndSubtotalResult || sheet.IsProtected())
					{
						CellRefSet intervaList2 = sheet.GetPageSetup();
						if (intervaList2 != null)
							intervaList.Remove(intervaList2);
					}

					// Each remaining row run becomes its own reference over the area's original
					// columns y1..y2. An area whose rows were all removed produces no reference.
					if (intervaList.Count > 0)
					{
						foreach (IndexSpan item in intervaList)
						{
							var srAddr = new CellReference
							{
								Flags = CellReferenceFlags.Row | CellReferenceFlags.Column | CellReferenceFlags.Range,
								SheetName = sheet.Name,
								StartRow = item.Min,
								StartColumn = y1,
								EndRow = item.End - 1,
								EndColumn = y2
							};
							RangeReference f2 = ctx.Sheet.Workbook.GetRangeReference(srAddr, false);
							f2.Owner = ctx.Options;
							f2.ToRange(true);
							flst.Add(f2);
						}
					}
				}
			}
			return flst.ToArray();
		}

		/// <summary>
		/// Resolves a reference to its sheet and absolute bounds
		/// </summary>
		public static void ResolveReference(ICalcState ctx, CellReference addr, out IWorksheet3 sheet, out int x1, out int y1, out int x2, out int y2)
		{
			// Relative row parts are offset by ctx.Column and relative column parts by ctx.Depth;
			// absolute parts are used as they are. For example, a relative start row 2 with
			// ctx.Column 5 resolves to row 7.
			x1 = addr.IsRowRelative ? addr.StartRow + ctx.Column : addr.StartRow;
			y1 = addr.IsColumnRelative ? addr.StartColumn + ctx.Depth : addr.StartColumn;
			if (addr.IsRange)
			{
				x2 = addr.IsLastRowRelative ? addr.EndRow + ctx.Column : addr.EndRow;
				y2 = addr.IsLastColumnRelative ? addr.EndColumn + ctx.Depth : addr.EndColumn;
			}
			else
			{
				// A reference to a single cell gets a range of one row by one column.
				x2 = x1;
				y2 = y1;
			}
			// A named sheet is looked up in SheetsByName. Without a name, the sheet of the current
			// calculation is used.
			sheet = addr.SheetName != null ? ctx.Sheet.Workbook.SheetsByName[addr.SheetName] : ctx.Sheet;
		}
		#endregion
	}

	/// <summary>
	/// SUMSQ
	/// </summary>
	internal class SumSqFunction : NumberFunction
	{
		#region Constructor

		public SumSqFunction()
			: base(new string[] { "SUMSQ" })
		{
			RepeatedArguments = new ParameterList(new[] { ExpectedValueTypes.Value });
		}
		#endregion

		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			// The repeated arguments are read as one nested group, and Depth is their count. An
			// empty group throws ArgumentException instead of returning 0.
			IEvaluationContext fcInfo = fe.Nest(0);
			if (fcInfo.Depth < 1) throw new ArgumentException("valueArray");
			double dSum = 0;
			for (int i = 0; i < fcInfo.Depth; i++)
			{
				RangeReference f = fcInfo.GetValue(ctx, i);
				// Multi-value arguments add the square of each number. The first error value ends
				// evaluation with that error, and text, logical and empty values are skipped. For
				// example, {3, 4} gives 25.
				if (f.IsSingleCell)
				{
					f.Prepare();
					while (f.IsEmpty())
					{
						CalcValue arg = f.GetValue();
						if (arg.RawKind == CellValueType2.Number)
						{
							dSum += arg.Number * arg.Number;
						}
						else if (arg.RawKind == CellValueType2.Error)
						{
							ctx.Error = arg.Error;
							return 0;
						}
						//Ignored when other strings or other values are included
					}
				}
				else
				{
					// A single-value argument is squared only when it is not empty. A failed
					// conversion keeps the error it reported, or otherwise uses #VALUE!.
					double dVal;
					CalcError err = ctx.Error;
					if (f.ValueType != CellValueType2.Empty)
					{
						if (!MathHelpers.TryGetDoubleArgument(ref err, f, out dVal))
						{
							if (err == CalcError.None)
								err = CalcError.Value;
							ctx.Error = err;
							return 0;
						}
						dSum += dVal * dVal;
					}
				}
			}//for i
			return dSum;
		}
	}

	/// <summary>
	/// SUMX2MY2
	/// </summary>
	internal class SumX2MY2Function : NumberFunction
	{
		#region Constructor

		public SumX2MY2Function()
			: base(new string[] { "SUMX2MY2" })
		{
			RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value) });
			AcceptsBlanks = true;
		}
		#endregion

		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			// Null arguments throw. Arguments with more than one area give #VALUE!. Different
			// element counts give #N/A; only the counts are compared, so a 2x3 array and a 3x2
			// array are paired element by element.
			RangeReference ajaArg = fe.GetValue(ctx, 0);
			RangeReference akaArg = fe.GetValue(ctx, 1);
			double dSum = 0;
			double dA;
			double dK;
			if (ajaArg == null || akaArg == null)
				throw new ArgumentException("arrayX or arrayY");
			if (ajaArg.AreaCount > 1 || akaArg.AreaCount > 1)
			{
				ctx.Error = CalcError.Value;
				return 0;
			}
			if (ajaArg.RowCount * ajaArg.ColumnCount != akaArg.RowCount * akaArg.ColumnCount)
			{
				ctx.Error = CalcError.NA;
				return 0;
			}

			if (ajaArg.IsSingleCell)
			{
				ajaArg.Prepare();
				akaArg.Prepare();
				// Both arguments are walked together while both report another value. Only pairs
				// of numbers contribute a² − k². For example, {2, 3} and {1, 1} give 3 + 8 = 11.
				while (ajaArg.IsEmpty() && akaArg.IsEmpty())
				{
					CalcValue ajaValue = ajaArg.GetValue();
					CalcValue akaValue = akaArg.GetValue();
					if (ajaValue.RawKind == CellValueType2.Number
						&& akaValue.RawKind == CellValueType2.Number)
					{
						dA = ajaValue.Number;
						dK = akaValue.Number;
						dSum += dA * dA - dK * dK;
					}
					else if (ajaValue.RawKind == CellValueType2.Error)
					{
						ctx.Error = ajaValue.Error;
						return 0;
					}
					else if (akaValue.RawKind == CellValueType2.Error)
					{
						ctx.Error = akaValue.Error;
						return 0;
					}
					//Other than the numbers are ignored
					else if(akaValue.RawKind == CellValueType2.Empty)
					{
						ctx.Error = CalcError.Div0;
						return 0;
					}
				}//while
			}
			else
			{
				CalcError err = ctx.Error;
				// For single values, empty, logical or text arguments on either side give #VALUE!
				// before numeric conversion is tried.
				if (ajaArg.ValueType == CellValueType2.Empty || ajaArg.ValueType == CellValueType2.Logical || ajaArg.ValueType == CellValueType2.Text || ajaArg.AreaCount > 1)
				{
					ctx.Error = CalcError.Value;
					return 0;
				}
				if (akaArg.ValueType == CellValueType2.Empty || akaArg.ValueType == CellValueType2.Logical || akaArg.ValueType == CellValueType2.Text || akaArg.AreaCount > 1)
				{
					ctx.Error = CalcError.Value;
					return 0;
				}

				if (!MathHelpers.TryGetDoubleArgument(ref err, ajaArg, out dA) || !MathHelpers.TryGetDoubleArgument(ref err, akaArg, out dK))
				{
					if (err == CalcError.None)
						err = CalcError.Value;
					ctx.Error = err;
					return 0;
				}
				dSum += dA * dA - dK * dK;
			}
			return dSum;
		}
	}

	/// <summary>
	/// SUMX2PY2
	/// </summary>
	internal class SumX2PY2Function : NumberFunction
	{
		#region Constructor

		public SumX2PY2Function()
			: base(new string[] { "SUMX2PY2" })
		{
			RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value) });
			AcceptsBlanks = true;
		}
		#endregion

		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			RangeReference ajaArg = fe.GetValue(ctx, 0);
			RangeReference akaArg = fe.GetValue(ctx, 1);
			double dSum = 0;
			double dA;
			double dK;
			// The counters record, per side, how many elements were text or logical. They are used
			// after the loop to detect an argument that holds no numbers of either kind.
			int iTxtCnt1 = 0;
			int iTxtCnt2 = 0;
			int iLogicalCnt1 = 0;
			int iLogicalCnt2 = 0;
			if (ajaArg == null || akaArg == null)
				throw new ArgumentException("arrayX or arrayY");
			if (ajaArg.AreaCount > 1 || akaArg.AreaCount > 1)
			{
				ctx.Error = CalcError.Value;
				return 0;
			}
			if (ajaArg.RowCount * ajaArg.ColumnCount != akaArg.RowCount * akaArg.ColumnCount)
			{
				ctx.Error = CalcError.NA;
				return 0;
			}

			if (ajaArg.IsSingleCell)//Excluding strings and logical values, if either contains the value, ignore optionally
			{
				ajaArg.Prepare();
				akaArg.Prepare();
				// Both arguments are walked together. Numeric pairs add a² + k², errors on the
				// first side take precedence over the second, and an empty value on either side
				// gives #DIV/0!. The else-if chain increments at most one counter per pair, the
				// first that matches in the order shown.
				while (ajaArg.IsEmpty() && akaArg.IsEmpty())
				{
					CalcValue ajaValue = ajaArg.GetValue();
					CalcValue akaValue = akaArg.GetValue();
					if (ajaValue.RawKind == CellValueType2.Number
						&& akaValue.RawKind == CellValueType2.Number)
					{
						dA = ajaValue.Number;
						dK = akaValue.Number;
						dSum += dA * dA + dK * dK;
					}
					else if (ajaValue.RawKind == CellValueType2.Error)
					{
						ctx.Error = ajaValue.Error;
						return 0;
					}
					else if (akaValue.RawKind == CellValueType2.Error)
					{
						ctx.Error = akaValue.Error;
						return 0;
					}
					else if(akaValue.RawKind == CellValueType2.Empty || ajaValue.RawKind == CellValueType2.Empty)
					{
						ctx.Error = CalcError.Div0;
						return 0;
					}
					else if (ajaValue.RawKind == CellValueType2.Text)
					{
						++iTxtCnt1;
					}
					else if (akaValue.RawKind == CellValueType2.Text)
					{
						++iTxtCnt2;
					}
					else if (ajaValue.RawKind == CellValueType2.Logical)
					{
						++iLogicalCnt1;
					}
					else if (akaValue.RawKind == CellValueType2.Logical)
					{
						++iLogicalCnt2;
					}
				}//while
				//Evaluate whether the passed argument contains a string other than a number
				//There were only strings in the excited argument
				int iRgCnt1 = ajaArg.RowCount * ajaArg.ColumnCount;
				int iRgCnt2 = akaArg.RowCount * akaArg.ColumnCount;
				if (iTxtCnt1 == iRgCnt1 || iTxtCnt2 == iRgCnt2
					|| iLogicalCnt1 == iRgCnt1 || iLogicalCnt2 == iRgCnt2)
				{
					ctx.Error = CalcError.Div0;
					return 0;
				}
			}//if ajaArgInRegion
			else
			{
				// For single values the order is: an error on either side returns that error,
				// empty gives #VALUE!, and text or logical gives #DIV/0!. Only then is conversion
				// tried, so SUMX2PY2(3, 4) returns 25.
				if (ajaArg.ValueType == CellValueType2.Error)
				{
					ctx.Error = ajaArg.ErrorValue;
					return 0;
				}
				else if (akaArg.ValueType == CellValueType2.Error)
				{
					ctx.Error = akaArg.ErrorValue;
					return 0;
				}
				else if (ajaArg.ValueType == CellValueType2.Empty ||akaArg.ValueType == CellValueType2.Empty)
				{
					ctx.Error = CalcError.Value;
					return 0;
				}
				else if (ajaArg.ValueType == CellValueType2.Text ||akaArg.ValueType == CellValueType2.Text
					|| ajaArg.ValueType == CellValueType2.Logical ||akaArg.ValueType == CellValueType2.Logical)
				{
					ctx.Error = CalcError.Div0;
					return 0;
				}

				CalcError err = ctx.Error;
				if (!MathHelpers.TryGetDoubleArgument(ref err, ajaArg, out dA) || !MathHelpers.TryGetDoubleArgument(ref err, akaArg, out dK))
				{
					if (err == CalcError.None)
						err = CalcError.Value;
					ctx.Error = err;
					return 0;
				}
				dSum += dA * dA + dK * dK;
			}

			return dSum;
		}
	}

	/// <summary>
	/// SUMXMY2
	/// </summary>
	internal class SumXMY2Function : NumberFunction
	{
		#region Constructor

		public SumXMY2Function()
			: base(new string[] { "SUMXMY2" })
		{
			RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value) });
			AcceptsBlanks = true;
		}
		#endregion

		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			RangeReference ajaArg = fe.GetValue(ctx, 0);
			RangeReference akaArg = fe.GetValue(ctx, 1);
			double dSum = 0;
			double dA;
			double dK;
			int iTxtCnt1 = 0;
			int iTxtCnt2 = 0;
			int iLogicalCnt1 = 0;
			int iLogicalCnt2 = 0;
			if (ajaArg == null || akaArg == null)
				throw new ArgumentException("arrayX or arrayY");
			if (ajaArg.AreaCount > 1 || akaArg.AreaCount > 1)
			{
				ctx.Error = CalcError.Value;
				return 0;
			}
			if (ajaArg.RowCount * ajaArg.ColumnCount != akaArg.RowCount * akaArg.ColumnCount)
			{
				ctx.Error = CalcError.NA;
				return 0;
			}

			if (ajaArg.IsSingleCell)
			{
				ajaArg.Prepare();
				akaArg.Prepare();
				// Like SUMX2PY2, but each numeric pair adds the squared difference. For example,
				// {1, 2} and {3, 5} give 4 + 9 = 13.
				while (ajaArg.IsEmpty() && akaArg.IsEmpty())
				{
					CalcValue ajaValue = ajaArg.GetValue();
					CalcValue akaValue = akaArg.GetValue();
					if (ajaValue.RawKind == CellValueType2.Number
						&& akaValue.RawKind == CellValueType2.Number)
					{
						dA = ajaValue.Number;
						dK = akaValue.Number;
						dSum += (dA - dK) * (dA - dK);
					}
					else if (ajaValue.RawKind == CellValueType2.Error)
					{
						ctx.Error = ajaValue.Error;
						return 0;
					}
					else if (akaValue.RawKind == CellValueType2.Error)
					{
						ctx.Error = akaValue.Error;
						return 0;
					}
					else if(akaValue.RawKind == CellValueType2.Empty || ajaValue.RawKind == CellValueType2.Empty)
					{
						ctx.Error = CalcError.Div0;
						return 0;
					}
					else if (ajaValue.RawKind == CellValueType2.Text)
					{
						++iTxtCnt1;
					}
					else if (akaValue.RawKind == CellValueType2.Text)
					{
						++iTxtCnt2;
					}
					else if (ajaValue.RawKind == CellValueType2.Logical)
					{
						++iLogicalCnt1;
					}
					else if (akaValue.RawKind == CellValueType2.Logical)
					{
						++iLogicalCnt2;
					}
				}//while
				//Evaluate whether the passed argument contains a string other than a number
				//There were only strings in the excited argument
				int iRgCnt1 = ajaArg.RowCount * ajaArg.ColumnCount;
				int iRgCnt2 = akaArg.RowCount * akaArg.ColumnCount;
				if (iTxtCnt1 == iRgCnt1 || iTxtCnt2 == iRgCnt2
					|| iLogicalCnt1 == iRgCnt1 || iLogicalCnt2 == iRgCnt2)
				{
					ctx.Error = CalcError.Div0;
					return 0;
				}
			}//if ajaArgInRegion
			else
			{//If either one is an empty string or a logical value, return an error
				if (ajaArg.ValueType == CellValueType2.Error)
				{
					ctx.Error = ajaArg.ErrorValue;
					return 0;
				}
				else if (akaArg.ValueType == CellValueType2.Error)
				{
					ctx.Error = akaArg.ErrorValue;
					return 0;
				}
				else if (ajaArg.ValueType == CellValueType2.Empty || akaArg.ValueType == CellValueType2.Empty)
				{
					ctx.Error = CalcError.Value;
					return 0;
				}
				else if (ajaArg.ValueType == CellValueType2.Text ||akaArg.ValueType == CellValueType2.Text
					|| ajaArg.ValueType == CellValueType2.Logical ||akaArg.ValueType == CellValueType2.Logical)
				{
					ctx.Error = CalcError.Div0;
					return 0;
				}

				CalcError err = ctx.Error;
				if (!MathHelpers.TryGetDoubleArgument(ref err, ajaArg, out dA) || !MathHelpers.TryGetDoubleArgument(ref err, akaArg, out dK))
				{
					if (err == CalcError.None)
						err = CalcError.Value;
					ctx.Error = err;
					return 0;
				}
				// A single pair contributes its squared difference. For example, 7 and 4 give 9.
				dSum += (dA - dK) * (dA - dK);
			}
			return dSum;
		}
	}

	/// <summary>
	/// TAN
	/// </summary>
	internal class TanFunction : NumberFunction
	{
		#region Constructor

		public TanFunction()
			: base(new string[] { "TAN" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
		}
		#endregion

		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			double dNumber = fe.GetNumber(ctx, 0);

			// This uses the same 2^27 magnitude limit as SIN, with #NUM! beyond it. It is the path
			// COT reaches for large negative inputs.
			if (Rnx.Abs(dNumber) < 134217728D)
			{
				dNumber = Rnx.Tan(dNumber);
				// Results below the smallest normal double in magnitude are flushed to 0, as in
				// SIN.
				return Rnx.Abs(dNumber) >= 2.2250738585072014E-308 ? dNumber : 0;
			}
			else
			{ //loss of precision threshold overstepped
				if (ctx.Error == CalcError.None)
					ctx.Error = CalcError.Num; //loss of precision due to extreme value
				return 0;
			}
		}
	}

	/// <summary>
	/// TANH
	/// </summary>
	internal class TanhFunction : NumberFunction
	{
		#region Constructor

		public TanhFunction()
			: base(new string[] { "TANH" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
		}
		#endregion

		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			// The result stays within [-1, 1], so no overflow check is needed. COTH relies on this
			// helper for its denominator.
			return Rnx.Tanh(fe.GetNumber(ctx, 0));
		}
	}

	/// <summary>
	/// TRUNC
	/// </summary>
	internal class TruncFunction : NumberFunction
	{
		#region Constructor

		public TruncFunction()
			: base(new string[] { "TRUNC" })
		{
			RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 0D, false, false) });
		}
		#endregion

		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			double n = fe.GetNumber(ctx, 0);
			double iDigits = fe.GetNumber(ctx, 1);
			// Digit counts of -309 or less return 0, and counts of 325 or more return n unchanged.
			// For counts in between, n is scaled by a power of ten, cut toward zero with the
			// tolerance-based floor or ceiling, and scaled back.
			if (iDigits <= -309)
			{
				return 0;
			}
			else if (iDigits < 325)
			{
				// The power uses the integer form of the digit count, while the sign tests below
				// use the raw value.
				double dDigits = MathHelpers.PowerOfTen(Rnx.Abs(NumberConverter.ToIntOrSetError(iDigits, ctx, CalcError.Num)));
				if (iDigits < 0)
				{
					n = n / dDigits;
				}
				else
				{
					n = n * dDigits;
				}
				// Negative values are cut with a ceiling and positive values with a floor, so both
				// move toward zero. For example, TRUNC(8.79, 1) gives 87.9 → 87 → 8.7, and
				// TRUNC(-8.79, 0) gives -8.
				if (n < 0)
				{
					n = MathHelpers.CeilingWithTolerance(n);
				}
				else
				{
					n = MathHelpers.FloorWithTolerance(n);
				}
				// The scaling is undone in the opposite direction. For example, TRUNC(1234, -2)
				// gives 12.34 → 12 → 1200.
				if (iDigits < 0)
				{
					n = n * dDigits;
				}
				else
				{
					n = n / dDigits;
				}
				return n;
			}
			//Use double limits
			return n;
		}
	}

    /// <summary>
    /// ACOT
    /// </summary>
    internal class ArcCotFunction : NumberFunction
	{
		#region Constructor
		public ArcCotFunction()
			: base(new string[] { "ACOT" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
		}
		#endregion

		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			// ATAN(1/|x|) is evaluated through a fresh AtanFunction with its own ParamList. A
			// negative x is mirrored to π minus that angle, so results fall in (0, π). For
			// example, ACOT(-1) gives π − π/4 = 3π/4.
			double dValue = fe.GetNumber(ctx, 0);
			var atan = new AtanFunction();
			double res = atan.EvaluateNumber(ctx, new ParamList(fe.CallInfo, atan, new object[] { 1.0 / Rnx.Abs(dValue) }));
			if (dValue < 0)
			{
				return Rnx.PI - res;
			}
			return res;
		}
	}

	/// <summary>
	/// ACOTH
	/// </summary>
	internal class ArcCotHFunction : NumberFunction
	{
		#region Constructor
		public ArcCotHFunction()
			: base(new string[] { "ACOTH" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
		}
		#endregion

		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			// err starts as None, so only a failure reported by AtanhValue for 1/x is copied to
			// ctx.
			CalcError err = CalcError.None;
			double dN = fe.GetNumber(ctx, 0);
			double ret = AtanhFunction.AtanhValue(ref err, 1 / dN);
			if (err != CalcError.None)
				ctx.Error = err;
			return ret;
		}
	}

	/// <summary>
	/// COT
	/// </summary>
	internal class CotFunction : NumberFunction
	{
		#region Constructor
		public CotFunction()
			: base(new string[] { "COT" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
		}
		#endregion

		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			double dValue = fe.GetNumber(ctx, 0);
			// Zero gives #DIV/0!. Only the positive side is limited here, at 2^27; large negative
			// inputs reach TAN's own limit instead.
			if (dValue == 0)
			{
				ctx.Error = CalcError.Div0;
				return 0;
			}
			if (dValue >= Rnx.Pow(2D, 27D))
			{
				ctx.Error = CalcError.Num;
				return 0;
			}
			var tan = new TanFunction();
			// The cotangent is the reciprocal of TAN evaluated through a TanFunction instance. For
			// example, COT(π/4) is about 1.
			return 1 / tan.EvaluateNumber(ctx, new ParamList(fe.CallInfo, tan, new object[] { dValue }));
		}
	}

	/// <summary>
	/// COTH
	/// </summary>
	internal class CotHFunction : NumberFunction
	{
		#region Constructor
		public CotHFunction()
			: base(new string[] { "COTH" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
		}
		#endregion

		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			double dValue = fe.GetNumber(ctx, 0);

			// Zero gives #DIV/0! before TANH is evaluated. An error or a zero from TANH is then
			// checked before the reciprocal is taken.
			if (dValue == 0)
			{
				ctx.Error = CalcError.Div0;
				return 0;
			}
			var tanh = new TanhFunction();
			double d = tanh.EvaluateNumber(ctx, new ParamList(fe.CallInfo, tanh, new object[] { dValue }));
			if (ctx.Error != CalcError.None)
			{
				return 0;
			}
			if (d == 0)
			{
				ctx.Error = CalcError.Div0;
				return 0;
			}
			return 1 / d;
		}
	}

	/// <summary>
	/// CSC
	/// </summary>
	internal class CscFunction : NumberFunction
	{
		#region Constructor
		public CscFunction()
			: base(new string[] { "CSC" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
		}
		#endregion

		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			double dValue = fe.GetNumber(ctx, 0);
			// Positive inputs of 2^27 or more give #NUM! here. SIN applies the same limit to
			// magnitude, which covers negative inputs.
			if (dValue >= Rnx.Pow(2D, 27D))
			{
				ctx.Error = CalcError.Num;
				return 0;
			}
			var sin = new SinFunction();
			double d = sin.EvaluateNumber(ctx, new ParamList(fe.CallInfo, sin, new object[] { dValue }));
			if (ctx.Error != CalcError.None)
			{
				return 0;
			}
			// A zero sine, including one flushed to zero by SIN, gives #DIV/0! instead of an
			// infinite reciprocal. CSC(0) takes this path.
			if (d == 0)
			{
				ctx.Error = CalcError.Div0;
				return 0;
			}
			return 1 / d;
		}
	}

	/// <summary>
	/// CSCH
	/// </summary>
	internal class CscHFunction : NumberFunction
	{
		#region Constructor
		public CscHFunction()
			: base(new string[] { "CSCH" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
		}
		#endregion

		protected override double EvaluateNumber2(ICalcState ctx, IEvaluationContext fe)
		{
			// The reciprocal of Math.Sinh is computed directly. For example, CSCH(1) is 1 /
			// 1.1752, about 0.8509.
			double dValue = fe.GetNumber(ctx, 0);
			return 1 / Rnx.Sinh(dValue);
		}
	}
}
