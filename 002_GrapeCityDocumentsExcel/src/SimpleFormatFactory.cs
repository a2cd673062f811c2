/*
 * Returns a bpb when the tree's top-level elements match brd's template, and null otherwise; the
 * template is created once for each factory.
 */
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a solver that identifies <see cref="bpb"/>.
    /// </summary>
    internal class SimpleFormatFactory : FormatFactory
    {
        internal override IFormatter TryCreate(FormatSyntaxTree a, FormatContext b)
        {
            System.Collections.Generic.IReadOnlyList<FormatSection> t = a.d.rm;
            if (PatternMatcher.b(t, template.sb))
            {
                return new bpb(a, b);
            }

            return null;
        }

        private readonly PatternTemplate template = new brd();
    }
}
