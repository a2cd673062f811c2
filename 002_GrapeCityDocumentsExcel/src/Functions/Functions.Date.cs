/*
 * Implements the spreadsheet date functions WEEKNUM, WORKDAY, YEARFRAC, DATEDIF, EOMONTH,
 * NETWORKDAYS, WORKDAY.INTL, NETWORKDAYS.INTL, DAYS and ISOWEEKNUM as NumberFunction subclasses.
 * Each constructor registers the function name and its argument descriptors, and EvaluateNumber2
 * does the work. Most evaluators read operands from the IEvaluationContext, turn date serials into
 * DateTime values through OleDateConverter and back through ToOaDateAdjusted, and report failure
 * by setting rc.Error and returning 0. Helpers in DiscountMath and DateFunctions truncate
 * arguments, compute weekdays and apply weekend and holiday rules. Errors usually travel through a
 * local CalcError passed by ref and are copied to rc.Error after each call, so each check must
 * follow the call it guards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class WeekNumFunction : NumberFunction
    {
        public WeekNumFunction() : base(new string[] { "WEEKNUM" })
        {
            // WEEKNUM takes a date serial and a return type; when the second operand comes back
            // null the evaluator falls back to type 1.
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Element) });
        }

        protected override double EvaluateNumber2(ICalcState rc, IEvaluationContext a)
        {
            var areRetArr0 = a.GetValue(rc, 0);
            var areRetArr1 = a.GetValue(rc, 1);

            // A failure while fetching either operand stops evaluation here, before any conversion
            // is attempted.
            if (rc.Error != CalcError.None)
                return 0;

            try
            {
                CalcError error = rc.Error;
                // The date is truncated through a local error copy that is then written back, so a
                // failure inside TruncateArgument becomes the cell's error.
                double dblArray0 = DiscountMath.TruncateArgument(rc, ref error, areRetArr0.SheetInfo, areRetArr0, areRetArr0.CellInfo);
                rc.Error = error;
                if (rc.Error != CalcError.None)
                    return 0;
                double dblType;
                if (areRetArr1 == null) // the default value is 1
                {
                    dblType = 1;
                }
                else
                {
                    // An error value in the type argument is passed through unchanged rather than
                    // being mapped to #NUM!.
                    if (areRetArr1.ValueType == CellValueType2.Error && rc.Error == CalcError.None)
                    {
                        rc.Error = areRetArr1.ErrorValue;
                        return 0;
                    }
                    else if ((areRetArr1.Kind == OperandKind.Reference) && (areRetArr1.CountNonEmpty(CriteriaTypes.All) > 1))
                    {
                        // Allow only a single value.
                        rc.Error = CalcError.Value;
                        return 0;
                    }

                    // Cell (0,0) is the default; a single-cell operand is instead read at the
                    // current row and column of the evaluating cell.
                    CalcValue c1 = areRetArr1.GetCell(0, 0);
                    if (areRetArr1.IsSingleCell)
                        c1 = areRetArr1.GetCell(rc.CurrentRow, rc.CurrentColumn);

                    dblType = DiscountMath.TruncateValue(ref error, areRetArr1.SheetInfo, c1, areRetArr1.CellInfo);
                    rc.Error = error;
                    if (rc.Error != CalcError.None)
                        return 0;
                }
                // Negative serials are rejected before conversion, while a negative type quietly
                // becomes 1; other unsupported types only fail later, in the switch.
                if (dblArray0 < 0)
                {
                    rc.Error = CalcError.Num;
                    return 0.0;
                }
                if (dblType < 0)
                    dblType = 1;
                // Serials in [0, 1) give week 0 for every supported type; any other type falls
                // through to the switch, whose default case sets #NUM!.
                if (dblArray0 < 1)
                {
                    if ((dblType >= 1 && dblType <= 2) || (dblType >= 11 && dblType <= 17) || (dblType == 21))
                        return 0;
                }

                DateTime dt = OleDateConverter.ToDateTime(dblArray0);
                var calendar = a.Settings.Culture.Calendar;

                double retVal;
                // The type is converted to int. With CalendarWeekRule.FirstDay, week 1 is the week
                // holding January 1 and each later week begins on the named day. For example, with
                // type 1 on a Gregorian calendar, Sunday 2023-01-08 starts week 2 because
                // 2023-01-01 was itself a Sunday.
                switch (NumberConverter.ToIntOrSetError(dblType, rc, CalcError.Num))
                {
                    case 1:
                    case 17:
                        retVal = calendar.GetWeekOfYear(dt, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
                        break;
                    case 2:
                    case 11:
                        retVal = calendar.GetWeekOfYear(dt, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
                        break;
                    // Type 21 uses ISO 8601 week numbering instead of the FirstDay rule.
                    case 21:
                        retVal = DiscountMath.IsoWeekOfYear(dt);
                        break;
                    case 12:
                        retVal = calendar.GetWeekOfYear(dt, CalendarWeekRule.FirstDay, DayOfWeek.Tuesday);
                        break;
                    case 13:
                        retVal = calendar.GetWeekOfYear(dt, CalendarWeekRule.FirstDay, DayOfWeek.Wednesday);
                        break;
                    case 14:
                        retVal = calendar.GetWeekOfYear(dt, CalendarWeekRule.FirstDay, DayOfWeek.Thursday);
                        break;
                    case 15:
                        retVal = calendar.GetWeekOfYear(dt, CalendarWeekRule.FirstDay, DayOfWeek.Friday);
                        break;
                    case 16:
                        retVal = calendar.GetWeekOfYear(dt, CalendarWeekRule.FirstDay, DayOfWeek.Saturday);
                        break;
                    default:
                        rc.Error = CalcError.Num;
                        retVal = 0;
                        break;
                }

                return retVal;
            }
            catch
            {
                // Any exception, for instance from converting an out-of-range serial, ends as
                // #NUM!.
                rc.Error = CalcError.Num;
                return 0.0;
            }
        }
    }

    internal class WorkdayFunction : NumberFunction
    {
        public WorkdayFunction() : base(new string[] { "WORKDAY" })
        {
            // Arguments form a repeated Value list: start date, day count, then any number of
            // holiday operands, which are reached through Nest(2).
            RepeatedArguments = new ParameterList(new ExpectedValueTypes[] { ExpectedValueTypes.Value });
        }

        protected override double EvaluateNumber2(ICalcState rc, IEvaluationContext param)
        {
            var rsIter = param.GetValue(rc, 0);
            var a1 = param.GetValue(rc, 1);
            var reHolidaysMulti = param.Nest(2);

            CalcError error;
            error = rc.Error;

            if (error != CalcError.None)
                return 0;

            try
            {
                // The start date and the day count are each truncated in turn; the first error
                // stops evaluation and is copied to rc.Error.
                double dblStartDate = DiscountMath.TruncateArgument(rc, ref error, param.Scope, rsIter, param.Culture);
                if (error != CalcError.None)
                {
                    rc.Error = error;
                    return 0.0;
                }

                double dblDays = DiscountMath.TruncateArgument(rc, ref error, param.Scope, a1, param.Culture);
                if (error != CalcError.None)
                {
                    rc.Error = error;
                    return 0.0;
                }

                DateTime location = OleDateConverter.ToDateTime(dblStartDate);
                List<DateTime> holidays = new List<DateTime>();

                // Holidays from every nested operand are gathered into one list before the walk
                // begins. Each operand is prepared and read value by value while IsEmpty() reports
                // true, and the first value that fails truncation aborts with its error.
                if (reHolidaysMulti != null)
                {
                    for (int i = 0; i < reHolidaysMulti.Depth; i++)
                    {
                        var reHolidays = reHolidaysMulti.GetValue(rc, i);
                        if (reHolidays != null)
                        {
                            reHolidays.Prepare();
                            while (reHolidays.IsEmpty())
                            {
                                double dblDate = DiscountMath.TruncateValue(ref error, param.Scope, reHolidays.GetValue(), param.Culture);
                                if (error != CalcError.None)
                                {
                                    rc.Error = error;
                                    return 0.0;
                                }
                                DateTime holidayValue = OleDateConverter.ToDateTime(dblDate);
                                holidays.Add(holidayValue);
                            }
                        }
                    }
                }

                // The start's weekday index uses WeekDay return type 3. The walk below treats
                // indexes 5 and 6 as weekend, wrapping 6 to 0 when going forward and 0 to 6 when
                // going back.
                double nDay = DateFunctions.WeekDay(ref error, dblStartDate, 3);
                if (error != CalcError.None)
                {
                    rc.Error = error;
                    return 0.0;
                }

                // The sign of the count picks the loop: negative counts walk backward, positive
                // counts walk forward, and zero leaves the start date unchanged.
                int nDirection = NumberConverter.ToIntOrSetError(dblDays, rc, CalcError.Num);
                // Each backward step moves one calendar day. A weekend or holiday step decrements
                // the counter once more, cancelling the loop's increment, so closed days are not
                // counted.
                for (; nDirection < 0; nDirection++)
                {
                    try
                    {
                        // AddDays throws when it passes the DateTime range; that exception is
                        // reported as #NUM! instead of escaping.
                        location = location.AddDays(-1);
                    }
                    catch
                    {
                        rc.Error = CalcError.Num;
                        return 0.0;
                    }

                    // Holidays and weekends are counted as closed day.
                    if (nDay == 0)
                        nDay = 6;
                    else
                        nDay--;

                    if (nDay == 5 || nDay == 6)
                        nDirection--;
                    else if (holidays.Contains(location))
                        nDirection--;
                }

                // Forward walk, mirroring the backward one. Example: start on index 4 with one day
                // to add; the steps to indexes 5 and 6 are each cancelled by nDirection++, and the
                // step to index 0 uses up the count, so the result lands three calendar days
                // later.
                for (; nDirection > 0; nDirection--)
                {
                    try
                    {
                        location = location.AddDays(1);
                    }
                    catch
                    {
                        rc.Error = CalcError.Num;
                        return 0.0;
                    }

                    // Holidays and weekends are counted as closed day.
                    if (nDay == 6)
                        nDay = 0;
                    else
                        nDay++;

                    if (nDay == 5 || nDay == 6)
                        nDirection++;
                    else if (holidays.Contains(location))
                        nDirection++;
                }

                // The final DateTime is turned back into a date serial through ToOaDateAdjusted.
                return OleDateConverter.ToOaDateAdjusted(location);
            }
            catch
            {
                rc.Error = CalcError.Num;
                return 0.0;
            }
        }
    }

    internal class YearFracFunction : NumberFunction
    {
        public YearFracFunction() : base(new string[] { "YEARFRAC" })
        {
            // Start date, end date and basis; a null basis operand is treated by ComputeYearFrac
            // as basis 0.
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Element) });
        }

        protected override double EvaluateNumber2(ICalcState rc, IEvaluationContext a)
        {
            var dated_1Arr = a.GetValue(rc, 0);
            var dated2Arr = a.GetValue(rc, 1);
            var basisArr = a.GetValue(rc, 2);
            // The error is copied out of rc, passed by ref through ComputeYearFrac, and written
            // back afterwards.
            CalcError error = rc.Error;
            var ret = YearFracFunction.ComputeYearFrac(rc, ref error, dated_1Arr, dated2Arr, basisArr);
            rc.Error = error;
            return ret;
        }

        /// <summary>
        /// Reads start, end and basis with TruncateArgument in that order and returns 0 at the
        /// first error left in rc. The fraction itself comes from DiscountMath.YearFrac, which
        /// receives the same error slot.
        /// </summary>
        public static double ComputeYearFrac(ICalcState c, ref CalcError rc, RangeReference dated1Arr, RangeReference dated2Arr, RangeReference basisArr)
        {
            double t0 = DiscountMath.TruncateArgument(c, ref rc, dated1Arr.SheetInfo, dated1Arr, dated1Arr.CellInfo);
            if (rc != CalcError.None)
                return 0;
            double t1 = DiscountMath.TruncateArgument(c, ref rc, dated2Arr.SheetInfo, dated2Arr, dated2Arr.CellInfo);
            if (rc != CalcError.None)
                return 0;
            double dblBasis;
            // A null basis operand means the argument was left out, and basis 0 is used.
            if (basisArr == null)
            {
                dblBasis = 0.0;
            }
            else
            {
                dblBasis = DiscountMath.TruncateArgument(c, ref rc, basisArr.SheetInfo, basisArr, basisArr.CellInfo);
                if (rc != CalcError.None)
                    return 0;
            }
            return DiscountMath.YearFrac(ref rc, t0, t1, dblBasis);
        }
    }

    internal class DateDifFunction : NumberFunction
    {
        public DateDifFunction() : base(new string[] { "DATEDIF" })
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Text) });
        }

        protected override double EvaluateNumber2(ICalcState rc, IEvaluationContext param)
        {
            // Both dates are read as numbers and the unit as text; the time of day is then dropped
            // by rebuilding each DateTime from its year, month and day.
            double daSrc1 = param.GetNumber(rc, 0);
            double daSrc2 = param.GetNumber(rc, 1);
            string strUnit = param.GetText(rc, 2);
            double result = 0;

            try
            {
                DateTime dEarlier = OleDateConverter.ToDateTime(daSrc1);
                dEarlier = new DateTime(dEarlier.Year, dEarlier.Month, dEarlier.Day);
                DateTime dLater = OleDateConverter.ToDateTime(daSrc2);
                dLater = new DateTime(dLater.Year, dLater.Month, dLater.Day);

                // An end date earlier than the start gives #NUM!. Equal dates give 0 for every
                // unit.
                if (dLater < dEarlier)
                {
                    rc.Error = CalcError.Num;
                    return 0;
                }

                var culture = param.Culture;
                var compInfo = culture.CompareInfo;
                // Unit text always matches case-insensitively, and also ignores width: the culture
                // keeps no case-sensitive setting in this build (FormatContext has none).
                var options = CompareOptions.IgnoreCase;
                options |= CompareOptions.IgnoreWidth;

                if (compInfo.Compare(strUnit, "Y", options) == 0)
                {
                    // Whole years: the year difference, less one when the later month and day fall
                    // before the earlier ones. For 2020-03-15 to 2023-03-14 the result is 3 - 1 =
                    // 2.
                    result = dLater.Year - dEarlier.Year +
                        ((dLater.Month < dEarlier.Month ||
                        (dLater.Month == dEarlier.Month &&
                         dLater.Day < dEarlier.Day)) ? -1 : 0);
                }
                else if (compInfo.Compare(strUnit, "M", options) == 0)
                {
                    // Whole months: 12 per year plus the month difference, less one when the later
                    // day-of-month is smaller. For 2023-01-31 to 2023-03-30 the result is 0 + 2 -
                    // 1 = 1.
                    result = (dLater.Year - dEarlier.Year) * 12 + (dLater.Month - dEarlier.Month) + ((dLater.Day < dEarlier.Day) ? -1 : 0);
                }
                else if (compInfo.Compare(strUnit, "D", options) == 0)
                {
                    result = (dLater - dEarlier).Days;
                }
                else if (compInfo.Compare(strUnit, "MD", options) == 0)
                {
                    // Days ignoring months and years. When the later day-of-month is smaller,
                    // counting starts from the earlier day-of-month in the month before the later
                    // date. For 2023-01-20 to 2023-03-05, dtTemp is 2023-02-20 and the result is
                    // 13.
                    if (dEarlier.Day <= dLater.Day)
                    {
                        result = dLater.Day - dEarlier.Day;
                    }
                    else
                    {
                        DateTime dtTemp = new DateTime(dLater.Year, dLater.Month, 1);
                        dtTemp = dtTemp.AddMonths(-1);
                        dtTemp = dtTemp.AddDays(dEarlier.Day - 1);
                        result = (dLater - dtTemp).Days;
                    }
                }
                else if (compInfo.Compare(strUnit, "YM", options) == 0)
                {
                    // Months ignoring years: the month difference, plus 12 when the later month
                    // and day come before the earlier ones, less one when the later day is
                    // smaller. For 2022-11-20 to 2023-02-10 the result is -9 + 12 - 1 = 2.
                    result = dLater.Month - dEarlier.Month +
                        ((dLater.Month < dEarlier.Month ||
                        (dLater.Month == dEarlier.Month &&
                         dLater.Day < dEarlier.Day)) ? 12 : 0) +
                        ((dLater.Day < dEarlier.Day) ? -1 : 0);
                }
                else if (compInfo.Compare(strUnit, "YD", options) == 0)
                {
                    // Days ignoring years. When the later month and day fall on or after the
                    // earlier ones, they are placed in the earlier year and subtracted. A 29
                    // February target in a non-leap year is taken as 1 March, so 2021-01-10 to
                    // 2024-02-29 gives 50.
                    if (dEarlier.Month < dLater.Month ||
                    (dEarlier.Month == dLater.Month && dEarlier.Day <= dLater.Day))
                    {
                        if (dLater.Month == 2 && dLater.Day == 29 &&
                            !DateTime.IsLeapYear(dEarlier.Year))
                        {
                            result = (new DateTime(dEarlier.Year, 3, 1) - dEarlier).Days;
                        }
                        else
                        {
                            result = (new DateTime(dEarlier.Year, dLater.Month, dLater.Day) - dEarlier).Days;
                        }
                    }
                    else
                    {
                        // Otherwise the span wraps a year end: the days from 1 January up to the
                        // later date, plus the days from the earlier date to the next 1 January.
                        // So 2022-12-20 to 2023-01-05 gives 4 + 12 = 16.
                        result = (dLater - new DateTime(dLater.Year, 1, 1)).Days + (new DateTime(dEarlier.Year + 1, 1, 1) - dEarlier).Days;
                    }
                }
                else
                {
                    // Any unit text other than Y, M, D, MD, YM or YD gives #NUM!, and the result
                    // stays 0.
                    rc.Error = CalcError.Num;
                }
            }
            catch
            {
                // Exceptions, such as a DateTime constructor or serial conversion throwing, become
                // #NUM!, and whatever result held at that point is returned.
                rc.Error = CalcError.Num;
            }
            return result;
        }
    }

    internal class EomonthFunction : NumberFunction
    {
        public EomonthFunction() : base(new string[] { "EOMONTH" })
        {
            // Start date as a single element, followed by the month offset as a number.
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Number) });
        }

        protected override double EvaluateNumber2(ICalcState rc, IEvaluationContext a)
        {
            var reStartDate = a.GetValue(rc, 0);

            try
            {
                double dblDate = 0;
                // A reference that covers more than one non-empty cell gives #VALUE!; only one
                // start value is accepted.
                if (reStartDate.Kind == OperandKind.Reference && reStartDate.CountNonEmpty(CriteriaTypes.All) > 1)
                {
                    // Allow only a single value.
                    rc.Error = CalcError.Value;
                    return 0;
                }
                else
                {
                    // The start value is typed by hand: empty gives #N/A, numbers are used as they
                    // are, text is parsed with the settings' culture, logicals give #VALUE!, and
                    // error values pass through.
                    switch (reStartDate.ValueType)
                    {
                        case CellValueType2.Empty:
                            rc.Error = CalcError.NA;
                            return 0;
                        case CellValueType2.Number:
                            dblDate = reStartDate.NumberValue;
                            break;
                        case CellValueType2.Text:
                            CalcError error = rc.Error;
                            dblDate = ValueConverter.ParseNumberOrZero(reStartDate.EvaluateText(rc), ref error, a.Settings.Culture);
                            rc.Error = error;
                            if (rc.Error != CalcError.None)
                                return 0;
                            break;
                        case CellValueType2.Logical:
                            rc.Error = CalcError.Value;
                            return 0;
                        case CellValueType2.Error:
                            rc.Error = reStartDate.ErrorValue;
                            return 0;
                        default:
                            rc.Error = CalcError.Value;
                            return 0;
                    }
                }

                // A start whose integer part is 0 is moved up by one before conversion.
                if (NumberConverter.ToIntOrSetError(dblDate, rc, CalcError.Num) == 0)
                    dblDate++;
                DateTime dt = OleDateConverter.ToDateTime(dblDate);
                double nRange = a.GetNumber(rc, 1);
                // Months are added with AddMonths, which clamps the day to the target month's
                // length, and the date is then moved to that month's last day using the culture
                // calendar's day count. For 2023-01-15 plus 1, AddMonths gives 2023-02-15,
                // February has 28 days, and AddDays(28 - 15) lands on 2023-02-28.
                dt = dt.AddMonths(NumberConverter.ToIntOrSetError(nRange, rc, CalcError.Num));
                int nDays = a.Settings.Culture.Calendar.GetDaysInMonth(dt.Year, dt.Month);
                return OleDateConverter.ToOaDateAdjusted(dt.AddDays(nDays - (double)dt.Day));
            }
            catch
            {
                // Any exception from conversion or month arithmetic is reported as #NUM!.
                rc.Error = CalcError.Num;
                return 0.0;
            }
        }
    }

    internal class NetworkDaysFunction : NumberFunction
    {
        public NetworkDaysFunction() : base(new string[] { "NETWORKDAYS" })
        {
            // Start date, end date and an optional holiday operand.
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value, null, false, false) });
        }

        protected override double EvaluateNumber2(ICalcState rc, IEvaluationContext a)
        {
            var areRet0 = a.GetValue(rc, 0);
            var areRet1 = a.GetValue(rc, 1);
            var areRetMulti2 = a.GetValue(rc, 2);

            CalcError error;
            error = rc.Error;

            try
            {
                double dblStartDate = DiscountMath.TruncateArgument(rc, ref error, areRet0.SheetInfo, areRet0, areRet0.CellInfo);
                if (error != CalcError.None)
                {
                    rc.Error = error;
                    return 0;
                }

                double dblDays = DiscountMath.TruncateArgument(rc, ref error, areRet1.SheetInfo, areRet1, areRet1.CellInfo);
                if (error != CalcError.None)
                {
                    rc.Error = error;
                    return 0;
                }
                // DateTime assertion.
                if (dblStartDate < 0
                    || dblDays < 0
                    || dblStartDate >= 2958466d
                    || dblDays >= 2958466d)
                {
                    // Both serials must lie in [0, 2958466); anything else gives #NUM! before any
                    // date arithmetic takes place.
                    error = CalcError.Num;
                    rc.Error = error;
                    return 0;
                }

                // Process reversed.
                bool isReversed = false;
                int startDate = NumberConverter.ToIntOrSetError(dblStartDate, rc, CalcError.Num);
                int endDate = NumberConverter.ToIntOrSetError(dblDays, rc, CalcError.Num);
                // Reversed arguments are swapped so the helpers always see start <= end, and the
                // sign of the count is restored at the end.
                if (startDate > endDate)
                {
                    var nTemp = startDate;
                    startDate = endDate;
                    endDate = nTemp;
                    isReversed = true;
                }

                // The span is inclusive: start 10 and end 12 give 3 days before any exclusions.
                int days = endDate - startDate + 1;

                // Weekends are removed first. If nothing remains, the result is 0 and holidays are
                // never examined. rc.Error takes whatever ExcludeWeekends reported.
                days = DiscountMath.ExcludeWeekends(ref error, startDate, endDate, days, 1);
                rc.Error = error;
                if (days <= 0)
                    return 0;

                // Holidays within [startDate, endDate] are then subtracted; null is passed here
                // where NETWORKDAYS.INTL passes its weekend code.
                days = DiscountMath.ExcludeHolidays(ref error, areRetMulti2, startDate, endDate, days, a.Scope, null);
                rc.Error = error;
                days = isReversed ? -days : days;

                return days;
            }
            catch
            {
                rc.Error = CalcError.Num;
                return 0.0;
            }
        }
    }

    internal class WorkdayIntlFunction : NumberFunction
    {
        public WorkdayIntlFunction() : base(new string[] { "WORKDAY.INTL" })
        {
            // Start date, day count, an optional weekend code and an optional holiday operand.
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Element, null, false, false) });
        }

        protected override double EvaluateNumber2(ICalcState rc, IEvaluationContext param)
        {
            var rsIter = param.GetValue(rc, 0);
            var a1 = param.GetValue(rc, 1);
            CalcValue? a2 = null;
            // The weekend argument is read only when IsOmitted(2) returns true; otherwise a2 stays
            // null and weekend code 1 is used.
            if (param.IsOmitted(2))
            {
                a2 = param.GetCellInfo(rc, 2);
            }

            var reHolidaysMulti = param.GetValue(rc, 3);

            try
            {
                CalcError error = CalcError.None;
                double dblStartDate = DiscountMath.TruncateArgument(rc, ref error, param.Scope, rsIter, param.Culture);
                if (error != CalcError.None)
                {
                    rc.Error = error;
                    return 0;
                }

                double dblDays = DiscountMath.TruncateArgument(rc, ref error, param.Scope, a1, param.Culture);
                if (error != CalcError.None)
                {
                    rc.Error = error;
                    return 0;
                }
                // Only an upper bound is checked on the start serial: it must be below 2958466.
                if (dblStartDate >= 2958466d)
                {
                    rc.Error = CalcError.Num;
                    return 0;
                }

                DateTime location = OleDateConverter.ToDateTime(dblStartDate);

                // The day count is converted to int and kept in the double, where it serves as the
                // loop counter. A count of zero returns the start serial exactly as it was given.
                dblDays = NumberConverter.ToIntOrSetError(dblDays, rc, CalcError.Num);
                if (dblDays == 0)
                {
                    return dblStartDate;
                }

                // weekendObj ends up as either an int code or a text mask for CreateWeekendMask.
                // This text default survives only when a2 holds a kind that none of the branches
                // below handle.
                object weekendObj = "0000011";
                if (a2 != null)
                {
                    if (a2.Value.Kind == CellValueType2.Number)
                    {
                        weekendObj = NumberConverter.ToIntOrSetError(a2.Value.Number, rc, CalcError.Num);
                    }
                    else if (a2.Value.Kind == CellValueType2.Text)
                    {
                        weekendObj = a2.Value.GetText(param.Scope);
                    }
                    else if (a2.Value.Kind == CellValueType2.Logical)
                    {
                        // TRUE maps to code 1. FALSE and an empty cell give #NUM!, and error
                        // values pass through.
                        if (a2.Value.Logical)
                            weekendObj = 1; // Use Sunday and Saturday as the weekend.
                        else
                        {
                            rc.Error = CalcError.Num;
                            return 0;
                        }
                    }
                    else if (a2.Value.Kind == CellValueType2.Empty)
                    {
                        rc.Error = CalcError.Num;
                        return 0;
                    }
                    else if (a2.Value.Kind == CellValueType2.Error)
                    {
                        rc.Error = a2.Value.Error;
                        return 0;
                    }
                }
                else
                {
                    weekendObj = 1; // Use Sunday and Saturday as the weekend. 
                }

                // The walk indexes this mask with the WeekDay type 3 index; a nonzero entry marks
                // a weekend day.
                int[] weekendMask = DiscountMath.CreateWeekendMask(ref error, weekendObj);
                if (error != CalcError.None)
                {
                    rc.Error = error;
                    return 0;
                }

                // A mask of seven 1s leaves no working day, so it is rejected with #VALUE!;
                // without this check the walk below could not use up its count. Reversing the
                // digits has no effect on this comparison.
                if (string.Join("", weekendMask.Select(i => i.ToString()).Reverse().ToArray()) == "1111111")
                {
                    rc.Error = CalcError.Value;
                    return 0;
                }

                List<double> holidays = new List<double>();

                // Holiday numbers are collected as raw serials. A serial at or above 2958466 gives
                // #NUM!, error values pass through, and other kinds are skipped.
                if (reHolidaysMulti != null)
                {
                    reHolidaysMulti.Prepare();
                    while (reHolidaysMulti.IsEmpty())
                    {
                        CalcValue reHolidays = reHolidaysMulti.GetValue();
                        if (reHolidays.Kind == CellValueType2.Number)
                        {
                            if (reHolidays.Number >= 2958466d)
                            {
                                rc.Error = CalcError.Num;
                                return 0;
                            }
                            holidays.Add(reHolidays.Number);
                        }
                        else if (reHolidays.Kind == CellValueType2.Error)
                        {
                            rc.Error = reHolidays.Error;
                            return 0;
                        }
                    }
                }

                double nDay = DateFunctions.WeekDay(ref error, dblStartDate, 3);
                if (error != CalcError.None)
                {
                    rc.Error = error;
                    return 0;
                }

                // Process holidays & weekends
                int dayIndex = NumberConverter.ToIntOrSetError(nDay, rc, CalcError.Num);
                // Backward walk: each step decrements the cycling index and cancels the counter's
                // increment when the step lands on a weekend-mask day or a holiday. Holidays match
                // by exact equality between the stored serial and the step's ToOaDateAdjusted
                // value.
                for (; dblDays < 0; dblDays++)
                {
                    try
                    {
                        location = location.AddDays(-1);
                    }
                    catch
                    {
                        rc.Error = CalcError.Num;
                        return 0.0;
                    }

                    // Holidays and weekends are counted as closed day.
                    if (dayIndex == 0)
                        dayIndex = 6;
                    else
                        dayIndex--;

                    if (weekendMask[dayIndex] != 0)
                    {
                        dblDays--;
                    }
                    else if (holidays.IndexOf(OleDateConverter.ToOaDateAdjusted(location)) >= 0)
                    {
                        dblDays--;
                    }
                }

                // Forward walk, mirroring the backward one. With a mask that marks only indexes 5
                // and 6, one day forward from index 4 skips both and stops on index 0.
                for (; dblDays > 0; dblDays--)
                {
                    try
                    {
                        location = location.AddDays(1);
                    }
                    catch
                    {
                        rc.Error = CalcError.Num;
                        return 0.0;
                    }

                    // Holidays and weekends are counted as closed day.
                    if (dayIndex == 6)
                        dayIndex = 0;
                    else
                        dayIndex++;

                    if (weekendMask[dayIndex] != 0)
                    {
                        dblDays++;
                    }
                    else if (holidays.IndexOf(OleDateConverter.ToOaDateAdjusted(location)) >= 0)
                    {
                        dblDays++;
                    }
                }

                // The DateTime reached by the walk is returned as a date serial.
                return OleDateConverter.ToOaDateAdjusted(location);
            }
            catch
            {
                rc.Error = CalcError.Num;
                return 0.0;
            }
        }
    }

    internal class NetworkDaysIntlFunction : NumberFunction
    {
        public NetworkDaysIntlFunction() : base(new string[] { "NETWORKDAYS.INTL" })
        {
            // Start date, end date, an optional weekend code and an optional holiday operand.
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Value, null, false, false) });
        }

        protected override double EvaluateNumber2(ICalcState rc, IEvaluationContext a)
        {
            var area0 = a.GetValue(rc, 0);
            var area1 = a.GetValue(rc, 1);
            CalcValue? pElement2 = null;
            // As in WORKDAY.INTL, the weekend argument is fetched only when IsOmitted(2) returns
            // true.
            if (a.IsOmitted(2))
            {
                pElement2 = a.GetCellInfo(rc, 2);
            }

            var areaMulti3 = a.GetValue(rc, 3);

            try
            {
                CalcError error = CalcError.None;
                double dblStartDate = DiscountMath.TruncateArgument(rc, ref error, area0.SheetInfo, area0, area0.CellInfo);
                if (error != CalcError.None)
                {
                    rc.Error = error;
                    return 0;
                }

                double dblDays = DiscountMath.TruncateArgument(rc, ref error, area1.SheetInfo, area1, area1.CellInfo);
                if (error != CalcError.None)
                {
                    rc.Error = error;
                    return 0;
                }
                // Either serial at or above 2958466 gives #NUM!.
                if (dblStartDate >= 2958466d
                    || dblDays >= 2958466d)
                {
                    rc.Error = CalcError.Num;
                    return 0;
                }

                DateTime location_start = OleDateConverter.ToDateTime(dblStartDate);
                DateTime location_end = OleDateConverter.ToDateTime(dblDays);

                int startDate = NumberConverter.ToIntOrSetError(dblStartDate, rc, CalcError.Num);
                int endDate = NumberConverter.ToIntOrSetError(dblDays, rc, CalcError.Num);

                bool isReversed = false;
                // Reversed inputs swap the integer serials and their DateTime forms together, so
                // CountWorkdays and ExcludeHolidays always get the earlier date first; the count
                // is negated at the end.
                if (startDate > endDate)
                {
                    DateTime dtTemp = location_start;
                    int nTemp = startDate;
                    startDate = endDate;
                    endDate = nTemp;
                    location_start = location_end;
                    location_end = dtTemp;
                    isReversed = true;
                }

                // This inclusive span count is passed to CountWorkdays as its starting total.
                int days = endDate - startDate + 1;

                // The weekend argument is handled as in WORKDAY.INTL: TRUE or an absent argument
                // means code 1, while FALSE or an empty cell gives #NUM!.
                object weekendObj = 1;
                if (pElement2 != null)
                {
                    if (pElement2.Value.Kind == CellValueType2.Number)
                    {
                        weekendObj = NumberConverter.ToIntOrSetError(pElement2.Value.Number, rc, CalcError.Num);
                    }
                    else if (pElement2.Value.Kind == CellValueType2.Text)
                    {
                        weekendObj = pElement2.Value.GetText(a.Scope);
                    }
                    else if (pElement2.Value.Kind == CellValueType2.Logical)
                    {
                        if (pElement2.Value.Logical)
                            weekendObj = 1; // Use Sunday and Saturday as the weekend.
                        else
                        {
                            rc.Error = CalcError.Num;
                            return 0;
                        }
                    }
                    else if (pElement2.Value.Kind == CellValueType2.Empty)
                    {
                        rc.Error = CalcError.Num;
                        return 0;
                    }
                    else if (pElement2.Value.Kind == CellValueType2.Error)
                    {
                        rc.Error = pElement2.Value.Error;
                        return 0;
                    }
                }
                else
                {
                    weekendObj = 1; // Use Sunday and Saturday as the weekend. 
                }

                // CountWorkdays receives both dates, the span, the weekend code and the holiday
                // operand, and its double result is converted to int. A non-positive count returns
                // 0 without examining holidays.
                days = NumberConverter.ToIntOrSetError(DiscountMath.CountWorkdays(ref error, location_start, location_end, days, weekendObj, areaMulti3), rc, CalcError.Num);
                if (error != CalcError.None)
                {
                    rc.Error = error;
                    return 0;
                }

                if (days <= 0)
                    return 0;

                // Holidays are then removed using the same weekend code, and the sign is restored
                // for reversed input.
                days = DiscountMath.ExcludeHolidays(ref error, areaMulti3, startDate, endDate, days, a.Scope, weekendObj);
                if (error != CalcError.None)
                {
                    rc.Error = error;
                    return 0;
                }
                days = isReversed ? -days : days;

                return days;
            }
            catch
            {
                rc.Error = CalcError.Num;
                return 0.0;
            }
        }
    }

    internal class DaysFunction : NumberFunction
    {
        public DaysFunction() : base(new string[] { "DAYS" })
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number) });
        }

        protected override double EvaluateNumber2(ICalcState rc, IEvaluationContext param)
        {
            double endDate = param.GetNumber(rc, 0);
            double startDate = param.GetNumber(rc, 1);

            // An error raised while reading either number stops evaluation before the range
            // checks.
            if (rc.Error != CalcError.None)
                return 0;

            // If args are out of range, it can't be handled correctly by date functions, so returns
            // #NUM! for our safety.
            if (endDate < 0 || endDate >= 2958466d)
            {
                rc.Error = CalcError.Num;
                return 0.0;
            }
            if (startDate < 0 || startDate >= 2958466d)
            {
                rc.Error = CalcError.Num;
                return 0.0;
            }

            // Both serials are converted to int and subtracted, end minus start, so DAYS(45000,
            // 44990) is 10 and swapping the arguments gives -10.
            return NumberConverter.ToIntOrSetError(endDate, rc, CalcError.Num) - NumberConverter.ToIntOrSetError(startDate, rc, CalcError.Num);
        }
    }

    internal class IsoWeekNumFunction : NumberFunction
    {
        public IsoWeekNumFunction() : base(new string[] { "ISOWEEKNUM" })
        {
            // A single numeric date argument.
            RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
        }

        protected override double EvaluateNumber2(ICalcState rc, IEvaluationContext param)
        {
            double date = param.GetNumber(rc, 0);

            if (rc.Error != CalcError.None)
                return 0;

            // If date is out of range, it can't be handled correctly by date functions, so returns
            // #NUM! for our safety.
            if (date < 0 || date >= 2958466d)
            {
                rc.Error = CalcError.Num;
                return 0.0;
            }

            // The serial is converted to DateTime with rounding, and dates on or before 1900-02-28
            // are then moved back one day before the week is worked out.
            System.DateTime dt = OleDateConverter.ToDateTimeRounded(date);
            var leapDate = new System.DateTime(1900, 02, 28);
            if (dt <= leapDate)
                dt = dt.AddDays(-1);
            int dtYear;
            // Years 1900 and 9999 are shifted by 400 years. A 400-year Gregorian cycle is a whole
            // number of weeks, so month, day and weekday stay the same. For 9999 the shift also
            // keeps dtYear + 1 inside the DateTime range.
            if ((dtYear = dt.Year) == 1900)
            {
                dtYear += 400;
                dt = new System.DateTime(dtYear, dt.Month, dt.Day);
            }
            else if (dtYear == 9999)
            {
                dtYear -= 400;
                dt = new System.DateTime(dtYear, dt.Month, dt.Day);
            }
            // dtYear drops by one unless the date is 29-31 December. As a result, dtYear + 1 below
            // is the date's own year, except in those last three days, which may belong to week 1
            // of the next year.
            if (dt < new System.DateTime(dtYear, 12, 29))
                dtYear -= 1;
            // The first candidate is week 1 of dtYear + 1. When dt falls before it, week 1 of
            // dtYear is used instead; this covers early January days that still belong to the
            // previous year's last week.
            System.DateTime week1Date = DiscountMath.GetDateInWeek1(dtYear + 1);
            if (dt < week1Date)
                week1Date = DiscountMath.GetDateInWeek1(dtYear);
            // The result is whole weeks elapsed since that week-1 date, plus one: a date 14 days
            // after it gives 14 / 7 + 1 = 3.
            return (dt - week1Date).Days / 7 + 1;
        }
    }
}
