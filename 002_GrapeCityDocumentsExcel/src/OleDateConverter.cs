/*
 * Converts between DateTime and OLE Automation date serials, which count days from a fixed zero
 * point and store the time as the fraction. Two variants shift serials near the start of the range
 * by one day.
 */
using GrapeCity.Documents.Excel.Resources;
using System;

namespace GrapeCity.Documents.Excel
{
	internal static class OleDateConverter
	{
		private const long TicksPerMillisecond = 10000L;
		private const long TicksPerDay = 864000000000L;
		private const int MillisPerDay = 86400000;
		internal const long MinTicks = 0L;
		internal const long MaxTicks = 3155378975999999999L;
		private const long MaxMillis = 315537897600000L;
		/// <summary>
		/// Tick count of serial 0: subtracting it from DateTime ticks gives the time since that
		/// zero point.
		/// </summary>
		private const long DoubleDateOffset = 599264352000000000L;
		private const long OaDateMinAsTicks = 31241376000000000L;
		public const double MinOaDate = -657435d;
		public const double MaxOaDate = 2958466d;
		public const double DefaultOaDateTicks = 5.99317056e+17;

		public static DateTime ToDateTimeRounded(double value)
		{
			// Serials below 60 gain a day before conversion. The result is then rounded to the
			// nearest whole second, with a half second rounding up.
			if (value < 60d)
			{
				value++;
			}
			DateTime result = new DateTime(ToTicks(value), DateTimeKind.Unspecified);
			if (result.Millisecond >= 500)
			{
				result = result.AddSeconds(1d);
			}
			result = result.AddMilliseconds(-result.Millisecond);
			return result;
		}

		public static DateTime ToDateTime(double value)
		{
			return new DateTime(ToTicks(value), DateTimeKind.Unspecified);
		}

		public static double ToOaDateAdjusted(DateTime date)
		{
			double result = ToOaDateRaw(date);
			// OLE serials from 1 up to just below 61 are lowered by one; other values pass through
			// unchanged.
			if (result < 61d && result - 1d >= 0d)
			{
				result--;
			}
			return result;
		}

		public static double ToOaDateRaw(DateTime date)
		{
			long ticks = date.Ticks;
			// Tick 0 maps to 0. Ticks within the first day are read as a time of day on serial 0
			// by adding the offset.
			if (ticks == 0L)
			{
				return 0d;
			}
			if (ticks < TicksPerDay)
			{
				ticks += DoubleDateOffset;
			}
			if (ticks < OaDateMinAsTicks)
			{
				throw new ArgumentOutOfRangeException("date", LocalizedMessages.OleDateOutOfRangeText);
			}
			long millis = (ticks - DoubleDateOffset) / TicksPerMillisecond;
			// Negative serials store the time as a positive fraction. For example, 1.25 days
			// before serial 0 (day -2 at 18:00) comes out as -2.75: the remainder is -21,600,000
			// ms, and subtracting twice (86,400,000 - 21,600,000) gives -237,600,000 ms.
			if (millis < 0L)
			{
				long fraction = millis % MillisPerDay;
				if (fraction != 0L)
				{
					millis -= (MillisPerDay + fraction) * 2L;
				}
			}
			return millis / (double)MillisPerDay;
		}

		internal static long ToTicks(double value)
		{
			if (value >= MaxOaDate || value <= MinOaDate)
			{
				throw new ArgumentOutOfRangeException("value");
			}
			// Rounds to the nearest millisecond, away from zero, and then undoes the negative
			// encoding. For -2.75, the millis are -237,600,000; the day remainder is -64,800,000;
			// subtracting twice that gives -108,000,000, which is 1.25 days before serial 0.
			long millis = (long)(value * MillisPerDay + (value >= 0d ? 0.5 : -0.5));
			if (millis < 0L)
			{
				millis -= millis % MillisPerDay * 2L;
			}
			millis += DoubleDateOffset / TicksPerMillisecond;
			if (millis < 0L || millis >= MaxMillis)
			{
				throw new ArgumentOutOfRangeException("value");
			}
			return millis * TicksPerMillisecond;
		}

		public static int GetQuarter(this DateTime date)
		{
			// (month + 2) / 3 groups months in threes: month 11 gives 13 / 3 = 4.
			return (date.Month + 2) / 3;
		}

		public static bool IsValidOaDate(double value)
		{
			if (value > MaxOaDate || value < MinOaDate)
			{
				return false;
			}
			return true;
		}
	}
}
