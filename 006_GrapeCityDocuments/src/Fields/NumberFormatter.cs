/*
 * Parses one section of a numeric picture, then renders doubles against it. Parse sorts pattern
 * characters: '#', '0', 'x' and the first decimal separator become tokens, literals before the
 * first token form the _noDecimals prefix, later literals attach to the latest token in
 * _afterDecimals, and an unquoted group separator only switches grouping on. Format writes the
 * prefix, rounds the value, and walks its integer digits right to left and its fraction digits
 * left to right against the tokens on each side of the decimal token. Digit strings carry no sign;
 * only '+' and '-' elements are told the sign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GrapeCity.Documents.Fields
{
    /// <summary>
    ///     Expression parser
    /// </summary>
    /// <remarks>
    /// Based on the documentation at https://support.office.com/ja-jp/article/%e3%83%a6%e3%83%bc%e3%82%b6%e3%83%bc%e8%a8%ad%e5%ae%9a%e3%81%ae%e3%82%b5%e3%83%b3%e3%83%97%e3%83%ab%e3%83%87%e3%83%bc%e3%82%bf%e3%83%95%e3%82%a9%e3%83%bc%e3%83%9e%e3%83%83%e3%83%88%e3%81%ae%e6%95%b0%e5%80%a4-0f5cfa24-e2b1-44ac-8fbb-2fd5c53c5f79
    /// </remarks>
    internal class NumberFormatter
    {
        /// <summary>
        /// Format rejects values above this bound before rounding or BigInteger conversion; 1e50
        /// itself passes.
        /// </summary>
        const double LOW_LIMIT = 1e50;

        /// <summary>
        /// An enum to handle the state machine
        /// </summary>
        private enum QuoteState
        {
            Unquoted,
            Quoted
        }

        //
        // Properties
        //
        private readonly List<FormatElement> _noDecimals = new List<FormatElement>();

        /// <summary>
        /// A dictionary whose key is the digit placeholder such as # or 0, and the value is a list of characters following it
        /// </summary>
        private readonly Dictionary<DigitPlaceholder, List<FormatElement>> _afterDecimals = new Dictionary<DigitPlaceholder, List<FormatElement>>();

        /// <summary>
        /// Indicates whether we detected a comma as a thousand separator
        /// </summary>
        private bool _hasThousandSeparator;

        /// <summary>
        /// Indicates whether we detected the decimal separator
        /// </summary>
        private bool _hasScaling;

        /// <summary>
        /// The last added digit placeholder character
        /// </summary>
        private DigitPlaceholder _lastDigitPlaceholder;

        /// <summary>
        /// The list of all parsed tokens
        /// </summary>
        private readonly List<DigitPlaceholder> _tokens = new List<DigitPlaceholder>();

        /// <summary>
        /// First characters of the culture's group and decimal separators; Parse matches pattern
        /// characters against them, so with the invariant culture ',' turns grouping on and '.'
        /// becomes the decimal token.
        /// </summary>
        private char _thSep;
        private char _decimalSep;
        private readonly System.Globalization.CultureInfo _culture;
        private readonly HashSet<char> DigitPlaceholders = new HashSet<char>()
        {
            '#', '0', 'x'
        };

        /// <summary>
        /// All parsing happens here, so a malformed section throws ArgumentException from the
        /// constructor; Format only reads the parsed fields and can be called any number of times.
        /// </summary>
        public NumberFormatter(string formatExpression, System.Globalization.CultureInfo culture)
        {
            _culture = culture;
            SetSeparatorCharacters(culture.NumberFormat);
            Parse(formatExpression);
        }

        private void SetSeparatorCharacters(System.Globalization.NumberFormatInfo nfi)
        {
            // Only the first character of each separator is kept, so a multi-character separator
            // is matched by its first character alone.
            _thSep = nfi.NumberGroupSeparator[0];
            _decimalSep = nfi.NumberDecimalSeparator[0];
        }

        /// <summary>
        /// Apply the parsed formatting expression. Throws ArgumentException if the value is too large.
        /// </summary>
        public string Format(double value)
        {
            if (value > LOW_LIMIT)
            {
                throw new ArgumentException(FieldMessages.FieldArgumentTooLarge);
            }

            // Example: "$#,##0" with 1234.6 gives the '$' prefix literal followed by the digits
            // "1,235".
            return ToString(_noDecimals, value >= 0) + ToString(_tokens, value);
        }

        /// <summary>
        /// Format the input tokens and return it as a string representation of a number
        /// </summary>
        /// <param name="tokens"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private string ToString(List<DigitPlaceholder> tokens, double value)
        {
            bool isPlus = value >= 0;
            // At most one decimal token exists, because IsDigitPlaceholder refuses the separator
            // once _hasScaling is set.
            var decimalPoint = tokens.Where(t => t is ThrowingSymbol).FirstOrDefault();

            if (decimalPoint != null)
            {
                // round it if the decimal point is the last token
                if (tokens.Last() == decimalPoint)
                {
                    value = Math.Round(value);
                }

                // Rounds to as many places as there are tokens after the decimal token, capped at
                // 15 because Math.Round throws above 15 digits; halves go away from zero, so 2.25
                // with one place becomes 2.3.
                value = Math.Round(value, Math.Min(GenerateCharacterEnumeratorAfterDecimal(tokens).Count(), 15), MidpointRounding.AwayFromZero);
                string beforeDecimal = ToString(GenerateCharacterEnumeratorBeforeDecimal(tokens), ConvertToStringBeforeDecimal(value), isPlus);
                string decimalPortion = ToString(decimalPoint, isPlus);
                string afterDecimal = ToStringAfterDecimal(GenerateCharacterEnumeratorAfterDecimal(tokens), ConvertToStringAfterDecimal(value), isPlus);

                // The point written here is always '.', whatever character marked it in the
                // pattern; "0.00" with 3.14159 gives "3" + "." + "" + "14".
                return beforeDecimal + "." + decimalPortion + afterDecimal;
            }
            else
            {
                // there is no decimal point: cut off the decimals and return
                value = Math.Round(value);
                // Math.Round with no mode rounds halves to even, so under "0" the value 2.5 gives
                // "2" and 3.5 gives "4".
                return ToString(tokens, ConvertToStringBeforeDecimal(value), isPlus);
            }
        }

        /// <summary>
        /// Convert double to BigInteger and cast it as a string. This is to ensure it is never in a scientific expression.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string ConvertToStringBeforeDecimal(double value)
        {
            // BigInteger(double) drops the fraction toward zero; a negative value's text starts
            // with '-', which the digit walk skips.
            return new System.Numerics.BigInteger(value).ToString();
        }


        private static string ConvertToStringAfterDecimal(double value)
        {
            // Invariant culture guarantees '.' as the separator searched for below; a value
            // printed in exponent form by double.ToString is rewritten from its fractional part.
            string rawString = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (rawString.IndexOf('E') != -1)
                rawString = ((decimal)(value - Math.Truncate(value))).ToString(System.Globalization.CultureInfo.InvariantCulture);

            // Examples: 3.25 gives "25", 7.0 prints as "7" and gives "", and 1E-07 is rewritten
            // through decimal to "0.0000001", giving "0000001".
            var decimalIndex = rawString.IndexOf('.');
            if (decimalIndex == -1)
                return "";

            return rawString.Substring(decimalIndex + 1);
        }

        /// <summary>
        /// Yields only the tokens after the first decimal token; with no decimal token it yields
        /// nothing.
        /// </summary>
        private IEnumerable<DigitPlaceholder> GenerateCharacterEnumeratorAfterDecimal(List<DigitPlaceholder> snippet)
        {
            bool decimalAppeared = false;
            foreach (var sm in snippet)
            {
                if (sm is ThrowingSymbol)
                {
                    decimalAppeared = true;
                    continue;
                }

                if (!decimalAppeared)
                {
                    continue;
                }

                yield return sm;
            }
        }


        /// <summary>
        /// Yields the tokens before the first decimal token, or the whole list when there is none.
        /// </summary>
        private IEnumerable<DigitPlaceholder> GenerateCharacterEnumeratorBeforeDecimal(List<DigitPlaceholder> snippet)
        {
            foreach (var sm in snippet)
            {
                if (sm is ThrowingSymbol)
                {
                    yield break;
                }

                yield return sm;
            }
        }


        /// <summary>
        /// Lays integer digits onto tokens right to left: the Stack pops the last token first while
        /// digits arrive least significant first. Digits beyond the tokens are still written,
        /// without literals, unless the leftmost token is 'x': once it is used the walk stops, so
        /// "x##" with 1234 gives "234" while "##" gives "1234". Tokens left after the digits run
        /// out are written from their own Text(true).
        /// </summary>
        private string ToString(IEnumerable<DigitPlaceholder> tokensEnumerator, string raw, bool isPlus)
        {
            // A side with no tokens, such as the part before the point in ".00", renders as an
            // empty string.
            if (!tokensEnumerator.Any())
            {
                return "";
            }

            var localTokens = new Stack<DigitPlaceholder>(tokensEnumerator);

            StringBuilder bank = new StringBuilder();
            string resultString = "";
            int processedCharCount = 0;
            DigitPlaceholder processedToken = null;
            bool lastTokenReached = false;

            foreach (char c in raw.Reverse())
            {
                switch (c)
                {
                    // Sign characters consume no token and do not count toward grouping.
                    case '+':
                        break;
                    case '-':
                        break;
                    default:
                        bank.Append(c);
                        if (_hasThousandSeparator)
                        {
                            // The separator goes after the digit in the bank, which is then
                            // prepended, so it lands to the digit's right; with ',' as separator
                            // 1234567 becomes "1,234,567".
                            if (processedCharCount % 3 == 0 && processedCharCount != 0)
                            {
                                bank.Append(_thSep);
                            }
                        }

                        if (localTokens.Any())
                        {
                            var token = localTokens.Pop();
                            ApplyResult(bank, token, isPlus);
                            processedToken = token;
                        }

                        resultString = bank + resultString;
                        bank.Clear();
                        processedCharCount++;
                        if (processedToken is XDigitSymbol && !localTokens.Any())
                        {
                            lastTokenReached = true;
                        }

                        break;
                }

                if (lastTokenReached)
                {
                    break;
                }
            }

            // there are remaining tokens
            while (localTokens.Any())
            {
                DigitPlaceholder processing = localTokens.Pop();
                // For example, "000" with 7 leaves two tokens with no digit; each contributes its
                // Text(true) and then its literals.
                bank.Append(processing.Text(true));
                ApplyResult(bank, processing, isPlus);

                resultString = bank + resultString;
                bank.Clear();
            }

            return resultString;
        }

        private void ApplyResult(System.Text.StringBuilder sb, DigitPlaceholder processing, bool isPlus)
        {
            if (_afterDecimals.ContainsKey(processing))
            {
                AppendToResult(in sb, _afterDecimals[processing], isPlus);
            }
        }

        private string ToString(DigitPlaceholder digitPlaceholder, bool isPlus)
        {
            System.Text.StringBuilder bank = new StringBuilder();
            if (!_afterDecimals.ContainsKey(digitPlaceholder))
            {
                return "";
            }

            AppendToResult(in bank, _afterDecimals[digitPlaceholder], isPlus);

            return bank.ToString();
        }

        /// <summary>
        /// Lays fraction digits onto tokens left to right: the Stack is filled from the reversed
        /// sequence, so Pop returns the first token after the point first. When one token remains
        /// it takes a single digit rounded from all unread digits, and the loop ends once every
        /// token is used. Tokens left when digits run out, like the second '0' of "0.00" for 3.5,
        /// are written from Text(false).
        /// </summary>
        private string ToStringAfterDecimal(IEnumerable<DigitPlaceholder> tokensEnumerator, string input, bool isPlus)
        {
            if (!tokensEnumerator.Any())
            {
                return "";
            }

            bool isFirstEncounter = true;
            var localTokens = new Stack<DigitPlaceholder>(tokensEnumerator.Reverse());

            StringBuilder bank = new StringBuilder();
            int index = 0;
            string raw = input;
            int i = 0;

            for (i = 0; i < raw.Length; i++)
            {
                char c = raw[i];
                if (isFirstEncounter && localTokens.Count == 1)
                {
                    bank.Append(_absolutelyHorribleWork(input.Substring(index), _decimalSep));
                }
                else
                {
                    bank.Append(c);
                }

                if (localTokens.Any())
                {
                    var token = localTokens.Pop();
                    ApplyResult(bank, token, isPlus);
                }

                if (isFirstEncounter && !localTokens.Any())
                {
                    break;
                }

                index++;
            }


            // there are remaining tokens
            while (localTokens.Any())
            {
                DigitPlaceholder processing = localTokens.Pop();
                bank.Append(processing.Text(false));
                ApplyResult(bank, processing, isPlus);
            }

            return bank.ToString();
        }

        /// <summary>
        /// Rounds the remaining fractional digits to a single digit and returns it
        /// </summary>
        /// <param name="raw"></param>
        /// <param name="extraSymbol"></param>
        /// <returns></returns>
        private char _absolutelyHorribleWork(string raw, char extraSymbol)
        {
            // Rebuilds the unread digits as "0", separator, digits in the formatter's culture,
            // formats that to one place and takes index 2, the character after a one-character
            // separator: "46" reads as 0.46, prints "0.5" and yields '5'.
            var resultString = double.Parse(string.Format("0{0}{1}", extraSymbol, raw), _culture).ToString("0.0", _culture)[2];
            return resultString;
        }

        private static string ToString(List<FormatElement> tokens, bool isPlus)
        {
            System.Text.StringBuilder sb = new StringBuilder();
            AppendToResult(in sb, tokens, isPlus);
            return sb.ToString();
        }

        /// <summary>
        /// The in modifier passes the builder reference read-only, yet appending still changes the
        /// caller's builder. '+' and '-' elements get their text from GetSign with isPlus; every
        /// other element adds its Symbol.
        /// </summary>
        private static void AppendToResult(in System.Text.StringBuilder sb, List<FormatElement> tokens, bool isPlus)
        {
            foreach (var token in tokens)
            {
                var isPlusMinus = token as PlusMinusSymbol;
                if (isPlusMinus != null)
                {
                    sb.Append(isPlusMinus.GetSign(isPlus));
                    continue;
                }

                var isNearlyPlusOrMinus = token as MinusSpaceSymbol;
                if (isNearlyPlusOrMinus != null)
                {
                    sb.Append(isNearlyPlusOrMinus.GetSign(isPlus));
                    continue;
                }

                // otherwise
                sb.Append(token.Symbol);
            }
        }

        /// <summary>
        /// A backslash escapes exactly one character: it is skipped and the flag is cleared after
        /// the next character, so two backslashes give one literal backslash. The flag only changes
        /// how a double quote is treated in AddInsignificantRawCharacter.
        /// </summary>
        private void Parse(string raw)
        {
            var state = QuoteState.Unquoted;
            bool escapeMode = false;
            foreach (char c in raw)
            {
                if (c == '\\')
                {
                    escapeMode = !escapeMode;
                    if (escapeMode)
                    {
                        continue;
                    }
                }

                // Single quotes switch quoted text on and off and are not kept; inside them every
                // other character, placeholders and separators included, becomes a literal.
                switch (state)
                {
                    case QuoteState.Unquoted:
                        if (IsQuotationMark(c))
                        {
                            state = QuoteState.Quoted;
                        }
                        else
                        if (IsDigitPlaceholder(c))
                        {
                            AddDigitPlaceholder(c);
                        }
                        else
                        {
                            AddInsignificantRawCharacter(c, escapeMode, state == QuoteState.Quoted);
                        }

                        break;
                    case QuoteState.Quoted:
                        if (IsQuotationMark(c))
                        {
                            state = QuoteState.Unquoted;
                        }
                        else
                        {
                            AddInsignificantRawCharacter(c, escapeMode, state == QuoteState.Quoted);
                        }

                        break;
                }

                escapeMode = false;
            }

            if (state == QuoteState.Quoted)
            {
                throw new ArgumentException(FieldMessages.FieldFormatUnmatchedQuote);
            }
        }


        private void AddDigitPlaceholder(char c)
        {
            var addition = GenerateSignificantDigitPlaceholder(c);
            _lastDigitPlaceholder = addition;
            if (c == _decimalSep)
            {
                _hasScaling = true;
            }

            _tokens.Add(addition);
        }

        private void AddInsignificantRawCharacter(char c, bool escapeMode, bool inQuotation)
        {
            // An unquoted group separator anywhere is dropped and turns grouping on for the whole
            // integer part, so with ',' as separator "0,0" and "#,##0" both render 1234 as
            // "1,234".
            if (c == _thSep && !inQuotation)
            {
                _hasThousandSeparator = true;
                return;
            }

            // 逃げてないのならここには来ないはず
            if (IsDoubleQuotation(c) && !escapeMode)
            {
                // A backslash before a double quote lets it through as a literal.
                throw new ArgumentException(FieldMessages.FieldFormatUnmatchedDoubleQuote);
            }

            // Literals before any placeholder form the prefix Format writes first, such as '$' in
            // "$0.00".
            if (_lastDigitPlaceholder == null)
            {
                // still not reached digit placeholder
                _noDecimals.Add(GenerateNormalCharacter(c));
                return;
            }

            // Later literals attach to the latest placeholder, so in "0.00kg" the 'k' and 'g'
            // follow the last '0'.
            if (!_afterDecimals.ContainsKey(_lastDigitPlaceholder))
            {
                _afterDecimals[_lastDigitPlaceholder] = new List<FormatElement>();
            }

            _afterDecimals[_lastDigitPlaceholder].Add(GenerateNormalCharacter(c));
        }

        /// <summary>
        /// '+' and '-' become sign elements whose text depends on whether the value is
        /// non-negative; any other character becomes a LiteralSymbol.
        /// </summary>
        private FormatElement GenerateNormalCharacter(char c)
        {
            switch (c)
            {
                case '+':
                    return new PlusMinusSymbol();
                case '-':
                    return new MinusSpaceSymbol();
                default:
                    return new LiteralSymbol(c);
            }
        }

        private DigitPlaceholder GenerateSignificantDigitPlaceholder(char c)
        {
            if (c == _decimalSep)
            {
                _hasScaling = true;
                return new ThrowingSymbol(c);
            }

            switch (c)
            {
                case '0':
                    return new ZeroDigitSymbol();
                case '#':
                    return new HashDigitSymbol();
                case 'x':
                    return new XDigitSymbol();
                default:
                    throw new ArgumentOutOfRangeException(nameof(c));
            }
        }

        /// <summary>
        /// The decimal separator counts only until one has been seen, so with the invariant culture
        /// the second '.' in "0.0.0" becomes a literal after the middle '0'.
        /// </summary>
        private bool IsDigitPlaceholder(char c)
        {
            if (c == _decimalSep)
            {
                return !_hasScaling;
            }

            return DigitPlaceholders.Contains(c);
        }

        private bool IsQuotationMark(char c)
        {
            return c == '\'';
        }

        private bool IsDoubleQuotation(char c)
        {
            return c == '"';
        }
    }
}
