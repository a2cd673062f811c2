/*
 * Tests one cell value against one parsed criterion. Matches dispatches on the criterion's runtime
 * type (null, double, string, Regex, bool, CalcError or a reference object) to a type-specific
 * matcher, together with a CompareOperator. Numbers are compared by the sign of the
 * ValueComparer2.f result. Text uses StringCompareHelper.Compare, or wildcard or case-insensitive
 * equality. Logicals rank false below true, and errors follow their enum order. A cell whose kind
 * does not fit the criterion's type usually falls through to a final rule that makes it match only
 * under NotEqualsTo.
 */
namespace GrapeCity.Documents.Excel
{
    using System;
    using System.Text.RegularExpressions;

    internal static class CriteriaMatcher
    {
        /// <summary>
        /// Only the sign of the ValueComparer2.f result is used: zero for EqualsTo, nonzero for
        /// NotEqualsTo, positive for GreaterThan and negative for LessThan. Any operator outside
        /// the six returns false.
        /// </summary>
        public static bool MatchNumber(CompareOperator op, double value, double criteria)
        {
            int i = ValueComparer2.f(value, criteria);
            switch (op)
            {
                case CompareOperator.EqualsTo:
                    {
                        return i == 0;
                    }

                case CompareOperator.NotEqualsTo:
                    {
                        return i != 0;
                    }

                case CompareOperator.GreaterThan:
                    {
                        return i > 0;
                    }

                case CompareOperator.GreaterThanOrEqualsTo:
                    {
                        return i >= 0;
                    }

                case CompareOperator.LessThan:
                    {
                        return i < 0;
                    }

                case CompareOperator.LessThanOrEqualsTo:
                    {
                        return i <= 0;
                    }

                default:
                    {
                        return false;
                    }
            }
        }

        /// <summary>
        /// Lets a text cell satisfy a numeric criterion, but only under EqualsTo. The text must
        /// parse as a number under the given culture, and the parsed number must compare equal.
        /// Every other operator returns false.
        /// </summary>
        public static bool MatchTextAsNumber(CompareOperator op, string text, double criteria, FormatContext culture)
        {
            double number;
            if (op == CompareOperator.EqualsTo && ValueConverter.TryParseNumber(text, out number, culture) && ValueComparer2.f(number, criteria) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both ordering and equality use StringCompareHelper.Compare. Matches reaches this for
        /// ordering operators and for an empty cell, while non-empty equality tests go through
        /// MatchWildcard instead.
        /// </summary>
        public static bool MatchText(CompareOperator op, string text, string criteria)
        {
            switch (op)
            {
                case CompareOperator.EqualsTo:
                    {
                        return StringCompareHelper.Compare(text, criteria) == 0;
                    }

                case CompareOperator.NotEqualsTo:
                    {
                        return StringCompareHelper.Compare(text, criteria) != 0;
                    }

                case CompareOperator.GreaterThan:
                    {
                        return StringCompareHelper.Compare(text, criteria) > 0;
                    }

                case CompareOperator.GreaterThanOrEqualsTo:
                    {
                        return StringCompareHelper.Compare(text, criteria) >= 0;
                    }

                case CompareOperator.LessThan:
                    {
                        return StringCompareHelper.Compare(text, criteria) < 0;
                    }

                case CompareOperator.LessThanOrEqualsTo:
                    {
                        return StringCompareHelper.Compare(text, criteria) <= 0;
                    }

                default:
                    {
                        return false;
                    }
            }
        }

        /// <summary>
        /// false ranks below true. GreaterThan holds only for true against false, and
        /// GreaterThanOrEqualsTo whenever the criterion is false. LessThan holds only for false
        /// against true, and LessThanOrEqualsTo whenever the value is false.
        /// </summary>
        public static bool MatchLogical(CompareOperator op, bool value, bool criteria)
        {
            switch (op)
            {
                case CompareOperator.EqualsTo:
                    {
                        return value == criteria;
                    }

                case CompareOperator.NotEqualsTo:
                    {
                        return value != criteria;
                    }

                case CompareOperator.GreaterThan:
                    {
                        return value && !criteria;
                    }

                case CompareOperator.GreaterThanOrEqualsTo:
                    {
                        return !criteria;
                    }

                case CompareOperator.LessThan:
                    {
                        return !value & criteria;
                    }

                case CompareOperator.LessThanOrEqualsTo:
                    {
                        return !value;
                    }

                default:
                    {
                        return false;
                    }
            }
        }

        /// <summary>
        /// Errors are ordered by the numeric values of the CalcError enum members.
        /// </summary>
        public static bool MatchError(CompareOperator op, CalcError value, CalcError criteria)
        {
            switch (op)
            {
                case CompareOperator.EqualsTo:
                    {
                        return value == criteria;
                    }

                case CompareOperator.NotEqualsTo:
                    {
                        return value != criteria;
                    }

                case CompareOperator.GreaterThan:
                    {
                        return value > criteria;
                    }

                case CompareOperator.GreaterThanOrEqualsTo:
                    {
                        return value >= criteria;
                    }

                case CompareOperator.LessThan:
                    {
                        return value < criteria;
                    }

                case CompareOperator.LessThanOrEqualsTo:
                    {
                        return value <= criteria;
                    }

                default:
                    {
                        return false;
                    }
            }
        }

        /// <summary>
        /// values is passed to the CalcValue accessors and to GetObject, so text and user-defined
        /// objects stored by index can be read. culture is used only when text is parsed as a
        /// number and in wildcard matching.
        /// </summary>
        public static bool Matches(IIndexedValues values, CalcValue value, CompareOperator op, object criteriaValue, FormatContext culture)
        {
            // A null criterion tests for blank cells. EqualsTo matches only empty cells, and every
            // other operator, not just NotEqualsTo, matches only non-empty ones.
            if (criteriaValue == null)
            {
                if (op == CompareOperator.EqualsTo)
                {
                    return value.Kind == CellValueType2.Empty;
                }

                return value.Kind != CellValueType2.Empty;
            }

            // A number criterion matches number cells directly. A text cell can still match under
            // EqualsTo if it parses to the same number. Any other cell falls through to the final
            // return and matches only under NotEqualsTo.
            if (criteriaValue is double)
            {
                if (value.Kind == CellValueType2.Number)
                {
                    return MatchNumber(op, value.Number, (double)criteriaValue);
                }

                if (value.Kind == CellValueType2.Text && op == CompareOperator.EqualsTo && MatchTextAsNumber(op, value.GetText(values), (double)criteriaValue, culture))
                {
                    return true;
                }
            }
            else
            {
                if (criteriaValue is string)
                {
                    // For EqualsTo and NotEqualsTo on a non-empty cell, the ToString of the cell's
                    // object form is compared. This means numbers, logicals and errors can match a
                    // string criterion as well as text can.
                    if (op == CompareOperator.EqualsTo || op == CompareOperator.NotEqualsTo)
                    {
                        if (value.Kind != CellValueType2.Empty)
                        {
                            return MatchWildcard(value.ToObject(values).ToString(), op, criteriaValue, culture);
                        }
                    }

                    // Ordering operators, and equality against an empty cell, compare as text.
                    // Only text, number and empty cells can match here, and an empty cell is
                    // treated as the empty string.
                    return CompareAsText(values, value, op, criteriaValue);
                }

                // A text cell that matches the Regex returns true whatever the operator. Any other
                // cell falls through to the final return.
                if (criteriaValue is Regex)
                {
                    if (value.Kind == CellValueType2.Text && ((Regex)criteriaValue).IsMatch(value.GetText(values)))
                    {
                        return true;
                    }
                }
                else if (criteriaValue is bool)
                {
                    if (value.Kind == CellValueType2.Logical)
                    {
                        return MatchLogical(op, value.Logical, (bool)criteriaValue);
                    }
                }
                else if (criteriaValue is CalcError)
                {
                    if (value.Kind == CellValueType2.Error)
                    {
                        return MatchError(op, value.Error, (CalcError)criteriaValue);
                    }
                }
                else if (FontMetrics.IsReferenceValue(criteriaValue))
                {
                    if (value.RawKind == CellValueType2.UserDefined)
                    {
                        object userValue = values.GetObject(value.UserIndex);
                        if (op == CompareOperator.EqualsTo && userValue == criteriaValue)
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    // An unsupported criterion type throws instead of counting as a non-match.
                    throw new ArgumentException("Invalid criteria value type.", "criteriaValue");
                }
            }

            // Every case that found no direct answer ends here: a mismatch of kind or type counts
            // as a match only for NotEqualsTo.
            return op == CompareOperator.NotEqualsTo;
        }

        /// <summary>
        /// Without wildcard characters, the whole text must equal the pattern, ignoring case under
        /// the invariant culture. With wildcards, TextMatcher.IsMatch decides. Any operator other
        /// than EqualsTo returns the negated result; Matches calls this only with EqualsTo or
        /// NotEqualsTo.
        /// </summary>
        public static bool MatchWildcard(string text, CompareOperator op, object criteria, FormatContext culture)
        {
            bool matched;
            string pattern = Convert.ToString(criteria);
            if (WildcardHelper.HasWildcard(criteria.ToString()))
            {
                matched = TextMatcher.IsMatch(text, pattern, false, true, false, culture);
            }
            else
            {
                matched = string.Equals(text, pattern, StringComparison.InvariantCultureIgnoreCase);
            }

            if (op == CompareOperator.EqualsTo)
            {
                return matched;
            }

            return !matched;
        }

        /// <summary>
        /// The (string) casts rely on Matches having already checked that criteria is a string.
        /// </summary>
        private static bool CompareAsText(IIndexedValues values, CalcValue value, CompareOperator op, object criteria)
        {
            if (value.Kind == CellValueType2.Text)
            {
                return MatchText(op, value.GetText(values), (string)criteria);
            }

            if (value.Kind == CellValueType2.Number)
            {
                return MatchText(op, value.ToObject(values).ToString(), (string)criteria);
            }

            // Logical, error and user-defined cells never match here, whatever the operator.
            return value.Kind == CellValueType2.Empty && MatchText(op, string.Empty, (string)criteria);
        }
    }
}
