/*
 * Gives a TextFieldHost the paragraph, optional run and fonts it works with during layout. The
 * Word font is taken from the run when one is supplied, or from the paragraph's Mark otherwise.
 * The text font is resolved once from that Word font by EffectColors.ResolveFont, using the run's
 * or the paragraph's context.
 */
using GrapeCity.Documents.Word.Fields;

namespace GrapeCity.Documents.Fields
{
    ///<exclude/>
    internal class TextFieldRunContext : ParagraphElement, IFieldContext
    {
        private readonly TextFieldHost host;
        private readonly RunLayout source;
        private readonly GrapeCity.Documents.Text.Font textFont;
        private readonly GrapeCity.Documents.Word.Font font;
        private readonly ParagraphLayout paragraph;

        internal TextFieldRunContext(TextFieldHost host, RunLayout source)
        {
            this.host = host;
            this.source = source;
            this.paragraph = source.Paragraph;
            this.font = source.Font;
            this.textFont = EffectColors.ResolveFont(source.Context, this.font);
        }

        /// <summary>
        /// Source remains null here; only the paragraph and its Mark font are available.
        /// </summary>
        internal TextFieldRunContext(TextFieldHost host, ParagraphLayout paragraph)
        {
            this.host = host;
            this.paragraph = paragraph;
            this.font = paragraph.Paragraph.Mark.Font;
            this.textFont = EffectColors.ResolveFont(paragraph.Context, this.font);
        }

        public TextFieldHost Host => this.host;

        /// <summary>
        /// Fetched from the host on each read, so it follows the host's current options.
        /// </summary>
        public FieldFormatOptions FormatOptions => this.host.FormatOptions;

        public ParagraphLayout Context => this.paragraph;

        public RunLayout Source => this.source;

        public GrapeCity.Documents.Text.Font TextFont => this.textFont;

        public GrapeCity.Documents.Word.Font Font => this.font;
    }
}
