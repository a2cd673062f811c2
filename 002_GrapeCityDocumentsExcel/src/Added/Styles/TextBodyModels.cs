using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// The text of a shape or chart element (a:txBody / c:txPr): its body properties (a:bodyPr),
    /// its list style (a:lstStyle) and its paragraphs (a:p) in order.
    /// </summary>
    internal class TextBody
    {
        public BodyProperties BodyProperties;

        public TextListStyle ListStyle;

        public List<ParagraphModel> Paragraphs = new List<ParagraphModel>();

        /// <summary>A copy with its own paragraph list (the paragraphs themselves are shared).</summary>
        public TextBody Clone()
        {
            var copy = (TextBody)MemberwiseClone();
            copy.Paragraphs = Paragraphs == null ? null : new List<ParagraphModel>(Paragraphs);
            return copy;
        }
    }

    /// <summary>
    /// The list style of a text (a:lstStyle): the default paragraph properties (a:defPPr) and
    /// those of the nine outline levels (a:lvl1pPr .. a:lvl9pPr), and its extensions.
    /// </summary>
    internal class TextListStyle
    {
        public ParagraphProperties DefaultParagraphProperties;

        public ParagraphProperties Level1ParagraphProperties;

        public ParagraphProperties Level2ParagraphProperties;

        public ParagraphProperties Level3ParagraphProperties;

        public ParagraphProperties Level4ParagraphProperties;

        public ParagraphProperties Level5ParagraphProperties;

        public ParagraphProperties Level6ParagraphProperties;

        public ParagraphProperties Level7ParagraphProperties;

        public ParagraphProperties Level8ParagraphProperties;

        public ParagraphProperties Level9ParagraphProperties;

        public List<ExtensionModel> ExtensionList;
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>A line break in a paragraph of shape or chart text (a:br), with its run properties (b, a:rPr).</summary>
    internal class TextLineBreak : IParagraphItem
    {
        public fzx b;

        public fzx RunProperties
        {
            get => b;
            set => b = value;
        }
    }
}
