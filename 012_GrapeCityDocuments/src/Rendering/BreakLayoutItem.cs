/*
 * Wraps a Break found inside a run as an inline layout item; the run is kept so callers can reach
 * it, its ParagraphBox and the shared DocumentLayoutContext.
 */
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Rendering
{
	internal class BreakLayoutItem : InlineItem
	{
        private readonly Break breakElement;

        private readonly RunLayout run;

        private readonly BreakType breakKind;

        public Break Break
		{
			get
			{
				return breakElement;
			}
		}

        public DocumentLayoutContext Section
		{
			get
			{
				return run.Context;
			}
		}

        public ParagraphBox Format
		{
			get
			{
				return run.Paragraph;
			}
		}

        public RunLayout Paragraph
		{
			get
			{
				return run;
			}
		}

        public BreakType BreakKind
		{
			get
			{
				return breakKind;
			}
		}

        internal BreakLayoutItem(Break breakElement, RunLayout run)
		{
            this.breakElement = breakElement;
            this.run = run;
            // PageCursor compares this value with BreakType.Page to decide whether a section's
            // first content opens a new page.
            breakKind = breakElement.Type;
        }
    }
}
