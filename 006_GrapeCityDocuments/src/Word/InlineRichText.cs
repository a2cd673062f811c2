using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Fields;
using GrapeCity.Documents.Word.DataObject;
using GrapeCity.Documents.Word.Fields;
using GrapeCity.Documents.Word.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// Represents a fragment of inline rich text.
    /// </summary>
    public class InlineRichText
    {
        internal InlineRichText(DocumentBase document) : this(document, null)
        {
        }

        /// <summary>
        /// The body starts as one paragraph, and its Start and End are pinned to that paragraph's
        /// markers. All content lives inside that paragraph.
        /// </summary>
        internal InlineRichText(DocumentBase document, string text)
        {
            _body = new Body(document, BodyType.RichText, this);
            var paragraph = _body.Paragraphs.Add();
            _body.Start = paragraph.Start;
            _body.End = paragraph.End;

            if (text != null)
                paragraph.AddRun(text);
        }

        internal InlineRichText(InlineRichText source) : this(source.ContentBody.Document)
        {
            AppendRichText(source);
        }

        /// <summary>
        /// Gets or sets the visible text displayed in the content control.
        /// </summary>
        public string Text
        {
            get => ContentRange.Text;
            set
            {
                // Setting Text replaces all content with a single unstyled run, so any existing
                // formatting is lost.
                Clear();
                Runs.Add(value);
            }
        }

        /// <summary>
        /// Returns a <see cref="RunCollection"/> object that represents all the <see cref="Run"/> objects in the content control.
        /// </summary>
        public RunCollection Runs => _body.Runs;

        /// <summary>
        /// Returns a <see cref="TextCollection"/> object that represents all the <see cref="Text"/> objects in the hyperlink.
        /// </summary>
        public TextCollection Texts => _body.Texts;

        /// <summary>
        /// Returns a <see cref="SimpleFieldCollection"/> object that represents all the <see cref="SimpleField"/> objects in the InlineRichText.
        /// </summary>
        public SimpleFieldCollection SimpleFields => _body.SimpleFields;

        /// <summary>
        /// Returns a <see cref="ComplexFieldCollection"/> object that represents all the <see cref="ComplexField"/> objects in the InlineRichText.
        /// </summary>
        public ComplexFieldCollection ComplexFields => _body.ComplexFields;

        /// <summary>
        /// Returns a <see cref="HyperlinkCollection"/> object that represents all the hyperlinks in the hyperlink.
        /// </summary>
        public HyperlinkCollection Hyperlinks => _body.Hyperlinks;

        /// <summary>
        /// Returns a <see cref="ContentControlCollection"/> object that represents all the <see cref="ContentControl"/> objects in the hyperlink.
        /// </summary>
        public ContentControlCollection ContentControls => _body.ContentControls;

        /// <summary>
        /// Returns a <see cref="BidirectionalOverrideCollection"/> object that represents all the <see cref="BidirectionalOverride"/> objects in the hyperlink.
        /// </summary>
        public BidirectionalOverrideCollection BidirectionalOverrides => _body.BidirectionalOverrides;

        /// <summary>
        /// Returns a <see cref="OMath"/> object that represents all the <see cref="OMathParagraph"/> objects in the hyperlink.
        /// </summary>
        public OMathParagraphCollection OMathParagraphs => _body.OMathParagraphs;

        /// <summary>
        /// Returns a <see cref="OMath"/> object that represents all the <see cref="OMath"/> objects in the hyperlink.
        /// </summary>
        public OMathCollection OMaths => _body.OMaths;

        /// <summary>
        /// Returns a <see cref="OMathStructCollection"/> object that represents all the <see cref="OMathStruct"/> objects in the hyperlink.
        /// </summary>
        public OMathStructCollection OMathStructs => _body.OMathStructs;

        /// <summary>
        /// Returns a <see cref="OMath"/> object that represents all the <see cref="OMathElement"/> objects in the hyperlink.
        /// </summary>
        public OMathElementCollection OMathElements => _body.OMathElements;

        /// <summary>
        /// Returns a <see cref="OMath"/> object that represents all the <see cref="OMathMatrixRow"/> objects in the hyperlink.
        /// </summary>
        public OMathMatrixRowCollection OMathMatrixRows => _body.OMathMatrixRows;

        /// <summary>
        /// Gets a collection representing all pictures in the hyperlink.
        /// </summary>
        /// <remarks>
        /// Doesn't include pictures in <see cref="Shape"/> objects.
        /// </remarks>
        public PictureCollection Pictures => _body.Pictures;

        /// <summary>
        /// Gets a collection representing all shapes in the hyperlink.
        /// </summary>
        public ShapeCollection Shapes => _body.Shapes;

        /// <summary>
        /// Gets a collection representing all shapes in the hyperlink.
        /// </summary>
        public GroupShapeCollection GroupShapes => _body.GroupShapes;

        /// <summary>
        /// Gets a collection representing all shapes in the hyperlink.
        /// </summary>
        public CanvasShapeCollection CanvasShapes => _body.CanvasShapes;

        /// <summary>
        /// Gets a collection representing all shapes in the hyperlink.
        /// </summary>
        public InkShapeCollection InkShapes => _body.InkShapes;

        /// <summary>
        /// Gets a collection representing all shapes in the hyperlink.
        /// </summary>
        public TextFrameCollection TextFrames => _body.TextFrames;

        /// <summary>
        /// Gets a collection representing all shapes in the hyperlink.
        /// </summary>
        public ContentObjectCollection<ShapeBase> GetDrawings() => _body.GetDrawings();


        /// <summary>
        /// Gets a value indicating whether the rich text has no content.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                var range = ContentRange;
                // Start equal to End means the body has no content between its markers.
                if (range.Start == range.End) return true;
                return range.IsTextEmpty(ContentCheck.Any);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the rich text consists of plain text only.
        /// </summary>
        public bool IsPlainText
        {
            get
            {
                // Any drawing or formatted run disqualifies plain text, which AppendRichText
                // relies on before merging text directly.
                if (GetDrawings().Count > 0) return false;
                foreach (var run in Runs)
                {
                    if (run.IsFormatted) return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Removes all content.
        /// </summary>
        public void Clear()
        {
            // Clears only the first paragraph. This covers all content, because the constructor
            // creates exactly one paragraph.
            _body.Paragraphs.First.GetRange().Clear();
        }

        // 内部作为 body
        private Body _body;
        internal Body ContentBody => _body;
        /// <summary>
        /// When nothing lies between the markers, End itself is the range end. Otherwise the last
        /// element before End is used, which excludes the paragraph's closing marker.
        /// </summary>
        internal RangeBase ContentRange => _body.End == _body.Start.Next
            ? new Range(_body, _body.Start.Next, _body.End)
            : new Range(_body, _body.Start.Next, _body.End.Previous);

        // 判断最后的部分是否能通过 Text 的追加来表示行内文本了
        internal bool EndsWithText
        {
            get
            {
                // The content is checked from the end: the element before End must close a run,
                // and the one before that must be a Text.
                var end = ContentBody.End.Previous;

                if (end.Content.ObjectKind != ContentKind.Run)
                {
                    return false;
                }

                var start = end.Previous;
                return start.Content.ObjectKind == ContentKind.Text;
            }
        }

        internal void AppendText(string text)
        {
            if (string.IsNullOrEmpty(text)) return;

            // Extending the last Text keeps that run's formatting and avoids adding a new run for
            // every append.
            if (EndsWithText)
            {
                // Text 的情况下，可以直接拼接
                Texts.Last.Value += text;
            }
            else
            {
                Runs.Add(text);
            }
        }

        internal void AppendRichText(InlineRichText other)
        {
            // Empty content is skipped, so no empty runs are copied.
            if (other.IsEmpty)
                return;

            // 可以直接拼接文本的情况
            if (EndsWithText)
            {
                // Text is merged directly only when the source has no formatting to preserve;
                // otherwise the source range is copied with its formatting.
                if (other.IsPlainText)
                {
                    AppendText(other.Text);
                    return;
                }
            }

            CopyService copier = new CopyService(FormattingCopyStrategy.Copy);

            copier.CopyTo(other.ContentRange, ContentRange, InsertLocation.End);
        }

        internal void PrependText(string text)
        {
            if (string.IsNullOrEmpty(text)) return;

            var start = ContentBody.Start.Next;

            // Merging at the front needs the first element to open a run and the next to be a
            // Text. Otherwise a new run is inserted at the start.
            if (start.Content.ObjectKind == ContentKind.Run)
            {
                var end = start.Next;
                if (end.Content.ObjectKind == ContentKind.Text)
                {
                    var tb = ContentBody.Texts.First;
                    tb.Value = text + tb.Value;
                    return;
                }
            }

            ContentBody.Runs.Insert(text, InsertLocation.Start);
        }

        internal void TrimStartChars(params char[] chars)
        {
            // Trims only the first non-empty Text. If that Text is made up entirely of the trimmed
            // characters, it becomes empty and later Texts are left untouched.
            foreach (var text in _body.Texts)
            {
                if (!string.IsNullOrEmpty(text.Value))
                {
                    text.Value = text.Value.TrimStart(chars);
                    return;
                }
            }
        }

        internal void TrimEndChars(params char[] chars)
        {
            // The collection is copied to an array so it can be walked backwards by index.
            var texts = _body.Texts.ToArray();
            for (int i = texts.Length - 1; i >= 0; i--)
            {
                var text = texts[i];
                if (!string.IsNullOrEmpty(text.Value))
                {
                    text.Value = text.Value.TrimEnd(chars);
                    return;
                }
            }
        }

        internal bool HasContent => !ContentRange.IsTextEmpty(ContentCheck.TextOnly);
    }
}
