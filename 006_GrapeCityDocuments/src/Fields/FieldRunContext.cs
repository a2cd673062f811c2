/*
 * Bundles a FieldHost with the paragraph, run and fonts that a field reads during layout. Both
 * fonts are fixed at construction: from the run when one is given, otherwise from the paragraph's
 * Mark. The text font is then resolved from that font through EffectColors.ResolveFont, using the
 * matching layout context.
 */
using GrapeCity.Documents.Word.Fields;

namespace GrapeCity.Documents.Fields
{
    ///<exclude/>
    internal class FieldRunContext : ParagraphElement, IFieldContext
    {
        private readonly FieldHost host;
        private readonly RunLayout source;
        private readonly GrapeCity.Documents.Text.Font textFont;
        private readonly GrapeCity.Documents.Word.Font font;
        private readonly ParagraphLayout paragraph;

        internal FieldRunContext(FieldHost host, RunLayout source)
        {
            this.host = host;
            this.source = source;
            this.paragraph = source.Paragraph;
            this.font = source.Font;
            this.textFont = EffectColors.ResolveFont(source.Context, this.font);
        }

        /// <summary>
        /// Without a run, Source stays null and the font comes from the paragraph Mark.
        /// </summary>
        internal FieldRunContext(FieldHost host, ParagraphLayout paragraph)
        {
            this.host = host;
            this.paragraph = paragraph;
            this.font = paragraph.Paragraph.Mark.Font;
            this.textFont = EffectColors.ResolveFont(paragraph.Context, this.font);
        }

        public FieldHost Host => this.host;

        /// <summary>
        /// Read through the host on every access rather than captured when constructed.
        /// </summary>
        public FieldFormatOptions FormatOptions => this.host.FormatOptions;

        public ParagraphLayout Context => this.paragraph;

        public RunLayout Source => this.source;

        public GrapeCity.Documents.Text.Font TextFont => this.textFont;

        public GrapeCity.Documents.Word.Font Font => this.font;
    }
}
