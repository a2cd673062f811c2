using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using GrapeCity.Documents.Excel;
using Microsoft.Extensions.Logging;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Holds the operand of a validation or condition. It is either a literal, stored as a double
    /// when it is a number or, for Date and Time types, a date or time, or it is a formula string
    /// that starts with "=". A formula is parsed only when first needed, anchored at Row and
    /// Column, and the result is cached in parsedFormula until SetValue or SetFormula clears it.
    /// Evaluate either calculates the formula through the host at the given cell or returns the
    /// literal typed by the validation type. The text methods render the operand for display or for
    /// file output.
    /// </summary>
    internal class ValidationValue
    {
        private static readonly ILogger logger = AppLogger.CreateLogger<ValidationValue>();
        /// <summary>
        /// Starts as an empty string, so an instance made by the private constructor has an empty,
        /// non-formula value.
        /// </summary>
        private object storedValue = string.Empty;
        private bool isFormula;
        /// <summary>
        /// Cached parse result; SetValue, SetFormula and CloneWithoutFormula clear it so it is
        /// rebuilt from the stored text.
        /// </summary>
        private object parsedFormula;
        private ValidationType validationType;

        /// <summary>
        /// Anchor cell for parsing and printing the formula; this is separate from the row and
        /// column passed to Evaluate.
        /// </summary>
        public int Row, Column;

        public ValidationType GetValidationType()
        {
            return validationType;
        }

        /// <summary>
        /// Runs SetValue again so the stored literal is normalized for the new type; for a Date or
        /// Time type, a value that can't be converted throws InvalidCastException. If the stored
        /// value is a formula, SetValue sets the type back to Custom.
        /// </summary>
        public void SetValidationType(ValidationType a, FormatContext b)
        {
            validationType = a;
            SetValue(storedValue, b);
        }

        public bool IsFormula
        {
            get { return isFormula; }
        }

        public object DisplayValue
        {
            get
            {
                if (isFormula)
                {
                    return storedValue;
                }

                // An empty string is returned before any type conversion, so Date or Time types
                // never try to parse it.
                if (this.storedValue is string str && str.Length == 0)
                {
                    return storedValue;
                }

                // A Date literal is shown as a DateTime; a stored value that is not a double must
                // parse with double.Parse under the current culture, or a FormatException is
                // thrown.
                if (GetValidationType() == ValidationType.Date && storedValue != null)
                {
                    if (storedValue is double)
                        return OleDateConverter.ToDateTimeRounded((double)storedValue);
                    else
                        return OleDateConverter.ToDateTimeRounded(double.Parse(storedValue.ToString()));
                }
                else if (GetValidationType() == ValidationType.Time && storedValue != null)
                {
                    if (storedValue is double)
                        return TimeSpan.FromDays((double)storedValue);
                    else
                        return TimeSpan.FromDays(double.Parse(storedValue.ToString()));
                }
                else
                    return storedValue;
            }
        }

        /// <summary>
        /// Returns the stored formula text when parsing throws any exception. It returns null when
        /// parsing works or the value is not a formula.
        /// </summary>
        public string GetFormulaError(Worksheet3 a)
        {
            try
            {
                GetParsedFormula(a.dl);
            }
            catch
            {
                return (string)storedValue;
            }
            return null;
        }

        public void SetValue(object a, FormatContext b)
        {
            // Only a string starting with "=" is a formula; any other value clears the flag.
            isFormula = a is string && a.ToString().StartsWith("=", StringComparison.Ordinal);
            // A formula always has the Custom type, whatever type was set before.
            if (isFormula)
                validationType = ValidationType.Custom;
            storedValue = NormalizeValue(a, b);
            // Drops the old parse so the next use parses the new text.
            parsedFormula = null;
        }

        public string GetText(OutputFormat a = OutputFormat.General,
FormatContext b = null, Worksheet3 c = null)
        {
            object val = null;
            // Only file output of a formula, with a worksheet given, prints the parsed formula
            // through the worksheet; every other case shows DisplayValue.
            if (isFormula && c != null && a == OutputFormat.File)
            {
                try
                {
                    // Parses lazily here as well, stripping the leading "=", and caches the result
                    // for later calls.
                    if (parsedFormula == null && this.storedValue is string exp)
                    {
                        if (exp.StartsWith("="))
                            exp = exp.Substring(1);
                        if (!string.IsNullOrEmpty(exp))
                            parsedFormula = c.dl.Evaluate(exp, Row, Column);
                    }

                    if (parsedFormula != null)
                        val = c.dl.ToText(parsedFormula, Row, Column, false, a);
                    else
                        val = this.DisplayValue;
                }
                catch (InvalidFormulaException ex)
                {
                    // After logging, val stays null, so an invalid formula is written as an empty
                    // string.
                    logger.LogWarning($"The formula is invalid! [{ex}]");
                }
            }
            else
                val = this.DisplayValue;
            return FormatValue(val, b);
        }

        public string FormatValue(object a, FormatContext b = null)
        {
            // With no format context, FormatContext.e is used.
            if (b == null)
                b = FormatContext.e;

            if (a == null)
                return string.Empty;

            if (isFormula)
                return a.ToString();

            if (GetValidationType() == ValidationType.Date)
            {
                // Dates and times are written as numbers: a DateTime as its OLE date value, and a
                // TimeSpan as total days, e.g. 12 hours gives 0.5, formatted with b.
                if (a is DateTime)
                    return OleDateConverter.ToOaDateAdjusted((DateTime)a).ToString((IFormatProvider)b);
            }
            else if (GetValidationType() == ValidationType.Time)
            {
                if (a is TimeSpan)
                    return ((TimeSpan)a).TotalDays.ToString((IFormatProvider)b);
            }

            return Convert.ToString(a, (IFormatProvider)b);
        }

        /// <summary>
        /// The type is set before SetValue so that normalization can use it; a formula value then
        /// changes it to Custom.
        /// </summary>
        public ValidationValue(object a, FormatContext b, ValidationType c = ValidationType.Custom)
        {
            validationType = c;
            SetValue(NormalizeValue(a, b), b);
            if (a == null)
                isFormula = false;
        }

        /// <summary>
        /// Row and Column are set after the chained constructor runs; parsing is lazy, so the
        /// formula is still anchored at these values.
        /// </summary>
        public ValidationValue(object a, int b, int c, FormatContext d, ValidationType e = ValidationType.Custom) : this(a, d, e)
        {
            Row = b;
            Column = c;
        }

        private ValidationValue() { }

        /// <summary>
        /// With d false, a two-dimensional array result is reduced to its top-left element. A
        /// formula that parses to null gives null. A literal is returned typed by the validation
        /// type.
        /// </summary>
        public object Evaluate(ICalcHost a, int b, int c, bool d = false, bool e = false)
        {
            if (isFormula)
            {
                if (GetParsedFormula(a.Formulas) != null)
                {
                    object val = a.Calculate(parsedFormula, b, c, true, e);

                    if (!d)
                    {
                        if (val is object[,] arr)
                            val = arr[0, 0];
                    }

                    return val;
                }
                else
                {
                    return null;
                }
            }

            return GetTypedValue();
        }

        public object GetParsedFormula(IFormulaService a)
        {
            if (!isFormula)
            {
                return null;
            }

            if (parsedFormula != null)
            {
                return parsedFormula;
            }

            // A bare "=" is never parsed; for longer text the "=" is stripped and the rest is
            // parsed as a dynamic-array formula anchored at Row and Column.
            if (a != null && storedValue is string && storedValue.ToString().Length > 1)
            {
                var exp = storedValue.ToString().Substring(1);
                parsedFormula = a.Evaluate(exp, Row, Column, 
null, false, FormulaKind.DynamicArray);
            }

            return parsedFormula;
        }

        /// <summary>
        /// Prints the given parsed formula at Row and Column and stores that text with an "="
        /// prefix. The cache is cleared rather than set to a, so the next use parses the stored
        /// text again. The validation type is left unchanged.
        /// </summary>
        public void SetFormula(object a, IFormulaService b)
        {
            parsedFormula = null;
            var text = b.ToText(a, Row, Column, null, OutputFormat.General, true);
            isFormula = true;
            storedValue = EnsureFormulaPrefix(text);
        }

        /// <summary>
        /// For a non-formula value, or when no worksheet is given, returns the typed literal
        /// instead of formula text.
        /// </summary>
        public object GetFormulaText(Worksheet3 a, int b, int c, bool d)
        {
            if (isFormula && a != null)
            {
                var text = a.dl.ToText(GetParsedFormula(a.dl), b, c, d, OutputFormat.General, true);
                return EnsureFormulaPrefix(text);
            }
            else
            {
                return GetTypedValue();
            }
        }

        public object GetFormula(Worksheet3 a)
        {
            return GetParsedFormula(a.dl);
        }

        public double? GetNumericValue(ICalcHost a, int b, int c)
        {
            object val;
            try
            {
                val = Evaluate(a, b, c);
            }
            catch (InvalidFormulaException ex)
            {
                throw new InvalidFormulaException($"The condition's formula in {new CellRange5(b, c, 1, 1)} is invalid! [{ex.Message}]");
            }
            // Date type: a non-empty string parsed by DateTime.TryParse (current culture), or a
            // DateTime, becomes an OLE date number. A string that fails to parse falls through to
            // the general conversion below.
            if (GetValidationType() == ValidationType.Date)
            {
                if (val is string && !string.IsNullOrEmpty(val.ToString()))
                {
                    DateTime arg;

                    if (DateTime.TryParse(val.ToString(), out arg))
                        return OleDateConverter.ToOaDateAdjusted(arg);
                }
                else if (val is DateTime)
                    return OleDateConverter.ToOaDateAdjusted((DateTime)val);
            }
            else if (GetValidationType() == ValidationType.Time)
            {
                // Time type: a string parsed by TimeSpan.TryParse, or a TimeSpan, becomes total
                // days, e.g. "06:00" gives 0.25.
                if (val is string && !string.IsNullOrEmpty(val.ToString()))
                {
                    TimeSpan t;

                    if (TimeSpan.TryParse(val.ToString(), out t))
                        return t.TotalDays;
                }
                else if (val is TimeSpan)
                    return ((TimeSpan)val).TotalDays;
            }

            return CellValueConverter.b(val, a.Workbook.Culture);
        }


        public bool? GetBooleanValue(ICalcHost a, int b, int c)
        {
            // Evaluates the operand at the cell and converts the result with
            // CellValueConverter.ToLogical; the result can be null.
            return CellValueConverter.ToLogical(Evaluate(a, b, c));
        }

        /// <summary>
        /// Keeps the stored value and formula flag and drops only the cached parse, so the copy
        /// parses its own formula.
        /// </summary>
        public ValidationValue CloneWithoutFormula()
        {
            var a = (ValidationValue)MemberwiseClone();
            a.parsedFormula = null;
            return a;
        }

        public static bool IsNumeric(object a)
        {
            // Only the listed primitive numeric types count; char, bool and numeric strings are
            // not numeric here.
            return a is double || a is float || a is decimal || a is long || a is int || a is short || a is sbyte || a is ulong || a is uint || a is ushort || a is byte;
        }

        /// <summary>
        /// Normalization order: null, empty strings and formula strings pass through; numeric types
        /// become doubles using FormatContext.e. For Date or Time types,
        /// ValueConverter.TryGetNumber is tried first, then a "/OADate(n)/" string, where
        /// "/OADate(2.5)/" gives 2.5. Anything else throws InvalidCastException. Under other types,
        /// a DateTime or TimeSpan becomes a number when TryGetNumber succeeds, and everything else
        /// is kept unchanged.
        /// </summary>
        private object NormalizeValue(object a, FormatContext b)
        {
            if (a == null || (a is string && string.IsNullOrEmpty(a.ToString()))) // 空串允许
                return a;

            if (a is string && a.ToString().StartsWith("=",
 StringComparison.Ordinal))
                return a;

            if (IsNumeric(a))
                return Convert.ToDouble(a, (IFormatProvider)FormatContext.e);

            double d;

            if (this.GetValidationType() == ValidationType.Date || this.GetValidationType() == ValidationType.Time)
            {
                if (ValueConverter.TryGetNumber(a, out d, b))
                {
                    return d;
                }
                else if (a is string && ((string)a).Contains("OADate"))
                {
                    // \d+ accepts only unsigned digits, so a minus sign makes the match fail and
                    // the value is rejected.
                    var regex = new Regex(@"/OADate\((\d+\.?\d*)\)/", RegexOptions.CultureInvariant);
                    var match = regex.Match(a as string);
                    if (match.Success)
                        return Convert.ToDouble(match.Groups[1].Value, (IFormatProvider)FormatContext.e);
                    else
                        throw new InvalidCastException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionInvalidCastNumber + a);
                }
                else
                    throw new InvalidCastException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionInvalidCastNumber + a);
            }

            if (a is DateTime || a is TimeSpan)
            {
                if (ValueConverter.TryGetNumber(a, out d, b))
                {
                    return d;
                }
            }

            return a;
        }

        /// <summary>
        /// A stored TimeSpan is returned as is, a boxed double is read as days and a string is
        /// parsed with TimeSpan.TryParse; any other value throws InvalidOperationException.
        /// </summary>
        private TimeSpan GetTimeValue()
        {
            if (this.storedValue is TimeSpan)
                return (TimeSpan)storedValue;

            if (this.storedValue is double || this.storedValue is long)
                return TimeSpan.FromDays((double)storedValue);

            TimeSpan t;
            if (this.storedValue is string && TimeSpan.TryParse(this.storedValue.ToString(), out t))
                return t;

            throw new InvalidOperationException();
        }

        /// <summary>
        /// A stored DateTime is returned as is, a boxed double is read as an OLE date and a string
        /// is parsed with DateTime.TryParse; any other value throws InvalidOperationException.
        /// </summary>
        private DateTime GetDateValue()
        {
            if (this.storedValue is DateTime)
                return (DateTime)storedValue;

            if (this.storedValue is double || this.storedValue is long)
                return OleDateConverter.ToDateTimeRounded((double)storedValue);

            if (this.storedValue is string && DateTime.TryParse(this.storedValue.ToString(), out DateTime d))
                return d;

            throw new InvalidOperationException();
        }

        /// <summary>
        /// Adds "=" only when it is missing, e.g. "A1" becomes "=A1"; null or empty text is
        /// returned unchanged.
        /// </summary>
        private string EnsureFormulaPrefix(string a)
        {
            if (!string.IsNullOrEmpty(a))
            {
                if (a[0] != '=')
                {
                    return  "=" + a;
                }
            }

            return a;
        }

        private object GetTypedValue()
        {
            // Only the Date and Time types convert the stored literal; the listed types return it
            // unchanged, and any other enum value throws ArgumentOutOfRangeException.
            switch (GetValidationType())
            {
                case ValidationType.None:
                case ValidationType.Whole:
                case ValidationType.Decimal:
                case ValidationType.List:
                case ValidationType.TextLength:
                case ValidationType.Custom:
                    return this.storedValue;
                case ValidationType.Date:
                    return GetDateValue();
                case ValidationType.Time:
                    return GetTimeValue();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
