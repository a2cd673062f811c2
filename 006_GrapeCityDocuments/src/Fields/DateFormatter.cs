/*
 * Formats a DateTime with a date/time picture by scanning the picture once and replacing
 * recognised tokens with parts of the date. TokenProcessor walks the text: single quotes toggle a
 * literal mode and are dropped. Outside quotes, TokenExtractor finds either the case-insensitive
 * text "AM/PM" or the longest run of one repeated letter that names a DateTimeToken. Convert turns
 * each token into text and handles only hour, minute, second, numeric month and AM/PM tokens,
 * throwing for the rest. Execute catches any exception and returns either the result text or the
 * error message as the second item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace GrapeCity.Documents.Fields
{
    internal class DateFormatter
    {
        /// <summary>
        /// List of currently supported tokens.
        /// </summary>
        public enum DateTimeToken
        {
            /// <summary>
            /// Member names are the literal token texts and TokenExtractor builds its lookup sets
            /// from them, so a name made of one letter repeated up to four times becomes
            /// recognisable, though Convert must also handle it.
            /// </summary>
            aaa,
            A,
            bb,
            bbbb,
            BB,
            BBBB,
            d,
            dd,
            ddd,
            dddd,
            D,
            DD,
            DDD,
            DDDD,
            e,
            ee,
            E,
            EE,
            g,
            gg,
            ggg,
            G,
            GG,
            M,
            MM,
            MMM,
            MMMM,
            m,
            mm,
            n,
            nn,
            O,
            w,
            W,
            y,
            yy,
            yyyy,
            Y,
            YY,
            YYYY,
            ว,
            วว,
            ววว,
            วววว,
            ด,
            ดด,
            ดดด,
            ดดดด,
            ปป,
            ปปปป,
            h,
            hh,
            H,
            HH,
            s,
            ss,
            S,
            SS,
            /// <summary>
            /// Never matched by its name, since names must be one repeated letter; Extract returns
            /// it directly when the picture holds "AM/PM".
            /// </summary>
            AMPM
        }

        private readonly TokenProcessor _processor;
        private readonly DateTime _dateTime;
        private readonly string _text;
        private readonly CultureInfo _cultureInfo;

        public DateFormatter(DateTime dateTime, string text, CultureInfo cultureInfo)
        {
            _dateTime = dateTime;
            _text = text;
            _cultureInfo = cultureInfo;

            // Convert is passed as the callback, so the processor only locates tokens and this
            // class decides their text.
            _processor = new TokenProcessor(Convert);
        }

        public (string, string) Execute()
        {
            try
            {
                // Any exception ends formatting, including the NotSupportedException from Convert
                // for a token such as "MMM"; the message is then the second item and the first is
                // null.
                var text = _processor.Execute(_text);
                return (text, null);
            }
            catch (Exception ex)
            {
                return (null, ex.Message);
            }
        }

        private string Convert(DateTimeToken token)
        {
            switch (token)
            {
                case DateTimeToken.H: return _dateTime.Hour.ToString();
                // "d2" pads to at least two digits, so hour 7 gives "07".
                case DateTimeToken.HH: return _dateTime.Hour.ToString("d2");
                // Maps 24-hour to 12-hour time: 0 becomes 12, 13 to 23 become 1 to 11, and 1 to 12
                // are kept, so 15:00 gives "3" and, under hh, "03".
                case DateTimeToken.h:
                    var h = _dateTime.Hour;
                    if (h > 12)
                    {
                        h -= 12;
                    }
                    else if (h == 0)
                    {
                        h = 12;
                    }
                    return h.ToString();
                case DateTimeToken.hh:
                    var hh = _dateTime.Hour;
                    if (hh > 12)
                    {
                        hh -= 12;
                    }
                    else if (hh == 0)
                    {
                        hh = 12;
                    }
                    return hh.ToString("d2");
                case DateTimeToken.M: return _dateTime.Month.ToString();
                case DateTimeToken.MM: return _dateTime.Month.ToString("d2");
                case DateTimeToken.m: return _dateTime.Minute.ToString();
                case DateTimeToken.mm: return _dateTime.Minute.ToString("d2");
                case DateTimeToken.s:
                // Upper- and lower-case second tokens produce the same value.
                case DateTimeToken.S: return _dateTime.Second.ToString();
                case DateTimeToken.ss:
                case DateTimeToken.SS: return _dateTime.Second.ToString("d2");
                case DateTimeToken.AMPM:
                    // The marker is the fixed text "AM" or "PM" whatever the culture, with noon
                    // (hour 12) counted as PM.
                    if (_dateTime.Hour >= 12)
                    {
                        return "PM";
                    }
                    else
                    {
                        return "AM";
                    }
                // Every other token, including all day and year tokens, ends here.
                default:
                    throw new NotSupportedException($"Token {token} not yet supported.");
            }
        }

        private class TokenProcessor
        {
            private readonly Func<DateTimeToken, string> _convertFunc;
            private readonly char quote = '\'';

            public TokenProcessor(Func<DateTimeToken, string> convertFunc)
            {
                _convertFunc = convertFunc;
            }

            public string Execute(string text)
            {
                // A fresh state per call keeps quote mode and output separate between calls.
                var parserResult = new ParseState();

                var length = text.Length;

                for (int i = 0; i < length;)
                {
                    var @char = text[i];

                    // A quote only toggles literal mode and is not copied, so at 14:05 the picture
                    // "hh:mm 'at' H" gives "02:05 at 14"; a doubled quote toggles twice and yields
                    // nothing.
                    if (IsQuote(@char, ref i, parserResult))
                    {
                        continue;
                    }

                    // Process returns how many characters it consumed: 1 for a copied character,
                    // otherwise the token length.
                    i += Process(text.AsSpan(i), parserResult);
                }

                return parserResult.Result.ToString();
            }

            private int Process(ReadOnlySpan<char> text, ParseState result)
            {
                var context = new ParseContext { Result = result };

                var @char = text[0];

                // Inside quotes no token is looked up, so letters such as h or M are copied as
                // they are.
                if (context.Result.InsideQuotes)
                {
                    return ProcessChar(@char, ref context);
                }

                var (inc, token) = dateTimeTokenExtractor.Extract(text);

                // A length of 0 means no token starts here; the token value returned with it is
                // ignored.
                if (inc == 0)
                {
                    return ProcessChar(@char, ref context);
                }

                context.Result.Result.Append(_convertFunc(token));

                return inc;
            }

            private bool IsQuote(char @char, ref int i, ParseState result)
            {
                if (@char != quote)
                {
                    return false;
                }

                i += 1;

                result.InsideQuotes ^= true;
                return true;
            }

            /// <summary>
            /// One shared extractor serves every processor, and each Extract call overwrites its
            /// buffer field.
            /// </summary>
            private static TokenExtractor dateTimeTokenExtractor = new TokenExtractor();

            private static int ProcessChar(char @char, ref ParseContext context)
            {
                context.Result.Result.Append(@char);
                return 1;
            }

            public class TokenExtractor
            {
                /// <summary>
                /// Longest member name; candidate lengths are tried from here down to 1.
                /// </summary>
                private const int MaxTokenLength = 4;
                /// <summary>
                /// Stores hashes of the member names; Extract checks a candidate's hash here before
                /// parsing it by name.
                /// </summary>
                private static readonly HashSet<int> validTokens;
                /// <summary>
                /// First characters of all member names, so most characters are rejected before any
                /// slicing.
                /// </summary>
                private static readonly HashSet<char> tokenStartChars;

                private const string AMPM = "AM/PM";

                static TokenExtractor()
                {
                    (validTokens, tokenStartChars) = GetValidTokens(typeof(DateTimeToken));
                }

                public (int, DateTimeToken) Extract(ReadOnlySpan<char> text)
                {
                    var first = text[0];

                    if (!tokenStartChars.Contains(first))
                    {
                        return (0, DateTimeToken.A);
                    }

                    // The buffer is filled with the first character, so only a run of that one
                    // character can match; for "MMM:" the candidate "MMM:" fails and "MMM" is then
                    // found.
                    var args = arr.AsSpan();
                    args.Fill(first);

                    // "AM/PM" has mixed characters and is matched separately, without regard to
                    // case; "am/pm" also matches. It is tried before the single-letter "A".
                    if (TryReadAmPmToken(text))
                    {
                        return (AMPM.Length, DateTimeToken.AMPM);
                    }

                    // Longest first, so "MMMMM" is read as "MMMM" then "M", and "hh" is never
                    // split into two "h" tokens.
                    for (int length = Math.Min(MaxTokenLength, text.Length); length != 0; length--)
                    {
                        var item = text.Slice(0, length);

                        if (args.Slice(0, length).SequenceEqual(item) && validTokens.Contains(GetHash(item)))
                        {
                            // The candidate text equals a member name, so parsing it by name gives
                            // that member.
                            var value = (DateTimeToken)Enum.Parse(typeof(DateTimeToken), item.ToString());
                            return (item.Length, value);
                        }
                    }

                    // A start character without a matching run, such as "aa" when only "aaa" is a
                    // member name, falls through to no token.
                    return (0, DateTimeToken.A);
                }

                private static bool TryReadAmPmToken(ReadOnlySpan<char> text)
                {
                    // Shorter remaining text cannot hold the five characters of "AM/PM".
                    if (text.Length < AMPM.Length)
                    {
                        return false;
                    }

                    var span = text.Slice(0, AMPM.Length);

                    if (span.Length != AMPM.Length)
                    {
                        return false;
                    }

                    return span.Equals(AMPM.AsSpan(), StringComparison.OrdinalIgnoreCase);
                }

                private static int GetHash(ReadOnlySpan<char> text)
                {
                    // Characters are combined in order starting from 0; member names at startup
                    // and candidates in Extract go through this same routine, so both sides agree.
                    var hash = 0;
                    foreach (var @char in text)
                    {
                        hash = HashCombiner.Combine(hash, @char);
                    }
                    return hash;
                }
                
                private char[] arr = new char[MaxTokenLength];

                private static (HashSet<int> validTokens, HashSet<char> tokenStartChars) GetValidTokens(Type target)
                {
                    var validTokens = new HashSet<int>();
                    var tokenStartChars = new HashSet<char>();

                    foreach (object value in Enum.GetValues(target))
                    {
                        var text = value.ToString();

                        validTokens.Add(GetHash(text.AsSpan()));

                        // Enum member names are never empty, so the first character always exists.
                        tokenStartChars.Add(text[0]);
                    }

                    return (validTokens, tokenStartChars);
                }
            }

            private class ParseState
            {
                public bool InsideQuotes;
                /// <summary>
                /// Collects the formatted output that Execute returns.
                /// </summary>
                public StringBuilder Result = new StringBuilder();
            }

            [StructLayout(LayoutKind.Auto)]
            private struct ParseContext
            {
                public ParseState Result;
            }
        }
    }
}
