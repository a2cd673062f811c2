/*
 * Numeric helpers for the calculation functions: tolerant floor and ceiling built on a
 * relative-equality test, 15-digit rounding, cached powers of ten, factorial, compound growth, and
 * reading and writing complex numbers as text such as "3+4i". The complex readers turn a value or
 * range argument into a System.Numerics.Complex through ParseComplex and report failures through a
 * CalcError passed by reference. They also note whether the text used i or j, so FormatComplex can
 * write the same suffix back.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Text;

namespace GrapeCity.Documents.Excel
{
  internal static class MathHelpers
  {
    /// <summary>
    /// PowerOfTen reads exponents 0 to 16 from this table and uses Math.Pow for any other.
    /// </summary>
    private static readonly Dictionary<int, double> PowersOfTen = CreatePowersOfTen();

    /// <summary>
    /// Determines whether two doubles are equal to the specified precision.
    /// </summary>
    /// <param name="value">A double to compare.</param>
    /// <param name="other">A double to compare.</param>
    /// <returns>True if two doubles are equal, otherwise false.</returns>
    public static bool NearlyEquals(this double value, double other)
    {
      if (value == other)
        return true;

      var difference = Math.Abs(value - other);
      // The tolerance scales with the first argument only, |value|/2^48, so the test is not
      // symmetric and a zero value matches only an exact zero.
      var tolerance = Math.Abs(value) / (1L << 48);
      return difference < tolerance;

    }

    public static double FloorWithTolerance(this double value)
    {
      var floor = Math.Floor(value);
      // Values just below the next integer snap up: 2.9999999999999996 floors to 2 but nearly
      // equals 3, so 3 is returned; CeilingWithTolerance mirrors this downward.
      if (value.NearlyEquals(floor + 1.0))
        return floor + 1;
      return floor;
    }

    public static double RoundTo15Digits(this double value)
    {
      if(double.IsNaN(value) || double.IsInfinity(value))
      {
        return value;
      }

      // Formatting with G15 and parsing back drops digits past the fifteenth significant one,
      // using the current culture both ways.
      return Convert.ToDouble(value.ToString("G15"));
    }

    public static double CeilingWithTolerance(this double value)
    {
      var ceiling = Math.Ceiling(value);
      if (value.NearlyEquals(ceiling - 1.0))
        return ceiling - 1;
      return ceiling;
    }

    private static Dictionary<int, double> CreatePowersOfTen()
    {
      return new Dictionary<int, double>(17)
      {
        [0] = 1.0,
        [1] = 10.0,
        [2] = 100.0,
        [3] = 1e3,
        [4] = 1e4,
        [5] = 1e5,
        [6] = 1e6,
        [7] = 1e7,
        [8] = 1e8,
        [9] = 1e9,
        [10] = 1e10,
        [11] = 1e11,
        [12] = 1e12,
        [13] = 1e13,
        [14] = 1e14,
        [15] = 1e15,
        [16] = 1e16
      };
    }

    public static double Factorial(long n)
    {
      double result = 1;
      // n of 1 or less returns 1; the double product becomes infinity for large n.
      for (var i = n; i > 1; i--)
      {
        result *= i;
      }
      return result;
    }

    public static double PowerOfTen(int exponent)
    {
      double r;
      if (PowersOfTen.TryGetValue(exponent, out r))
        return r;
      return Math.Pow(10.0, exponent);
    }


    public static double PowerOnePlus(double rate, double nper)
    {
      double num;
      // Near zero, exp(nper*log(1+rate)) keeps precision that forming 1+rate would lose;
      // infinities are then clamped to the largest finite doubles and NaN becomes double.Epsilon.
      if (Math.Abs(rate) > 0.5)
      {
        num = Math.Pow(1 + rate, nper);
      }
      else
      {
        num = Math.Exp(nper * LogOnePlus(rate));
      }

      if (double.IsPositiveInfinity(num))
        num = double.MaxValue;
      else if (double.IsNegativeInfinity(num))
        num = double.MinValue;
      else if (double.IsNaN(num))
        num = double.Epsilon;
      return num;
    }

    public static double LogOnePlus(double z)
    {
      // The correction removes the rounding error made in forming 1+z, improving accuracy for
      // small z.
      return Math.Log(1 + z) - (((1 + z) - 1) - z) / (1 + z);
    }

    public static Complex ParseComplexArgument(CalcValue value, out string suffix, ref CalcError error, IIndexedValues values)
    {
      Complex res = new Complex();
      suffix = "";
      // For text the suffix is i if the text contains i, else j if it contains j, and empty text
      // is #NUM!. Empty values give zero, numbers give a real value, and other kinds set an error
      // only when none is recorded.
      if (value.Kind == CellValueType2.Text)
      {
        var text = value.GetText(values);
        if (string.IsNullOrEmpty(text))
        {
          error = CalcError.Num;
          return res;
        }
        res = ParseComplex(text, ref error);
        if (text.IndexOf('i') >= 0)
        {
          suffix = "i";
        } else if (text.IndexOf('j') >= 0)
        {
          suffix = "j";
        }
      }
      else if (value.Kind == CellValueType2.Empty)
      {
        return res;
      }
      else if (value.Kind == CellValueType2.Number)
      {
        res = new Complex(value.Number, 0);
      }
      else if (value.Kind == CellValueType2.Logical)
      {
        if (error == CalcError.None)
          error = CalcError.Value;
      }
      else if (value.Kind == CellValueType2.Error)
      {
        if (error == CalcError.None)
          error = value.Error;
      }
      else
      {
        if (error == CalcError.None)
          error = CalcError.Num;
      }
      return res;
    }

    public static Complex ParseComplex(string text, ref CalcError error)
    {
      double realPart = 0.0;
      double imaginaryPart = 0.0;
      bool hasRealDigits = false;
      bool hasImaginaryDigits = false;
      bool hasImaginaryUnit = false;
      int splitIndex = 0;
      int imaginaryLength = 0;
      int i = 0;
      if (string.IsNullOrEmpty(text))
        return new Complex(0.0, 0.0);
      // Scans an optional sign, digits, an optional point, more digits and an exponent whose
      // digits are required, since hasRealDigits resets at the E.
      if (i < text.Length && (text[i] == '+' || text[i] == '-'))
      {
        i++;
      }
      while (i < text.Length && char.IsDigit(text[i]))
      {
        i++;
        hasRealDigits = true;
      }
      if (i < text.Length && text[i] == '.')
      {
        i++;
      }
      while (i < text.Length && char.IsDigit(text[i]))
      {
        i++;
        hasRealDigits = true;
      }
      if (i < text.Length && (text[i] == 'E' || text[i] == 'e'))
      {
        i++;
        hasRealDigits = false;
        if (i < text.Length && (text[i] == '+' || text[i] == '-'))
        {
          i++;
        }
        while (i < text.Length && char.IsDigit(text[i]))
        {
          i++;
          hasRealDigits = true;
        }
      }
      // A sign here starts the imaginary part, scanned the same way and ending in i or j;
      // splitIndex marks where the real text ends. "3+4i" gives splitIndex 1 and imaginaryLength
      // 3.
      if (i < text.Length && (text[i] == '+' || text[i] == '-'))
      {
        splitIndex = i;
        i++;
        while (i < text.Length && char.IsDigit(text[i]))
        {
          i++;
          hasImaginaryDigits = true;
        }
        if (i < text.Length && text[i] == '.')
        {
          i++;
        }
        while (i < text.Length && char.IsDigit(text[i]))
        {
          i++;
          hasImaginaryDigits = true;
        }
        if (i < text.Length && (text[i] == 'E' || text[i] == 'e'))
        {
          i++;
          hasImaginaryDigits = false;
          if (i < text.Length && (text[i] == '+' || text[i] == '-'))
          {
            i++;
          }
          while (i < text.Length && char.IsDigit(text[i]))
          {
            i++;
            hasImaginaryDigits = true;
          }
        }
        if (i < text.Length && (text[i] == 'i' || text[i] == 'j'))
        {
          i++;
          hasImaginaryUnit = true;
        }
        imaginaryLength = i - splitIndex;
      }
      else if (i < text.Length && (text[i] == 'i' || text[i] == 'j'))
      {
        // A unit straight after the first number makes it purely imaginary, as in "5i" or "-i",
        // and the real part stays 0.
        i++;
        imaginaryLength = i;
        hasImaginaryDigits = hasRealDigits;
        hasImaginaryUnit = true;
        hasRealDigits = false;
      }
      else
      {
        splitIndex = i;
      }
      // Unscanned trailing text sets #NUM!, yet the parts are still parsed below.
      if (i < text.Length)
      {
        error = CalcError.Num;
      }
      if (splitIndex > 0)
      {
        if (hasRealDigits)
        {
          realPart = double.Parse(text.Substring(0, splitIndex), FormatContext.e);
        }
        else
        {
          error = CalcError.Num;
        }
      }
      if (imaginaryLength > 0)
      {
        if (!hasImaginaryUnit)
        {
          error = CalcError.Num;
        }
        // A bare unit means coefficient 1: "i" has length 1, and "+i" and "-i" have length 2,
        // giving ±1. Otherwise the sign and digits before the unit are parsed: "+4" from "3+4i",
        // "5" from "5i".
        if (imaginaryLength == 1)
        {
          imaginaryPart = 1.0;
        }
        else if (imaginaryLength == 2 && text[splitIndex] == '+')
        {
          imaginaryPart = 1.0;
        }
        else if (imaginaryLength == 2 && text[splitIndex] == '-')
        {
          imaginaryPart = -1.0;
        }
        else if (hasImaginaryDigits)
        {
          imaginaryPart = double.Parse(text.Substring(splitIndex, imaginaryLength - 1), FormatContext.e);
        }
        else
        {
          error = CalcError.Num;
        }
      }
      return new Complex(realPart, imaginaryPart);
    }


    public static string FormatComplex(double coef, double power, string suffix)
    {
      coef = coef.RoundTo15Digits();
      power = power.RoundTo15Digits();
      var sb = new StringBuilder();
      // 1/coef is negative infinity only for negative zero, which is replaced so "-0" is never
      // written.
      if (coef == 0 && double.IsNegativeInfinity(1 / coef))
      {
        coef = 0;
      }


      if (power == 0 && double.IsNegativeInfinity(1 / power))
        power = 0;

      // (3, 4, "i") gives "3+4i", (0, 1, "i") gives "i", (3, -1, "j") gives "3-j", (3, -2, "i")
      // gives "3-2i" with the minus from the number's own formatting, and (0, 0) gives "0".
      if (coef != 0 || power == 0)
        sb.Append(coef.ToString(FormatContext.e));

      if (power == -1)
      {
        sb.Append('-');
      }
      else if (coef != 0 && power > 0)
      {
        sb.Append('+');
      }

      if (power != -1 && power != 0 && power != 1)
        sb.Append(power.ToString(FormatContext.e));

      if (power != 0)
        sb.Append(suffix);

      return sb.ToString();
    }

    /// <summary>
    /// Reads a complex number from the specified argument.
    /// </summary>
    public static bool TryGetComplexArgument(ref CalcError error, RangeReference value, out Complex result, ref string suffix)
    {
      result = new Complex(0, 0);
      // An error value is kept only if none is recorded, while a logical value always overwrites
      // with #VALUE!.
      if (value.ValueType == CellValueType2.Error)
      {
        if (error == CalcError.None)
          error = value.ErrorValue;
        return false;
      }

      var cellValue = value.GetValue();
      if (cellValue.Kind == CellValueType2.Number)
      {
        result = new Complex(cellValue.Number, 0);
      }
      else if (cellValue.Kind == CellValueType2.Logical)
      {
        error = CalcError.Value;
        return false;
      }
      else if (cellValue.Kind == CellValueType2.Text)
      {
        var total = cellValue.GetText(value.SheetInfo);
        if (string.IsNullOrEmpty(total))
        {
          error = CalcError.Num;
          return false;
        }

        if (total.Contains('i'))
        {
          suffix = "i";
        } else if (total.Contains('j'))
        {
          suffix = "j";
        }

        result = ParseComplex(total, ref error);

        // Any error fails the read, including one present before the call, since ParseComplex
        // never clears it.
        if (error != CalcError.None)
        {
          result = default(Complex);
          return false;
        }
      }
      else if (cellValue.Kind == CellValueType2.Empty)
      {
        // Empty succeeds as zero; unhandled kinds fail without setting an error.
        return true;
      }
      else
      {
        result = default(Complex);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Converts the specified argument to a double value.
    /// </summary>
    public static bool TryGetDoubleArgument(ref CalcError error, RangeReference value, out double result)
    {
      result = 0;
      // Null counts as 0 and succeeds. Logical values become 1 or 0, text is handed to
      // ValueConverter.TryParseNumberOrError, and other kinds, empty included, fail with 0.
      if (value == null)
      {
        result = 0;
      }
      else
      {
        if (value.ValueType == CellValueType2.Error)
        {
          if (error == CalcError.None)
            error = value.ErrorValue;

          return false;
        }
        var cellValue = value.GetValue();
        if (cellValue.Kind == CellValueType2.Number)
        {
          result = cellValue.Number;
        }
        else if (cellValue.Kind == CellValueType2.Logical)
        {
          result = cellValue.Logical ? 1 : 0;
        }
        else if (cellValue.Kind == CellValueType2.Text)
        {
          var text = cellValue.GetText(value.SheetInfo);
          return ValueConverter.TryParseNumberOrError(ref error, text, out result, value.Owner.hq);
        }
        else
        {
          result = 0;
          return false;
        }
      }
      return true;
    }

    public static bool IsTinyValue(double d)
    {
      return Math.Abs(d) < 2.2251e-308;
    }
  }
}
