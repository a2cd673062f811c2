using System;
using System.Collections.Generic;
using System.Text;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>How the text of a text frame is placed across it: as laid out, or centred as a block.</summary>
    public enum HorizontalAnchor
    {
        None,
        Center,
    }

    /// <summary>Where the text of a text frame stands in it from top to bottom.</summary>
    public enum VerticalAnchor
    {
        Top,
        Middle,
        Bottom,
    }

    /// <summary>
    /// A piece of the text of a shape or chart element (ITextRange): the whole text (its parts are
    /// the paragraphs), a paragraph (its parts are the runs) or a run (a text in one font). Each has
    /// its font: a run's font inherits from its paragraph's, a paragraph's from the whole text's.
    /// </summary>
    internal class TextRangeFormatter : ITextRange
    {
        /// <summary>The run's own font (not inherited from its paragraph).</summary>
        internal FontImpl OwnFont => this.font;

        private readonly object host;

        private readonly TextRangeType type;

        private readonly TextRangeFormatter container;

        private readonly List<TextRangeFormatter> parts = new List<TextRangeFormatter>();

        private readonly FontImpl font;

        private FontImpl endParagraphFont;

        private string text = string.Empty;

        /// <summary>A range of a kind, inside a container range (null for the whole text), with a font under the given parent font.</summary>
        public TextRangeFormatter(object host, TextRangeType type, TextRangeFormatter container, FontImpl parentFont)
        {
            this.host = host;
            this.type = type;
            this.container = container;
            this.font = new FontImpl(host, parentFont, null);
        }

        public TextRangeType Type => this.type;

        /// <summary>The range this one is part of (the paragraph of a run, the whole text of a paragraph), or null.</summary>
        public TextRangeFormatter Container => this.container;

        public IFontFormat Font => this.font;

        /// <summary>The font of the paragraph's end (what a new run at the end takes), made on first use.</summary>
        public IFontFormat EndParagraphFont
        {
            get
            {
                if (this.type != TextRangeType.Paragraph)
                {
                    return null;
                }
                if (this.endParagraphFont == null)
                {
                    this.endParagraphFont = new FontImpl(this.host, this.font, null);
                }
                return this.endParagraphFont;
            }
        }

        public int Count => this.parts.Count;

        public ITextRange this[int index] => this.parts[index];

        /// <summary>The paragraphs: the whole text for itself, the whole text around a paragraph or run.</summary>
        public ITextRange Paragraphs
        {
            get
            {
                switch (this.type)
                {
                    case TextRangeType.All:
                        return this;
                    case TextRangeType.Paragraph:
                        return this.container ?? this;
                    default:
                        return this.container != null ? this.container.Paragraphs : this;
                }
            }
        }

        /// <summary>The runs: a paragraph's own, the paragraph's of a run, the first paragraph's of the whole text.</summary>
        public ITextRange Runs
        {
            get
            {
                switch (this.type)
                {
                    case TextRangeType.Paragraph:
                        return this;
                    case TextRangeType.Run:
                        return this.container ?? this;
                    default:
                        return this.parts.Count > 0 ? this.parts[0] : null;
                }
            }
        }

        /// <summary>The text: a run's own, a paragraph's runs one after another, the paragraphs one a line.</summary>
        public string Text
        {
            get
            {
                switch (this.type)
                {
                    case TextRangeType.Run:
                        return this.text;
                    case TextRangeType.Paragraph:
                        StringBuilder runs = new StringBuilder();
                        foreach (TextRangeFormatter run in this.parts)
                        {
                            runs.Append(run.text);
                        }
                        return runs.ToString();
                    default:
                        StringBuilder lines = new StringBuilder();
                        for (int i = 0; i < this.parts.Count; i++)
                        {
                            if (i > 0)
                            {
                                lines.Append('\n');
                            }
                            lines.Append(this.parts[i].Text);
                        }
                        return lines.ToString();
                }
            }
            set
            {
                string value2 = value ?? string.Empty;
                switch (this.type)
                {
                    case TextRangeType.Run:
                        this.text = value2;
                        break;
                    case TextRangeType.Paragraph:
                        this.parts.Clear();
                        this.AddRun(value2, -1);
                        break;
                    default:
                        this.parts.Clear();
                        foreach (string line in value2.Split('\n'))
                        {
                            this.AddParagraph(line.TrimEnd('\r'), -1);
                        }
                        break;
                }
            }
        }

        /// <summary>Adds a paragraph of a text (one run) to the whole text at a position (-1: at the end).</summary>
        public TextRangeFormatter AddParagraph(string paragraphText, int index)
        {
            TextRangeFormatter paragraph = new TextRangeFormatter(this.host, TextRangeType.Paragraph, this, this.font);
            paragraph.AddRun(paragraphText ?? string.Empty, -1);
            this.parts.Insert(index < 0 || index > this.parts.Count ? this.parts.Count : index, paragraph);
            return paragraph;
        }

        /// <summary>Adds a paragraph to the whole text (the readable name of c).</summary>
        public TextRangeFormatter Add(string paragraphText, int index)
        {
            return this.AddParagraph(paragraphText, index);
        }

        /// <summary>Inserts a run of a text into a paragraph at a position (-1: at the end) and gives it.</summary>
        public TextRangeFormatter InsertRun(string runText, int index)
        {
            return this.AddRun(runText ?? string.Empty, index);
        }

        /// <summary>Inserts a run into a paragraph (the readable name of d).</summary>
        public TextRangeFormatter Insert(string runText, int index)
        {
            return this.InsertRun(runText, index);
        }

        private TextRangeFormatter AddRun(string runText, int index)
        {
            TextRangeFormatter run = new TextRangeFormatter(this.host, TextRangeType.Run, this, this.font);
            run.text = runText;
            this.parts.Insert(index < 0 || index > this.parts.Count ? this.parts.Count : index, run);
            return run;
        }

        /// <summary>Removes all the parts (the text becomes empty).</summary>
        internal void Clear()
        {
            this.parts.Clear();
            this.text = string.Empty;
        }
    }

    /// <summary>
    /// The text body of a shape's or chart element's text frame: its paragraphs (a, also
    /// Paragraphs, with the frame's font), its text, the formula a shape's text follows, the
    /// rotation and direction of its body, and the chart text model it was loaded from
    /// (LoadFromModel) and is saved to (ToModel).
    /// </summary>
    internal class FormatBlock
    {
        private readonly object host;

        private readonly TextRangeFormatter paragraphs;

        private SeriesText source;

        private string formula;

        private object linkedCell;

        /// <summary>A text body of a shape, chart or sheet (host) whose font inherits from the given font.</summary>
        public FormatBlock(object host, FontImpl parentFont)
        {
            this.host = host;
            this.paragraphs = new TextRangeFormatter(host, TextRangeType.All, null, parentFont);
        }

        /// <summary>The paragraphs (the whole text as a range).</summary>
        public TextRangeFormatter a => this.paragraphs;

        public TextRangeFormatter Paragraphs => this.paragraphs;

        /// <summary>The text, one paragraph a line; empty when there is none.</summary>
        public string Text
        {
            get { return this.paragraphs.Text; }
            set { this.paragraphs.Text = value; }
        }

        /// <summary>Replaces the whole text.</summary>
        public void SetText(string text)
        {
            this.paragraphs.Clear();
            if (!string.IsNullOrEmpty(text))
            {
                this.paragraphs.Text = text;
            }
        }

        /// <summary>Replaces the whole text (the readable name of f).</summary>
        public void UpdateText(string text)
        {
            this.SetText(text);
        }

        /// <summary>
        /// Makes the text follow a formula (without its '='), whose cell is given: the text shown is
        /// the cell's until the link is dropped.
        /// </summary>
        public void LinkFormula(string formulaText, object cell)
        {
            this.formula = formulaText;
            this.linkedCell = cell;
        }

        /// <summary>The formula the text follows, or null.</summary>
        public string Formula => this.formula;

        /// <summary>The cell the formula points at, or null.</summary>
        public object LinkedCell => this.linkedCell;

        /// <summary>The rotation of the text body, in degrees.</summary>
        public int Rotation { get; set; }

        /// <summary>The direction of the text.</summary>
        public TextDirection Direction { get; set; }

        /// <summary>Whether the text is a number format that shows percentages (its code ends in a percent sign).</summary>
        public bool IsPercentFormat
        {
            get
            {
                string code = this.Text;
                return !string.IsNullOrEmpty(code) && code.TrimEnd().EndsWith("%", StringComparison.Ordinal);
            }
        }

        /// <summary>The point of the text's string reference whose text is shown, when the text comes from one point.</summary>
        public uint? ShownPointIndex { get; set; }

        /// <summary>Loads the text of a chart element: the body's rotation and direction, and the text of its string reference.</summary>
        public void LoadFromModel(SeriesText model, ICultureProvider context)
        {
            this.source = model;
            if (model == null)
            {
                return;
            }
            BodyProperties body = model.e != null ? model.e.BodyProperties : null;
            if (body != null)
            {
                if (body.Rotation.HasValue)
                {
                    this.Rotation = body.Rotation.Value / 60000;
                }
                if (body.Vertical.HasValue)
                {
                    this.Direction = ToDirection(body.Vertical.Value);
                }
            }
            if (model.d != null)
            {
                this.formula = model.d.d;
                if (model.d.e != null && model.d.e.e.Count > 0)
                {
                    StringPoint point = model.d.e.e[0];
                    this.ShownPointIndex = point.d;
                    this.Text = point.c;
                }
            }
        }

        /// <summary>The text of the chart element to write: the loaded model (or a copy) with the body's rotation and direction.</summary>
        public SeriesText ToModel(ICultureProvider context, bool clone)
        {
            SeriesText model = this.source == null ? new SeriesText() : (clone ? this.source : this.source.a());
            if (model.e == null)
            {
                model.e = new TextPropertiesModel();
            }
            if (model.e.BodyProperties == null)
            {
                model.e.BodyProperties = new BodyProperties();
            }
            model.e.BodyProperties.Rotation = this.Rotation * 60000;
            model.e.BodyProperties.Vertical = ToVertical(this.Direction);
            if (this.formula != null && model.d == null)
            {
                model.d = new StringReference { d = this.formula };
            }
            return model;
        }

        private static TextDirection ToDirection(TextDirection3 vertical)
        {
            switch (vertical)
            {
                case TextDirection3.vert:
                case TextDirection3.eaVert:
                    return TextDirection.Rotate90;
                case TextDirection3.vert270:
                    return TextDirection.Rotate270;
                case TextDirection3.wordArtVert:
                case TextDirection3.wordArtVertRtl:
                    return TextDirection.Stacked;
                default:
                    return TextDirection.Horizontal;
            }
        }

        private static TextDirection3 ToVertical(TextDirection direction)
        {
            switch (direction)
            {
                case TextDirection.Rotate90:
                case TextDirection.Vertical:
                    return TextDirection3.vert;
                case TextDirection.Rotate270:
                    return TextDirection3.vert270;
                case TextDirection.Stacked:
                    return TextDirection3.wordArtVert;
                default:
                    return TextDirection3.horz;
            }
        }
    }

    /// <summary>
    /// The text frame of a chart element or a comment (ITextFrame): its text body (e, also Body),
    /// its margins in points (f: still the defaults), its anchors and direction. Its font inherits
    /// from the font it is made under (a chart's plot area font).
    /// </summary>
    internal class TextFrame : ITextFrame, FormatConverter<IList<RichTextRun>>
    {
        private const float DefaultMarginX = 7.2f;

        private const float DefaultMarginY = 3.6f;

        private readonly object container;

        private FormatBlock body;

        private float marginLeft = DefaultMarginX;

        private float marginTop = DefaultMarginY;

        private float marginRight = DefaultMarginX;

        private float marginBottom = DefaultMarginY;

        private bool defaultMargins = true;

        private CellReference? linkedReference;

        /// <summary>A text frame of a chart, shape or comment (container) whose font inherits from parentFont, loaded from model when given.</summary>
        public TextFrame(object container, FontImpl parentFont, SeriesText model)
        {
            this.container = container;
            this.body = new FormatBlock(container, parentFont);
            if (model != null)
            {
                this.body.LoadFromModel(model, null);
            }
        }

        /// <summary>The chart, shape or comment the frame belongs to.</summary>
        public object Container => this.container;

        /// <summary>The text body.</summary>
        public FormatBlock e
        {
            get { return this.body; }
            set { this.body = value ?? new FormatBlock(this.container, null); }
        }

        public FormatBlock Body => this.body;

        /// <summary>Whether the margins are still the defaults (none was set).</summary>
        public bool f => this.defaultMargins;

        public bool UsesDefaultMargins => this.defaultMargins;

        public ITextRange TextRange => this.body.a;

        public TextDirection Direction
        {
            get { return this.body.Direction; }
            set { this.body.Direction = value; }
        }

        public HorizontalAnchor HorizontalAnchor { get; set; }

        public VerticalAnchor VerticalAnchor { get; set; }

        public float MarginLeft
        {
            get { return this.marginLeft; }
            set { this.marginLeft = value; this.defaultMargins = false; }
        }

        public float MarginTop
        {
            get { return this.marginTop; }
            set { this.marginTop = value; this.defaultMargins = false; }
        }

        public float MarginRight
        {
            get { return this.marginRight; }
            set { this.marginRight = value; this.defaultMargins = false; }
        }

        public float MarginBottom
        {
            get { return this.marginBottom; }
            set { this.marginBottom = value; this.defaultMargins = false; }
        }

        /// <summary>Loads the text of the frame (the body's text, rotation and direction, and its insets as margins).</summary>
        public void LoadFromModel(SeriesText model, ICultureProvider context)
        {
            this.body.LoadFromModel(model, context);
            BodyProperties props = model != null && model.e != null ? model.e.BodyProperties : null;
            if (props == null)
            {
                return;
            }
            if (props.LeftInset.HasValue)
            {
                this.MarginLeft = (float)FontMetrics.EmuToPoints(props.LeftInset.Value);
            }
            if (props.TopInset.HasValue)
            {
                this.MarginTop = (float)FontMetrics.EmuToPoints(props.TopInset.Value);
            }
            if (props.RightInset.HasValue)
            {
                this.MarginRight = (float)FontMetrics.EmuToPoints(props.RightInset.Value);
            }
            if (props.BottomInset.HasValue)
            {
                this.MarginBottom = (float)FontMetrics.EmuToPoints(props.BottomInset.Value);
            }
            if (props.Anchor.HasValue)
            {
                this.VerticalAnchor = props.Anchor.Value == ParagraphAlign.ctr ? VerticalAnchor.Middle
                    : (props.Anchor.Value == ParagraphAlign.b ? VerticalAnchor.Bottom : VerticalAnchor.Top);
            }
            if (props.AnchorCenter.HasValue)
            {
                this.HorizontalAnchor = props.AnchorCenter.Value ? HorizontalAnchor.Center : HorizontalAnchor.None;
            }
        }

        /// <summary>
        /// Takes the rich text of a comment as the frame's text: each run becomes a run of the
        /// current paragraph in its font, and a line break in a run's text starts a new paragraph.
        /// </summary>
        public void ApplyModel(IList<RichTextRun> runs, ICultureProvider context)
        {
            this.body.SetText(null);
            if (runs == null)
            {
                return;
            }
            TextRangeFormatter paragraph = null;
            foreach (RichTextRun run in runs)
            {
                string[] lines = (run.Text ?? string.Empty).Split('\n');
                for (int i = 0; i < lines.Length; i++)
                {
                    if (paragraph == null || i > 0)
                    {
                        paragraph = this.body.a.AddParagraph(string.Empty, -1);
                        paragraph.Clear();
                    }
                    if (lines[i].Length == 0)
                    {
                        continue;
                    }
                    TextRangeFormatter part = paragraph.InsertRun(lines[i].TrimEnd('\r'), -1);
                    if (run.Font != null)
                    {
                        part.OwnFont.ApplyModel(run.Font, context);
                    }
                }
            }
        }

        /// <summary>The frame's text as comment rich text: one run a text run, a line break ending each paragraph but the last.</summary>
        public IList<RichTextRun> BuildModel(ICultureProvider context, bool reuse = true)
        {
            List<RichTextRun> runs = new List<RichTextRun>();
            TextRangeFormatter all = this.body.a;
            for (int p = 0; p < all.Count; p++)
            {
                ITextRange paragraph = all[p];
                for (int r = 0; r < paragraph.Count; r++)
                {
                    TextRangeFormatter run = (TextRangeFormatter)paragraph[r];
                    string text = run.Text;
                    if (r == paragraph.Count - 1 && p < all.Count - 1)
                    {
                        text += "\n";
                    }
                    runs.Add(new RichTextRun { Text = text, Font = run.OwnFont.BuildModel(context, reuse) });
                }
                if (paragraph.Count == 0 && p < all.Count - 1)
                {
                    runs.Add(new RichTextRun { Text = "\n" });
                }
            }
            return runs;
        }

        /// <summary>Makes the frame's text follow a cell (a shape's text linked to a cell while the workbook calculates).</summary>
        public void LinkToCell(CellReference reference)
        {
            this.linkedReference = reference;
        }

        /// <summary>The cell the text follows, if any.</summary>
        public CellReference? LinkedReference => this.linkedReference;
    }

    /// <summary>The text frame of a drawing shape: a text frame whose host is the shape (its theme font and colours are the shape's sheet's).</summary>
    internal class TextFrameAdapter : TextFrame
    {
        public TextFrameAdapter(Shape2 shape, FontImpl parentFont, SeriesText model)
            : base(shape, parentFont, model)
        {
        }
    }
}
