namespace GrapeCity.Documents.Excel.Expressions
{
    using System;
    using System.Globalization;
    using GrapeCity.Documents.Excel.Resources;

    /// <summary>
    /// Checks of the values a formula may hold as constants.
    /// </summary>
    internal static class CalculationHelper
    {
        /// <summary>
        /// Only the defined error values other than None are errors.
        /// </summary>
        public static void CheckErrorValue(CalcError value)
        {
            if (value == CalcError.None || !Enum.IsDefined(typeof(CalcError), value))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, LocalizedMessages.InvalidErrorValue, value));
            }
        }

        /// <summary>
        /// Cells hold no infinity or NaN.
        /// </summary>
        public static void CheckDoubleValue(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, LocalizedMessages.InvalidNumberValue, value));
            }
        }

        public static void CheckFloatValue(float value)
        {
            CheckDoubleValue(value);
        }
    }
}
