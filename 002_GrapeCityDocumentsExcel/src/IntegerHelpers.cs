/*
 * Integer and rounding helpers for the calculation engine: argument checks that reject multi-cell
 * references and logical values, range-checked conversions from double to int and long, Euclid's
 * GCD, and digit-based rounding. RoundToSignificance reads its digit count through ToInt32Checked
 * and uses MathHelpers for powers of ten and tolerant floor and ceiling. Errors travel through a
 * CalcError passed by reference, and the conversions only replace None.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
  internal static class IntegerHelpers
  {
    /// <summary>
    /// Upper- and lowercase Roman letters map to the same values.
    /// </summary>
    internal static readonly Dictionary<char, int> RomanNumeralValues = new Dictionary<char, int>()
    {
      { 'M', 1000 },
      { 'D', 500 },
      { 'C', 100 },
      { 'L', 50 },
      { 'X', 10 },
      { 'V', 5 },
      { 'I', 1 },
      { 'm', 1000 },
      { 'd', 500 },
      { 'c', 100 },
      { 'l', 50 },
      { 'x', 10 },
      { 'v', 5 },
      { 'i', 1 },
    };

    internal const double SplitFactor = 1.0 * (1 << 27);

    /// <summary>
    /// Greatest common divisor function.
    /// </summary>
    public static long GreatestCommonDivisor(long a, long b)
    {
      // Euclid's algorithm: (12, 18) steps through (18, 12), (12, 6) and (6, 0), returning 6; a
      // zero second argument returns the first unchanged.
      while (b != 0)
      {
        long t = a % b;
        a = b;
        b = t;
      }
      return a;
    }

    /// <summary>
    /// Determines whether the argument is a multi-area reference or a logical value.
    /// </summary>
    /// <param name="fromArg"></param>
    public static bool IsBooleanLike(RangeReference fromArg)
    {
      if (fromArg.Kind == OperandKind.Reference && fromArg.AreaCount > 1)
      {
        return true;
      }

      if (fromArg.ValueType == CellValueType2.Logical)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Reads a real number from the argument at the specified position.
    /// </summary>
    public static double GetNumberFromCell(ICalcState state, IEvaluationContext context, int argPos)
    {
      var arg = context.GetValue(state, argPos);
      if (arg.Kind == OperandKind.Reference)
      {
        // A reference covering more than one area, row or column is rejected with #VALUE!, as are
        // logical values; IsScalarCell applies the same two tests without reading the value.
        if (arg.AreaCount > 1 || arg.RowCount > 1 || arg.ColumnCount > 1)
        {
          state.Error = CalcError.Value;
          return 0;
        }
      }

      if (arg.ValueType == CellValueType2.Logical)
      {
        state.Error = CalcError.Value;
        return 0;
      }

      return arg.ri(state);
    }

    /// <summary>
    /// Check the Math Node Information whether it is valid to invoke Calculation Function of it or not.
    /// </summary>
    /// <param name="arg"></param>
    public static bool IsScalarCell(RangeReference arg)
    {
      if (arg.Kind == OperandKind.Reference)
      {
        if (arg.AreaCount > 1 || arg.RowCount > 1 || arg.ColumnCount > 1)
        {
          return false;
        }
      }

      if (arg.ValueType == CellValueType2.Logical)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Convert double to int and return int or error.
    /// </summary>
    public static int ToInt32Checked(ref CalcError error, double value)
    {
      int result = (int)value;
      // Integral values in range return directly, and a non-integral value is rejected only at or
      // beyond the int limits, so 3.7 truncates to 3 without error.
      if (result != value)
      {
        if (value <= int.MinValue || value >= int.MaxValue)
        {
          if (error == CalcError.None)
            error = CalcError.Num;

          return 0;
        }
      }

      return result;
    }

    /// <summary>
    /// Convert to int64 value from specified double value.
    /// </summary>
    public static long ToInt64Checked(ref CalcError error, double value)
    {
      var result = (long)value;
      if (result != value)
      {
        if (value <= long.MinValue)
        {
          if (error == CalcError.None)
            error = CalcError.Num;
          return 0;
        }

        if (value >= long.MaxValue)
        {
          if (error == CalcError.None)
            error = CalcError.Num;
          return 0;
        }
      }

      return result;
    }

    /// <summary>
    /// Rounds a number to a specified number of digits.
    /// </summary>
    public static double RoundToSignificance(ref CalcError error, double roundedResult, double digit, bool roundUp)
    {
      // Digit counts outside (-309, 325) skip scaling: 325 or more returns the number unchanged,
      // and -309 or less returns 0, or #NUM! when rounding up a non-zero value.
      if (digit > -309)
      {
        if (digit < 325)
        {
          // A fractional digit count is truncated, so 1.7 acts as 1.
          var inti = ToInt32Checked(ref error, digit);
          if (error != CalcError.None)
            return 0;

          double div;
          // The number is scaled so the rounding position becomes the units digit, rounded with
          // tolerance, then scaled back. Example: 2.345 with 2 digits rounding up gives 234.5,
          // ceiling 235, result 2.35; 1234 with -2 digits rounding down gives 12.34, floor 12,
          // result 1200.
          if (inti < 0)
          {
            div = MathHelpers.PowerOfTen(-inti);
            roundedResult /= div;
          }
          else
          {
            div = MathHelpers.PowerOfTen(inti);
            roundedResult *= div;
          }

          var min = Math.Floor(roundedResult);
          if (Math.Abs(roundedResult - min) > 0)
          {
            // Rounding up moves away from zero and down toward zero, so negatives swap ceiling and
            // floor: -2.5 with 0 digits rounds up to -3.
            if (roundedResult >= 0)
            {
              if (roundUp)
                roundedResult = MathHelpers.CeilingWithTolerance(roundedResult);
              else
                roundedResult = MathHelpers.FloorWithTolerance(roundedResult);
            }
            else
            {
              if (roundUp)
                roundedResult = MathHelpers.FloorWithTolerance(roundedResult);
              else
                roundedResult = MathHelpers.CeilingWithTolerance(roundedResult);
            }
          }
          if (inti < 0)
          {
            roundedResult *= div;
          }
          else
          {
            roundedResult /= div;
          }
        }

        return roundedResult;
      }

      if (roundUp && roundedResult != 0)
      {
        error = CalcError.Num;
        return 0;
      }

      return 0;
    }
  }
}
