using System;

namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// Properties of each code point of a laid out text: line breaking, grapheme and word
    /// boundaries, white space, width class and vertical orientation.
    /// </summary>
    [Flags]
    public enum CodePointFlags
    {
        None = 0,
        /// <summary>A line may break before the code point.</summary>
        CanBreak = 1 << 0,
        /// <summary>A line must break before the code point.</summary>
        MustBreak = 1 << 1,
        /// <summary>The code point starts a grapheme cluster.</summary>
        GraphemeStart = 1 << 2,
        /// <summary>The code point starts a word.</summary>
        WordStart = 1 << 3,
        Whitespace = 1 << 4,
        /// <summary>White space that is not drawn (at the end of a line, or a control character).</summary>
        HiddenWhitespace = 1 << 5,
        Tabulation = 1 << 6,
        /// <summary>The code point stands for an inline object.</summary>
        InlineObject = 1 << 7,
        /// <summary>U+2028: a line break that does not end the paragraph.</summary>
        LineSeparator = 1 << 8,
        /// <summary>The code point stays on the line of the next one.</summary>
        KeepWithNext = 1 << 9,
        /// <summary>An East Asian character.</summary>
        EastAsian = 1 << 10,
        /// <summary>East Asian wide or full-width.</summary>
        Wide = 1 << 11,
        /// <summary>East Asian narrow or half-width.</summary>
        Narrow = 1 << 12,
        /// <summary>Neither wide nor narrow (East Asian width neutral or ambiguous).</summary>
        NeutralWidth = 1 << 13,
        /// <summary>Turned sideways in vertical text.</summary>
        Sideways = 1 << 14,
        /// <summary>Upright in vertical text when its glyph is transformed.</summary>
        UprightIfTransformed = 1 << 15,
        /// <summary>An Arabic letter (joining applies).</summary>
        Arabic = 1 << 16,
        /// <summary>An emoji or other extended pictographic character.</summary>
        ExtendedPictographic = 1 << 17,
    }
}
