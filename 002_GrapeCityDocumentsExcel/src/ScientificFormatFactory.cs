/*
 * Returns a boz when the top-level elements match brp.d and elements 0 and 2 fit brq's two parts;
 * otherwise it returns null.
 */
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a solver that identifies <see cref="boz"/>.
    /// </summary>
    internal class ScientificFormatFactory : FormatFactory
    {
        internal override IFormatter TryCreate(FormatSyntaxTree a, FormatContext b)
        {
            System.Collections.Generic.IReadOnlyList<FormatSection> q = a.d.rm;
            if (PatternMatcher.d(q, brp.d))
            {
                FormatSection s1 = q[0];
                FormatSection s2 = q[2];
                // sc is tested on element 0's children and sd on element 2's, and both must match.
                if (PatternMatcher.b(s1.rm, rule.sc) && PatternMatcher.b(s2.rm, rule.sd))
                {
                    return new boz(a, b);
                }
            }

            return null;
        }
        private readonly PatternRule rule = new brq();
    }
}
