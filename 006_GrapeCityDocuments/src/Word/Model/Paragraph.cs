using System;
using System.Linq;
using DocumentFormat.OpenXml;
using GrapeCity.Documents.Word.OpenXmlSchema;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// A paragraph.
    /// </summary>
    public partial class Paragraph : ContentObject
    {
        internal static readonly ContentFactory<Paragraph> Factory =
            new ContentFactory<Paragraph>(e => e is W.Paragraph, (d, e) => new Paragraph(d, e));

        internal Paragraph(DocumentBase document, OpenXmlElement element)
            : base(document, element)
        {
        }

        public override ContentKind Kind => ContentKind.Paragraph;

        internal W.Paragraph ParagraphElement => (W.Paragraph)Element;

        /// <summary>
        /// Returns the paragraph's text: tabs as '\t', line breaks as '\n'.
        /// </summary>
        public string GetText() => ContentWalker.GetText(Element);

        /// <summary>
        /// Gets or sets the paragraph style; null is the document's default paragraph style.
        /// </summary>
        public Style Style
        {
            get => Document.Styles.FindById(ParagraphElement.ParagraphProperties?.ParagraphStyleId?.Val?.Value, StyleType.Paragraph);
            set
            {
                if (value == null)
                {
                    ParagraphElement.ParagraphProperties?.ParagraphStyleId?.Remove();
                }
                else
                {
                    var pPr = Properties(true);
                    if (pPr.ParagraphStyleId == null)
                        pPr.ParagraphStyleId = new W.ParagraphStyleId();
                    pPr.ParagraphStyleId.Val = value.Id;
                }
                Document.Touch();
            }
        }

        /// <summary>
        /// Gets the paragraph's direct formatting.
        /// </summary>
        public ParagraphFormat Format => new ParagraphFormat(Document, () => Properties(false), () => Properties(true),
            () => Document.Styles.ParagraphChain(StyleId));

        /// <summary>
        /// Gets the list the paragraph is in (set on it or by its style), and its level.
        /// </summary>
        public ListFormat ListFormat => Format.ListFormat;

        /// <summary>
        /// Gets whether the paragraph has direct formatting.
        /// </summary>
        public bool HasFormatting => ParagraphElement.ParagraphProperties?.ChildElements.Any(c => !(c is W.ParagraphStyleId)) == true;

        /// <summary>
        /// Gets the formatting of the paragraph mark.
        /// </summary>
        public Font MarkFont => new Font(Document, () => ParagraphElement.ParagraphProperties?.ParagraphMarkRunProperties,
            MarkProperties, () => Document.Styles.RunChain(null, StyleId));

        internal string StyleId => ParagraphElement.ParagraphProperties?.ParagraphStyleId?.Val?.Value;

        /// <summary>
        /// Gets whether the paragraph mark has run properties of its own.
        /// </summary>
        public bool HasMarkFormatting => ParagraphElement.ParagraphProperties?.ParagraphMarkRunProperties?.HasChildren == true;

        /// <summary>
        /// Gets the next paragraph of the same story, or null.
        /// </summary>
        public Paragraph Next
        {
            get
            {
                var root = StoryRoot();
                var all = new Range(Document, root).Paragraphs;
                return all.SkipWhile(p => !p.Equals(this)).Skip(1).FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets the previous paragraph of the same story, or null.
        /// </summary>
        public Paragraph Previous
        {
            get
            {
                var root = StoryRoot();
                return new Range(Document, root).Paragraphs.TakeWhile(p => !p.Equals(this)).LastOrDefault();
            }
        }

        /// <summary>
        /// Adds a run holding the text at the end of the paragraph.
        /// </summary>
        public Run AddRun(string text = null) => GetRange().Runs.Add(text);

        /// <summary>
        /// Adds a run of the character style, holding the text, at the end of the paragraph.
        /// </summary>
        public Run AddRun(string text, Style style) => GetRange().Runs.Add(text, style);

        /// <summary>
        /// Removes the paragraph. A section break the paragraph held moves to the paragraph before.
        /// </summary>
        public override void Delete()
        {
            var sectPr = ParagraphElement.ParagraphProperties?.SectionProperties;
            if (sectPr != null && Element.PreviousSibling() is W.Paragraph previous)
            {
                sectPr.Remove();
                if (previous.ParagraphProperties == null)
                    previous.PrependChild(new W.ParagraphProperties());
                previous.ParagraphProperties.SectionProperties = sectPr;
            }
            base.Delete();
        }

        private OpenXmlCompositeElement MarkProperties()
        {
            var pPr = Properties(true);
            if (pPr.ParagraphMarkRunProperties == null)
                pPr.ParagraphMarkRunProperties = new W.ParagraphMarkRunProperties();
            return pPr.ParagraphMarkRunProperties;
        }

        internal W.ParagraphProperties Properties(bool create)
        {
            var pPr = ParagraphElement.ParagraphProperties;
            if (pPr == null && create)
                pPr = ParagraphElement.PrependChild(new W.ParagraphProperties());
            return pPr;
        }

        private OpenXmlElement StoryRoot()
        {
            OpenXmlElement story = Element;
            for (var p = Element.Parent; p != null; p = p.Parent)
            {
                if (p is W.Body || p is W.Header || p is W.Footer || p is W.TextBoxContent || p is W.Footnote || p is W.Endnote || p is W.Comment)
                    return p;
                story = p;
            }
            return story;
        }

        /// <summary>
        /// A new paragraph element holding one run of the text.
        /// </summary>
        internal static W.Paragraph NewElement(string text, Style style)
        {
            var p = new W.Paragraph();
            if (style != null)
                p.AppendChild(new W.ParagraphProperties(new W.ParagraphStyleId { Val = style.Id }));
            if (text != null)
                p.AppendChild(Run.NewElement(text, null));
            return p;
        }
    }

    /// <summary>
    /// The paragraphs of a range.
    /// </summary>
    public class ParagraphCollection : ContentObjectCollection<Paragraph>
    {
        internal ParagraphCollection(Range range)
            : base(range, Paragraph.Factory)
        {
        }

        /// <summary>
        /// Adds a paragraph holding the text at the end of the range.
        /// </summary>
        public Paragraph Add(string text = null) => Insert(text, null, InsertLocation.End);

        /// <summary>
        /// Adds a paragraph of the style, holding the text, at the end of the range.
        /// </summary>
        public Paragraph Add(string text, Style style) => Insert(text, style, InsertLocation.End);

        /// <summary>
        /// Inserts a paragraph holding the text at the start or the end of the range.
        /// </summary>
        public Paragraph Insert(string text, InsertLocation location) => Insert(text, null, location);

        /// <summary>
        /// Inserts a paragraph of the style, holding the text, at the start or the end of the range.
        /// </summary>
        public Paragraph Insert(string text, Style style, InsertLocation location)
        {
            var element = Paragraph.NewElement(text, style);
            Range.InsertBlock(element, location);
            return new Paragraph(Range.Document, element);
        }
    }

    /// <summary>
    /// A run: text of one formatting.
    /// </summary>
    public class Run : ContentObject
    {
        internal static readonly ContentFactory<Run> Factory =
            new ContentFactory<Run>(e => e is W.Run, (d, e) => new Run(d, e));

        internal Run(DocumentBase document, OpenXmlElement element)
            : base(document, element)
        {
        }

        public override ContentKind Kind => ContentKind.Run;

        internal W.Run RunElement => (W.Run)Element;

        /// <summary>
        /// Gets or sets the run's text. Setting it replaces the run's text elements, tabs and
        /// breaks by one text element.
        /// </summary>
        public string Text
        {
            get => ContentWalker.GetText(Element);
            set
            {
                foreach (var c in Element.ChildElements.Where(c => c is W.Text || c is W.TabChar || c is W.Break || c is W.CarriageReturn).ToList())
                    c.Remove();
                Element.AppendChild(ContentWalker.NewText(value));
                Document.Touch();
            }
        }

        /// <summary>
        /// Gets the run's direct character formatting.
        /// </summary>
        public Font Font => new Font(Document, () => RunElement.RunProperties, () => Properties(),
            () => Document.Styles.RunChain(RunElement.RunProperties?.RunStyle?.Val?.Value,
                ContentWalker.Ancestor<W.Paragraph>(Element)?.ParagraphProperties?.ParagraphStyleId?.Val?.Value));

        /// <summary>
        /// Gets whether the run has direct formatting.
        /// </summary>
        public bool HasFormatting => RunElement.RunProperties?.ChildElements.Any(c => !(c is W.RunStyle)) == true;

        /// <summary>
        /// Gets or sets the run's character style; null is none.
        /// </summary>
        public Style Style
        {
            get => Document.Styles.FindById(RunElement.RunProperties?.RunStyle?.Val?.Value, StyleType.Character);
            set
            {
                if (value == null)
                {
                    RunElement.RunProperties?.RunStyle?.Remove();
                }
                else
                {
                    var rPr = Properties();
                    if (rPr.RunStyle == null)
                        rPr.RunStyle = new W.RunStyle();
                    rPr.RunStyle.Val = value.Id;
                }
                Document.Touch();
            }
        }

        /// <summary>
        /// Adds text at the end of the run.
        /// </summary>
        public Text AddText(string text)
        {
            var t = ContentWalker.NewText(text);
            Element.AppendChild(t);
            Document.Touch();
            return new Text(Document, t);
        }

        /// <summary>
        /// Adds a break (a line break unless said otherwise) at the end of the run.
        /// </summary>
        public Break AddBreak(BreakType type = BreakType.TextWrapping)
        {
            var br = new W.Break();
            if (type == BreakType.Page)
                br.Type = W.BreakValues.Page;
            else if (type == BreakType.Column)
                br.Type = W.BreakValues.Column;
            Element.AppendChild(br);
            Document.Touch();
            return new Break(Document, br);
        }

        private W.RunProperties Properties()
        {
            var rPr = RunElement.RunProperties;
            if (rPr == null)
                rPr = RunElement.PrependChild(new W.RunProperties());
            return rPr;
        }

        internal static W.Run NewElement(string text, Style style)
        {
            var r = new W.Run();
            if (style != null)
                r.AppendChild(new W.RunProperties(new W.RunStyle { Val = style.Id }));
            if (text != null)
                r.AppendChild(ContentWalker.NewText(text));
            return r;
        }
    }

    /// <summary>
    /// The runs of a range.
    /// </summary>
    public class RunCollection : ContentObjectCollection<Run>
    {
        internal RunCollection(Range range)
            : base(range, Run.Factory)
        {
        }

        /// <summary>
        /// Adds a run holding the text at the end of the range.
        /// </summary>
        public Run Add(string text = null) => Insert(text, null, InsertLocation.End);

        /// <summary>
        /// Adds a run of the character style, holding the text, at the end of the range.
        /// </summary>
        public Run Add(string text, Style style) => Insert(text, style, InsertLocation.End);

        /// <summary>
        /// Inserts a run holding the text at the start or the end of the range.
        /// </summary>
        public Run Insert(string text, InsertLocation location) => Insert(text, null, location);

        /// <summary>
        /// Inserts a run of the character style, holding the text, at the start or the end of the range.
        /// </summary>
        public Run Insert(string text, Style style, InsertLocation location)
        {
            var element = Run.NewElement(text ?? string.Empty, style);
            Range.InsertInline(element, location);
            return new Run(Range.Document, element);
        }
    }

    /// <summary>
    /// A piece of text in a run.
    /// </summary>
    public class Text : ContentObject
    {
        internal static readonly ContentFactory<Text> Factory =
            new ContentFactory<Text>(e => e is W.Text, (d, e) => new Text(d, e));

        internal Text(DocumentBase document, OpenXmlElement element)
            : base(document, element)
        {
        }

        public override ContentKind Kind => ContentKind.Text;

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public string Value
        {
            get => ((W.Text)Element).Text;
            set
            {
                var t = (W.Text)Element;
                t.Text = value ?? string.Empty;
                ContentWalker.SetPreserve(t);
                Document.Touch();
            }
        }

        /// <summary>
        /// Gets or sets whether leading and trailing spaces are kept.
        /// </summary>
        public bool PreserveSpace
        {
            get => ((W.Text)Element).Space?.Value == SpaceProcessingModeValues.Preserve;
            set => ((W.Text)Element).Space = value ? new EnumValue<SpaceProcessingModeValues>(SpaceProcessingModeValues.Preserve) : null;
        }
    }

    /// <summary>
    /// The text elements of a range.
    /// </summary>
    public class TextCollection : ContentObjectCollection<Text>
    {
        internal TextCollection(Range range)
            : base(range, Text.Factory)
        {
        }
    }
}
