// The view model's name for a run of a rich text cell value (CellTextElement, PrintRegion: List<RichTextSegment>).
global using RichTextSegment = GrapeCity.Documents.Excel.RichTextRun;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// One run of rich text (a shared string's or a comment's &lt;r&gt;): its text (naq), its
    /// font (nar; null when the run takes the cell's font), and for the rich text of the JSON form
    /// a level (f), a type (g) and child runs (h). Text, Font, Level, Type and
    /// Children are the same fields.
    /// </summary>
    internal sealed class RichTextRun
    {
        public string naq;

        public FontInfo2 nar;

        public int? f;

        public int? g;

        public List<RichTextRun> h;

        public string Text
        {
            get => naq;
            set => naq = value;
        }

        public FontInfo2 Font
        {
            get => nar;
            set => nar = value;
        }

        /// <summary>The run's font as the run-properties (rPr) reader and writer name it.</summary>
        public FontInfo2 RunProperty
        {
            get => nar;
            set => nar = value;
        }

        public FontInfo2 noj
        {
            get => nar;
            set => nar = value;
        }

        public FontInfo2 nas
        {
            get => nar;
            set => nar = value;
        }

        /// <summary>The text and the font under the letters the comment runs use.</summary>
        public string noh
        {
            get => naq;
            set => naq = value;
        }

        public FontInfo2 noi
        {
            get => nar;
            set => nar = value;
        }

        public int? Level
        {
            get => f;
            set => f = value;
        }

        public int? Type
        {
            get => g;
            set => g = value;
        }

        public List<RichTextRun> Children
        {
            get => h;
            set => h = value;
        }

        /// <summary>A copy with its own font and child runs.</summary>
        public RichTextRun a()
        {
            var copy = (RichTextRun)MemberwiseClone();
            copy.nar = nar?.Clone();
            if (h != null)
                copy.h = h.ConvertAll(run => run?.a());
            return copy;
        }

        public RichTextRun Clone() => a();

        /// <summary>Whether the run holds nothing to write: no text, no level or type, no child runs.</summary>
        public bool b()
        {
            return string.IsNullOrEmpty(naq) && !f.HasValue && !g.HasValue && (h == null || h.Count == 0);
        }

        public override string ToString() => naq ?? string.Empty;
    }
}

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// A cell's text as runs of rich text, each with its own font (null: the cell's font), for a
    /// width measure that counts runs (IWidthMeasure.MeasureWidth).
    /// </summary>
    internal sealed class TextRunList : List<RichTextRun>
    {
        public TextRunList()
        {
        }

        public TextRunList(IEnumerable<RichTextRun> runs)
            : base(runs)
        {
        }
    }
}
