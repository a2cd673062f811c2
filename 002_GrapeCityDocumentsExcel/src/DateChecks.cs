/*
 * Classifies a date serial relative to today (same, previous or next day, week, month, quarter or
 * year, or year to date) or by its own quarter or month. Each check reads today from
 * DateFunctions.Today and splits serials with DateFunctions helpers. It passes a fresh
 * EvaluationContext as an error sink that is never read, so a failed conversion just feeds its
 * fallback value into the comparison. The checks share no state.
 */
namespace GrapeCity.Documents.Excel
{
	internal class DateChecks
	{
		public static bool IsToday(double date)
		{
			// Flooring to a multiple of 1 drops the time of day, so 45000.75 compares as day
			// 45000; the yesterday and tomorrow checks do the same against today minus or plus
			// one.
			return DateFunctions.FloorToMultiple(date, 1, new EvaluationContext()) == DateFunctions.Today();
		}
		public static bool IsYesterday(double date)
		{
			return DateFunctions.FloorToMultiple(date, 1, new EvaluationContext()) == DateFunctions.Today() - 1;
		}
		public static bool IsTomorrow(double date)
		{
			return DateFunctions.FloorToMultiple(date, 1, new EvaluationContext()) == DateFunctions.Today() + 1;
		}
		public static bool IsInThisWeek(double date)
		{
			var today = DateFunctions.Today();
			var error = CalcError.None;
			var error1 = new EvaluationContext();
			// With the default return type WeekDay gives 1 to 7, so this week runs from
			// today-(weekday-1) to today+(7-weekday): weekday 3 accepts today-2 through today+4.
			// The shared error flag makes later WeekDay calls return 0 once one fails.
			return today - DateFunctions.RoundDown(date, 0, error1) <= DateFunctions.WeekDay(ref error, today) - 1 && DateFunctions.RoundDown(date, 0, error1) - today <= 7 - DateFunctions.WeekDay(ref error, today);
		}
		public static bool IsInPreviousWeek(double date)
		{
			var today = DateFunctions.Today();
			var error = CalcError.None;
			var error1 = new EvaluationContext();
			// Accepts dates from weekday to weekday+6 days back, the seven days before the current
			// week; weekday 3 gives 3 to 9 days ago.
			return today - DateFunctions.RoundDown(date, 0, error1) >= DateFunctions.WeekDay(ref error, today) && today - DateFunctions.RoundDown(date, 0, error1) < (DateFunctions.WeekDay(ref error, today) + 7);
		}
		public static bool IsInNextWeek(double date)
		{
			var today = DateFunctions.Today();
			var error = CalcError.None;
			var error1 = new EvaluationContext();
			// Both bounds are exclusive, so dates 8-weekday to 14-weekday days ahead match;
			// weekday 3 gives 5 to 11, starting the day after this week ends at today+4.
			return DateFunctions.RoundDown(date, 0, error1) - today > 7 - DateFunctions.WeekDay(ref error, today) && DateFunctions.RoundDown(date, 0, error1) - today < (15 - DateFunctions.WeekDay(ref error, today));
		}
		public static bool IsSameMonth(double date)
		{
			var error = new EvaluationContext();
			var now = DateFunctions.Today();
			return DateFunctions.Month(date, error) == DateFunctions.Month(now, error) && DateFunctions.Year(date, error) == DateFunctions.Year(now, error);
		}
		public static bool IsPreviousMonth(double date)
		{
			var error = new EvaluationContext();
			// Comparing the shifted date's year as well makes January's previous month December of
			// the prior year.
			var now = DateFunctions.EDate(DateFunctions.Today(), -1, error);
			return DateFunctions.Month(date, error) == DateFunctions.Month(now, error) && DateFunctions.Year(date, error) == DateFunctions.Year(now, error);
		}
		public static bool IsNextMonth(double date)
		{
			var error = new EvaluationContext();
			var now = DateFunctions.EDate(DateFunctions.Today(), 1, error);
			return DateFunctions.Month(date, error) == DateFunctions.Month(now, error) && DateFunctions.Year(date, error) == DateFunctions.Year(now, error);
		}
		public static bool IsSameQuarter(double date)
		{
			var error = new EvaluationContext();
			var now = DateFunctions.Today();
			// Month/3 rounded away from zero yields the quarter: 5/3 = 1.67 gives 2, and 3/3 = 1
			// stays 1 since integral values are not rounded.
			return DateFunctions.RoundUp(DateFunctions.Month(date, error) / 3, 0, error) == DateFunctions.RoundUp(DateFunctions.Month(now, error) / 3, 0, error) && DateFunctions.Year(date, error) == DateFunctions.Year(now, error);
		}
		public static bool IsPreviousQuarter(double date)
		{
			var error = new EvaluationContext();
			// Three months back lands in the previous quarter, so a first-quarter today matches
			// the prior year's fourth quarter.
			var now = DateFunctions.EDate(DateFunctions.Today(), -3, error);
			return DateFunctions.RoundUp(DateFunctions.Month(date, error) / 3, 0, error) == DateFunctions.RoundUp(DateFunctions.Month(now, error) / 3, 0, error) && DateFunctions.Year(date, error) == DateFunctions.Year(now, error);
		}
		public static bool IsNextQuarter(double date)
		{
			var error = new EvaluationContext();
			var now = DateFunctions.EDate(DateFunctions.Today(), 3, error);
			return DateFunctions.RoundUp(DateFunctions.Month(date, error) / 3, 0, error) == DateFunctions.RoundUp(DateFunctions.Month(now, error) / 3, 0, error) && DateFunctions.Year(date, error) == DateFunctions.Year(now, error);
		}
		public static bool IsSameYear(double date)
		{
			var error = new EvaluationContext();
			var now = DateFunctions.Today();
			return DateFunctions.Year(date, error) == DateFunctions.Year(now, error);
		}
		public static bool IsPreviousYear(double date)
		{
			var error = new EvaluationContext();
			var now = DateFunctions.Today();
			return DateFunctions.Year(date, error) == DateFunctions.Year(now, error) - 1;
		}
		public static bool IsNextYear(double date)
		{
			var error = new EvaluationContext();
			var now = DateFunctions.Today();
			return DateFunctions.Year(date, error) == DateFunctions.Year(now, error) + 1;
		}
		public static bool IsYearToDate(double date)
		{
			var error = new EvaluationContext();
			var now = DateFunctions.Today();
			// Matches the current year up to today: any earlier month, or this month with a day
			// not after today's.
			return DateFunctions.Year(date, error) == DateFunctions.Year(now, error) && (DateFunctions.Month(date, error) == DateFunctions.Month(now, error) && DateFunctions.Day(date, error) <= DateFunctions.Day(now, error) || DateFunctions.Month(date, error) < DateFunctions.Month(now, error));
		}
		public static bool IsFirstQuarter(double date)
		{
			var error = new EvaluationContext();
			var month = DateFunctions.Month(date, error);
			// The year is ignored here. Month gives 1 for serials whose integer part is 0 and 0
			// for negatives, so serial 0 counts as first quarter and negatives match no quarter.
			return month >= 1 && month <= 3;
		}
		public static bool IsSecondQuarter(double date)
		{
			var error = new EvaluationContext();
			var month = DateFunctions.Month(date, error);
			return month >= 4 && month <= 6;
		}
		public static bool IsThirdQuarter(double date)
		{
			var error = new EvaluationContext();
			var month = DateFunctions.Month(date, error);
			return month >= 7 && month <= 9;
		}
		public static bool IsFourthQuarter(double date)
		{
			var error = new EvaluationContext();
			var month = DateFunctions.Month(date, error);
			return month >= 10 && month <= 12;
		}
		public static bool IsJanuary(double date)
		{
			return DateChecks.IsMonth(date, 1);
		}
		public static bool IsFebruary(double date)
		{
			return DateChecks.IsMonth(date, 2);
		}
		public static bool IsMarch(double date)
		{
			return DateChecks.IsMonth(date, 3);
		}
		public static bool IsApril(double date)
		{
			return DateChecks.IsMonth(date, 4);
		}
		public static bool IsMay(double date)
		{
			return DateChecks.IsMonth(date, 5);
		}
		public static bool IsJune(double date)
		{
			return DateChecks.IsMonth(date, 6);
		}
		public static bool IsJuly(double date)
		{
			return DateChecks.IsMonth(date, 7);
		}
		public static bool IsAugust(double date)
		{
			return DateChecks.IsMonth(date, 8);
		}
		public static bool IsSeptember(double date)
		{
			return DateChecks.IsMonth(date, 9);
		}
		public static bool IsOctober(double date)
		{
			return DateChecks.IsMonth(date, 10);
		}
		public static bool IsNovember(double date)
		{
			return DateChecks.IsMonth(date, 11);
		}
		public static bool IsDecember(double date)
		{
			return DateChecks.IsMonth(date, 12);
		}
		private static bool IsMonth(double date, double month)
		{
			var error = new EvaluationContext();
			// The double month is compared exactly with 1 to 12, so the 0 Month returns for a
			// negative serial matches none.
			return DateFunctions.Month(date, error) == month;
		}
	}
}
