using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A span of a number format code: where it starts (c) and how many characters it takes (d).
    /// </summary>
    internal readonly struct SyntaxToken
    {
        public readonly int c;

        public readonly int d;

        public SyntaxToken(int start, int length)
        {
            c = start;
            d = length;
        }

        public int Start => c;

        public int Length => d;

        /// <summary>The index of the span's last character.</summary>
        public int LastIndex => c + d - 1;

        public override string ToString() => $"[{c}, {d}]";
    }

    /// <summary>The kinds of the tokens and nodes of a parsed number format code.</summary>
    internal enum FormatTokenKind
    {
        Section,
        Semicolon,
        Condition,
        Color,
        GlobalizationTag,
        DbNumber,
        LocalizedCurrency,
        ZeroSequence,
        SharpSequence,
        QuestionMarkSequence,
        CommaSequence,
        Dot,
        Percentage,
        ExplicitConstant,
        ImplicitConstant,
        EscapeChar,
        EscapeSpace,
        Fill,
        At,
    }

    /// <summary>How long a token a pattern element takes: a fixed number of characters, or any.</summary>
    internal enum TokenRepeat
    {
        Variable = 0,
        One = 1,
        Two = 2,
        Five = 5,
    }

    /// <summary>
    /// One element of a token pattern: a token kind and the length of its token. A bare kind takes
    /// a token of any length.
    /// </summary>
    internal readonly struct IPatternElement
    {
        public readonly FormatTokenKind Kind;

        public readonly TokenRepeat Repeat;

        public IPatternElement(FormatTokenKind kind, TokenRepeat repeat)
        {
            Kind = kind;
            Repeat = repeat;
        }

        public static implicit operator IPatternElement(FormatTokenKind kind)
        {
            return new IPatternElement(kind, TokenRepeat.Variable);
        }

        /// <summary>Whether the node is of the kind, with a token of the length asked.</summary>
        public bool Matches(FormatSection node)
        {
            return node != null && node.rn == Kind && (Repeat == TokenRepeat.Variable || node.a.d == (int)Repeat);
        }
    }

    /// <summary>A sequence of pattern elements that a list of nodes must match one by one.</summary>
    internal sealed class PatternSequence
    {
        public readonly IPatternElement[] Elements;

        public PatternSequence(IPatternElement[] elements)
        {
            Elements = elements ?? new IPatternElement[0];
        }

        public static implicit operator PatternSequence(IPatternElement[] elements)
        {
            return new PatternSequence(elements);
        }

        public int Count => Elements.Length;
    }

    /// <summary>The shapes of one kind of section (any of sb) a fast formatter takes.</summary>
    internal abstract class PatternTemplate
    {
        public PatternSequence[] sb = new PatternSequence[0];
    }

    /// <summary>
    /// The shapes of a two-section code a fast formatter takes: the first section must match one
    /// of sc, the second one of sd.
    /// </summary>
    internal abstract class PatternRule
    {
        public PatternSequence[] sc = new PatternSequence[0];

        public PatternSequence[] sd = new PatternSequence[0];
    }

    /// <summary>Matches lists of format nodes against token patterns.</summary>
    internal static class PatternMatcher
    {
        /// <summary>Whether the nodes match the sequence element by element, with none left over.</summary>
        public static bool d(IReadOnlyList<FormatSection> nodes, PatternSequence pattern)
        {
            if (nodes == null || pattern == null || nodes.Count != pattern.Count)
                return false;
            for (int i = 0; i < nodes.Count; i++)
            {
                if (!pattern.Elements[i].Matches(nodes[i]))
                    return false;
            }
            return true;
        }

        /// <summary>Whether the nodes match any of the sequences.</summary>
        public static bool b(IReadOnlyList<FormatSection> nodes, PatternSequence[] patterns)
        {
            if (patterns == null)
                return false;
            foreach (PatternSequence pattern in patterns)
            {
                if (d(nodes, pattern))
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A node of a parsed number format code: its kind (rn, Cat), the span of the code it covers
    /// (a, Range) and, for a section, its tokens (rm).
    /// </summary>
    internal sealed class FormatSection
    {
        public readonly FormatTokenKind rn;

        public readonly SyntaxToken a;

        public readonly IReadOnlyList<FormatSection> rm;

        public FormatSection(FormatTokenKind kind, SyntaxToken range, IReadOnlyList<FormatSection> children = null)
        {
            rn = kind;
            a = range;
            rm = children;
        }

        public FormatTokenKind Cat => rn;

        public SyntaxToken Range => a;
    }

    /// <summary>A parsed number format code: the code (c) and its root node (d), whose children are the sections and semicolons.</summary>
    internal sealed class FormatSyntaxTree
    {
        public readonly string c;

        public readonly FormatSection d;

        public FormatSyntaxTree(string code, FormatSection root)
        {
            c = code;
            d = root;
        }
    }

    /// <summary>Which section of its code a number format section is (the negative one shows no minus sign of its own).</summary>
    internal sealed class FormatCulture
    {
        public FormatCulture(bool isNegativeSection)
        {
            IsNegativeSection = isNegativeSection;
        }

        public bool IsNegativeSection { get; }
    }

    /// <summary>
    /// The base of the formatters of one section of a number format code: the section's nodes,
    /// the code, and which section it is.
    /// </summary>
    internal abstract class NumberFormatBase
    {
        protected NumberFormatBase(IReadOnlyList<FormatSection> items, string formatString, FormatCulture loc)
        {
            Items = items;
            FormatString = formatString;
            NumberFormat = loc ?? new FormatCulture(false);
        }

        public IReadOnlyList<FormatSection> Items { get; }

        public string FormatString { get; }

        public FormatCulture NumberFormat { get; }

        /// <summary>Whether the formatter writes digits alone (no dates, fractions or exponents).</summary>
        public virtual bool IsSimple => false;

        public abstract string Format(double value);

        public abstract string Format(double value, out ColorName? foreColor);

        public abstract IReadOnlyList<FormattedSection> GetSections(double value);

        /// <summary>The sections of a value, split at the fill character (before it Positive, after it Negative).</summary>
        public virtual FormatResult GetSplitSections(double value)
        {
            return new FormatResult { Positive = new List<FormattedSection>(GetSections(value)) };
        }

        /// <summary>The colour the section gives a number.</summary>
        public virtual ColorName? GetColor(double value)
        {
            Format(value, out ColorName? color);
            return color;
        }

        /// <summary>The colour the section gives a text (none unless a formatter says).</summary>
        public virtual ColorName? GetColor(string value) => null;
    }
}
