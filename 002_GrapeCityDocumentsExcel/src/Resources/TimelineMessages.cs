/*
 * Supplies the localized labels and pattern strings for a timeline view: an all-periods label,
 * four unit names and four per-unit format strings. One ResourceStore, filled once by the static
 * constructor, holds every entry under en, zh, ja and ko. Each item is reachable as a property
 * that looks up its key without a culture and as a Get method taking a CultureInfo, and
 * LookupString reaches any key directly.
 */
using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel.Resources
{
    internal static class TimelineMessages
    {
        /// <summary>
        /// Shared by every member; the runtime runs the static constructor before first use, so the
        /// store is set by the time any getter reads it.
        /// </summary>
        static ResourceStore strings;

        /// <summary>
        /// The one label in this class that is neither a unit name nor a format string; under en it
        /// reads All Periods.
        /// </summary>
        public static string AllPeriods => strings.GetString("TimelineViewModel_AllPeriods");

        /// <summary>
        /// English unit labels are all upper case, while zh, ja and ko use much shorter native
        /// words, so label widths differ widely between languages.
        /// </summary>
        public static string Years => strings.GetString("TimelineViewModel_Years");

        public static string Quarters => strings.GetString("TimelineViewModel_Quarters");

        public static string Months => strings.GetString("TimelineViewModel_Months");

        public static string Days => strings.GetString("TimelineViewModel_Days");


        /// <summary>
        /// Holds pattern text, not a finished label. Read as a .NET custom date format, yyyy prints
        /// the year as four digits. en, ja and ko add a trailing space and ja also puts a space
        /// before the year character, while zh adds neither.
        /// </summary>
        public static string YearsFormat => strings.GetString("TimelineViewModel_YearsFormat");

        /// <summary>
        /// Unlike the other three formats this is a composite format string with {0}, not a date
        /// pattern, so it needs string.Format with the quarter number: Format("Q{0} ", 3) gives "Q3
        /// ", while the zh text gives 第 3 季度 with no trailing space.
        /// </summary>
        public static string QuartersFormat => strings.GetString("TimelineViewModel_QuartersFormat");

        /// <summary>
        /// As a date pattern, en's MMM gives the culture's abbreviated month name, so month 3 under
        /// an English culture gives "Mar ". zh, ja and ko use M, the unpadded month number, so
        /// month 3 shows as 3 followed by the month character.
        /// </summary>
        public static string MonthsFormat => strings.GetString("TimelineViewModel_MonthsFormat");

        /// <summary>
        /// en uses dd, which pads to two digits so day 5 gives "05 ", whereas zh, ja and ko use d,
        /// so day 5 prints as 5 followed by the day character.
        /// </summary>
        public static string DaysFormat => strings.GetString("TimelineViewModel_DaysFormat");

        /// <summary>
        /// Each Get method repeats its property's key but forwards the caller's CultureInfo, so a
        /// label can be produced for a culture other than the one ResourceStore picks when none is
        /// given.
        /// </summary>
        public static string GetAllPeriods(CultureInfo culture)
        {
            return strings.GetString("TimelineViewModel_AllPeriods", culture);
        }

        /// <summary>
        /// en returns upper-case YEARS, while zh, ja and ko each return a single year character.
        /// </summary>
        public static string GetYears(CultureInfo culture)
        {
            return strings.GetString("TimelineViewModel_Years", culture);
        }

        /// <summary>
        /// Returns a unit label; zh yields 季度 and ja 四半期, the only unit whose zh and ja texts
        /// differ, since Years, Months and Days share a character in both.
        /// </summary>
        public static string GetQuarters(CultureInfo culture)
        {
            return strings.GetString("TimelineViewModel_Quarters", culture);
        }

        /// <summary>
        /// Label only, with no placeholder or date token, unlike GetMonthsFormat.
        /// </summary>
        public static string GetMonths(CultureInfo culture)
        {
            return strings.GetString("TimelineViewModel_Months", culture);
        }

        /// <summary>
        /// Label for the day unit; en is DAYS in upper case like the other English unit labels.
        /// </summary>
        public static string GetDays(CultureInfo culture)
        {
            return strings.GetString("TimelineViewModel_Days", culture);
        }

        /// <summary>
        /// Returns pattern text for the given culture; the zh variant has no trailing space, so any
        /// text joined after it touches the year character directly.
        /// </summary>
        public static string GetYearsFormat(CultureInfo culture)
        {
            return strings.GetString("TimelineViewModel_YearsFormat", culture);
        }

        /// <summary>
        /// The result still contains {0} until filled by string.Format; for quarter 2 the ja text
        /// becomes 第 2 四半期 followed by a space.
        /// </summary>
        public static string GetQuartersFormat(CultureInfo culture)
        {
            return strings.GetString("TimelineViewModel_QuartersFormat", culture);
        }

        /// <summary>
        /// The ja and ko patterns end with a space and zh does not; all three use M, which a .NET
        /// date format prints without padding.
        /// </summary>
        public static string GetMonthsFormat(CultureInfo culture)
        {
            return strings.GetString("TimelineViewModel_MonthsFormat", culture);
        }

        /// <summary>
        /// Only the en pattern pads the day to two digits, so output width is not fixed across
        /// cultures.
        /// </summary>
        public static string GetDaysFormat(CultureInfo culture)
        {
            return strings.GetString("TimelineViewModel_DaysFormat", culture);
        }

        /// <summary>
        /// Reaches any key in this store, including the nine wrapped above, by its exact key
        /// string; the result for unknown keys is up to ResourceStore.
        /// </summary>
        public static string LookupString(string key)
        {
            return strings.GetString(key);
        }

        /// <summary>
        /// Same as the one-argument overload but forwards the caller's culture.
        /// </summary>
        public static string LookupString(string key, CultureInfo culture)
        {
            return strings.GetString(key, culture);
        }


        /// <summary>
        /// Runs once, before the first access to any member; the key strings here must match the
        /// literals in the properties and Get methods exactly, since nothing else ties them
        /// together.
        /// </summary>
        static TimelineMessages()
        {
            // Every entry here has exactly the four codes en, zh, ja and ko, so a culture outside
            // these four gets whatever ResourceStore does for a missing language.
            strings = new ResourceStore(
                new ResourceEntry[]
                            {
                              new ResourceEntry(
                                  "TimelineViewModel_AllPeriods",
                                  new Dictionary<string, string>()
                                                {
                                                  {
                                                    "en",
                                                    "All Periods"
                                                  },
                                                  {
                                                    "zh",
                                                    "所有期间"
                                                  },
                                                  {
                                                    "ja",
                                                    "すべての期間"
                                                  },
                                                  {
                                                    "ko",
                                                    "모든 기간"
                                                  }
                                                }),
                              new ResourceEntry(
                                  "TimelineViewModel_Years",
                                  new Dictionary<string, string>()
                                                {
                                                  {
                                                    "en",
                                                    "YEARS"
                                                  },
                                                  {
                                                    "zh",
                                                    "年"
                                                  },
                                                  {
                                                    "ja",
                                                    "年"
                                                  },
                                                  {
                                                    "ko",
                                                    "년"
                                                  }
                                                }),
                              new ResourceEntry(
                                  "TimelineViewModel_Quarters",
                                  new Dictionary<string, string>()
                                                {
                                                  {
                                                    "en",
                                                    "QUARTERS"
                                                  },
                                                  {
                                                    "zh",
                                                    "季度"
                                                  },
                                                  {
                                                    "ja",
                                                    "四半期"
                                                  },
                                                  {
                                                    "ko",
                                                    "분기"
                                                  }
                                                }),
                              new ResourceEntry(
                                  "TimelineViewModel_Months",
                                  new Dictionary<string, string>()
                                                {
                                                  {
                                                    "en",
                                                    "MONTHS"
                                                  },
                                                  {
                                                    "zh",
                                                    "月"
                                                  },
                                                  {
                                                    "ja",
                                                    "月"
                                                  },
                                                  {
                                                    "ko",
                                                    "월"
                                                  }
                                                }),
                              new ResourceEntry(
                                  "TimelineViewModel_Days",
                                  new Dictionary<string, string>()
                                                {
                                                  {
                                                    "en",
                                                    "DAYS"
                                                  },
                                                  {
                                                    "zh",
                                                    "日"
                                                  },
                                                  {
                                                    "ja",
                                                    "日"
                                                  },
                                                  {
                                                    "ko",
                                                    "일"
                                                  }
                                                }),
                              new ResourceEntry(
                                  "TimelineViewModel_YearsFormat",
                                  new Dictionary<string, string>()
                                                {
                                                  {
                                                    "en",
                                                    "yyyy "
                                                  },
                                                  {
                                                    "zh",
                                                    "yyyy年"
                                                  },
                                                  {
                                                    "ja",
                                                    "yyyy 年 "
                                                  },
                                                  {
                                                    "ko",
                                                    "yyyy년 "
                                                  }
                                                }),
                              new ResourceEntry(
                                  "TimelineViewModel_QuartersFormat",
                                  new Dictionary<string, string>()
                                                {
                                                  {
                                                    "en",
                                                    "Q{0} "
                                                  },
                                                  {
                                                    "zh",
                                                    "第 {0} 季度"
                                                  },
                                                  {
                                                    "ja",
                                                    "第 {0} 四半期 "
                                                  },
                                                  {
                                                    "ko",
                                                    "{0}분기 "
                                                  }
                                                }),
                              new ResourceEntry(
                                  "TimelineViewModel_MonthsFormat",
                                  new Dictionary<string, string>()
                                                {
                                                  {
                                                    "en",
                                                    "MMM "
                                                  },
                                                  {
                                                    "zh",
                                                    "M月"
                                                  },
                                                  {
                                                    "ja",
                                                    "M 月 "
                                                  },
                                                  {
                                                    "ko",
                                                    "M월 "
                                                  }
                                                }),
                              new ResourceEntry(
                                  "TimelineViewModel_DaysFormat",
                                  new Dictionary<string, string>()
                                                {
                                                  {
                                                    "en",
                                                    "dd "
                                                  },
                                                  {
                                                    "zh",
                                                    "d日"
                                                  },
                                                  {
                                                    "ja",
                                                    "d 日 "
                                                  },
                                                  {
                                                    "ko",
                                                    "d일 "
                                                  }
                                                })
                            });
        }
    }
}
