/*
 * Implements the worksheet date and time functions, converting between calendar values and serial
 * day numbers in the OLE Automation date style. The whole part of a serial is the day and the
 * fraction is the time of day. Constructors declare each function's argument types;
 * EvaluateNumber2 reads the evaluated arguments from IEvaluationContext and reports failures by
 * setting context.Error and returning 0. Several functions delegate to helpers such as
 * DateFunctions, OleDateConverter, DateParser and NumberConverter. Some pass a copy of
 * context.Error by ref, which lets ParseDate and Days360 keep an error that is already set.
 */
using System;


namespace GrapeCity.Documents.Excel.Functions
{
  class DateFunction : NumberFunction
  {
    public DateFunction() : base(new string[] { "DATE" })
    {
      RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), });
    }
    public override bool IsThreadSafe
    {
      get
      {
        return true;
      }
    }
    /// <summary>
    /// Results use the culture's standard format at index 13, the same index TODAY uses.
    /// </summary>
    public override string Format(FormatContext culture)
    {
      return culture.StandardFormats[13];
    }
    /// <summary>
    /// Builds a date serial from year, month and day. Years 0 to 1898 are offset by 1900 (118
    /// becomes 2018 and 0 becomes 1900), 1899 to 9999 are taken as is, and anything outside 0..9999
    /// gives #NUM!.
    /// </summary>
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
    {
      double yearValue = args.GetNumber(context, 0);
      double monthValue = args.GetNumber(context, 1);
      double dayValue = args.GetNumber(context, 2);
      int year = NumberConverter.ToIntOrSetError(yearValue, context, CalcError.Num);
      int month = NumberConverter.ToIntOrSetError(monthValue, context, CalcError.Num);
      int day = NumberConverter.ToIntOrSetError(dayValue, context, CalcError.Num);
      if (year < 0 || year > 9999) { context.Error = CalcError.Num; return 0d; }
      if (year < 1899) year += 1900;
      System.DateTime date = new System.DateTime(year, 1, 1);
      // Starting from 1 January and adding month−1 months, then day−1 days, normalises
      // out-of-range parts: DATE(2020,14,1) becomes 1 Feb 2021, and day 0 gives the last day of
      // the previous month. A result outside DateTime's range throws and becomes #NUM!.
      try { date = date.AddMonths(month - 1).AddDays(day - 1); }
      catch (System.ArgumentOutOfRangeException) { context.Error = CalcError.Num; return 0d; }
      // The adjusted serial is checked for validity before it is returned; an invalid serial
      // becomes #NUM!.
      if (!OleDateConverter.IsValidOaDate(OleDateConverter.ToOaDateAdjusted(date))) { context.Error = CalcError.Num; return 0d; }
      return OleDateConverter.ToOaDateAdjusted(date);
    }
  }

  class TimeFunction : NumberFunction
  {
    public TimeFunction() : base(new string[] { "TIME" })
    {
      RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), });
    }
    public override bool IsThreadSafe
    {
      get
      {
        return true;
      }
    }
    public override string Format(FormatContext culture)
    {
      return culture.StandardFormats[17];
    }
    /// <summary>
    /// Returns the time of day as a fraction of a day. The TimeSpan constructor carries overflowing
    /// parts, so TIME(1,-30,0) is 30 minutes, or about 0.020833.
    /// </summary>
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
    {
      double hours = args.GetNumber(context, 0);
      double minutes = args.GetNumber(context, 1);
      double seconds = args.GetNumber(context, 2);
      try
      {
        System.TimeSpan time = new System.TimeSpan(NumberConverter.ToIntOrSetError(hours, context, CalcError.Num), NumberConverter.ToIntOrSetError(minutes, context, CalcError.Num), NumberConverter.ToIntOrSetError(seconds, context, CalcError.Num));
        // Whole days are dropped by rebuilding the span from its hour, minute and second parts, so
        // TIME(25,0,0) gives 1 hour, 1/24 ≈ 0.041667.
        if (time.Days > 0) time = new System.TimeSpan(time.Hours, time.Minutes, time.Seconds);
        // A net negative span such as TIME(0,-1,0) gives #NUM!. Any exception from the conversions
        // or from TimeSpan reaches the catch below and also gives #NUM!.
        if (time < System.TimeSpan.Zero) { context.Error = CalcError.Num; return 0d; }
        return time.TotalDays;
      }
      catch
      {
        context.Error = CalcError.Num;
        return 0d;
      }
    }
  }

  class TodayFunction : NumberFunction
  {
    public TodayFunction() : base(new string[] { "TODAY" })
    {
      IsVolatile2 = true;
    }
    public override bool IsThreadSafe
    {
      get
      {
        return true;
      }
    }
    public override string Format(FormatContext culture)
    {
      return culture.StandardFormats[13];
    }
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
    {
      // Floor drops the time-of-day fraction of the current local time, leaving only today's day
      // number.
      return System.Math.Floor(System.DateTime.Now.ToOADate());
    }
  }

  class DateValueFunction : NumberFunction
  {
    public DateValueFunction() : base(new string[] { "DATEVALUE" })
    {
      RequiredArguments = new ParameterList(ExpectedValueTypes.Text, 1);
    }
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
    {
      string text = args.GetText(context, 0);
      CalcError error = context.Error;
      // The current context error is passed in so that ParseDate only sets its own error when none
      // is set yet.
      double result = DateValueFunction.ParseDate(ref error, text, args.Settings.Culture);
      context.Error = error;
      return result;
    }
    /// <summary>
    /// Parses text as a date in the given culture and returns the whole-day serial; a text with
    /// both a date and a time loses the time through Floor. Unparseable text gives #VALUE! and a
    /// negative serial gives #NUM!, each only when no error was already set.
    /// </summary>
    public static double ParseDate(ref CalcError error, string text, FormatContext culture)
    {
      DateParser parser = new DateParser();
      double serial;
      string format;
      if (parser.TryParseText(text, out serial, out format, culture))
      {
        if (serial < 0d)
        {
          if (error == CalcError.None) { error = CalcError.Num; }
          return 0d;
        }
        return System.Math.Floor(serial);
      }
      if (error == CalcError.None) { error = CalcError.Value; }
      return 0d;
    }
  }

  class TimeValueFunction : NumberFunction
  {
    public TimeValueFunction() : base(new string[] { "TIMEVALUE" })
    {
      RequiredArguments = new ParameterList(ExpectedValueTypes.Element, 1);
    }
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
    {
      // Only text is parsed: DateTime.Parse reads it in the settings' culture and the date part is
      // discarded, so a text meaning 06:00 on any day returns 0.25. An error value passes through,
      // any other kind (numbers included) gives #VALUE!, and a parse exception is caught as
      // #VALUE!.
      CalcValue value = args.GetCellInfo(context, 0);
      CellValueType2 kind;
      double result;
      try
      {
        kind = value.Kind;
        if (kind == CellValueType2.Text)
        {
          string text = value.GetText(args.Scope);
          System.DateTime parsed = System.DateTime.Parse(text, args.Settings.Culture);
          System.TimeSpan time = parsed.TimeOfDay;
          time = System.TimeSpan.FromDays(time.TotalDays);
          result = time.TotalDays;
        }
        else if (kind == CellValueType2.Error)
        {
          context.Error = value.Error;
          result = 0d;
        }
        else
        {
          context.Error = CalcError.Value;
          result = 0d;
        }
      }
      catch
      {
        context.Error = CalcError.Value;
        result = 0d;
      }
      return result;
    }
  }

  class DayFunction : NumberFunction
  {
    public DayFunction() : base(new string[] { "DAY" })
    {
      RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
    }
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
    {
      return DateFunctions.Day(args.GetNumber(context, 0), context);
    }
  }

  class Days360Function : NumberFunction
  {
    public Days360Function() : base(new string[] { "DAYS360" })
    {
      RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Logical, false, false, false) });
    }
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
    {
      double startDate = args.GetNumber(context, 0);
      double endDate = args.GetNumber(context, 1);
      bool european = args.GetFlag(context, 2);
      CalcError error = context.Error;
      double result = Days360Function.Days360(ref error, startDate, endDate, european);
      context.Error = error;
      return result;
    }
    /// <summary>
    /// Counts the days between two serials on a calendar of twelve 30-day months. Serial 0 stays as
    /// day 0 of January 1900. Serial 60 is taken as 29 February 1900, a day DateTime cannot
    /// represent, so neither of these goes through ToDateTimeRounded.
    /// </summary>
    public static double Days360(ref CalcError error, double startDate, double endDate, bool european = false)
    {
      try
      {
        System.DateTime start, end;
        int startDay = 0;
        int startMonth = 1;
        int startYear = 1900;
        int endDay = 0;
        int endMonth = 1;
        int endYear = 1900;
        int startSerial = NumberConverter.ToIntOrRefError(startDate, ref error);
        if (startSerial != 0)
        {
          if (startSerial == 60) { startDay = 29; startMonth = 2; startYear = 1900; }
          else
          {
            start = OleDateConverter.ToDateTimeRounded(startDate);
            startDay = start.Day;
            startMonth = start.Month;
            startYear = start.Year;
          }
        }
        int endSerial = NumberConverter.ToIntOrRefError(endDate, ref error);
        if (endSerial != 0)
        {
          if (endSerial == 60) { endDay = 29; endMonth = 2; endYear = 1900; }
          else
          {
            end = OleDateConverter.ToDateTimeRounded(endDate);
            endDay = end.Day;
            endMonth = end.Month;
            endYear = end.Year;
          }
        }
        // European method: any 31st becomes the 30th. US method: a start on the 31st becomes the
        // 30th. An end on the 31st becomes the 30th when the start day is 30 or later, otherwise
        // the 1st of the next month, with December rolling into January of the next year.
        if (european)
        {
          endDay = endDay == 31 ? 30 : endDay;
          startDay = startDay == 31 ? 30 : startDay;
        }
        else
        {
          startDay = startDay == 31 ? 30 : startDay;
          if (endDay == 31)
          {
            if (startDay < 30)
            {
              endDay = 1;
              endMonth++;
              if (endMonth > 12) { endMonth = 1; endYear++; }
            }
            else { endDay = 30; }
          }
        }
        // Example, US method, 15 Jan 2020 to 31 Mar 2020: the end moves to 1 Apr, giving (0*12 +
        // 3)*30 + (1 − 15) = 76. The European method uses 30 Mar instead and gives 2*30 + 15 = 75.
        return ((endYear - startYear) * 12 + (endMonth - startMonth)) * 30 + (endDay - startDay);
      }
      catch
      {
        // Conversion failures become #NUM! only when no earlier error was recorded through the ref
        // parameter.
        if (error == CalcError.None) { error = CalcError.Num; }
        return 0d;
      }
    }
  }

  class EdateFunction : NumberFunction
  {
    public EdateFunction() : base(new string[] { "EDATE" })
    {
      RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Number) });
    }
    /// <summary>
    /// The start date arrives as a range and is converted by DiscountMath.ReadNumber; an error from
    /// that conversion returns 0 before the months argument is read. Any exception from the
    /// conversion or from DateFunctions.EDate gives #NUM!.
    /// </summary>
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
    {
      RangeReference start = args.GetValue(context, 0);
      try
      {
        CalcError error = context.Error;
        double startDate = DiscountMath.ReadNumber(context, ref error, start.SheetInfo, start, start.CellInfo);
        context.Error = error;
        if (context.Error != CalcError.None) return 0d;
        double months = args.GetNumber(context, 1);
        return DateFunctions.EDate(startDate, months, context);
      }
      catch
      {
        context.Error = CalcError.Num;
        return 0d;
      }
    }
  }

  class HourFunction : NumberFunction
  {
    public HourFunction() : base(new string[] { "HOUR" })
    {
      RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
    }
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
    {
      double serial = args.GetNumber(context, 0);
      try
      {
        // A serial that ToDateTimeRounded cannot convert throws and is reported as #NUM!;
        // otherwise the hour of the converted time is returned.
        System.DateTime time = OleDateConverter.ToDateTimeRounded(serial);
        return time.Hour;
      }
      catch
      {
        context.Error = CalcError.Num;
        return 0d;
      }
    }
  }

  class YearFunction : NumberFunction
  {
    public YearFunction() : base(new string[] { "YEAR" })
    {
      RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
    }
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
    {
      return DateFunctions.Year(args.GetNumber(context, 0), context);
    }
  }

  class MinuteFunction : NumberFunction
  {
    public MinuteFunction() : base(new string[] { "MINUTE" })
    {
      RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
    }
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
    {
      double serial = args.GetNumber(context, 0);
      try
      {
        // Same conversion and #NUM! handling as HOUR, returning the minute part.
        System.DateTime time = OleDateConverter.ToDateTimeRounded(serial);
        return time.Minute;
      }
      catch
      {
        context.Error = CalcError.Num;
        return 0d;
      }
    }
  }

  class MonthFunction : NumberFunction
  {
    public MonthFunction() : base(new string[] { "MONTH" })
    {
      RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
    }
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
    {
      return DateFunctions.Month(args.GetNumber(context, 0), context);
    }
  }

  class NowFunction : NumberFunction
  {
    public NowFunction() : base(new string[] { "NOW" })
    {
      IsVolatile2 = true;
    }
    public override bool IsThreadSafe
    {
      get
      {
        return true;
      }
    }
    public override string Format(FormatContext culture)
    {
      return culture.StandardFormats[21];
    }
    /// <summary>
    /// Unlike TODAY, the fraction for the current local time of day is kept.
    /// </summary>
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
    {
      return System.DateTime.Now.ToOADate();
    }
  }

  class SecondFunction : NumberFunction
  {
    public SecondFunction() : base(new string[] { "SECOND" })
    {
      RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
    }
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
    {
      double serial = args.GetNumber(context, 0);
      try
      {
        // Same conversion and #NUM! handling as HOUR, returning the second part.
        System.DateTime time = OleDateConverter.ToDateTimeRounded(serial);
        return time.Second;
      }
      catch
      {
        context.Error = CalcError.Num;
        return 0d;
      }
    }
  }

  class WeekdayFunction : NumberFunction
  {
    public WeekdayFunction() : base(new string[] { "WEEKDAY" })
    {
      RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number, 1d, false, false) });
    }
    protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
    {
      double serial = args.GetNumber(context, 0);
      double returnType = args.GetNumber(context, 1);
      CalcError error = context.Error;
      // The context error is copied in and written back, so any error WeekDay sets through the ref
      // parameter reaches the caller.
      double result = DateFunctions.WeekDay(ref error, serial, returnType);
      context.Error = error;
      return result;
    }
  }
}
