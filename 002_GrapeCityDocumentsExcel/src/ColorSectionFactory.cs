/*
 * Picks one of four formatters for a tree of two sections separated by a semicolon, where the
 * second section has more than one element and begins with a color. The first element of the first
 * section decides which pair of rules applies: a sharp sequence leads to the sharp rules, and
 * anything else leads to the digit rules. In each pair, rule 1 is tried before rule 2, and null is
 * returned when no rule fits.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a solver that identifies color literals.
    /// </summary>
    internal class ColorSectionFactory : FormatFactory
    {
        internal override IFormatter TryCreate(FormatSyntaxTree a, FormatContext b)
        {
            System.Collections.Generic.IReadOnlyList<FormatSection> s = a.d.rm;
            if (PatternMatcher.d(s, tokenPattern))
            {
                FormatSection x = s[0];
                FormatSection c2 = s[2];
                System.Collections.Generic.IReadOnlyList<FormatSection> z = x.rm;
                System.Collections.Generic.IReadOnlyList<FormatSection> y = c2.rm;

                // y.Count > 1 is checked before y[0] is read, and it requires at least one element
                // after the color.
                if (y.Count > 1 && y[0].rn == FormatTokenKind.Color)
                {
                    if (z[0].rn == FormatTokenKind.SharpSequence)
                    {
                        if (PatternMatcher.b(z, sharpRule1.sc) && PatternMatcher.b(y, sharpRule1.sd))
                        {
                            return new NegativeColorNumberFormat(a, b);
                        }

                        if (PatternMatcher.b(z, sharpRule2.sc) && PatternMatcher.b(y, sharpRule2.sd))
                        {
                            return new bpq(a, b);
                        }
                    }
                    else
                    {
                        if (PatternMatcher.b(z, digitRule1.sc) && PatternMatcher.b(y, digitRule1.sd))
                        {
                            return new bpt(a, b);
                        }

                        if (PatternMatcher.b(z, digitRule2.sc) && PatternMatcher.b(y, digitRule2.sd))
                        {
                            return new bpp(a, b);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// This pattern is matched against the top-level list only; the children of elements 0 and
        /// 2 are tested afterwards.
        /// </summary>
        private readonly PatternSequence tokenPattern = new IPatternElement[] { FormatTokenKind.Section, FormatTokenKind.Semicolon, FormatTokenKind.Section };
        private readonly PatternRule digitRule2 = new brt();
        private readonly PatternRule sharpRule2 = new bru();
        private readonly PatternRule digitRule1 = new brv();
        private readonly PatternRule sharpRule1 = new brw();
    }
}
