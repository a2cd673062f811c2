using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Provides methods to convert between <see cref="DateTime"/> values and Double values.
    /// </summary>
    [Obsolete("Internal use only. ")]
    public static class DateTimeConverter
    {
        /// <summary>
        /// Converts the specified <see cref="DateTime"/> value to an equivalent OLE Automation date.
        /// </summary>
        /// <param name="date">The <see cref="DateTime"/> to be converted.</param>
        /// <returns>A double-precision floating-point number that contains an OLE Automation date equivalent to the value of date.</returns>
        [Obsolete("Internal use only. Use DateTime.ToOADate instead.")]
        public static double ToOADate(DateTime date) => OleDateConverter.ToOaDateRaw(date);

        /// <summary>
        /// Converts the specified OLE Automation date to an equivalent <see cref="DateTime"/>.
        /// </summary>
        /// <param name="value">The double-precision floating-point number to be converted.</param>
        /// <returns>An object that represents the converted value.</returns>
        [Obsolete("Internal use only. Use DateTime.FromOADate instead.")]
        public static DateTime FromOADate(double value) => OleDateConverter.ToDateTime(value);
    }
}
