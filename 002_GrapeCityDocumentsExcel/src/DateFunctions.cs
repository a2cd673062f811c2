using System;

namespace GrapeCity.Documents.Excel
{
  internal class DateFunctions
  {
    /// <summary>
    /// Zero returns 0 before the significance check, so FloorToMultiple(0, 0) gives no #DIV/0!
    /// error.
    /// </summary>
    public static double FloorToMultiple(double number, double significance, ICalcState state)
    {
      if (number == 0) return 0;
      if (significance == 0)
      {
        state.Error = CalcError.Div0;
        return 0;
      }
      if (number > 0 && significance < 0)
      {
        state.Error = CalcError.Num;
        return 0;
      }
      // A negative number with a positive step is floored toward zero by flipping the sign and
      // taking the ceiling; e.g. -2.5 with 1 gives -2.
      if (number < 0 && 0 < significance)
      {
        significance = -significance;
        return (number / significance).CeilingWithTolerance() * significance;
      }
      return (number / significance).FloorWithTolerance() * significance;
    }
    public static double Today()
    {
      // Returns today's serial with the time of day dropped, in local time.
      return Math.Floor(OleDateConverter.ToOaDateAdjusted(DateTime.Now));
    }
    /// <summary>
    /// Rounds a number toward zero to the specified number of digits.
    /// </summary>
    public static double RoundDown(double number, double digits, ICalcState state)
    {
      var error = state.Error;
      number = IntegerHelpers.RoundToSignificance(ref error, number, digits, false);
      if (error != CalcError.None)
      {
        state.Error = error;
        return 0;
      }
      return number;
    }

    /// <summary>
    /// An error already set makes the method return 0 unchanged, so callers can chain several calls
    /// on one error variable.
    /// </summary>
    public static double WeekDay(ref CalcError error, double serialNumber, double returnType = 1)
    {
      if (error != CalcError.None)
        return 0;

      // Serials from 2958466 upward and negative serials are rejected with #NUM!.
      if (serialNumber >= 2958466)
      {
        error = CalcError.Num;
        return 0;
      }

      if (serialNumber < 0)
      {
        error = CalcError.Num;
        return 0;
      }

      // Serial modulo 7 gives 0 for Saturday and 1 for Sunday; return type 1 maps Saturday to 7.
      var weekday = ((int)serialNumber) % 7;
      var weekend = (int)returnType;
      switch (weekend)
      {
        case 2:
        case 11:
          // Types 2 and 11 count from Monday = 1; e.g. serial 1 (Sunday) gives ((1+5)%7)+1 = 7.
          return ((weekday + 5) % 7) + 1;
        case 3:
          // Type 3 counts from Monday = 0 up to Sunday = 6.
          return (weekday + 5) % 7;
        case 12:
        case 13:
        case 14:
        case 15:
        case 16:
          // Types 12 to 16 start the week one day later each, from Tuesday through Saturday; a
          // non-positive remainder wraps to 7.
          weekday = (weekday - (weekend - 10)) % 7;
          return weekday <= 0 ? weekday + 7 : weekday;
        case 1:
        case 17:
          return weekday == 0 ? 7 : weekday;
        default:
          error = CalcError.Num;
          return 0;
      }
    }

    /// <summary>
    /// Returns the month of the specified serial number.
    /// serialNumber is 0 then returns 1.
    /// serialNumber is negative then sets a #NUM! error and returns 0.
    /// serialNumber is greater than 0 then calculate month value from serialnumber and returns numeric value (ie 1 - 12).
    /// </summary>
    /// <returns>numeric value (ie 1 - 12)</returns>
    public static double Month(double serialNumber, ICalcState state)
    {
      try
      {
        if (serialNumber < 0)
        {
          state.Error = CalcError.Num;
          return 0;
        }
        else if ((int)serialNumber == 0)
          return 1;

        var date = OleDateConverter.ToDateTimeRounded(serialNumber);
        return date.Month;
      }
      catch
      {
        state.Error = CalcError.Num;
        return 0;
      }
    }
    /// <summary>
    ///  Returns the year of the specified serial number.
    ///  serialNumber 0 returns 1900 and a negative serialNumber sets a #NUM! error.
    ///  serialNumber greater than 0 return valid year number
    ///  For any other number return error.
    /// </summary>
    public static double Year(double serialNumber, ICalcState state)
    {
      try
      {
        if (serialNumber < 0)
        {
          state.Error = CalcError.Num;
          return 0;
        }
        else if ((int)serialNumber == 0)
        {
          // Serials below 1 report the year 1900 without converting.
          return 1900;
        }

        var date = OleDateConverter.ToDateTimeRounded(serialNumber);

        return date.Year;
      }
      catch
      {
        state.Error = CalcError.Num;
        return 0;
      }
    }

    /// <summary>
    /// Returns the serial number of the date that is the given number of months from the start date.
    /// </summary>
    public static double EDate(double serial, double months, ICalcState state)
    {
      try
      {
        var date = OleDateConverter.ToDateTimeRounded(serial);
        // Day 0 plus two months is answered as serial 60, which the converter cannot produce.
        if ((int)serial == 0 && (int)months == 2)
        {
          return 60d;
        }

        return Math.Floor(OleDateConverter.ToOaDateAdjusted(date.AddMonths((int)months)));
      }
      catch
      {
        state.Error = CalcError.Num;
        return 0;
      }
    }

    /// <summary>
    /// Rounds a number away from zero to the specified number of digits.
    /// </summary>
    public static double RoundUp(double number, double digits, ICalcState state)
    {
      var error = state.Error;
      number = IntegerHelpers.RoundToSignificance(ref error, number, digits, true);
      if (error != CalcError.None)
      {
        state.Error = error;
        return 0;
      }
      
      return number;
    }

    /// <summary>
    /// Returns the day of the specified serial number.
    /// serialNumber 0 return 0.
    /// serialNumber equal to 60 return 29.
    /// Any other number returns the day number or an error.
    /// </summary>
    public static double Day(double serial, ICalcState state)
    {
      try
      {
        // Serial 60 is answered directly with 29 before conversion, since that day cannot be
        // converted.
        if ((int)serial == 0)
        {
          return 0;
        }
        else if ((int)serial == 60)
        {
          return 29;
        }
        var date = OleDateConverter.ToDateTimeRounded(serial);
        return date.Day;
      }
      catch
      {
        state.Error = CalcError.Num;
        return 0;
      }
    }
  }
}
