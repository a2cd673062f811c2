/*
 * Matches the top-level elements against brc's template. On a match, it picks
 * ExtendedLiteralTextFormat for five or more elements and LiteralTextFormat for fewer.
 */
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a solver that identifies <see cref="LiteralTextFormat"/> and <see cref="ExtendedLiteralTextFormat"/>.
    /// </summary>
    internal class TextFormatFactory : FormatFactory
    {
        internal override IFormatter TryCreate(FormatSyntaxTree a, FormatContext b)
        {
            System.Collections.Generic.IReadOnlyList<FormatSection> r = a.d.rm;
            int c = r.Count;

            if (PatternMatcher.b(r, template.sb))
            {
                // Each constructor accepts only its own counts, 5 to 7 or 2 to 4, and throws
                // NotSupportedException for others.
                if (c >= 5)
                {
                    return new ExtendedLiteralTextFormat(a, b);
                }

                return new LiteralTextFormat(a, b);
            }

            return null;
        }

        private readonly PatternTemplate template = new brc();
    }
}
