using System;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
	internal class PackedNumber
	{
		/// <summary>
		/// Number of digits before the decimal point: 3 for 123.45 after FromDoubleShifted. The
		/// double constructor stores its second argument here instead of deriving it, so
		/// WithFirstPosition or ShiftUpOne sets the real position.
		/// </summary>
		private readonly int decPt;
		private readonly int sign;
		private readonly byte[] digits;
		private readonly int exp;

		protected PackedNumber(int decPt, int sign, int exp, byte[] digits)
		{
			this.decPt = decPt;
			this.sign = sign;
			this.exp = exp;
			this.digits = digits;
		}

		protected PackedNumber(double d, int sign)
		{
			// E14 gives one digit, a point, 14 digits, 'E', a sign and three exponent digits:
			// 123.45 becomes 1.23450000000000E+002. The digits are read skipping the point, and
			// the exponent sign sits at head + 17. NaN and infinities have no such form and make
			// the indexing throw.
			string s = d.ToString("E14", CultureInfo.InvariantCulture);

			bool isNegative = d < 0;
			int head = s[0] == '-' ? 1 : 0;  // "-" が含まれているか確認

			byte[] res = new byte[15];
			// '.' を飛ばして、 0 ～ 9 の数字に変更する
			res[0] = (byte)(s[head] - '0');
			for (int i = 1; i < 15; i++)
			{
				res[i] = (byte)(s[head + i + 1] - '0');
			}

			this.digits = res;
			this.exp = ParseExponentString(s, head + 17);
			this.sign = GetSign(res, isNegative);
			this.decPt = sign;
		}

		/// <summary>
		/// Negative input returns -1 without looking at the digits. Otherwise any nonzero digit
		/// gives 1, and all zeros give 0.
		/// </summary>
		private static int GetSign(byte[] digits, bool isNegative)
		{
			if (isNegative)
				return -1;

			for (int i = 0; i < digits.Length; i++)
			{
				if (digits[i] != 0)
				{
					return 1;
				}
			}
			return 0;
		}

		private static int ParseExponentString(string s, int index)
		{
			bool isNegative = (s[index] == '-');

			// 最大指数は309なので3桁で十分
			int d = (s[index + 1] - '0') * 100 + (s[index + 2] - '0') * 10 + (s[index + 3] - '0');
			if (isNegative)
				d = -d;
			return d;
		}

		public static PackedNumber FromDouble(double value)
		{
			return new PackedNumber(value, 1);
		}

		public static PackedNumber FromDoubleShifted(double value)
		{
			var objDecimal = FromDouble(value);
			// Puts the point after exp + 1 digits: 123.45 (exp 2) gets decPt 3, and 0.05 (exp -2)
			// gets decPt -1.
			return objDecimal.WithFirstPosition(objDecimal.exp + 1);
		}

		public PackedNumber ShiftUpOne()
		{
			return WithFirstPosition(exp + 1);
		}

		public PackedNumber WithFirstPositionOne()
		{
			return WithFirstPosition(1);
		}

		/// <summary>
		/// 0であるか
		/// </summary>
		public bool IsZero => sign == 0;

		/// <summary>
		/// 符号が負であるか
		/// </summary>
		public bool IsNegative => sign == -1;

		/// <summary>
		/// 符号が負でないか（0 を含む）
		/// </summary>
		public bool IsNotNegative => sign > -1;

		public PackedDigitView IntegerDigits
		{
			get
			{
				if (IsZero)
					return PackedDigitView.Empty;
				int len;
				// With up to 15 integer digits, the view covers the first decPt digits, or none
				// when decPt is 0 or less. Beyond 15, all digits are followed by decPt - 15 zeros:
				// 1.5E+20 with decPt 21 reads 15 digits and then 6 zeros.
				if (decPt <= 15)
				{
					len = Math.Max(0, decPt);
					return new PackedDigitView(digits, 0, len);
				}
				var result = new PackedDigitView(digits);
				result.PadRight(decPt - 15);
				return result;
			}
		}

		public PackedDigitView FractionDigits
		{
			get
			{
				if (IsZero)
					return PackedDigitView.Empty;
				// When the point lies left of the digits, -decPt zeros come first: 0.05 with decPt
				// -1 reads 0 and then 5. Otherwise the digits after position decPt are taken with
				// trailing zeros trimmed: 123.45 with decPt 3 reads 4 and 5.
				if (decPt < 0)
				{
					var n1 = DigitCount;
					var n2 = -decPt;
					var result = new PackedDigitView(digits, 0, n1);
					result.PadLeft(n2);
					return result;
				}
				else
				{
					var n1 = Math.Min(15, decPt);
					var n2 = 15 - n1;
					var n = GetLengthOfTrailingZeroes(n2);
					return new PackedDigitView(digits, n1, n);
				}
			}
		}

		public PackedNumber RoundAbsolute(int pos)
		{
			return PackedNumberRounding.RoundAbsolute(this, pos);
		}

		/// <summary>
		/// Index of the last nonzero digit plus one, so trailing zeros are not counted; 0 for zero.
		/// </summary>
		public int DigitCount
		{
			get
			{
				for (int i = digits.Length - 1; i >= 0; i--)
				{
					if (digits[i] != 0)
					{
						return i + 1;
					}
				}
				return 0;
			}
		}

		/// <summary>
		/// Counts zeros from the end back to position 15 - none and returns how many of the last
		/// none digits remain once those zeros are trimmed.
		/// </summary>
		int GetLengthOfTrailingZeroes(int none)
		{
			int num = 0;
			for (int i = this.digits.Length - 1; i >= 15 - none; i--)
			{
				if (this.digits[i] != 0)
				{
					break;
				}
				num++;
			}

			return none - num;
		}

		/// <summary>
		/// For 123.45 (exp 2), decPt 3 gives 0 and decPt 1 gives 2.
		/// </summary>
		public int Span => exp - decPt + 1;

		public PackedNumber RoundRelative(int digits)
		{
			return PackedNumberRounding.RoundRelative(this, digits);
		}

		public PackedNumber ShiftPosition(int offset)
		{
			return new PackedNumber(decPt + offset, sign, exp + offset, digits);
		}

		public PackedNumber WithFirstPosition(int pos)
		{
			return new PackedNumber(pos, sign, exp, digits);
		}

		public PackedNumber Absolute()
		{
			return new PackedNumber(decPt, Math.Abs(sign), exp, digits);
		}

		public double ToDouble()
		{
			return PackedNumberRounding.ParseDouble(digits, exp, IsNegative);
		}

		public override string ToString()
		{
			return ToDouble().ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Built from 0d, so all digits and the sign are 0 and decPt is 1.
		/// </summary>
		public static readonly PackedNumber Zero = new PackedNumber(0d, 1);

		internal class PackedNumberRounding
		{
			public static PackedNumber RoundRelative(PackedNumber a, int digits)
			{
				// Turns a digit count after the point into an index in the digit array. 123.45
				// (exp 2) with 1 decimal gives pos 4: the digits 1, 2, 3, 4 are kept, the dropped
				// 5 carries, and the result is 123.5.
				int pos = digits + a.exp + 1;
				return Round(a, pos, true);
			}

			public static PackedNumber RoundAbsolute(PackedNumber a, int pos)
			{
				return Round(a, pos, false);
			}

			private static PackedNumber Round(PackedNumber a, int pos, bool movePoint)
			{
				// pos is the index of the first dropped digit. At 15 or more nothing is dropped,
				// because only 15 digits exist. A negative pos drops everything and gives Zero.
				int last = pos - 1;
				if (last >= 14)
					return a;
				if (pos < 0)
					return PackedNumber.Zero;

				byte[] source = a.digits;
				byte[] copy = new byte[15];
				if (pos > 0)
					Array.Copy(source, copy, pos);

				int exp = a.exp;
				int decPt;
				// Half-up rounding looks only at the first dropped digit, so 4 followed by 9s
				// rounds down.
				if (source[pos] >= 5)
				{
					// With movePoint, the point follows an exponent raised by a carry: 99.96
					// rounded to 1 decimal becomes 1.0E+002 with decPt 3. Absolute rounding keeps
					// the original point.
					exp = CarryUp(last, copy, exp);
					if (movePoint)
						decPt = exp + 1;
					else
						decPt = a.decPt;
				}
				else
				{
					// If no digit is kept and the dropped digit is below 5, the result is Zero.
					if (pos == 0)
						return PackedNumber.Zero;
					decPt = a.decPt;
				}
				return new PackedNumber(decPt, a.sign, exp, copy);
			}

			/// <summary>
			/// Adds one at position last, rippling through 9s. If every kept digit was 9, they
			/// become 1 followed by zeros and the exponent grows by one.
			/// </summary>
			private static int CarryUp(int last, byte[] digits, int exp)
			{
				for (int i = last; i >= 0; i--)
				{
					byte digit = digits[i];
					if (digit < 9)
					{
						digits[i] = (byte)(digit + 1);
						return exp;
					}
					digits[i] = 0;
				}
				digits[0] = 1;
				return exp + 1;
			}

			/// <summary>
			/// 数字部分を生成して、doubleにする
			/// </summary>
			public static double ParseDouble(byte[] digits, int exp, bool isNegative)
			{
				// Rebuilds text such as 1.23450000000000E2 from the 15 digits and the exponent,
				// parses it, and applies the sign afterwards. The 21 characters fit the mantissa,
				// 'E' and an exponent such as -324.
				char[] array = new char[21];

				array[0] = (char)(digits[0] + '0');
				array[1] = '.';
				for (int i = 1; i < 15; i++)
				{
					array[i + 1] = (char)(digits[i] + '0');
				}

				array[16] = 'E';

				string expString = exp.ToString(CultureInfo.InvariantCulture);
				for (int i = 17; i < array.Length; i++)
				{
					var index = i - 17;
					if (index >= expString.Length)
						break;
					array[i] = expString[index];
				}

				double r = double.Parse(new string(array), CultureInfo.InvariantCulture);

				if (isNegative)
					r = -r;

				return r;
			}
		}

		/// <summary>
		/// PackedNumber 内での数字の並びを表現する
		/// </summary>
		public struct PackedDigitView
		{
			readonly byte[] digits;
			readonly int start;
			readonly int len;

			/// <summary>
			/// Number of virtual zeros added by PadLeft or PadRight. direction records the side: -1
			/// for left, 1 for right, 0 for none.
			/// </summary>
			int endZeroLen;

			int direction;

			public int TotalLength { get { return len + endZeroLen; } }

			public byte this[int index]
			{
				get
				{
					// Left padding returns 0 for the first endZeroLen indexes and shifts the rest.
					// Right padding returns 0 from len onwards. An unpadded view reads
					// digits[start + index] without a length check.
					if (direction != 0)
					{
						if (direction < 0)
						{
							index -= endZeroLen;
							if (index < 0)
								return 0;
						}
						else if (index >= len)
							return 0;
					}
					return digits[index + start];
				}
			}

			/// <summary>
			/// PadLeft and PadRight change the struct, so they must be called on the variable that
			/// is read later, as IntegerDigits and FractionDigits do. The last call wins.
			/// </summary>
			public void PadLeft(int digit)
			{
				direction = -1;
				endZeroLen = digit;
			}

			public void PadRight(int digit)
			{
				direction = 1;
				endZeroLen = digit;
			}

			public PackedDigitView(byte[] digits)
			{
				this = default;
				this.digits = digits;
				len = digits.Length;
			}

			public PackedDigitView(byte[] digits, int start, int len)
			{
				this = default;
				this.digits = digits;
				this.start = start;
				this.len = len;
			}

			/// <summary>
			/// TotalLength 0; returned for zero values.
			/// </summary>
			public static readonly PackedDigitView Empty = new PackedDigitView(Array.Empty<byte>());
		}
	}
}
