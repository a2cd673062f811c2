/*
 * Wraps a SectionParser in a bpj when the tree has a usable shape; otherwise it returns null.
 */
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a solver that identifies <see cref="bpj"/>.
    /// </summary>
    internal class SectionParserFactory : FormatFactory
    {
        private static SectionParser FindSectionParser(FormatSyntaxTree a, FormatContext b)
        {
            if (a == null)
            {
                return null;
            }

            System.Collections.Generic.IReadOnlyList<FormatSection> r = a.d.rm;

            // A null or empty element list leaves nothing to parse.
            if (r == null || r.Count == 0)
            {
                return null;
            }

            // A leading Section is accepted only as the first of exactly three elements whose
            // third is a Section holding a single At element. In that case only the first
            // section's children are parsed, and any other shape starting with a Section yields
            // null.
            if (r[0].rn == FormatTokenKind.Section)
            {
                if (r.Count == 3)
                {
                    FormatSection c2 = r[2];
                    if (c2.rn == FormatTokenKind.Section && c2.rm != null)
                    {
                        System.Collections.Generic.IReadOnlyList<FormatSection> p = c2.rm;
                        if (p != null && p.Count == 1 && p[0].rn == FormatTokenKind.At)
                        {
                            return SectionParser.a(r[0].rm, a.c, b);
                        }
                    }
                }

                return null;
            }

            // A list that does not start with a Section is parsed whole.
            return SectionParser.a(r, a.c, b);
        }

        internal override IFormatter TryCreate(FormatSyntaxTree a, FormatContext b)
        {
            SectionParser c = FindSectionParser(a, b);
            if (c != null)
            {
                return new bpj(c, a, b);
            }

            return null;
        }
    }
}
