using System;
using System.Globalization;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
  internal static class ObjectConverter
  {
    internal static bool IsNumeric(object value)
    {
      return value is double || value is float || value is Decimal || value is long || value is int || value is short || value is sbyte || value is ulong || value is uint || value is ushort || value is byte || value is DateTime || value is TimeSpan;
    }

    public static double? ToNullableDouble(object value, FormatContext settings)
    {
      // Null counts as zero, not as missing; only a failed conversion produces a null result.
      if (value == null)
        return new double?(0.0);
      if (ObjectConverter.IsNumeric(value))
      {
        if (value is DateTime)
          return new double?(DateConversion.c((DateTime) value));
        if (value is TimeSpan)
        {
          TimeSpan timeSpan = (TimeSpan) value;
          return new double?(timeSpan.TotalDays);
        }
        try
        {
          return new double?(Convert.ToDouble(value, (IFormatProvider) FormatContext.e));
        }
        catch (InvalidCastException ex)
        {
          double? nullable = new double?();
          return nullable;
        }
      }
      else
      {
        if (value is string)
        {
          CalcError error = CalcError.None;
          double number = 0.0;
          // Strings use the settings argument. The CalcError the parse may set is not inspected;
          // only its boolean result decides between the parsed number and null.
          if (ValueConverter.TryParseNumberOrError(ref error, value as string, out number, settings))
            return new double?(number);
        }
        return new double?();
      }
    }

    public static int? ToNullableInt(object value)
    {
      if (value == null)
        return new int?(0);
      if (ObjectConverter.IsNumeric(value))
      {
        if (value is DateTime)
          return new int?((int) DateConversion.c((DateTime) value));
        if (value is TimeSpan)
        {
          TimeSpan timeSpan = (TimeSpan) value;
          // TotalDays is truncated: 1 day 18 hours (1.75 days) gives 1.
          return new int?((int) timeSpan.TotalDays);
        }
        try
        {
          // Convert.ToInt32 rounds fractions to the nearest even integer, so 2.5 gives 2 and 3.5
          // gives 4. Only InvalidCastException is caught here, so a number outside the int range
          // raises OverflowException to the caller.
          return new int?(Convert.ToInt32(value, (IFormatProvider) FormatContext.e));
        }
        catch (InvalidCastException ex)
        {
          int? nullable = new int?();
          return nullable;
        }
      }
      else
      {
        int result;
        // NumberStyles.Any allows signs, group separators, currency symbols and a decimal point,
        // but int.TryParse still fails when a fractional digit is non-zero: "1.0" gives 1, while
        // "1.5" fails. Parsing uses FormatContext.e because this method takes no settings.
        if (value is string && int.TryParse(value as string, NumberStyles.Any, (IFormatProvider) FormatContext.e, out result))
          return new int?(result);
        // Values that are neither numeric nor parseable strings fall through to Convert. For
        // example, true gives 1; a text that is no whole number in range gives null.
        try
        {
          return new int?(Convert.ToInt32(value, (IFormatProvider) FormatContext.e));
        }
        catch (InvalidCastException ex)
        {
          int? nullable = new int?();
          return nullable;
        }
        catch (FormatException ex)
        {
          int? nullable = new int?();
          return nullable;
        }
        catch (OverflowException ex)
        {
          int? nullable = new int?();
          return nullable;
        }
      }
    }

    public static bool? ToNullableBool(object value)
    {
      if (value == null)
        return new bool?(false);
      if (value is bool)
        return new bool?((bool) value);
      // Strings enter this branch only to reach the string check below; other non-numeric,
      // non-bool values return null.
      if (ObjectConverter.IsNumeric(value) || value is string)
      {
        if (value is DateTime)
          return new bool?(DateConversion.c((DateTime) value) != 0.0);
        if (value is TimeSpan)
        {
          TimeSpan timeSpan = (TimeSpan) value;
          return new bool?(timeSpan.TotalDays != 0.0);
        }
        if (value is string)
        {
          bool result;
          // bool.TryParse accepts only "true" or "false" in any case, with surrounding whitespace;
          // "1" or "yes" give null.
          return bool.TryParse(value as string, out result) ? new bool?(result) : new bool?();
        }
        try
        {
          // Remaining numeric types follow Convert.ToBoolean: any non-zero value, such as 0.5, is
          // true.
          return new bool?(Convert.ToBoolean(value));
        }
        catch (FormatException ex)
        {
          bool? nullable = new bool?();
          return nullable;
        }
        catch (InvalidCastException ex)
        {
          bool? nullable = new bool?();
          return nullable;
        }
      }
      else
        return new bool?();
    }

    public static DateTime? ToNullableDateTime(object value, FormatContext settings)
    {
      if (value == null)
        return new DateTime?(DateConversion.a(0.0));
      if (ObjectConverter.IsNumeric(value))
      {
        if (value is DateTime)
          return new DateTime?((DateTime) value);
        if (value is TimeSpan)
        {
          TimeSpan timeSpan = (TimeSpan) value;
          return new DateTime?(DateConversion.a(timeSpan.TotalDays));
        }
        // Plain numbers reuse ToNullableDouble; if it yields null, control falls through to the
        // null result below.
        double? nullable = ObjectConverter.ToNullableDouble(value, settings);
        if (nullable.HasValue)
          return new DateTime?(DateConversion.a(nullable.Value));
      }
      else
      {
        DateTime result;
        // Date strings are parsed with FormatContext.e, not with the settings argument.
        if (value is string && DateTime.TryParse(value as string, (IFormatProvider) FormatContext.e, DateTimeStyles.None, out result))
          return new DateTime?(result);
      }
      return new DateTime?();
    }

    public static double ToDouble(object value, FormatContext settings)
    {
      try
      {
        if (value == null)
          return 0.0;
        if (value is double)
          return (double) value;
        if (value is float)
          return (double) (float) value;
        if (value is Decimal)
          return (double) (Decimal) value;
        if (value is long)
          return (double) (long) value;
        if (value is int)
          return (double) (int) value;
        if (value is short)
          return (double) (short) value;
        if (value is sbyte)
          return (double) (sbyte) value;
        if (value is ulong)
          return (double) (ulong) value;
        if (value is uint)
          return (double) (uint) value;
        if (value is ushort)
          return (double) (ushort) value;
        if (value is byte)
          return (double) (byte) value;
        if (value is bool)
          return (bool) value ? 1.0 : 0.0;
        if (value is string)
        {
          CalcError error = CalcError.None;
          double number;
          // The success flag and error are ignored: whatever the parse leaves in number is
          // returned, whether or not it succeeded.
          ValueConverter.TryParseNumberOrError(ref error, value as string, out number, settings);
          return number;
        }
        if (value is DateTime)
          return DateConversion.c((DateTime) value);
        return value is TimeSpan ? ((TimeSpan) value).TotalDays : Convert.ToDouble(value, (IFormatProvider) FormatContext.e);
      }
      catch
      {
        throw new InvalidCastException();
      }
    }

    /// <summary>
    /// Numbers and bools are read as days, so 1.5 gives 1 day 12 hours. Unsupported types and any
    /// parse or range failure surface as InvalidCastException.
    /// </summary>
    public static TimeSpan ToTimeSpan(object value)
    {
      try
      {
        if (value == null)
          return TimeSpan.FromDays(0.0);
        if (value is double)
          return TimeSpan.FromDays((double) value);
        if (value is float)
          return TimeSpan.FromDays((double) (float) value);
        if (value is Decimal)
          return TimeSpan.FromDays((double) (Decimal) value);
        if (value is long)
          return TimeSpan.FromDays((double) (long) value);
        if (value is int)
          return TimeSpan.FromDays((double) (int) value);
        if (value is short)
          return TimeSpan.FromDays((double) (short) value);
        if (value is sbyte)
          return TimeSpan.FromDays((double) (sbyte) value);
        if (value is ulong)
          return TimeSpan.FromDays((double) (ulong) value);
        if (value is uint)
          return TimeSpan.FromDays((double) (uint) value);
        if (value is ushort)
          return TimeSpan.FromDays((double) (ushort) value);
        if (value is byte)
          return TimeSpan.FromDays((double) (byte) value);
        if (value is bool)
          return TimeSpan.FromDays((bool) value ? 1.0 : 0.0);
        // TimeSpan.Parse uses the current culture, unlike the FormatContext-based conversions
        // above; "1.02:03:04" gives 1 day, 2 hours, 3 minutes and 4 seconds.
        if (value is string)
          return TimeSpan.Parse((string) value);
        if (value is DateTime)
          return TimeSpan.FromDays(DateConversion.c((DateTime) value));
        if (value is TimeSpan)
          return (TimeSpan) value;
        throw new InvalidCastException();
      }
      catch
      {
        throw new InvalidCastException();
      }
    }

    /// <summary>
    /// Digits are read from the last character, each shifted 4 bits further left: "1A" gives 10 +
    /// (1 &lt;&lt; 4) = 26. No prefix or sign is accepted; a character such as 'x' makes
    /// HexDigitValue throw FormatException.
    /// </summary>
    public static int ParseHex(string text)
    {
      if (text == null || text == string.Empty)
        throw new FormatException(ResourceStrings.ExceptionFormatEmptyString2);
      int num = 0;
      for (int index = 0; index < text.Length; ++index)
        num += ObjectConverter.HexDigitValue(text[text.Length - index - 1]) << index * 4;
      return num;
    }

    /// <summary>
    /// Character codes 48–57, 97–102 and 65–70 cover '0'–'9', 'a'–'f' and 'A'–'F'; 'c' gives 99 -
    /// 97 + 10 = 12. Any other character throws FormatException.
    /// </summary>
    public static int HexDigitValue(char digit)
    {
      int ch = (int) digit;
      if (ch >= 48 && ch <= 57)
        return ch - 48;
      if (ch >= 97 && ch <= 102)
        return ch - 97 + 10;
      if (ch < 65 || ch > 70)
        throw new FormatException(ResourceStrings.ExceptionFormatInvalidChar2);
      return ch - 65 + 10;
    }
  }
}
