/*
 * Returns bpa or boy for a tree of two semicolon-separated sections when three things hold: the
 * second section starts with a color, that section has further elements, and the first section has
 * a sharp sequence as its second element. Otherwise it returns null.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a solver that parses constant strings mixed with color literals.
    /// </summary>
    internal class ColorTextSectionFactory : FormatFactory
    {
        internal override IFormatter TryCreate(FormatSyntaxTree a, FormatContext b)
        {
            System.Collections.Generic.IReadOnlyList<FormatSection> u = a.d.rm;
            if (PatternMatcher.d(u, tokenPattern))
            {
                FormatSection c1 = u[0];
                FormatSection c2 = u[2];
                System.Collections.Generic.IReadOnlyList<FormatSection> v = c1.rm;
                IReadOnlyList<FormatSection> w = c2.rm;

                if (w.Count > 1 && w[0].rn == FormatTokenKind.Color)
                {
                    // Checking v.Count > 1 first keeps v[1] within range.
                    if (v.Count > 1 && v[1].rn == FormatTokenKind.SharpSequence)
                    {
                        // Once v fits sharpRule.sc, plainRule is never consulted; if w then fails
                        // sharpRule.sd, the method falls through to null.
                        if (PatternMatcher.b(v, sharpRule.sc))
                        {
                            if (PatternMatcher.b(w, sharpRule.sd))
                            {
                                return new bpa(a, b);
                            }
                        }
                        else if (PatternMatcher.b(v, plainRule.sc) && PatternMatcher.b(w, plainRule.sd))
                        {
                            return new boy(a, b);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// This is the same three-element top-level shape that ColorSectionFactory matches.
        /// </summary>
        private readonly PatternSequence tokenPattern = new IPatternElement[] { FormatTokenKind.Section, FormatTokenKind.Semicolon, FormatTokenKind.Section };
        private readonly PatternRule plainRule = new brx();
        private readonly PatternRule sharpRule = new bry();
    }
}
