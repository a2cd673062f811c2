namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A piece of a shape's text: the whole text of a text frame, one of its paragraphs or one run
    /// of a paragraph. Its text, its font, which of the three it is, and the pieces it is made of
    /// (Count and the indexer give its parts: a frame's paragraphs, a paragraph's runs).
    /// </summary>
    public interface ITextRange
    {
        /// <summary>The text of the range.</summary>
        string Text { get; set; }

        /// <summary>The font of the range's text.</summary>
        IFontFormat Font { get; }

        /// <summary>Whether the range is a frame's whole text, a paragraph or a run.</summary>
        TextRangeType Type { get; }

        /// <summary>The number of parts the range is made of.</summary>
        int Count { get; }

        /// <summary>A part of the range by position.</summary>
        ITextRange this[int index] { get; }

        /// <summary>The paragraphs of the range.</summary>
        ITextRange Paragraphs { get; }

        /// <summary>The runs of the range.</summary>
        ITextRange Runs { get; }
    }

    /// <summary>What a text range covers: the whole text of a frame (the default), a paragraph or a run.</summary>
    public enum TextRangeType
    {
        All = 0,

        Paragraph = 1,

        Run = 2
    }
}
