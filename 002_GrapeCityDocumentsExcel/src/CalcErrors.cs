/*
 * Converts between CalcError values and their sheet error texts such as "#DIV/0!", in both
 * directions, and marks some errors as transient. GetErrorText maps each value to its text. Both
 * TryParse methods first require a leading '#' and then share MatchErrorText, which groups
 * candidates by their fourth character before doing one case-insensitive full comparison. The
 * class keeps no state, so its methods can be called in any order.
 */
using System;

namespace GrapeCity.Documents.Excel
{
    internal static partial class CalcErrors
    {
        /// <summary>
        /// Returns the sheet text for an error. None gives an empty string. A member without its
        /// own case, such as Busy, falls to the default and yields the enum member's name through
        /// ToString; MatchErrorText has no text that reads it back.
        /// </summary>
        public static string GetErrorText(CalcError error)
        {
            switch (error)
            {
                case CalcError.None:
                    return string.Empty;
                case CalcError.Null:
                    return "#NULL!";
                case CalcError.Div0:
                    return "#DIV/0!";
                case CalcError.Value:
                    return "#VALUE!";
                case CalcError.Ref:
                    return "#REF!";
                case CalcError.Name:
                    return "#NAME?";
                case CalcError.Num:
                    return "#NUM!";
                case CalcError.NA:
                    return "#N/A";
                case CalcError.GettingData:
                    return "#GETTING_DATA";
                case CalcError.Spill:
                    return "#SPILL!";
                case CalcError.Calc:
                    return "#CALC!";
                case CalcError.Connect:
                    return "#CONNECT!";
                case CalcError.Blocked:
                    return "#BLOCKED!";
                default:
                    return error.ToString();
            }
        }

        /// <summary>
        /// Takes a string and requires a leading '#'. Null, empty or other input yields None and
        /// false without reaching the matcher. Matching ignores case, so "#div/0!" parses as Div0,
        /// but leading or trailing spaces make it fail.
        /// </summary>
        public static bool TryParseErrorText(string text, out CalcError error)
        {
            if (string.IsNullOrEmpty(text) || text[0] != '#')
            {
                error = CalcError.None;
                return false;
            }

            return MatchErrorText(text.AsSpan(), out error);
        }

        private static bool MatchErrorText(ReadOnlySpan<char> text, out CalcError error)
        {
            // Four characters is the shortest accepted text ("#N/A"). This check also guarantees
            // that text[3] below exists.
            if (text.Length < 4)
            {
                error = CalcError.None;
                return false;
            }

            // The fourth character splits the candidates into small groups, so at most three full
            // comparisons run. For example, "#NUM!" has 'M' there and is tried against "#NAME?"
            // and then "#NUM!". Both letter cases are listed because the full comparison that
            // follows ignores case.
            switch (text[3])
            {
                case 'L':
                case 'l':

                    if (text.Equals("#NULL!".AsSpan(), StringComparison.OrdinalIgnoreCase))
                    {
                        error = CalcError.Null;
                        return true;
                    }

                    if (text.Equals("#VALUE!".AsSpan(), StringComparison.OrdinalIgnoreCase))
                    {
                        error = CalcError.Value;
                        return true;
                    }

                    if (text.Equals("#CALC!".AsSpan(), StringComparison.OrdinalIgnoreCase))
                    {
                        error = CalcError.Calc;
                        return true;
                    }

                    break;

                case 'V':
                case 'v':
                    if (text.Equals("#DIV/0!".AsSpan(), StringComparison.OrdinalIgnoreCase))
                    {
                        error = CalcError.Div0;
                        return true;
                    }

                    break;

                case 'F':
                case 'f':
                    if (text.Equals("#REF!".AsSpan(), StringComparison.OrdinalIgnoreCase))
                    {
                        error = CalcError.Ref;
                        return true;
                    }

                    break;

                case 'M':
                case 'm':
                    if (text.Equals("#NAME?".AsSpan(), StringComparison.OrdinalIgnoreCase))
                    {
                        error = CalcError.Name;
                        return true;
                    }

                    if (text.Equals("#NUM!".AsSpan(), StringComparison.OrdinalIgnoreCase))
                    {
                        error = CalcError.Num;
                        return true;
                    }

                    break;

                case 'A':
                case 'a':
                    if (text.Equals("#N/A".AsSpan(), StringComparison.OrdinalIgnoreCase))
                    {
                        error = CalcError.NA;
                        return true;
                    }

                    break;

                case 'T':
                case 't':
                    if (text.Equals("#GETTING_DATA".AsSpan(), StringComparison.OrdinalIgnoreCase))
                    {
                        error = CalcError.GettingData;
                        return true;
                    }

                    break;

                case 'I':
                case 'i':
                    if (text.Equals("#SPILL!".AsSpan(), StringComparison.OrdinalIgnoreCase))
                    {
                        error = CalcError.Spill;
                        return true;
                    }

                    break;

                case 'N':
                case 'n':
                    if (text.Equals("#CONNECT!".AsSpan(), StringComparison.OrdinalIgnoreCase))
                    {
                        error = CalcError.Connect;
                        return true;
                    }

                    break;

                case 'O':
                case 'o':
                    if (text.Equals("#BLOCKED!".AsSpan(), StringComparison.OrdinalIgnoreCase))
                    {
                        error = CalcError.Blocked;
                        return true;
                    }

                    break;
            }

            // Reached when the fourth character picks no group, or when no text in the chosen
            // group matches in full.
            error = CalcError.None;
            return false;
        }

        /// <summary>
        /// Span counterpart of TryParseErrorText. An empty span fails the length test before
        /// text[0] is read, and a span holding only "#" then fails the four-character check in the
        /// matcher.
        /// </summary>
        public static bool TryParseErrorSpan(ReadOnlySpan<char> text, out CalcError error)
        {
            if (text.Length < 1 || text[0] != '#')
            {
                error = CalcError.None;
                return false;
            }

            return MatchErrorText(text, out error);
        }

        /// <summary>
        /// True only for Spill, Calc, Busy, Connect and Blocked; every other value, None included,
        /// gives false.
        /// </summary>
        public static bool IsTransient(CalcError error)
        {
            if (error == CalcError.Spill || error == CalcError.Calc || error == CalcError.Busy ||
                error == CalcError.Connect || error == CalcError.Blocked)
            {
                return true;
            }

            return false;
        }
    }
}
