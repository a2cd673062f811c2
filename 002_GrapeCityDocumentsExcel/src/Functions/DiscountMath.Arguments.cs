namespace GrapeCity.Documents.Excel.Functions
{
    internal static partial class DiscountMath
    {
        /// <summary>
        /// The argument's value at the current cell read as a number and truncated to a whole
        /// number (a date serial without its time of day); a missing argument reads as 0 and a
        /// value that is no number leaves its conversion error in error.
        /// </summary>
        public static double TruncateArgument(ICalcState state, ref CalcError error, IIndexedValues scope, RangeReference argument, FormatContext culture)
        {
            if (argument == null)
            {
                return 0.0;
            }
            return System.Math.Truncate(ValueConverter.ToNumber(argument.Evaluate(state), ref error, scope, culture));
        }
        /// <summary>The argument read as a whole number under the name EDATE's file calls (TruncateArgument).</summary>
        public static double ReadNumber(ICalcState state, ref CalcError error, IIndexedValues scope, RangeReference argument, FormatContext culture) => TruncateArgument(state, ref error, scope, argument, culture);

        /// <summary>The value read as a number and truncated to a whole number; a conversion error is left in error.</summary>
        public static double TruncateValue(ref CalcError error, IIndexedValues scope, CalcValue value, FormatContext culture)
        {
            return System.Math.Truncate(ValueConverter.ToNumber(value, ref error, scope, culture));
        }

        /// <summary>
        /// The weekend as seven flags from Monday to Sunday (1 for a day off): a code 1 to 7 names two
        /// days (1 Saturday and Sunday, 2 Sunday and Monday, ... 7 Friday and Saturday), 11 to 17 one
        /// day (11 Sunday, 12 Monday, ... 17 Saturday), a text seven 0s and 1s from Monday. Another
        /// code gives #NUM!, another text #VALUE!.
        /// </summary>
        public static int[] CreateWeekendMask(ref CalcError error, object weekend)
        {
            int[] mask = new int[7];
            string text = weekend as string;
            if (text != null)
            {
                if (text.Length != 7)
                {
                    error = CalcError.Value;
                    return mask;
                }
                for (int i = 0; i < 7; i++)
                {
                    if (text[i] != '0' && text[i] != '1')
                    {
                        error = CalcError.Value;
                        return mask;
                    }
                    mask[i] = text[i] - '0';
                }
                return mask;
            }
            int code = System.Convert.ToInt32(weekend, System.Globalization.CultureInfo.InvariantCulture);
            if (code >= 1 && code <= 7)
            {
                int first = (code + 4) % 7;
                mask[first] = 1;
                mask[(first + 1) % 7] = 1;
            }
            else if (code >= 11 && code <= 17)
            {
                mask[(code - 5) % 7] = 1;
            }
            else
            {
                error = CalcError.Num;
            }
            return mask;
        }

        /// <summary>The days of start..end (days of them) less the weekend days among them; 0 on a bad weekend.</summary>
        public static int ExcludeWeekends(ref CalcError error, int startDate, int endDate, int days, object weekend)
        {
            int[] mask = CreateWeekendMask(ref error, weekend);
            if (error != CalcError.None)
            {
                return 0;
            }
            return days - CountWeekendDays(mask, SerialWeekDay(startDate), days);
        }

        /// <summary>The working days of start..end (days of them) under the weekend; holidays come off after (ExcludeHolidays).</summary>
        public static double CountWorkdays(ref CalcError error, System.DateTime start, System.DateTime end, int days, object weekend, RangeReference holidays)
        {
            int[] mask = CreateWeekendMask(ref error, weekend);
            if (error != CalcError.None)
            {
                return 0.0;
            }
            return days - CountWeekendDays(mask, ((int)start.DayOfWeek + 6) % 7, days);
        }

        /// <summary>
        /// The working days less the holidays in start..end that fall on a working day, each date
        /// once; holidays that are no numbers are passed over, an error among them is returned.
        /// Without a weekend the weekend is Saturday and Sunday.
        /// </summary>
        public static int ExcludeHolidays(ref CalcError error, RangeReference holidays, int startDate, int endDate, int days, IIndexedValues scope, object weekend)
        {
            if (holidays == null)
            {
                return days;
            }
            int[] mask = CreateWeekendMask(ref error, weekend ?? 1);
            if (error != CalcError.None)
            {
                return 0;
            }
            System.Collections.Generic.HashSet<int> seen = new System.Collections.Generic.HashSet<int>();
            holidays.Prepare();
            while (holidays.IsEmpty())
            {
                CalcValue value = holidays.GetValue();
                if (value.Kind == CellValueType2.Error)
                {
                    error = value.Error;
                    return 0;
                }
                if (value.Kind != CellValueType2.Number)
                {
                    continue;
                }
                int serial = (int)System.Math.Truncate(value.Number);
                if (serial >= startDate && serial <= endDate && mask[SerialWeekDay(serial)] == 0 && seen.Add(serial))
                {
                    days--;
                }
            }
            return days;
        }

        /// <summary>The day of the week of a date serial, 0 for Monday to 6 for Sunday (WEEKDAY type 3).</summary>
        private static int SerialWeekDay(int serial)
        {
            return (serial % 7 + 5) % 7;
        }

        /// <summary>The weekend days among count days from a day of the week (0 Monday).</summary>
        private static int CountWeekendDays(int[] mask, int firstWeekDay, int count)
        {
            int perWeek = 0;
            foreach (int flag in mask)
            {
                perWeek += flag;
            }
            int result = count / 7 * perWeek;
            for (int i = 0; i < count % 7; i++)
            {
                result += mask[(firstWeekDay + i) % 7];
            }
            return result;
        }
    }
}
