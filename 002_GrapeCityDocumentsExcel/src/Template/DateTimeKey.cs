/*
 * Turns date and time values into keys that hold year through millisecond as separate parts, plus
 * a kind that says which parts carry meaning. FromObject is the entry point: DateTime and
 * DateTimeOffset give full keys, DateOnly gives a date-only key, and TimeOnly or TimeSpan give a
 * time-only key. Any other input gives null, and callers then keep the raw value or raise an
 * error. CompareTo ranks two keys part by part, and the key's kind decides which groups of parts
 * take part.
 */
using System;
using GrapeCity.Documents.Excel;
namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// Holds a parsed DateTime value for comparison.
    /// Use different parts of DateTime regarding the specified type.
    /// </summary>
    internal class DateTimeKey : IComparable
    {
        private int year;
        private int month;
        private int day;
        private int hour;
        private int minute;
        private int second;
        private int millisecond;
        /// <summary>
        /// Parts that FromObject does not fill for a given kind stay zero. CompareParts then uses
        /// this kind to decide whether those zeros are compared.
        /// </summary>
        private DateValueKind kind;
        public int Year
        {
            get
            {
                return this.year;
            }
            set
            {
                this.year = value;
            }
        }
        public int Month
        {
            get
            {
                return this.month;
            }
            set
            {
                this.month = value;
            }
        }
        public int Day
        {
            get
            {
                return this.day;
            }
            set
            {
                this.day = value;
            }
        }
        public int Hour
        {
            get
            {
                return this.hour;
            }
            set
            {
                this.hour = value;
            }
        }
        public int Minute
        {
            get
            {
                return this.minute;
            }
            set
            {
                this.minute = value;
            }
        }
        public int Second
        {
            get
            {
                return this.second;
            }
            set
            {
                this.second = value;
            }
        }
        public int Millisecond
        {
            get
            {
                return this.millisecond;
            }
            set
            {
                this.millisecond = value;
            }
        }
        public DateValueKind Kind
        {
            get
            {
                return this.kind;
            }
            set
            {
                this.kind = value;
            }
        }
        /// <summary>
        /// Any object that is not a DateTimeKey, null included, yields 1, so this key ranks after
        /// it.
        /// </summary>
        public int CompareTo(object other)
        {
            DateTimeKey key = other as DateTimeKey;
            if (key != null)
            {
                return CompareParts(key);
            }
            return 1;
        }
        private int CompareParts(DateTimeKey other)
        {
            // Date parts count only when neither side is time-only. A TimeOnly key holds zero
            // year, month and day, so comparing them would put every time-only key before every
            // full date.
            bool compareDate = Kind != DateValueKind.TimeOnly && other.Kind != DateValueKind.TimeOnly;
            // Time parts are skipped only when both sides are date-only. A date-only key compared
            // with a full DateTime still compares its zero clock parts, so it equals only a value
            // at 00:00:00.000 on the same day; against 08:15 on that day it gives -1.
            bool compareTime = Kind != DateValueKind.DateOnly || other.Kind != DateValueKind.DateOnly;
            if (compareDate)
            {
                // Parts are compared from most to least significant, and the first nonzero result
                // is returned as it is.
                int result = Year.CompareTo(other.Year);
                if (result != 0)
                {
                    return result;
                }
                result = Month.CompareTo(other.Month);
                if (result != 0)
                {
                    return result;
                }
                result = Day.CompareTo(other.Day);
                if (result != 0)
                {
                    return result;
                }
            }
            if (compareTime)
            {
                // For example, 10:30:00 against 10:45:00 ties on Hour, then returns the Minute
                // comparison of 30 with 45, which is negative.
                int result2 = Hour.CompareTo(other.Hour);
                if (result2 != 0)
                {
                    return result2;
                }
                result2 = Minute.CompareTo(other.Minute);
                if (result2 != 0)
                {
                    return result2;
                }
                result2 = Second.CompareTo(other.Second);
                if (result2 != 0)
                {
                    return result2;
                }
                result2 = Millisecond.CompareTo(other.Millisecond);
                if (result2 != 0)
                {
                    return result2;
                }
            }
            return 0;
        }
        public static DateTimeKey FromObject(object value)
        {
            // Null input gives null. BuildIndex and ResolveValue then fall back to the raw value
            // or to the blank key.
            if (value == null)
            {
                return null;
            }
            if (value is DateTime)
            {
                DateTime dateTime = (DateTime)value;
                return new DateTimeKey
                {
                    Year = dateTime.Year,
                    Month = dateTime.Month,
                    Day = dateTime.Day,
                    Hour = dateTime.Hour,
                    Minute = dateTime.Minute,
                    Second = dateTime.Second,
                    Millisecond = dateTime.Millisecond,
                    Kind = DateValueKind.DateTime
                };
            }
            if (value is DateTimeOffset)
            {
                // The clock parts are taken as stored and the offset is dropped. So 10:00 at
                // +00:00 and 12:00 at +02:00, the same instant, differ by 2 in Hour.
                DateTimeOffset dateTimeOffset = (DateTimeOffset)value;
                return new DateTimeKey
                {
                    Year = dateTimeOffset.Year,
                    Month = dateTimeOffset.Month,
                    Day = dateTimeOffset.Day,
                    Hour = dateTimeOffset.Hour,
                    Minute = dateTimeOffset.Minute,
                    Second = dateTimeOffset.Second,
                    Millisecond = dateTimeOffset.Millisecond,
                    Kind = DateValueKind.DateTime
                };
            }
            if (value is DateOnly)
            {
                DateOnly dateOnly = (DateOnly)value;
                return new DateTimeKey
                {
                    Year = dateOnly.Year,
                    Month = dateOnly.Month,
                    Day = dateOnly.Day,
                    Kind = DateValueKind.DateOnly
                };
            }
            if (value is TimeOnly)
            {
                TimeOnly timeOnly = (TimeOnly)value;
                return new DateTimeKey
                {
                    Hour = timeOnly.Hour,
                    Minute = timeOnly.Minute,
                    Second = timeOnly.Second,
                    Millisecond = timeOnly.Millisecond,
                    Kind = DateValueKind.TimeOnly
                };
            }
            if (value is TimeSpan)
            {
                // Only the Hours, Minutes, Seconds and Milliseconds components are kept, so whole
                // days are lost: 1.02:00:00 becomes a 02:00:00 key.
                TimeSpan timeSpan = (TimeSpan)value;
                return new DateTimeKey
                {
                    Hour = timeSpan.Hours,
                    Minute = timeSpan.Minutes,
                    Second = timeSpan.Seconds,
                    Millisecond = timeSpan.Milliseconds,
                    Kind = DateValueKind.TimeOnly
                };
            }
            // Numbers, strings and every other type yield null.
            return null;
        }
    }
}
