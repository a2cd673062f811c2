/*
 * Implements spreadsheet worksheet functions: trigonometric reciprocals, number-base and Roman
 * numeral conversions, the ceiling and floor rounding family, identity matrices and sequences,
 * AGGREGATE, GETPIVOTDATA, and the AVERAGE family with the beta distribution. Each class passes
 * its function name to its base class and declares its argument list, then overrides one evaluate
 * method that reads arguments from the IEvaluationContext. Failures are reported by setting
 * ICalcState.Error and returning a placeholder (0, an empty string, null or an empty range), not
 * by throwing, except for the ArgumentException thrown by AVERAGEA, AVERAGE and BETADIST.
 * AGGREGATE shares static helpers such as AverageFunction.ComputeAverage, which report failures
 * through a ref CalcError.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using GrapeCity.Documents.Excel.Functions;

namespace GrapeCity.Documents.Excel.Functions
{
	/// <summary>
	/// SEC: the reciprocal of the cosine, computed through CosFunction so that errors from that
	/// function carry over.
	/// </summary>
	internal class SecantFunction : NumberFunction
	{
		public SecantFunction()
			: base(new [] { "SEC" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
		}
		
		protected override double EvaluateNumber2(ICalcState a, IEvaluationContext c)
		{
			double num = c.GetNumber(a, 0);
			// Inputs beyond plus or minus 2^27 (134,217,728) are rejected with #NUM! before any
			// cosine is taken.
			bool flag = num < Math.Pow(-2.0, 27.0) || num > Math.Pow(2.0, 27.0);
			double result;
			if (flag)
			{
				a.Error = CalcError.Num;
				result = 0.0;
			}
			else
			{
				CosFunction glw = new CosFunction();
				// The single number is wrapped in a fresh ParamList so that CosFunction can
				// evaluate it as if it had been called directly.
				double num2 = glw.EvaluateNumber(a, new ParamList(c.CallInfo, glw, new object[] { num }));
				bool flag2 = a.Error != CalcError.None;
				if (flag2)
				{
					result = 0.0;
				}
				else
				{
					// Only an exact zero cosine gives #DIV/0!; values near zero return very large
					// reciprocals.
					bool flag3 = num2 == 0.0;
					if (flag3)
					{
						a.Error = CalcError.Div0;
						result = 0.0;
					}
					else
					{
						result = 1.0 / num2;
					}
				}
			}
			return result;
		}
	}
	/// <summary>
	/// SECH: 1 / cosh(x); no range check is made, so a very large argument makes Cosh overflow to
	/// infinity and the result become 0.
	/// </summary>
	internal class HyperbolicSecantFunction : NumberFunction
	{
		public HyperbolicSecantFunction()
			: base(new [] { "SECH" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
		}
		
		protected override double EvaluateNumber2(ICalcState a, IEvaluationContext c)
		{
			double d = c.GetNumber(a, 0);
			return 1.0 / Math.Cosh(d);
		}
	}
	/// <summary>
	/// DECIMAL: parses the text in the first argument as an integer written in the radix given by
	/// the second argument (2 to 36) and returns its value.
	/// </summary>
	internal class DecimalFromBaseFunction : NumberFunction
	{
		public DecimalFromBaseFunction()
			: base(new [] { "DECIMAL" })
		{
			RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Text), new ParameterDescriptor(ExpectedValueTypes.Number) });
		}
		
		protected override double EvaluateNumber2(ICalcState a, IEvaluationContext c)
		{
			string text = c.GetText(a, 0);
			double num = c.GetNumber(a, 1);
			// Empty or null text gives 0 with no error.
			bool flag = string.IsNullOrEmpty(text);
			double result;
			if (flag)
			{
				result = 0.0;
			}
			else
			{
				bool flag2 = text.Length > 255;
				if (flag2)
				{
					a.Error = CalcError.Value;
					result = 0.0;
				}
				else
				{
					// A leading minus sign is rejected with #NUM!; only non-negative digit strings
					// are accepted.
					bool flag3 = text[0] == '-';
					if (flag3)
					{
						a.Error = CalcError.Num;
						result = 0.0;
					}
					else
					{
						// The radix is converted to an int and must lie in 2..36; anything else
						// gives #NUM!.
						int num2 = NumberConverter.ToIntOrSetError(num, a, CalcError.Num);
						bool flag4 = num2 < 2 || num2 > 36;
						if (flag4)
						{
							a.Error = CalcError.Num;
							result = 0.0;
						}
						else
						{
							// num3 accumulates the value. num4 is the offset of the highest letter
							// digit this radix allows, so num9 and num10 are the last valid
							// lower-case and upper-case letters; for radix 16 num4 = 5, which
							// gives 'f' and 'F'.
							long num3 = 0L;
							int num4 = num2 - 10 - 1;
							int num5 = 97;
							int num6 = num5 + 26 - 1;
							int num7 = 65;
							int num8 = num7 + 26 - 1;
							int num9 = num5 + num4;
							int num10 = num7 + num4;
							for (int i = 0; i < text.Length; i++)
							{
								// Horner's scheme: the running total is multiplied by the radix
								// before each new digit is added. For "FF" in radix 16 this gives
								// 0*16+15 = 15, then 15*16+15 = 255.
								num3 *= (long)num2;
								char c2 = text[i];
								// OR-ing with 32 folds upper-case ASCII letters to lower case.
								// num12 is the digit value: letters map to 10 and up, other
								// characters map by their offset from '0'.
								int num11 = (int)((char)((int)c2 | 32));
								int num12 = ((num11 - 97 >= 0) ? (num11 - 97 + 10) : (num11 - 48));
								// A digit below zero (for example '.', which gives -2) or not less
								// than the radix ends parsing with #NUM!.
								bool flag5 = num12 < 0 || num12 >= num;
								if (flag5)
								{
									a.Error = CalcError.Num;
									return 0.0;
								}
								// For radices below 10, the character equal to the radix itself
								// (for example '8' in radix 8) is also rejected.
								bool flag6 = num2 < 10 && c2 == Convert.ToChar(num2.ToString());
								if (flag6)
								{
									a.Error = CalcError.Num;
									return 0.0;
								}
								// Letter digits past the radix's last valid letter are rejected.
								// Otherwise the letter adds its value of 10 and up, checked
								// separately for lower and upper case.
								bool flag7 = c2 >= num5 && c2 <= num6;
								if (flag7)
								{
									bool flag8 = c2 > num9;
									if (flag8)
									{
										a.Error = CalcError.Num;
										return 0.0;
									}
									num3 += (long)(c2 - num5 + 10);
								}
								else
								{
									bool flag9 = c2 >= num7 && c2 <= num8;
									if (flag9)
									{
										bool flag10 = c2 > num10;
										if (flag10)
										{
											a.Error = CalcError.Num;
											return 0.0;
										}
										num3 += (long)(c2 - num7 + 10);
									}
									else
									{
										num3 += (long)(c2 - 48);
									}
								}
							}
							result = (double)num3;
						}
					}
				}
			}
			return result;
		}
	}
	/// <summary>
	/// BASE: writes a non-negative integer in a radix from 2 to 36, left-padded with zeros to an
	/// optional minimum length (default 0).
	/// </summary>
	internal class BaseFunction : TextFunction
	{
		public BaseFunction()
			: base(new [] { "BASE" })
		{
			RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 0.0, false, false) });
		}
		
		public override string EvaluateText(ICalcState a, IEvaluationContext c)
		{
			double d = c.GetNumber(a, 0);
			double num2 = c.GetNumber(a, 1);
			double num = c.GetNumber(a, 2);
			// The number is truncated toward zero by the cast to long, so 10.9 is treated as 10.
			long num3 = (long)d;
			int num4 = NumberConverter.ToIntOrSetError(num2, a, CalcError.Num);
			int num5 = NumberConverter.ToIntOrSetError(num, a, CalcError.Num);
			// Valid input: 0 <= number < 2^53, radix 2..36 and minimum length 0..255. Anything
			// else sets #NUM! and returns an empty string.
			bool flag = num3 < 0L || (double)num3 >= Math.Pow(2.0, 53.0) || num4 < 2 || num4 > 36 || num5 < 0 || num5 >= 256;
			string result;
			if (flag)
			{
				a.Error = CalcError.Num;
				result = string.Empty;
			}
			else
			{
				// Zero skips the digit loop and becomes "0", padded to the minimum length.
				bool flag2 = num3 == 0L;
				if (flag2)
				{
					result = num3.ToString().PadLeft(num5, '0');
				}
				else
				{
					List<long> list = new List<long>();
					char c2 = 'A';
					// Digits are produced least significant first by repeated remainder and
					// division. Values above 9 map to 'A' onward. For 255 in radix 16 the
					// remainders are 15 and 15, giving 'F' and 'F'.
					while (num3 != 0L)
					{
						long num6 = num3 % (long)num4;
						num3 /= (long)num4;
						bool flag3 = num6 > 9L;
						if (flag3)
						{
							list.Add((long)c2 + (num6 - 10L));
						}
						else
						{
							list.Add(num6 + 48L);
						}
					}
					// Reversing puts the most significant digit first before the characters are
					// appended.
					list.Reverse();
					StringBuilder stringBuilder = new StringBuilder();
					for (int i = 0; i < list.Count; i++)
					{
						stringBuilder.Append((char)list[i]);
					}
					// Padding only lengthens the text; a result already at or above the minimum
					// length is returned as is. With a minimum of 4, "FF" becomes "00FF".
					bool flag4 = stringBuilder.Length >= num5;
					if (flag4)
					{
						result = stringBuilder.ToString();
					}
					else
					{
						result = stringBuilder.ToString().PadLeft(num5, '0');
					}
				}
			}
			return result;
		}
	}
	/// <summary>
	/// ARABIC: converts Roman numeral text to a number, ignoring letter case and surrounding
	/// whitespace, with an optional leading minus sign.
	/// </summary>
	internal class ArabicFunction : NumberFunction
	{
		public ArabicFunction()
			: base(new [] { "ARABIC" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Text, 1);
		}
		
		protected override double EvaluateNumber2(ICalcState a, IEvaluationContext c)
		{
			string text = c.GetText(a, 0);
			// Blank or whitespace-only text returns 0 with no error.
			bool flag = string.IsNullOrWhiteSpace(text);
			double result;
			if (flag)
			{
				result = 0.0;
			}
			else
			{
				text = text.Trim();
				bool flag2 = text.Length > 255;
				if (flag2)
				{
					a.Error = CalcError.Value;
					result = 0.0;
				}
				else
				{
					int num = 0;
					// The minus sign is stripped here; flag3 is kept so the total can be negated
					// at the end. A lone "-" returns 0.
					bool flag3 = text[0] == '-';
					if (flag3)
					{
						text = text.Substring(1);
					}
					if (text.Length == 0)
					{
						return 0.0;
					}
					// The scan runs right to left. num2 is the current index, num4 holds amounts
					// waiting to be subtracted, num5 is the value of the current run of equal
					// letters, num6 is that letter's unit value, and num7 is the largest unit seen
					// so far (starting at -1).
					int num2 = text.Length - 1;
					int num3;
					int num4 = 0;
					int num5 = 0;
					int num6 = 0;
					int num7 = -1;
					do
					{
						num3 = num2;
						int num8 = (int)((char)((int)text[num2] | 32));
						int num9;
						// Moves num2 left past every repeat of the same letter, so num3 - num2 is
						// the run length. For "III", num2 goes from 2 to -1, giving a run of 3.
						// The num9 >= 0 test is checked first, which stops indexing before
						// position 0.
						do
						{
							num9 = num2 - 1;
							num2 = num9;
						}
						while (num9 >= 0 && (int)((char)((int)text[num2] | 32)) == num8);
						char letter = (char)num8;
						switch (letter)
						{
						case 'i':
							num5 = num3 - num2;
							num6 = 1;
							break;
						case 'v':
							num5 = (num3 - num2) * 5;
							num6 = 5;
							break;
						case 'x':
							num5 = (num3 - num2) * 10;
							num6 = 10;
							break;
						case 'l':
							num5 = (num3 - num2) * 50;
							num6 = 50;
							break;
						case 'c':
							num5 = (num3 - num2) * 100;
							num6 = 100;
							break;
						case 'd':
							num5 = (num3 - num2) * 500;
							num6 = 500;
							break;
						case 'm':
							num5 = (num3 - num2) * 1000;
							num6 = 1000;
							break;
						// Any character that is not a Roman numeral letter sets #VALUE!.
						default:
							a.Error = CalcError.Value;
							break;
						}
						bool flag4 = num6 >= num7;
						if (flag4)
						{
							num += num5 - num4;
							num7 = num6;
							num4 = 0;
						}
						else
						{
							num4 += num5;
						}
					}
					while (num2 >= 0);
					// Amounts still held after the leftmost letter, as in "IX" read without a
					// larger letter to its left, are subtracted from the total here.
					bool flag5 = num4 != 0;
					if (flag5)
					{
						num -= num4;
					}
					bool flag6 = flag3;
					if (flag6)
					{
						num = -num;
					}
					result = (double)num;
				}
			}
			return result;
		}
	}
	/// <summary>
	/// MUNIT: returns an n-by-n identity matrix as an array range.
	/// </summary>
	internal class MUnitFunction : ValueFunction
	{
		public MUnitFunction()
			: base(new [] { "MUNIT" })
		{
			RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
		}
		
		public override RangeReference Evaluate2(ICalcState a, IEvaluationContext c)
		{
			double num = c.GetNumber(a, 0);
			// The empty result range is created before the error check so that both failure paths
			// can return it.
			CellRange4 ml = new CellRange4(c.Settings, true);
			bool flag = a.Error != CalcError.None;
			RangeReference result;
			if (flag)
			{
				result = ml;
			}
			else
			{
				// A dimension of zero or less gives #VALUE!. Fractional dimensions are converted
				// by NumberConverter.ToIntOrSetError before the array is sized.
				bool flag2 = num <= 0.0;
				if (flag2)
				{
					a.Error = CalcError.Value;
					result = ml;
				}
				else
				{
					int num2 = NumberConverter.ToIntOrSetError(num, a, CalcError.Num);
					double[,] array = new double[num2, num2];
					for (int i = 0; i < num2; i++)
					{
						for (int j = 0; j < num2; j++)
						{
							array[i, j] = 0.0;
						}
					}
					// After every cell is cleared to zero, only the main diagonal is set to 1.
					for (int k = 0; k < num2; k++)
					{
						array[k, k] = 1.0;
					}
					ml.SetNumbers(array);
					result = ml;
				}
			}
			return result;
		}
	}
	/// <summary>
	/// CEILING.MATH: rounds up to a multiple of the significance (default 1). When the mode
	/// (default 0) is nonzero, negative numbers round away from zero instead.
	/// </summary>
	internal class CeilingMathFunction : NumberFunction
	{
		public CeilingMathFunction()
			: base(new [] { "CEILING.MATH" })
		{
			RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 1.0, false, false), new ParameterDescriptor(ExpectedValueTypes.Number, 0.0, false, false) });
		}
		
		protected override double EvaluateNumber2(ICalcState a, IEvaluationContext c)
		{
			double num = c.GetNumber(a, 0);
			double num2 = c.GetNumber(a, 1);
			double num3 = c.GetNumber(a, 2);
			bool flag = a.Error != CalcError.None;
			double result;
			if (flag)
			{
				result = 0.0;
			}
			else
			{
				// A zero number or a zero significance returns 0 with no error.
				bool flag2 = num == 0.0 || num2 == 0.0;
				if (flag2)
				{
					result = 0.0;
				}
				else
				{
					// The sign of the significance is ignored. For -4.3 with significance 2: mode
					// 0 gives ceiling(-2.15) * 2 = -4, while a nonzero mode gives floor(-2.15) * 2
					// = -6.
					bool flag3 = num3 != 0.0 && num < 0.0;
					if (flag3)
					{
						result = MathHelpers.FloorWithTolerance(num / Math.Abs(num2)) * Math.Abs(num2);
					}
					else
					{
						result = MathHelpers.CeilingWithTolerance(num / Math.Abs(num2)) * Math.Abs(num2);
					}
				}
			}
			return result;
		}
	}
	/// <summary>
	/// CEILING.PRECISE: rounds up toward positive infinity to a multiple of the absolute
	/// significance, which defaults to 1.
	/// </summary>
	internal class CeilingPreciseFunction : NumberFunction
	{
		public CeilingPreciseFunction()
			: base(new [] { "CEILING.PRECISE" })
		{
			RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 1.0, false, false) });
		}
		
		protected override double EvaluateNumber2(ICalcState a, IEvaluationContext c)
		{
			double num = c.GetNumber(a, 0);
			double num2 = c.GetNumber(a, 1);
			bool flag = a.Error != CalcError.None;
			double result;
			if (flag)
			{
				result = 0.0;
			}
			else
			{
				// A zero number or zero significance returns 0 rather than an error.
				bool flag2 = num == 0.0 || num2 == 0.0;
				if (flag2)
				{
					result = 0.0;
				}
				else
				{
					// Example: 4.3 with significance -2 gives ceiling(2.15) * 2 = 6, because only
					// the magnitude of the significance is used.
					result = MathHelpers.CeilingWithTolerance(num / Math.Abs(num2)) * Math.Abs(num2);
				}
			}
			return result;
		}
	}
	/// <summary>
	/// FLOOR.PRECISE: rounds down toward negative infinity to a multiple of the absolute
	/// significance (default 1). For example, -4.3 with significance 2 gives floor(-2.15) * 2 = -6.
	/// </summary>
	internal class FloorPreciseFunction : NumberFunction
	{
		public FloorPreciseFunction()
			: base(new [] { "FLOOR.PRECISE" })
		{
			RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 1.0, false, false) });
		}
		
		protected override double EvaluateNumber2(ICalcState a, IEvaluationContext c)
		{
			double num = c.GetNumber(a, 0);
			double num2 = c.GetNumber(a, 1);
			bool flag = a.Error != CalcError.None;
			double result;
			if (flag)
			{
				result = 0.0;
			}
			else
			{
				// A zero number or zero significance returns 0 with no error.
				bool flag2 = num == 0.0 || num2 == 0.0;
				if (flag2)
				{
					result = 0.0;
				}
				else
				{
					result = MathHelpers.FloorWithTolerance(num / Math.Abs(num2)) * Math.Abs(num2);
				}
			}
			return result;
		}
	}
	/// <summary>
	/// ISO.CEILING: computed in the same way as CEILING.PRECISE, rounding up to a multiple of the
	/// absolute significance, which defaults to 1.
	/// </summary>
	internal class IsoCeilingFunction : NumberFunction
	{
		public IsoCeilingFunction()
			: base(new [] { "ISO.CEILING" })
		{
			RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 1.0, false, false) });
		}
		
		protected override double EvaluateNumber2(ICalcState a, IEvaluationContext c)
		{
			double num = c.GetNumber(a, 0);
			double num2 = c.GetNumber(a, 1);
			bool flag = a.Error != CalcError.None;
			double result;
			if (flag)
			{
				result = 0.0;
			}
			else
			{
				bool flag2 = num == 0.0 || num2 == 0.0;
				if (flag2)
				{
					result = 0.0;
				}
				else
				{
					result = MathHelpers.CeilingWithTolerance(num / Math.Abs(num2)) * Math.Abs(num2);
				}
			}
			return result;
		}
	}
	/// <summary>
	/// AGGREGATE: applies one of 19 statistics (first argument) to the remaining arguments, after
	/// filtering them by one of the options 0..7 (second argument).
	/// </summary>
	internal class AggregateFunction : NumberFunction
	{
		public AggregateFunction()
			: base(new [] { "AGGREGATE" })
		{
			RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Value) });
			// Blank arguments are accepted so that an omitted options argument or an empty cell
			// can reach the checks below.
			AcceptsBlanks = true;
		}
		
		protected override double EvaluateNumber2(ICalcState a, IEvaluationContext c)
		{
			bool flag = a.Error != CalcError.None;
			double result;
			if (flag)
			{
				result = 0.0;
			}
			else
			{
				double num = c.GetNumber(a, 0);
				int num2 = NumberConverter.ToIntOrSetError(c.GetNumber(a, 1), a, CalcError.Value);
				RangeReference[] array = c.GetValues(a, 2);
				// The function number must be in 1..19, the options in 0..7, and the values
				// present; otherwise the result is #VALUE!.
				bool flag2 = num <= 0.0 || num > 19.0 || num2 < 0 || num2 > 7 || array == null;
				if (flag2)
				{
					a.Error = CalcError.Value;
					result = 0.0;
				}
				else
				{
					bool flag3 = true;
					// Functions 14..19 take an array and a k value, so exactly two value arguments
					// are required and only the array is kept for filtering; k is read later as
					// argument 3. Only functions 1..13 require every value argument to be a
					// reference.
					bool flag4 = num >= 14.0 && num <= 19.0;
					if (flag4)
					{
						flag3 = false;
						bool flag5 = array.Length != 2;
						if (flag5)
						{
							a.Error = CalcError.Value;
							return 0.0;
						}
						array = new RangeReference[] { array[0] };
					}
					bool k = false;
					// Multiple-area references are allowed only for functions 1..5, 9 and 14..16;
					// for any other function such a reference makes filtering fail.
					bool flag6 = (num >= 1.0 && num <= 5.0) || num == 9.0 || (num >= 14.0 && num <= 16.0);
					if (flag6)
					{
						k = true;
					}
					bool flag7 = false;
					// Options map to filter flags (hidden rows, errors, nested totals): 0 nested
					// only, 1 hidden and nested, 2 errors and nested, 3 all three, 4 none, 5
					// hidden, 6 errors, 7 hidden and errors. flag7 records the options that ignore
					// errors and is passed to the SUM branch.
					switch (num2)
					{
					case 1:
						array = AggregateFunction.FilterReferences(a, true, false, true, flag3, k, array);
						break;
					case 2:
						flag7 = true;
						array = AggregateFunction.FilterReferences(a, false, true, true, flag3, k, array);
						break;
					case 3:
						flag7 = true;
						array = AggregateFunction.FilterReferences(a, true, true, true, flag3, k, array);
						break;
					case 4:
						array = AggregateFunction.FilterReferences(a, false, false, false, flag3, k, array);
						break;
					case 5:
						array = AggregateFunction.FilterReferences(a, true, false, false, flag3, k, array);
						break;
					case 6:
						flag7 = true;
						array = AggregateFunction.FilterReferences(a, false, true, false, flag3, k, array);
						break;
					case 7:
						flag7 = true;
						array = AggregateFunction.FilterReferences(a, true, true, false, flag3, k, array);
						break;
					default:
						array = AggregateFunction.FilterReferences(a, false, false, true, flag3, k, array);
						break;
					}
					// A null array means FilterReferences rejected an argument, which is reported
					// as #VALUE!.
					bool flag8 = array == null;
					if (flag8)
					{
						a.Error = CalcError.Value;
						result = 0.0;
					}
					else
					{
						CalcError calcError = CalcError.None;
						double result2 = 0.0;
						// Each function number goes to the matching shared helper. The statistics
						// in 14..19 also read the k or quantile argument from position 3, and any
						// error collected in calcError is copied to the state afterward.
						switch (NumberConverter.ToIntOrSetError(num, a, CalcError.Num))
						{
						case 1:
							result2 = AverageFunction.ComputeAverage(ref calcError, array);
							break;
						case 2:
							result2 = CountNumbers.CountNumericValues(a, array);
							break;
						case 3:
							result2 = CountNonEmpty.CountNonEmptyValues(a, array);
							break;
						case 4:
							result2 = MaxFunction.ComputeMax(ref calcError, array);
							break;
						case 5:
							result2 = MinFunction.ComputeMin(ref calcError, array);
							break;
						case 6:
							result2 = ProductFunction.ComputeProduct(a, ref calcError, array);
							break;
						case 7:
							result2 = StdDevFunction.ComputeStdDev(ref calcError, array);
							break;
						case 8:
							result2 = PopulationStdevFunction.ComputePopulationStdev(ref calcError, array);
							break;
						case 9:
							result2 = SumFunction.SumValues(ref calcError, array, flag7);
							break;
						case 10:
							result2 = VarianceFunction.ComputeSampleVariance(ref calcError, array);
							break;
						case 11:
							result2 = MathHelper.ComputeVarP(ref calcError, array, true, true);
							break;
						case 12:
							result2 = MedianFunction.ComputeMedian(ref calcError, array);
							break;
						case 13:
							result2 = ModeFunction.ComputeMode(ref calcError, array);
							break;
						case 14:
							result2 = LargeFunction.GetLargest(a, array, c.GetNumber(a, 3), true);
							break;
						case 15:
							result2 = SmallFunction.ComputeSmall(a, ref calcError, array, c.GetNumber(a, 3), true);
							break;
						case 16:
							result2 = PercentileFunction.ComputePercentile(ref calcError, array, c.GetNumber(a, 3), true);
							break;
						case 17:
							result2 = QuartileFunction.ComputeQuartile(ref calcError, array, c.GetNumber(a, 3), true);
							break;
						case 18:
							result2 = PercentileExcFunction.ComputePercentile(ref calcError, array, c.GetNumber(a, 3), true);
							break;
						case 19:
							result2 = QuartileExc.ComputeQuartile(ref calcError, array, c.GetNumber(a, 3), true);
							break;
						}
						bool flag9 = calcError != CalcError.None;
						if (flag9)
						{
							a.Error = calcError;
						}
						result = result2;
					}
				}
			}
			return result;
		}
		
		/// <summary>
		/// Rebuilds the argument list for AGGREGATE. It returns null to reject the arguments, keeps
		/// each unaltered argument as is, and replaces an altered one with the pieces that remain
		/// after filtering.
		/// </summary>
		private static RangeReference[] FilterReferences(ICalcState a, bool ignoreHiddenRows, bool ignoreErrors, bool ignoreNested, bool referencesOnly, bool allowMultipleAreas, RangeReference[] inRefs)
		{
			List<RangeReference> list = new List<RangeReference>();
			foreach (RangeReference mr in inRefs)
			{
				// With referencesOnly set, a null or non-reference argument rejects the whole
				// list.
				bool flag = referencesOnly;
				if (flag)
				{
					bool flag2 = mr == null || mr.Kind != OperandKind.Reference;
					if (flag2)
					{
						return null;
					}
				}
				bool flag3 = !allowMultipleAreas && mr != null && mr.AreaCount > 1;
				if (flag3)
				{
					return null;
				}
				// For non-reference arguments, only constants are expanded. Each value is wrapped
				// in its own single-value range, and error values are skipped when errors are
				// ignored.
				bool flag4 = mr == null || mr.Kind != OperandKind.Reference;
				if (flag4)
				{
					List<RangeReference> list2 = new List<RangeReference>();
					bool flag5 = false;
					bool flag6 = mr != null && mr.Kind == OperandKind.Const;
					if (flag6)
					{
						mr.Prepare();
						CalcValue item;
						while (mr.TryGetValue(out item))
						{
							bool flag7 = item.Kind != CellValueType2.Error || !ignoreErrors;
							if (flag7)
							{
								CellRange4 ml = new CellRange4(a.Options, true);
								ml.OnSetValue(item);
								list2.Add(ml);
							}
							else
							{
								flag5 = true;
							}
						}
					}
					// The original argument is kept unless at least one error was dropped, in
					// which case the wrapped surviving values replace it.
					bool flag8 = !flag5;
					if (flag8)
					{
						list.Add(mr);
					}
					else
					{
						list.AddRange(list2);
					}
				}
				else
				{
					// list4 and list3 are parallel lists: the filtered operand for each cell
					// reference and the name of the sheet it lies on, matched by index in the
					// rebuild loop below.
					List<string> list3 = new List<string>();
					List<CalcOperand> list4 = new List<CalcOperand>();
					bool flag9 = false;
					foreach (CellReference kc in mr.Cells)
					{
						// Resolves the reference to its sheet and inclusive row and column bounds,
						// which are turned into a start position plus row and column counts.
						SubtotalFunction.ResolveReference(a, kc, out var sh, out var row, out var col, out var lastRow, out var lastCol);
						CellRange5 rect = new CellRange5(row, col, lastRow - row + 1, lastCol - col + 1);
						CalcOperand pn = new CalcOperand();
						pn.o(rect);
						// When hidden rows are ignored and the sheet's page setup has spans, a run
						// over the rectangle's columns carrying those spans is applied to the
						// operand. flag9 records that some rectangle was altered.
						bool flag10 = !pn.j & ignoreHiddenRows;
						if (flag10)
						{
							CellRefSet pk = sh.GetPageSetup();
							bool flag11 = pk != null && pk.SpanCount > 0;
							if (flag11)
							{
								CellRun hiddenRun = new CellRun
								{
									ivk = rect.StartColumn,
									d = rect.ColumnCount
								};
								hiddenRun.e = pk;
								CalcOperand hidden = new CalcOperand();
								hidden.Add(hiddenRun, true);
								pn.v(hidden);
								flag9 = true;
							}
						}
						// When nested totals are ignored, the sheet's union and intersect ranges
						// for the rectangle are applied in turn, each only when present.
						bool flag12 = !pn.j & ignoreNested;
						if (flag12)
						{
							CalcOperand union = sh.GetUnionRange(rect);
							if (union != null && !union.j)
							{
								pn.v(union);
								flag9 = true;
							}
							CalcOperand intersect = sh.GetIntersectRange(rect);
							if (intersect != null && !intersect.j)
							{
								pn.v(intersect);
								flag9 = true;
							}
						}
						// When errors are ignored, the sheet's entire range for the rectangle is
						// applied in the same way.
						bool flag13 = !pn.j & ignoreErrors;
						if (flag13)
						{
							CalcOperand entire = sh.GetEntireRange(rect);
							if (entire != null && !entire.j)
							{
								pn.v(entire);
								flag9 = true;
							}
						}
						bool flag14 = !pn.j;
						if (flag14)
						{
							list4.Add(pn);
							list3.Add(sh.Name);
						}
					}
					// If no rectangle was altered, the original reference is passed on unchanged,
					// which keeps its original form for the statistic.
					bool flag15 = !flag9;
					if (flag15)
					{
						list.Add(mr);
					}
					else
					{
						// Each remaining run and span becomes a fresh range reference on the
						// recorded sheet. One is subtracted from iuy and ivl to give the inclusive
						// end row and column.
						for (int k = 0; k < list4.Count; k++)
						{
							foreach (CellRun pg in list4[k])
							{
								foreach (IndexSpan pa in pg.e)
								{
									CellReference kc2 = new CellReference();
									kc2.Flags = (CellReferenceFlags.Row | CellReferenceFlags.Column | CellReferenceFlags.Range);
									kc2.SheetName = list3[k];
									kc2.StartRow = pa.iux;
									kc2.StartColumn = pg.ivk;
									kc2.EndRow = pa.iuy - 1;
									kc2.EndColumn = pg.ivl - 1;
									RangeReference value = a.Sheet.Workbook.ea(kc2, false);
									value.Owner = a.Options;
									value.ToRange(true);
									list.Add(value);
								}
							}
						}
					}
				}
			}
			return list.ToArray();
		}
	}
	/// <summary>
	/// SEQUENCE: fills a rows-by-columns array with start, start+step, and so on. All four
	/// arguments default to 1.
	/// </summary>
	internal class SequenceFunction : ValueFunction
	{
		public SequenceFunction()
			: base(new [] { "SEQUENCE" })
		{
			RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number, 1, false, false), new ParameterDescriptor(ExpectedValueTypes.Number, 1, false, false), new ParameterDescriptor(ExpectedValueTypes.Number, 1, false, false), new ParameterDescriptor(ExpectedValueTypes.Number, 1, false, false) });
			AcceptsBlanks = true;
		}
		
		public override RangeReference Evaluate2(ICalcState a, IEvaluationContext c)
		{
			int num = NumberConverter.ToIntOrSetError(c.GetNumber(a, 0), a, CalcError.Num);
			int num2 = NumberConverter.ToIntOrSetError(c.GetNumber(a, 1), a, CalcError.Num);
			double num3 = c.GetNumber(a, 2);
			double num4 = c.GetNumber(a, 3);
			// Negative dimensions give #VALUE!, and a zero dimension gives #CALC!; both return
			// null.
			bool flag = num < 0 || num2 < 0;
			RangeReference result;
			if (flag)
			{
				a.Error = CalcError.Value;
				result = null;
			}
			else
			{
				bool flag2 = num == 0 || num2 == 0;
				if (flag2)
				{
					a.Error = CalcError.Calc;
					result = null;
				}
				else
				{
					int rows = num;
					int cols = num2;
					CellGrid3 mc = new CellGrid3(rows, cols, default(CalcValue), ZOrderMode.Default, PoolMode.None);
					double num5 = num3;
					// The array is filled row by row. SEQUENCE(2,3,10,5) gives 10, 15, 20 in the
					// first row and 25, 30, 35 in the second.
					for (int i = 0; i < num; i++)
					{
						for (int j = 0; j < num2; j++)
						{
							mc[i, j] = new CalcValue
							{
								Number = num5
							};
							num5 += num4;
						}
					}
					CellRange4 ml = new CellRange4(a.Options, true);
					ml.OnSetArea(mc);
					result = ml;
				}
			}
			return result;
		}
	}
	/// <summary>
	/// GETPIVOTDATA: returns the first numeric value that the pivot data at the given cell yields
	/// for a data field name and any field/item text pairs.
	/// </summary>
	internal class GetPivotDataFunction : NumberFunction
	{
		public GetPivotDataFunction()
			: base(new [] { "GETPIVOTDATA" })
		{
			RequiredArguments = new ParameterList(new [] { ExpectedValueTypes.Text, ExpectedValueTypes.Reference });
			RepeatedArguments = new ParameterList(new [] { ExpectedValueTypes.Text, ExpectedValueTypes.Text });
		}
		
		protected override double EvaluateNumber2(ICalcState a, IEvaluationContext c)
		{
			// The argument count must be at least 2 and even, meaning the data field and pivot
			// reference plus complete field/item pairs; otherwise the result is #REF!.
			bool flag = c.Depth < 2 || c.Depth % 2 == 1;
			if (flag)
			{
				a.Error = CalcError.Ref;
				return 0.0;
			}
			RangeReference mr = c.GetValue(a, 0);
			bool flag2 = mr == null;
			if (flag2)
			{
				a.Error = CalcError.Ref;
				return 0.0;
			}
			string text;
			// The data field argument must be text. An error value is passed through, and any
			// other type gives #REF!.
			switch (mr.ValueType)
			{
			case CellValueType2.Text:
				text = mr.TextValue;
				break;
			case CellValueType2.Error:
				a.Error = mr.ErrorValue;
				return 0.0;
			default:
				a.Error = CalcError.Ref;
				return 0.0;
			}
			bool flag3 = mr.ValueType == CellValueType2.Error;
			if (flag3)
			{
				a.Error = mr.ErrorValue;
				return 0.0;
			}
			RangeReference mr2 = c.GetValue(a, 1);
			// The pivot location must be a reference made of exactly one cell reference, and one
			// with a positive SheetIndex is rejected with #REF!.
			bool flag4 = mr2 == null || mr2.Kind != OperandKind.Reference || mr2.Cells.Count<CellReference>() != 1;
			if (flag4)
			{
				a.Error = CalcError.Ref;
				return 0.0;
			}
			CellReference @ref = mr2.Cells.First<CellReference>();
			bool flag5 = @ref.SheetIndex > 0;
			if (flag5)
			{
				a.Error = CalcError.Ref;
				return 0.0;
			}
			// The field/item pairs are parsed before the sheet is resolved. Any error raised while
			// parsing stops evaluation here.
			Dictionary<string, string> dictionary = GetPivotDataFunction.ParseFieldPairs(a, c);
			bool flag6 = a.Error != CalcError.None;
			double result;
			if (flag6)
			{
				result = 0.0;
			}
			else
			{
				IWorksheet3 jg = null;
				// A reference without a sheet name refers to the sheet being calculated; otherwise
				// the sheet is looked up in the workbook by name.
				bool flag7 = string.IsNullOrEmpty(@ref.SheetName);
				if (flag7)
				{
					jg = a.Sheet;
				}
				else
				{
					jg = a.Sheet.Workbook.cy[@ref.SheetName];
				}
				// The reference is written as A1 text relative to a.Row and a.Depth and parsed
				// back, then rebuilt as a CellReference on the resolved sheet with inclusive end
				// row and column.
				CellRange5 om = CellRange5.Parse(@ref.ToA1String(a.Row, a.Depth, null));
				@ref = new CellReference
				{
					SheetName = jg.Name,
					StartRow = om.Row,
					StartColumn = om.Column,
					EndRow = om.Row + om.RowCount - 1,
					EndColumn = om.Column + om.ColumnCount - 1
				};
				CalcError calcError = CalcError.None;
				List<CellRange5> list = jg.ResolveReferences(text, @ref, dictionary, ref calcError);
				// A lookup error is passed through. A lookup that found no cells gives #REF!.
				bool flag8 = calcError != CalcError.None || list == null || list.Count == 0;
				if (flag8)
				{
					bool flag9 = calcError != CalcError.None;
					if (flag9)
					{
						a.Error = calcError;
					}
					else
					{
						a.Error = CalcError.Ref;
					}
					result = 0.0;
				}
				else
				{
					List<double> list2 = jg.GetNumericValues(list).ToList<double>();
					// When none of the found cells is numeric, an error in the first found cell is
					// passed through; otherwise the result is 0 with no error.
					bool flag10 = list2.Count == 0;
					if (flag10)
					{
						CalcValue kn = jg.GetCellInfo(list[0].Row, list[0].Column);
						bool flag11 = kn.Kind == CellValueType2.Error;
						if (flag11)
						{
							a.Error = kn.Error;
						}
						result = 0.0;
					}
					else
					{
						result = list2[0];
					}
				}
			}
			return result;
		}
		
		/// <summary>
		/// Collects arguments from index 2 onward as field-name/item-text pairs. The even argument
		/// count checked by the caller guarantees that each name has a following item.
		/// </summary>
		private static Dictionary<string, string> ParseFieldPairs(ICalcState a, IEvaluationContext b)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			for (int i = 2; i < b.Depth; i += 2)
			{
				string text = b.GetText(a, i);
				bool flag = a.Error != CalcError.None;
				if (flag)
				{
					return null;
				}
				// A null field name gives #REF!. An error while reading the item text is handled
				// with a.Push(), and the pair is still stored.
				bool flag2 = text == null;
				if (flag2)
				{
					a.Error = CalcError.Ref;
					return null;
				}
				string text2 = b.GetText(a, i + 1);
				bool flag3 = a.Error != CalcError.None;
				if (flag3)
				{
					a.Push();
				}
				// Repeating a field name is allowed only with the same item text; different text
				// sets #VALUE!, but the loop continues and the dictionary is still returned.
				bool flag4 = !dictionary.ContainsKey(text);
				if (flag4)
				{
					dictionary.Add(text, text2);
				}
				else
				{
					string s;
					dictionary.TryGetValue(text, out s);
					bool flag5 = !string.Equals(text2, s);
					if (flag5)
					{
						a.Error = CalcError.Value;
					}
				}
			}
			return dictionary;
		}
	}
	/// <summary>
	/// AVEDEV: the mean of the absolute deviations from the arithmetic mean, computed in two passes
	/// over the same arguments.
	/// </summary>
	internal class AverageDeviationFunction : NumberFunction
	{
		public AverageDeviationFunction()
			: base(new [] { "AVEDEV" })
		{
			RepeatedArguments = new ParameterList(new [] { ExpectedValueTypes.Value });
		}
		
		protected override double EvaluateNumber2(ICalcState a, IEvaluationContext c)
		{
			IEvaluationContext lj = c.Nest(0);
			bool flag = a.Error != CalcError.None;
			double result;
			if (flag)
			{
				result = 0.0;
			}
			else
			{
				double num = 0.0;
				int num2 = 0;
				for (int i = 0; i < lj.Depth; i++)
				{
					RangeReference mr = lj.GetValue(a, i);
					bool flag2 = mr != null;
					if (flag2)
					{
						int num3 = 0;
						CalcError calcError = CalcError.None;
						num += mr.ToDouble(ref calcError, out num3, true);
						a.Error = calcError;
						bool flag3 = a.Error != CalcError.None;
						if (flag3)
						{
							return 0.0;
						}
						num2 += num3;
					}
				}
				double num4 = num / (double)num2;
				num = 0.0;
				// Second pass: sums |value - mean|. Multi-area arguments go through ri, while the
				// others are read value by value. For 2, 4 and 9 the mean is 5, the deviations are
				// 3, 1 and 4, and the result is 8/3, about 2.667.
				for (int j = 0; j < lj.Depth; j++)
				{
					RangeReference mr2 = lj.GetValue(a, j);
					bool flag4 = mr2 != null;
					if (flag4)
					{
						bool io = mr2.IsMultiArea;
						if (io)
						{
							num += Math.Abs(mr2.ri(a) - num4);
						}
						else
						{
							mr2.Prepare();
							double val;
							while (mr2.TryGetNumber(out val))
							{
								num += Math.Abs(val - num4);
							}
						}
					}
				}
				result = num / (double)num2;
			}
			return result;
		}
	}
	/// <summary>
	/// AVERAGEA: an average in which text counts as 0 and logical values in ranges count as 1 or 0,
	/// so non-numeric cells add to the divisor.
	/// </summary>
	internal class AverageAFunction : NumberFunction
	{
		public AverageAFunction()
			: base(new [] { "AVERAGEA" })
		{
			RepeatedArguments = new ParameterList(new [] { ExpectedValueTypes.Value });
		}
		
		protected override double EvaluateNumber2(ICalcState a, IEvaluationContext c)
		{
			IEvaluationContext lj = c.Nest(0);
			// Calling it with no arguments throws instead of setting an error value.
			bool flag = lj == null || lj.Depth < 1;
			if (flag)
			{
				throw new ArgumentException("values");
			}
			double num = 0.0;
			int num2 = 0;
			for (int i = 0; i < lj.Depth; i++)
			{
				RangeReference mr = lj.GetValue(a, i);
				// A null or blank argument still adds one to the count while adding nothing to the
				// sum.
				bool flag2 = mr == null || mr.IsBlank;
				if (flag2)
				{
					num2++;
				}
				else
				{
					// Constant arrays with more than one cell are handed to
					// MathHelpers.TryGetDoubleArgument and count as one value.
					bool flag3 = mr.Kind == OperandKind.Const && !mr.IsSingleCell;
					if (flag3)
					{
						double val;
						CalcError calcError = a.Error;
						bool flag4 = !MathHelpers.TryGetDoubleArgument(ref calcError, mr, out val);
						if (flag4)
						{
							a.Error = calcError;
							return 0.0;
						}
						a.Error = calcError;
						num += val;
						num2++;
					}
					else
					{
						mr.Prepare();
						// Each loop step reads the current value through SubType. For a range
						// holding 2, "x" and TRUE the sum is 2 + 0 + 1 over a count of 3, giving
						// 1. An error value ends evaluation with that error.
						while (mr.IsEmpty())
						{
							switch (mr.SubType)
							{
							case CellValueType2.Number:
								num += mr.NumberValue;
								num2++;
								break;
							case CellValueType2.Text:
								num2++;
								break;
							case CellValueType2.Logical:
								// A logical value is skipped when it comes from a single-cell
								// constant.
								bool flag5 = mr.Kind != OperandKind.Const || !mr.IsSingleCell;
								if (flag5)
								{
									num += (mr.LogicalValue ? 1.0 : 0.0);
									num2++;
								}
								break;
							case CellValueType2.Error:
								a.Error = mr.ErrorValue;
								return 0.0;
							}
						}
					}
				}
			}
			// When nothing was counted the result is #DIV/0!.
			bool flag6 = num2 == 0;
			double result;
			if (flag6)
			{
				a.Error = CalcError.Div0;
				result = 0.0;
			}
			else
			{
				result = num / (double)num2;
			}
			return result;
		}
	}
	/// <summary>
	/// AVERAGE: the arithmetic mean of the numeric values; blanks, text and logical values in
	/// ranges are neither summed nor counted.
	/// </summary>
	internal class AverageFunction : NumberFunction
	{
		public AverageFunction()
			: base(new [] { "AVERAGE" })
		{
			RepeatedArguments = new ParameterList(new [] { ExpectedValueTypes.Value });
		}
		
		protected override double EvaluateNumber2(ICalcState a, IEvaluationContext c)
		{
			IEvaluationContext lj = c.Nest(0);
			// Calling it with no arguments throws an ArgumentException instead of setting an error
			// value.
			bool flag = lj == null || lj.Depth < 1;
			if (flag)
			{
				throw new ArgumentException("values");
			}
			double num = 0.0;
			int num2 = 0;
			for (int i = 0; i < lj.Depth; i++)
			{
				RangeReference mr = lj.GetValue(a, i);
				// Null or blank arguments are skipped entirely, so they do not add to the divisor.
				bool flag2 = mr != null && !mr.IsBlank;
				if (flag2)
				{
					bool flag3 = mr.Kind == OperandKind.Const && !mr.IsSingleCell;
					if (flag3)
					{
						double val;
						CalcError calcError = a.Error;
						bool flag4 = !MathHelpers.TryGetDoubleArgument(ref calcError, mr, out val);
						if (flag4)
						{
							a.Error = calcError;
							return 0.0;
						}
						a.Error = calcError;
						num += val;
						num2++;
					}
					else
					{
						mr.Prepare();
						// The values are first narrowed with FindMatch to numbers and errors. Only
						// if that returns null is the argument scanned value by value with the
						// IsEmpty loop.
						CellRange3 mh = mr.FindMatch(new [] { CellValueType2.Number, CellValueType2.Error });
						bool flag5 = mh != null;
						if (flag5)
						{
							foreach (CalcValue kn in mh)
							{
								switch (kn.Kind)
								{
								case CellValueType2.Number:
									num += kn.Number;
									num2++;
									break;
								case CellValueType2.Error:
									a.Error = kn.Error;
									return 0.0;
								}
							}
						}
						else
						{
							mr.Prepare();
							while (mr.IsEmpty())
							{
								switch (mr.ValueType)
								{
								case CellValueType2.Number:
									num += mr.NumberValue;
									num2++;
									break;
								case CellValueType2.Error:
									a.Error = mr.ErrorValue;
									return 0.0;
								}
							}
						}
					}
				}
			}
			bool flag6 = num2 == 0;
			double result;
			if (flag6)
			{
				a.Error = CalcError.Div0;
				result = 0.0;
			}
			else
			{
				result = num / (double)num2;
			}
			return result;
		}
		
		public static double ComputeAverage(ref CalcError a, RangeReference[] b)
		{
			double num = 0.0;
			int num2 = 0;
			foreach (RangeReference mr in b)
			{
				bool flag = mr != null;
				if (flag)
				{
					int num3;
					double num4 = mr.ToDouble(ref a, out num3, true);
					num += num4;
					num2 += num3;
				}
			}
			bool flag2 = num2 == 0;
			double result;
			if (flag2)
			{
				bool flag3 = a == CalcError.None;
				if (flag3)
				{
					a = CalcError.Div0;
				}
				result = 0.0;
			}
			else
			{
				result = num / (double)num2;
			}
			return result;
		}
	}
	/// <summary>
	/// AVERAGEIF: averages the numeric cells in the average range, or in the criteria range when no
	/// average range is given, whose criteria-range cells meet the criterion.
	/// </summary>
	internal class AverageIfFunction : NumberFunction
	{
		public AverageIfFunction()
			: base(new [] { "AVERAGEIF" })
		{
			RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Value) });
		}
		
		protected override double EvaluateNumber2(ICalcState a, IEvaluationContext c)
		{
			RangeReference mr = c.GetValue(a, 0);
			CalcValue item = c.GetCellInfo(a, 1);
			// A #REF! raised while reading the criterion is handled with a.Push() and replaced by
			// #DIV/0!.
			bool flag = a.Error == CalcError.Ref;
			if (flag)
			{
				a.Push();
				a.Error = CalcError.Div0;
				return 0.0;
			}
			RangeReference mr2 = c.GetValue(a, 2);
			// The criteria range must be a single-area reference: no area gives #NULL!, and
			// several areas or a non-reference give #VALUE!.
			bool flag2 = mr.AreaCount == 0;
			if (flag2)
			{
				a.Error = CalcError.Null;
				return 0.0;
			}
			bool flag3 = mr.AreaCount > 1 || mr.Kind != OperandKind.Reference;
			if (flag3)
			{
				a.Error = CalcError.Value;
				return 0.0;
			}
			a.Sheet.Workbook.em(mr);
			double num = 0.0;
			int num2 = 0;
			// The criterion is split into a comparison operator (c2) and a comparison value
			// (item2).
			ValueConverter.ParseCriteria(mr.SheetInfo, item, out var c2, out var item2, mr.CellInfo, false);
			bool flag4 = mr2 == null;
			if (flag4)
			{
				CalcError calcError = a.Error;
				CalcOperand pn = new CalcOperand();
				pn.o(new CellRange5(0, 0, mr.RowCount, mr.ColumnCount));
				CalcOperand pn2 = mr.Coerce(pn, a.IsSuspended, c2, item2);
				num = mr.ToDouble(ref calcError, pn2, out num2);
				a.Error = calcError;
			}
			else
			{
				bool flag5 = mr2.AreaCount == 0;
				if (flag5)
				{
					a.Error = CalcError.Null;
					return 0.0;
				}
				bool flag6 = mr2.AreaCount > 1 || mr2.Kind != OperandKind.Reference;
				if (flag6)
				{
					a.Error = CalcError.Value;
					return 0.0;
				}
				CalcError calcError2 = CalcError.None;
				// The average range's position is kept but its size is taken from the criteria
				// range. The ends are clamped to the last row index 1048575 and the last column
				// index 16383.
				CellReference item3 = mr2.ShiftReferences(a.Sheet.Name, ref calcError2).First<CellReference>();
				item3.EndRow = item3.StartRow + mr.RowCount;
				bool flag7 = item3.EndRow >= 1048576;
				if (flag7)
				{
					item3.EndRow = 1048575;
				}
				item3.EndColumn = item3.StartColumn + mr.ColumnCount - 1;
				bool flag8 = item3.EndColumn >= 16384;
				if (flag8)
				{
					item3.EndColumn = 16383;
				}
				RangeReference mr3 = a.Sheet.Workbook.ea(item3, false);
				mr3.Owner = mr2.Owner;
				mr3.ToRange(true);
				mr.Prepare();
				bool flag9 = false;
				// Fast path for an equality test against a number or wildcard-free text while the
				// state is suspended: ToCellValue supplies the matching runs, and the cells at the
				// same positions in the average range are summed.
				bool flag10 = AverageIfFunction.IsNumericCriterion(item2) && c2 == CompareOperator.EqualsTo && a.IsSuspended;
				if (flag10)
				{
					CalcOperand pn3 = mr.ToCellValue(item2);
					bool flag11 = pn3 != null;
					if (flag11)
					{
						flag9 = true;
						foreach (CellRun current in pn3)
						{
							foreach (IndexSpan pa in current.e)
							{
								for (int i = pa.iux; i < pa.iuy; i++)
								{
									CalcValue item4 = mr3.GetCell(i, current.ivk);
									bool flag12 = item4.RawKind == CellValueType2.Number;
									if (flag12)
									{
										num2++;
										num += item4.Number;
									}
								}
							}
						}
					}
				}
				bool flag13 = !flag9;
				if (flag13)
				{
					// General path: each criteria cell is tested with CriteriaMatcher.Matches, and
					// the cell from mr3 at LastArea and FirstRowIndex is averaged when it is
					// numeric.
					while (mr.IsEmpty())
					{
						bool flag14 = CriteriaMatcher.Matches(mr.SheetInfo, mr.GetValue(), c2, item2, c.Settings.hq);
						if (flag14)
						{
							CalcValue kn2 = mr3.GetCell(mr.LastArea, mr.FirstRowIndex);
							bool flag15 = kn2.RawKind == CellValueType2.Number;
							if (flag15)
							{
								num2++;
								num += kn2.Number;
							}
							else
							{
								// A user-defined value for which wy returns true ends evaluation
								// with #VALUE!; other non-numeric cells are ignored.
								bool flag16 = kn2.RawKind == CellValueType2.UserDefined && a.Options.ja.wy(kn2.UserIndex);
								if (flag16)
								{
									a.Error = CalcError.Value;
									return 0.0;
								}
							}
						}
					}
				}
			}
			// With no numeric matches the result is #DIV/0!.
			bool flag17 = num2 == 0;
			double result;
			if (flag17)
			{
				a.Error = CalcError.Div0;
				result = 0.0;
			}
			else
			{
				result = num / (double)num2;
			}
			return result;
		}
		
		/// <summary>
		/// True for a double, or for a non-null string without wildcards: "5" and "abc" qualify,
		/// "5*" does not, and null or other types give false.
		/// </summary>
		public static bool IsNumericCriterion(object value)
		{
			bool flag = value is double;
			bool result;
			if (flag)
			{
				result = true;
			}
			else
			{
				string text = value as string;
				result = (text != null && !WildcardHelper.HasWildcard(text));
			}
			return result;
		}
	}
	/// <summary>
	/// AVERAGEIFS: averages cells of the first range at positions where every (criteria range,
	/// criterion) pair matches.
	/// </summary>
	internal class AverageIfsFunction : NumberFunction
	{
		public AverageIfsFunction()
			: base(new [] { "AVERAGEIFS" })
		{
			RequiredArguments = new ParameterList(new [] { ExpectedValueTypes.Value });
			RepeatedArguments = new ParameterList(new [] { ExpectedValueTypes.Value, ExpectedValueTypes.Element });
		}
		
		protected override double EvaluateNumber2(ICalcState a, IEvaluationContext c)
		{
			bool flag = a.Error != CalcError.None;
			double result;
			if (flag)
			{
				result = 0.0;
			}
			else
			{
				RangeReference mr = c.GetValue(a, 0);
				List<RangeReference> list = new List<RangeReference>();
				for (int i = 1; i < c.Depth; i++)
				{
					RangeReference mr2 = c.GetValue(a, i);
					// Arguments are numbered from 1, so odd positions hold criteria ranges and
					// even positions hold criteria. An error in a criteria range aborts
					// evaluation, while an error in a criterion is wrapped as an error value after
					// a.Push() and used as the criterion.
					bool flag2 = a.Error != CalcError.None;
					if (flag2)
					{
						bool flag3 = i % 2 != 0;
						if (!flag3)
						{
							CellRange4 ml = new CellRange4(c.Settings, true);
							ml.OnSetError(a.Error);
							a.Push();
							mr2 = ml;
						}
						else
						{
							result = 0.0;
							return result;
						}
					}
					list.Add(mr2);
				}
				RangeReference[] array = list.ToArray();
				// The average range must be a reference, and criteria ranges and criteria must
				// come in complete pairs.
				bool flag4 = mr == null || mr.Kind != OperandKind.Reference || array.Length % 2 != 0;
				if (flag4)
				{
					a.Error = CalcError.Value;
					result = 0.0;
				}
				else
				{
					double num = 0.0;
					CalcOperand pn = new CalcOperand();
					pn.o(new CellRange5(0, 0, mr.RowCount, mr.ColumnCount));
					for (int j = 0; j < array.Length; j += 2)
					{
						// Every criteria range must be a reference of exactly the same row and
						// column count as the average range, and a missing criterion gives
						// #DIV/0!.
						bool flag5 = array[j] == null || array[j].Kind != OperandKind.Reference || array[j].RowCount != mr.RowCount || array[j].ColumnCount != mr.ColumnCount;
						if (flag5)
						{
							a.Error = CalcError.Value;
							return 0.0;
						}
						bool flag6 = array[j + 1] == null;
						if (flag6)
						{
							a.Error = CalcError.Div0;
							return 0.0;
						}
						CalcValue kn = array[j + 1].Evaluate(a);
						ValueConverter.ParseCriteria(array[j].SheetInfo, kn, out var item, out var item2, array[j].CellInfo, true);
						CalcOperand pn2 = new CalcOperand();
						pn2.o(new CellRange5(0, 0, array[j].RowCount, array[j].ColumnCount));
						// Each pair's matching cells are computed with Coerce and combined into pn
						// through p, starting from an operand that covers the whole average range.
						pn2 = array[j].Coerce(pn2, a.IsSuspended, item, item2);
						pn.p(pn2);
					}
					int num2 = 0;
					CalcError calcError = CalcError.None;
					num = mr.ToDouble(ref calcError, pn, out num2);
					a.Error = calcError;
					bool flag7 = num2 == 0;
					if (flag7)
					{
						a.Error = CalcError.Div0;
						result = 0.0;
					}
					else
					{
						result = num / (double)num2;
					}
				}
			}
			return result;
		}
	}
	/// <summary>
	/// BETADIST: the cumulative beta distribution at x, with shape parameters alpha and beta and an
	/// optional interval [A, B] that defaults to [0, 1].
	/// </summary>
	internal class BetaDistFunction : NumberFunction
	{
		public BetaDistFunction()
			: base(new [] { "BETADIST" })
		{
			RepeatedArguments = new ParameterList(new [] { ExpectedValueTypes.Value });
		}
		
		protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
		{
			IEvaluationContext lj = b.Nest(0);
			// Fewer than three arguments throws instead of setting an error value.
			bool flag = lj == null || lj.Depth < 3;
			if (flag)
			{
				throw new ArgumentException("values");
			}
			double x = 0.0;
			double num = 0.0;
			double num2 = 0.0;
			double a2 = 0.0;
			double num3 = 1.0;
			RangeReference[] array = new RangeReference[lj.Depth];
			for (int i = 0; i < lj.Depth; i++)
			{
				array[i] = lj.GetValue(a, i);
			}
			CalcError calcError = a.Error;
			// All arguments are converted to numbers together, and a failed conversion sets its
			// error and stops evaluation.
			bool flag2 = !FunctionRegistry.EvaluateNumberArgs(ref calcError, array, out double[] array2);
			double result;
			if (flag2)
			{
				a.Error = calcError;
				result = 0.0;
			}
			else
			{
				a.Error = calcError;
				x = array2[0];
				num = array2[1];
				num2 = array2[2];
				bool flag3 = array2.Length > 3;
				if (flag3)
				{
					a2 = array2[3];
				}
				// The upper bound is used only when a fifth argument is present and not blank;
				// otherwise it stays at 1.
				bool flag4 = array2.Length > 4 && !lj.GetValue(a, 4).IsBlank;
				if (flag4)
				{
					num3 = array2[4];
				}
				// Requires alpha > 0, beta > 0 and A <= x <= B with A != B; the A != B test keeps
				// the scaling below from dividing by zero.
				bool flag5 = num <= 0.0 || num2 <= 0.0 || x < a2 || num3 < x || a2 == num3;
				double result2;
				if (flag5)
				{
					a.Error = CalcError.Num;
					result2 = 0.0;
				}
				else
				{
					// x is scaled onto [0, 1]. For example, x=2 with A=1 and B=3 gives z = 0.5.
					double num4 = (x - a2) / (num3 - a2);
					double num5 = MathHelper.GammaLn(num + num2);
					double num6 = MathHelper.GammaLn(num);
					double num7 = MathHelper.GammaLn(num2);
					double num8 = Math.Log(num4);
					double num9 = Math.Log(1.0 - num4);
					// num10 is the common factor z^alpha * (1-z)^beta / B(alpha, beta), computed
					// from log-gamma values to avoid overflow for large parameters.
					double num10 = Math.Exp(num5 - num6 - num7 + num * num8 + num2 * num9);
					double num11;
					// The continued fraction is evaluated directly only when z <
					// (alpha+1)/(alpha+beta+2); otherwise the symmetry I_z(a,b) = 1 - I_(1-z)(b,a)
					// is used. For alpha=8, beta=10 and z=0.5 the threshold is 9/20 = 0.45, so the
					// symmetric branch is taken.
					bool flag6 = num4 < (num + 1.0) / (num + num2 + 2.0);
					if (flag6)
					{
						num11 = num10 * MathHelper.BetaContinuedFraction(num, num2, num4) / num;
					}
					else
					{
						num11 = 1.0 - num10 * MathHelper.BetaContinuedFraction(num2, num, 1.0 - num4) / num2;
					}
					result2 = num11;
				}
				result = result2;
			}
			return result;
		}
	}
}
