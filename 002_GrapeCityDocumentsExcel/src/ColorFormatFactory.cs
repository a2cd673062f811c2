/*
 * Chooses a formatter for a tree whose top-level element list matches brp.d: it tests elements 0
 * and 2 against two rule pairs in turn and returns bpr, bps or null.
 */
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a solver that identifies unquoted number literals mixed with the color literals.
    /// </summary>
    internal class ColorFormatFactory : FormatFactory
    {
        internal override IFormatter TryCreate(FormatSyntaxTree a, FormatContext b)
        {
            System.Collections.Generic.IReadOnlyList<FormatSection> y = a.d.rm;
            if (PatternMatcher.d(y, brp.d))
            {
                FormatSection c1 = y[0];
                FormatSection c2 = y[2];

                // Both halves of a rule must fit, with sc tested on element 0's children and sd on
                // element 2's. firstRule is tried before secondRule, so bpr wins when both rules
                // fit.
                if (PatternMatcher.b(c1.rm, firstRule.sc) && PatternMatcher.b(c2.rm, firstRule.sd))
                {
                    return new bpr(a, b);
                }

                if (PatternMatcher.b(c1.rm, secondRule.sc) && PatternMatcher.b(c2.rm, secondRule.sd))
                {
                    return new bps(a, b);
                }
            }

            return null;
        }

        private readonly PatternRule firstRule = new brr();
        private readonly PatternRule secondRule = new brs();
    }
}
