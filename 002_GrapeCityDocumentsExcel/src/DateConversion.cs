using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Date serials of the sheet (the 1900 date system with its phantom 29 February 1900) under the letters the
    /// value converters call: OleDateConverter's methods in declaration order, a = ToDateTimeRounded (a serial
    /// to a date, rounded to the second) and c = ToOaDateAdjusted (a date to its serial); FromDateTime is c under
    /// the name the pivot table manager gives it (a refresh date's serial).
    /// </summary>
    internal static class DateConversion
    {
        public static DateTime a(double serial) => OleDateConverter.ToDateTimeRounded(serial);

        public static double c(DateTime date) => OleDateConverter.ToOaDateAdjusted(date);

        public static double FromDateTime(DateTime date) => OleDateConverter.ToOaDateAdjusted(date);
    }
}
