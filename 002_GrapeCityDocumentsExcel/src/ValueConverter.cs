/*
 * Converts between calculation values (CalcValue), boxed .NET objects and text, and parses
 * criteria strings such as ">=10" into a CompareOperator and an operand. Scalar conversions return
 * 0, empty text or false as a fallback and report trouble through a ref CalcError, which in most
 * branches keeps the first error already set. Text-to-number work goes through TryParseNumber,
 * which tries the per-thread number parser before the date parser. The array helpers copy values
 * into a CellGrid3 attached to a CellRange4, and back from a RangeReference into a grid, using
 * single-cell grids for pending errors and empty references.
 */
namespace GrapeCity.Documents.Excel {
    using System;
    using System.Text;
    using System.Text.RegularExpressions;
    internal static class ValueConverter {
        /// <summary>
        /// Each thread gets its own parser instances, created lazily by the properties below; an
        /// initializer on a [ThreadStatic] field would run only for the first thread, so the null
        /// check does the setup instead.
        /// </summary>
        [ThreadStatic]
        static NumberParser2 numberParser;
        [ThreadStatic]
        static DateParser dateParser;
        static NumberParser2 CachedNumberParser {
            get {
                if (numberParser == null) {
                    numberParser = new NumberParser2();
                }
                return numberParser;
            }
        }
        static DateParser CachedDateParser {
            get {
                if (dateParser == null) {
                    dateParser = new DateParser();
                }
                return dateParser;
            }
        }
        /// <summary>
        /// Wildcards in = and &lt;&gt; comparisons become a Regex unless useWildcards is false; no
        /// trailing * is added to bare text.
        /// </summary>
        public static void ParseCriteria(IIndexedValues values, CalcValue criteria, out CompareOperator op, out object operand, FormatContext context, bool useWildcards = true) {
            ValueConverter.ParseCriteriaCore(values, criteria, out op, out operand, context, useWildcards, false);
        }
        /// <summary>
        /// Same as ParseCriteria with wildcards on, but bare text with no operator prefix also gets
        /// a trailing *, so it matches as a prefix; e.g. "ab" becomes the regex ^ab((.|\n)*)$ when
        /// the number, logical and error parsers all reject it.
        /// </summary>
        public static void ParseCriteriaWildcard(IIndexedValues values, CalcValue criteria, out CompareOperator op, out object operand, FormatContext context) {
            ValueConverter.ParseCriteriaCore(values, criteria, out op, out operand, context, true, true);
        }
        /// <summary>
        /// The operator defaults to EqualsTo. For text, the remaining operand is tried in turn as a
        /// number, a bool, an error value, then a Regex or plain string, so the first parser that
        /// accepts it decides the operand's type.
        /// </summary>
        private static void ParseCriteriaCore(IIndexedValues values, CalcValue criteria, out CompareOperator op, out object operand, FormatContext context, bool useWildcards, bool appendWildcard) {
            op = CompareOperator.EqualsTo;
            if (criteria.Kind != CellValueType2.Text) {
                operand = criteria.ToBoxedValue(values);
                // A null boxed value is replaced with 0.0, so the criterion compares as zero.
                if (operand == null) {
                    operand = 0.0;
                }
                return;
            }
            operand = null;
            int prefixLength = 0;
            string text = criteria.GetText(values);
            // Empty criteria text becomes an EqualsTo comparison against string.Empty.
            if (string.IsNullOrEmpty(text)) {
                operand = string.Empty;
                return;
            }
            // Only the first one or two characters are read as an operator: =, <, <=, <>, >, >=.
            // E.g. "<=3" gives LessThanOrEqualsTo with "3" left over, while "=>5" gives EqualsTo
            // with ">5", since '=' never looks at a second character.
            char symbol = text[0];
            if (symbol == '=') {
                op = CompareOperator.EqualsTo;
                prefixLength = 1;
            } else if (symbol == '<') {
                op = CompareOperator.LessThan;
                prefixLength = 1;
                if (text.Length > 1) {
                    symbol = text[1];
                    if (symbol == '=') {
                        op = CompareOperator.LessThanOrEqualsTo;
                        prefixLength = 2;
                    } else if (symbol == '>') {
                        op = CompareOperator.NotEqualsTo;
                        prefixLength = 2;
                    }
                }
            } else if (symbol == '>') {
                op = CompareOperator.GreaterThan;
                prefixLength = 1;
                if (text.Length > 1) {
                    symbol = text[1];
                    if (symbol == '=') {
                        op = CompareOperator.GreaterThanOrEqualsTo;
                        prefixLength = 2;
                    }
                }
            }
            // An operator with nothing after it, such as "<>" or "=", yields that operator with a
            // null operand.
            if (prefixLength > 0) {
                text = text.Substring(prefixLength);
                if (string.IsNullOrEmpty(text)) {
                    operand = null;
                    return;
                }
            }
            double number;
            if (ValueConverter.TryParseNumber(text, out number, context)) {
                operand = number;
                return;
            }
            bool logical;
            if (bool.TryParse(text, out logical)) {
                operand = logical;
                return;
            }
            CalcError error;
            if (CalcErrors.TryParseErrorText(text, out error)) {
                operand = error;
                return;
            }
            // The * is added only with no operator prefix and when the text does not already end
            // in *; text ending in ~* already ends in * and gets none.
            if (appendWildcard && prefixLength == 0) {
                int lastIndex = text.Length - 1;
                if (lastIndex >= 0 && text[lastIndex] != '*') {
                    text += "*";
                }
            }
            // Only equality and inequality use patterns. If WildcardToRegex returns the text
            // unchanged because it has no ? or *, the operand stays a plain string; otherwise the
            // regex ignores case and uses invariant culture.
            if ((op == CompareOperator.EqualsTo || op == CompareOperator.NotEqualsTo) && useWildcards) {
                string pattern = ValueConverter.WildcardToRegex(text);
                if (pattern != text) {
                    operand = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                    return;
                }
            }
            operand = text;
        }
        /// <summary>
        /// Turns a wildcard pattern into an anchored regex: ? matches one character, * any run
        /// including newlines, and ~? or ~* stand for a literal ? or *. E.g. "a.b*" gives
        /// ^a\.b((.|\n)*)$ and "5~*" gives ^5\*$. Text without ? or * comes back unchanged.
        /// </summary>
        public static string WildcardToRegex(string pattern) {
            if (string.IsNullOrEmpty(pattern)) {
                return pattern;
            }
            if (!pattern.Contains('?') && !pattern.Contains('*')) {
                return pattern;
            }
            StringBuilder builder = new StringBuilder(pattern);
            // Backslash is escaped first; escaping it after the other characters would double the
            // backslashes just added for them.
            builder.Replace("\\", "\\\\");
            builder.Replace("^", "\\^");
            builder.Replace("$", "\\$");
            builder.Replace("(", "\\(");
            builder.Replace(")", "\\)");
            builder.Replace("[", "\\[");
            builder.Replace("]", "\\]");
            builder.Replace("{", "\\{");
            builder.Replace("}", "\\}");
            builder.Replace(".", "\\.");
            builder.Replace("+", "\\+");
            builder.Replace("|", "\\|");
            // Escaped wildcards are parked in placeholder tokens while bare ? and * are rewritten,
            // then restored as \? and \*.
            builder.Replace("~?", "{113E2532-EAF5-444c-A5CB-3D7446971C4D}");
            builder.Replace("~*", "{E21523B3-0F1F-458f-B547-23D25713D0EC}");
            if (!pattern.Contains('?') && !pattern.Contains('*')) {
                return pattern;
            }
            // This runs after the '.' escape, so the dot inserted here stays a
            // match-any-character.
            builder.Replace("?", ".");
            builder.Replace("*", "((.|\\n)*)");
            builder.Replace("{113E2532-EAF5-444c-A5CB-3D7446971C4D}", "\\?");
            builder.Replace("{E21523B3-0F1F-458f-B547-23D25713D0EC}", "\\*");
            return "^" + builder.ToString() + "$";
        }
        /// <summary>
        /// Unanchored variant for use inside a larger regex. Regex.Escape turns ? and * into \? and
        /// \*; these then become . and the lazy (.*?), while ~\? and ~\* become literal \? and \*.
        /// E.g. "a*b" gives a(.*?)b. Text with a ~ but no ? or * comes back as given.
        /// </summary>
        public static string WildcardToRegexPart(string pattern) {
            if (string.IsNullOrEmpty(pattern)) {
                return pattern;
            }
            if (!pattern.Contains('?') && !pattern.Contains('*') && !pattern.Contains('~')) {
                return pattern;
            }
            StringBuilder builder = new StringBuilder(Regex.Escape(pattern));
            builder.Replace("~\\?", "{113E2532-EAF5-444c-A5CB-3D7446971C4D}");
            builder.Replace("~\\*", "{E21523B3-0F1F-458f-B547-23D25713D0EC}");
            if (!pattern.Contains('?') && !pattern.Contains('*')) {
                return pattern;
            }
            builder.Replace("\\?", ".");
            builder.Replace("\\*", "(.*?)");
            builder.Replace("{113E2532-EAF5-444c-A5CB-3D7446971C4D}", "\\?");
            builder.Replace("{E21523B3-0F1F-458f-B547-23D25713D0EC}", "\\*");
            return builder.ToString();
        }
        public static bool TryGetNumber(object value, out double number, FormatContext context) {
            if (value is double || value is int || value is short || value is sbyte || value is long || value is uint || value is ushort || value is byte || value is ulong || value is float || value is decimal) {
                number = Convert.ToDouble(value);
                return true;
            }
            if (value is string) {
                return ValueConverter.TryParseNumber(value as string, out number, context);
            }
            if (value is bool) {
                number = (((bool)value) ? 1 : 0);
                return true;
            }
            if (value is DateTime) {
                number = OleDateConverter.ToOaDateAdjusted((DateTime)value);
                return true;
            }
            if (value is TimeSpan) {
                number = ((TimeSpan)value).TotalDays;
                return true;
            }
            number = 0.0;
            return false;
        }
        /// <summary>
        /// On a failed parse, Value is recorded only if no error is set yet, so the first error
        /// recorded wins.
        /// </summary>
        public static bool TryParseNumberOrError(ref CalcError error, string text, out double number, FormatContext context) {
            if (ValueConverter.TryParseNumber(text, out number, context)) {
                return true;
            }
            if (error == CalcError.None) {
                error = CalcError.Value;
            }
            return false;
        }
        /// <summary>
        /// The number parser is tried before the date parser, so text both could read is taken as a
        /// number; the format each reports is discarded. With double-byte support on, the text
        /// first goes through WidthConverter with WidthMode.Narrow.
        /// </summary>
        public static bool TryParseNumber(string text, out double number, FormatContext context) {
            string format = null;
            if (context.SupportsDoubleByte) {
                text = WidthConverter.i(text, WidthMode.Narrow, context);
            }
            if (CachedNumberParser.c(text, out number, out format, context)) {
                return true;
            }
            if (CachedDateParser.TryParseText(text, out number, out format, context)) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Tries NumberParser2.a in strict mode with ',' and '.' passed as separators, then
        /// TimeSpan.TryParse, then DateTime.TryParse; isNumber and isDate tell which path
        /// succeeded. Text that reaches both later parsers, such as "12:30", takes the TimeSpan
        /// reading, 12.5 / 24 = 0.5208 days, not a date serial.
        /// </summary>
        public static bool TryParseDateOrNumber(string text, out double number, out bool isNumber, out bool isDate, FormatContext context) {
            // Only the last character of the context's CurrencySymbol is used, with '$' when that
            // string is null or empty.
            char currencySymbol = '$';
            string currency = context.i.CurrencySymbol;
            if (!string.IsNullOrEmpty(currency)) {
                currencySymbol = currency[currency.Length - 1];
            }
            if (NumberParser2.a(text, out number, currencySymbol, NumberParser2.Strictness.Strict, ',', '.', ',', '.')) {
                isNumber = true;
                isDate = false;
                return true;
            }
            isNumber = false;
            TimeSpan time;
            if (TimeSpan.TryParse(text, out time)) {
                number = time.TotalDays;
                isDate = true;
                return true;
            }
            DateTime date;
            if (DateTime.TryParse(text, out date)) {
                number = OleDateConverter.ToOaDateAdjusted(date);
                isDate = true;
                return true;
            }
            isDate = false;
            return false;
        }
        /// <summary>
        /// Returns whatever TryParseNumber left in number, recording Value on failure if no error
        /// was set.
        /// </summary>
        public static double ParseNumberOrZero(string text, ref CalcError error, FormatContext context) {
            double number;
            ValueConverter.TryParseNumberOrError(ref error, text, out number, context);
            return number;
        }
        public static double BoolToNumber(bool value) {
            if (!value) {
                return 0.0;
            }
            return 1.0;
        }
        /// <summary>
        /// Records value as the error only when none is set yet, and returns 0.0 for the caller's
        /// arithmetic to continue with.
        /// </summary>
        public static double PropagateErrorAsNumber(CalcError value, ref CalcError error) {
            if (error == CalcError.None) {
                error = value;
            }
            return 0.0;
        }
        /// <summary>
        /// Numbers pass through, text is parsed, and logicals give 1 or 0. An Error value records
        /// its own error if none is set; UserDefined records Value only when none is set; Lambda
        /// records Value even over an earlier error. Every case except Number, Text and Logical
        /// returns 0.0.
        /// </summary>
        public static double ToNumber(CalcValue value, ref CalcError error, IIndexedValues values, FormatContext context) {
            CellValueType2 kind = value.RawKind;
            if (kind == CellValueType2.Number) {
                return value.Number;
            }
            if (kind == CellValueType2.Text) {
                return ValueConverter.ParseNumberOrZero(value.GetText(values), ref error, context);
            }
            if (kind == CellValueType2.Logical) {
                if (!value.Logical) {
                    return 0.0;
                }
                return 1.0;
            }
            else if (kind == CellValueType2.Error) {
                if (error == CalcError.None) {
                    error = value.Error;
                }
            }
            else if (kind == CellValueType2.UserDefined && error == CalcError.None) {
                error = CalcError.Value;
            }
            else if (kind == CellValueType2.Lambda) {
                error = CalcError.Value;
            }
            return 0.0;
        }
        public static string NumberToText(double value, FormatContext context) {
            return Convert.ToString(value, context);
        }
        public static string BoolToText(bool value) {
            if (!value) {
                return "FALSE";
            }
            return "TRUE";
        }
        public static string PropagateErrorAsText(CalcError value, ref CalcError error) {
            if (error == CalcError.None) {
                error = value;
            }
            return string.Empty;
        }
        /// <summary>
        /// Text passes through, numbers are formatted by Convert.ToString with the context, and
        /// logicals become upper-case "TRUE" or "FALSE". Error keeps the first error and Lambda
        /// records Value; these and other kinds, UserDefined included, return empty text.
        /// </summary>
        public static string ToText(CalcValue value, ref CalcError error, IIndexedValues values, FormatContext context) {
            if (value.Kind == CellValueType2.Text) {
                return value.GetText(values);
            }
            if (value.Kind == CellValueType2.Number) {
                return Convert.ToString(value.Number, context);
            }
            if (value.Kind == CellValueType2.Logical) {
                if (!value.Logical) {
                    return "FALSE";
                }
                return "TRUE";
            }
            else if (value.Kind == CellValueType2.Error) {
                if (error == CalcError.None) {
                    error = value.Error;
                }
            }
            else if (value.Kind == CellValueType2.Lambda) {
                error = CalcError.Value;
            }
            return string.Empty;
        }
        public static bool NumberToBool(double value) {
            return value != 0.0;
        }
        /// <summary>
        /// bool.TryParse accepts only "true" or "false" in any letter case, with surrounding
        /// whitespace allowed; "1" or "yes" fail and record Value if no error is set.
        /// </summary>
        public static bool TextToBool(string text, ref CalcError error) {
            bool result;
            if (bool.TryParse(text, out result)) {
                return result;
            }
            if (error == CalcError.None) {
                error = CalcError.Value;
            }
            return false;
        }
        public static bool PropagateErrorAsBool(CalcError value, ref CalcError error) {
            if (error == CalcError.None) {
                error = value;
            }
            return false;
        }
        /// <summary>
        /// Numbers are true when nonzero, so -0.5 gives true; text follows the same rules as
        /// TextToBool; errors and lambdas return false and record errors as ToNumber does.
        /// </summary>
        public static bool ToBool(CalcValue value, ref CalcError error, IIndexedValues values) {
            if (value.Kind == CellValueType2.Logical) {
                return value.Logical;
            }
            if (value.Kind == CellValueType2.Number) {
                return value.Number != 0.0;
            }
            if (value.Kind == CellValueType2.Text) {
                bool result;
                if (bool.TryParse(value.GetText(values), out result)) {
                    return result;
                }
                if (error == CalcError.None) {
                    error = CalcError.Value;
                }
                return false;
            }
            else if (value.Kind == CellValueType2.Error) {
                if (error == CalcError.None) {
                    error = value.Error;
                }
            }
            else if (value.Kind == CellValueType2.Lambda) {
                error = CalcError.Value;
            }
            return false;
        }
        public static CalcValue FromNumber(double value) {
            return new CalcValue {
                Number = value
            };
        }
        public static CalcValue FromText(string value) {
            return new CalcValue {
                Text = value
            };
        }
        public static CalcValue FromBool(bool value) {
            return new CalcValue {
                Logical = value
            };
        }
        public static CalcValue FromError(CalcError value) {
            return new CalcValue {
                Error = value
            };
        }
        public static CalcValue ResolveCellValue(ICalcState state, RangeReference reference) {
            // A null reference gives default(CalcValue); otherwise the reference evaluates itself
            // against state.
            if (reference == null) {
                return default(CalcValue);
            }
            return reference.Evaluate(state);
        }
        /// <summary>
        /// Null stands for no reference here; ResolveCellValue and ToArrayWithError both accept it.
        /// </summary>
        public static RangeReference NoReference() {
            return null;
        }
        /// <summary>
        /// Copies the array cell by cell into a new CellGrid3 of the same shape, dimension 0 as
        /// rows and 1 as columns, then attaches the grid to a new CellRange4 on sheet via
        /// OnSetArea; a 2×3 array gives a 2×3 grid. The text, logical and error builders below
        /// differ only in which CalcValue property each cell sets.
        /// </summary>
        public static RangeReference FromNumberArray(double[,] values, FormulaSheetBase sheet) {
            CellRange4 range = new CellRange4(sheet, true);
            int rowCount = values.GetLength(0);
            int columnCount = values.GetLength(1);
            int gridRows = rowCount;
            int gridColumns = columnCount;
            CellGrid3 grid;
            CalcValue cell;
            grid = new CellGrid3(gridRows, gridColumns, default(CalcValue), ZOrderMode.Default, PoolMode.None);
            for (int row = 0; row < rowCount; row++) {
                for (int column = 0; column < columnCount; column++) {
                    CellGrid3 target = grid;
                    int targetRow = row;
                    int targetColumn = column;
                    // Each cell starts from default(CalcValue), so nothing set in the previous
                    // iteration carries over.
                    cell = default(CalcValue);
                    cell.Number = values[row, column];
                    target[targetRow, targetColumn] = cell;
                }
            }
            range.OnSetArea(grid);
            return range;
        }
        public static RangeReference FromTextArray(string[,] values, FormulaSheetBase sheet) {
            CellRange4 range = new CellRange4(sheet, true);
            int rowCount = values.GetLength(0);
            int columnCount = values.GetLength(1);
            int gridRows = rowCount;
            int gridColumns = columnCount;
            CellGrid3 grid;
            CalcValue cell;
            grid = new CellGrid3(gridRows, gridColumns, default(CalcValue), ZOrderMode.Default, PoolMode.None);
            for (int row = 0; row < rowCount; row++) {
                for (int column = 0; column < columnCount; column++) {
                    CellGrid3 target = grid;
                    int targetRow = row;
                    int targetColumn = column;
                    cell = default(CalcValue);
                    cell.Text = values[row, column];
                    target[targetRow, targetColumn] = cell;
                }
            }
            range.OnSetArea(grid);
            return range;
        }
        public static RangeReference FromBoolArray(bool[,] values, FormulaSheetBase sheet) {
            CellRange4 range = new CellRange4(sheet, true);
            int rowCount = values.GetLength(0);
            int columnCount = values.GetLength(1);
            int gridRows = rowCount;
            int gridColumns = columnCount;
            CellGrid3 grid;
            CalcValue cell;
            grid = new CellGrid3(gridRows, gridColumns, default(CalcValue), ZOrderMode.Default, PoolMode.None);
            for (int row = 0; row < rowCount; row++) {
                for (int column = 0; column < columnCount; column++) {
                    CellGrid3 target = grid;
                    int targetRow = row;
                    int targetColumn = column;
                    cell = default(CalcValue);
                    cell.Logical = values[row, column];
                    target[targetRow, targetColumn] = cell;
                }
            }
            range.OnSetArea(grid);
            return range;
        }
        public static RangeReference FromErrorArray(CalcError[,] values, FormulaSheetBase sheet) {
            CellRange4 range = new CellRange4(sheet, true);
            int rowCount = values.GetLength(0);
            int columnCount = values.GetLength(1);
            int gridRows = rowCount;
            int gridColumns = columnCount;
            CellGrid3 grid;
            CalcValue cell;
            grid = new CellGrid3(gridRows, gridColumns, default(CalcValue), ZOrderMode.Default, PoolMode.None);
            for (int row = 0; row < rowCount; row++) {
                for (int column = 0; column < columnCount; column++) {
                    CellGrid3 target = grid;
                    int targetRow = row;
                    int targetColumn = column;
                    cell = default(CalcValue);
                    cell.Error = values[row, column];
                    target[targetRow, targetColumn] = cell;
                }
            }
            range.OnSetArea(grid);
            return range;
        }
        /// <summary>
        /// Attaches the given grid to a new CellRange4 the same way the typed array builders do.
        /// </summary>
        public static RangeReference FromArray(CellGrid3 grid, FormulaSheetBase sheet) {
            CellRange4 range = new CellRange4(sheet, true);
            range.OnSetArea(grid);
            return range;
        }
        /// <summary>
        /// Returns the top-left entry and does not use sheet; an empty array throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static RangeReference FirstReference(RangeReference[,] references, FormulaSheetBase sheet) {
            return references[0, 0];
        }
        public static CellGrid3 ToArrayWithError(RangeReference reference, ref CalcError error) {
            CellGrid3 grid;
            int rowCount, columnCount;
            // A pending error takes priority: it comes back as a 1×1 grid holding that error and
            // error is reset to None, so the caller finds it in the grid rather than in the ref
            // argument.
            if (error != CalcError.None) {
                grid = new CellGrid3(1, 1, default(CalcValue), ZOrderMode.Default, PoolMode.None);
                CalcValue errorCell;
                errorCell = default(CalcValue);
                errorCell.Error = error;
                grid[0, 0] = errorCell;
                error = CalcError.None;
                return grid;
            }
            // A null reference gives a 1×1 grid holding default(CalcValue).
            if (reference == null) {
                return new CellGrid3(1, 1, default(CalcValue), ZOrderMode.Default, PoolMode.None);
            }
            rowCount = reference.RowCount;
            columnCount = reference.ColumnCount;
            // A reference with no rows or no columns gives a 1×1 grid holding CalcError.NA;
            // otherwise each cell is copied with GetCell, so a 3×2 reference gives a 3×2 grid.
            if (rowCount < 1 || columnCount < 1) {
                grid = new CellGrid3(1, 1, default(CalcValue), ZOrderMode.Default, PoolMode.None);
                CalcValue naCell;
                naCell = default(CalcValue);
                naCell.Error = CalcError.NA;
                grid[0, 0] = naCell;
                return grid;
            }
            grid = new CellGrid3(rowCount, columnCount, default(CalcValue), ZOrderMode.Default, PoolMode.None);
            for (int row = 0; row < rowCount; row++) {
                for (int column = 0; column < columnCount; column++) {
                    grid[row, column] = reference.GetCell(row, column);
                }
            }
            return grid;
        }
        /// <summary>
        /// Same as ToArrayWithError without the error and null handling, so reference must be
        /// non-null.
        /// </summary>
        public static CellGrid3 ToArray(RangeReference reference) {
            CellGrid3 grid;
            int rowCount = reference.RowCount;
            int columnCount = reference.ColumnCount;
            if (rowCount < 1 || columnCount < 1) {
                grid = new CellGrid3(1, 1, default(CalcValue), ZOrderMode.Default, PoolMode.None);
                CalcValue naCell;
                naCell = default(CalcValue);
                naCell.Error = CalcError.NA;
                grid[0, 0] = naCell;
                return grid;
            }
            grid = new CellGrid3(rowCount, columnCount, default(CalcValue), ZOrderMode.Default, PoolMode.None);
            for (int row = 0; row < rowCount; row++) {
                for (int column = 0; column < columnCount; column++) {
                    grid[row, column] = reference.GetCell(row, column);
                }
            }
            return grid;
        }
        public static bool IsEmptyValue(object value) {
            // Convert.GetTypeCode gives Object for any non-primitive, so such values count as
            // empty unless they are CalcError or TimeSpan; DBNull is empty; strings, numbers,
            // bools, DateTime and null (TypeCode.Empty) all return false.
            switch (Convert.GetTypeCode(value)) {
            case TypeCode.Object:
                return !(value is CalcError) && !(value is TimeSpan);
            case TypeCode.DBNull:
                return true;
            default:
                return false;
            }
        }
    }
}
