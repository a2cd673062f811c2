using GrapeCity.Documents.Fields;
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// Represents a simple field.
    /// </summary>
    public class SimpleField : ContentObject, IBrowsable<SimpleField>, IDocumentPart
    {
        internal SimpleField(Body body) : base(body)
        {
        }

        /// <summary>
        /// Gets the previous <see cref="SimpleField"/>.
        /// </summary>
        [PublicApi]
        public SimpleField Previous
        {
            get { return ParentBody.FindPreviousContent<SimpleField>(Start, null, MarkerType.Start); }
        }

        /// <summary>
        /// Gets the next <see cref="SimpleField"/>.
        /// </summary>
        [PublicApi]
        public SimpleField Next
        {
            get { return ParentBody.FindNextContent<SimpleField>(Start, null, MarkerType.Start); }
        }

        /// <summary>
        /// Gets or sets a value indicate the field has been updated.
        /// </summary>
        public bool IsDirty
        {
            // An unset value reads as false; the nullable backing field keeps "never set" apart
            // from an explicit false, which ConvertToComplex and CreateCopy rely on.
            get { return _isDirty.HasValue ? _isDirty.Value : false; }
            set { _isDirty = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the field is locked.
        /// </summary>
        public bool Locked
        {
            get { return _locked.HasValue ? _locked.Value : false; }
            set { _locked = value; }
        }

        /// <summary>
        /// Gets or sets the custom data.
        /// </summary>
        public string CustomData { get; set; }

        /// <summary>
        /// Gets or sets the code of the field.
        /// </summary>
        public string Code
        {
            // Code is never null to callers, even though the backing field can be null until it is
            // first set.
            get { return _code ?? string.Empty; }
            set
            {
                // An unchanged value returns early, so a parse that has already run is not
                // scheduled again.
                if (value == _code)
                    return;

                // Null is stored as an empty string; setting null on a field whose code was
                // already empty still marks it for re-parsing.
                value = value ?? string.Empty;
                _code = value;
                // Name, Style, Formatting and Elements parse the code lazily on their next read.
                _needsParse = true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the field can be updated.
        /// </summary>
        /// <remarks>
        /// A field can be updated only if the to-be-inserted content of the field can be stored in the location specified by the field.
        /// The <see cref="CanUpdate"/> property can be used to test whether the field can be updated.
        /// </remarks>
        public bool CanUpdate
        {
            // A locked field is never updatable, whatever FieldUpdater reports.
            get { return !Locked && FieldUpdater.IsUpdatable(this); }
        }

        /// <summary>
        /// Updates the field and inserts to-be-inserted content into the field.
        /// </summary>
        /// <param name="layoutSettings">A <see cref="GrapeCity.Documents.Word.Layout.WordLayoutSettings"/> instance that controls how to re-layout the document after updating the fields. If the value is null, the document is not re-laid out after field update(except fields evaluation that requires laying out the document).</param>
        /// <remarks>
        /// Field codes contribute bookmarks to the document and the fields may be referred by field codes. When updating fields, the update may cause bookmark changes, which means that documents can behave differently as the fields are updated.
        /// An easy to understand example shows the changes of story offsets caused by field updating, For example the "Column 1" paragraph has the following story offsets before fields are updated.
        /// ```
        /// By default, headings show on "odd" pages
        ///
        /// "PAGEREF fieldOn \h"
        /// This heading and the previous column headings show on an "even" page.
        /// Go to the next page for examples that are designed to work well with wider columns.
        /// (i.e. 2 columns and no gutter between the columns)
        /// "LINEFORMULA AboveHeading1&Column,2,Column 1"Column 1
        /// ```
        /// After fields are updated, the story offsets of "Column 1" become smaller because the content before the paragraph is extended when updating the page number fields.
        /// ```
        /// By default, headings show on "odd" pages
        ///
        /// 1
        /// This heading and the previous column headings show on an "even" page.
        /// Go to the next page for examples that are designed to work well with wider columns.
        /// (i.e. 2 columns and no gutter between the columns)
        /// "LINEFORMULA AboveHeading1&Column,2,Column 1"Column 1
        /// ```
        /// Also content change by field update may cause page changes. For example when updating fields to show page numbers in a text box, the length of shown page number can be different and can cause the text box overflows on a new page.
        /// If any changes are made to fields that require laying out the document, the update can take longer times since fields not associated with any work-in-progress changes are also updated to take the impacts of the changes.
        /// To make the update fast, work-in-progress changes are not saved by default.
        /// If saving work-in-progress changes is required, use <see cref="DocumentBase.Buildup()"/> before updating fields.
        /// </remarks>
        /// <exception cref="System.InvalidOperationException">the field cannot be updated.</exception>
        public void Update(GrapeCity.Documents.Word.Layout.WordLayoutSettings layoutSettings = null)
        {
            // The update goes through the explicit interface member, so a field that cannot be
            // updated throws here, while callers of ArrangeLayout get false instead.
            if (!((IDocumentPart)this).ArrangeLayout(layoutSettings))
            {
                throw new System.InvalidOperationException(FieldMessages.ll);
            }
        }

        bool IDocumentPart.ArrangeLayout(GrapeCity.Documents.Word.Layout.WordLayoutSettings layoutSettings)
        {
            // Returns false rather than throwing, so a caller updating many parts can skip fields
            // that cannot be updated.
            if (!CanUpdate)
                return false;
            FieldUpdater.UpdateField(this, layoutSettings);
            return true;
        }

        string IDocumentPart.Name
        {
            get
            {
                // The flag is cleared before ConvertFields runs, so a property read back from
                // inside the conversion does not start a second parse.
                if (_needsParse)
                {
                    _needsParse = false;
                    FieldConversion.ConvertFields(this);
                }
                return _name;
            }
            set { _name = value; }
        }

        InlineRichTextList IDocumentPart.Style
        {
            get
            {
                // The list exists before the parse, so ConvertFields can fill it through this
                // getter.
                if (_style == null)
                {
                    _style = new InlineRichTextList();
                }
                // Same lazy parse as Name: whichever parsed property is read first triggers the
                // one conversion for the current code.
                if (_needsParse)
                {
                    _needsParse = false;
                    FieldConversion.ConvertFields(this);
                }
                return _style;
            }
        }

        FieldSwitchList IDocumentPart.Formatting
        {
            get
            {
                // Created before the parse, for the same reason as Style.
                if (_formatting == null)
                {
                    _formatting = new FieldSwitchList();
                }
                if (_needsParse)
                {
                    _needsParse = false;
                    FieldConversion.ConvertFields(this);
                }
                return _formatting;
            }
        }

        List<IKindOwner> IDocumentPart.Elements
        {
            get
            {
                // Created before the parse, for the same reason as Style.
                if (_elements == null)
                {
                    _elements = new List<IKindOwner>();
                }
                if (_needsParse)
                {
                    _needsParse = false;
                    FieldConversion.ConvertFields(this);
                }
                return _elements;
            }
        }

        /// <summary>
        /// Converts this simple field into a complex field.
        /// </summary>
        /// <returns>returns a new complex field.</returns>
        public ComplexField ConvertToComplex()
        {
            // The complex field is built over the whole range of this field, using the current
            // code with no separate result text.
            var complex = GetRange().ComplexFields.Insert(Code, null, RangeLocation.Whole);

            // Only values that were set explicitly are copied, so an unset flag stays unset on the
            // complex field instead of becoming false.
            if (_isDirty.HasValue)
            {
                complex.IsDirty = _isDirty.Value;
            }
            if (_locked.HasValue)
            {
                complex.Locked = _locked.Value;
            }
            complex.CustomData = CustomData;

            // Runs after the complex field has been set up; this simple field must not be used
            // once the call returns.
            e(ParentContent);

            return complex;
        }

        /// <summary>
        /// Adds a simple field at the end of this field.
        /// </summary>
        /// <param name="code">The field code.</param>
        /// <returns>The new field object which represents the added field.</returns>
        public SimpleField AddSimpleField(string code)
        {
            return GetRange().SimpleFields.Add(code);
        }

        /// <summary>
        /// Adds a simple field and the result at the end of this field.
        /// </summary>
        /// <param name="code">The field code.</param>
        /// <param name="result">The field result.</param>
        /// <returns>The new field object which represents the added field.</returns>
        public SimpleField AddSimpleField(string code, string result)
        {
            return GetRange().SimpleFields.Add(code, result);
        }

        /// <summary>
        /// Adds a <see cref="Hyperlink"/> at the end of this field.
        /// </summary>
        /// <returns>Returns new <see cref="Hyperlink"/> object representing the inserted hyperlink object.</returns>
        public Hyperlink AddHyperlink()
        {
            return GetRange().Hyperlinks.Add();
        }

        /// <summary>
        /// Adds a hyperlink to a place in this document at the end of this field.
        /// </summary>
        /// <param name="anchor">The bookmark name.</param>
        /// <param name="text">A string that represents the text display of the hyperlink in the document.</param>
        /// <param name="screenTip">A string that represents the screen tip text for the hyperlink.</param>
        /// <param name="target">A string that represents the location in the document to which the hyperlink jumps. For example, "mark1"(e.g. location to mark as anchor code in WordprocessingML: w:anchor="mark1").</param>
        /// <returns>Returns new <see cref="Hyperlink"/> representing the inserted hyperlink object.</returns>
        public Hyperlink AddHyperlink(string anchor, string text, string screenTip = null, string target = null)
        {
            return GetRange().Hyperlinks.Add(anchor, text, screenTip, target);
        }

        /// <summary>
        /// Adds a hyperlink to a place in the specified document or a place in this document at the end of this field.
        /// </summary>
        /// <param name="address">A <c>Uri</c> object that represents the URI(Uniform Resource Identifier) of the hyperlink object.</param>
        /// <param name="anchor">The bookmark name.</param>
        /// <param name="text">A string that represents the text display of the hyperlink in the document.</param>
        /// <param name="screenTip">A string that represents the screen tip text for the hyperlink. If null, then the operating system's hypertext link color is used.</param>
        /// <param name="target">A string that represents the location in the document to which the hyperlink jumps. For example, "mark1"(e.g. location to mark as anchor code in WordprocessingML: w:anchor="mark1").</param>
        /// <returns>Returns new <see cref="Hyperlink"/> representing the inserted hyperlink object.</returns>
        public Hyperlink AddHyperlink(Uri address, string anchor, string text, string screenTip = null, string target = null)
        {
            return GetRange().Hyperlinks.Add(address, anchor, text, screenTip, target);
        }

        /// <summary>
        /// Adds a <see cref="BidirectionalOverride"/> at the end of this field.
        /// </summary>
        /// <returns>Returns new <see cref="BidirectionalOverride"/> representing the inserted bidirectional override object.</returns>
        public BidirectionalOverride AddBidirectionalOverride()
        {
            return GetRange().BidirectionalOverrides.Add();
        }

        /// <summary>
        /// Adds a <see cref="BidirectionalOverride"/> at the end of this field.
        /// </summary>
        /// <param name="direction">The text direction object.</param>
        /// <returns>Returns new <see cref="BidirectionalOverride"/> representing the inserted bidirectional override object.</returns>
        public BidirectionalOverride AddBidirectionalOverride(BiDirection direction)
        {
            return GetRange().BidirectionalOverrides.Add(direction);
        }

        /// <summary>
        /// Adds an <see cref="OMathParagraph"/> at the end of this field.
        /// </summary>
        /// <returns>Returns new <see cref="OMathParagraph"/> representing the inserted mathematical object.</returns>
        public OMathParagraph AddOMathParagraph()
        {
            return GetRange().OMathParagraphs.Add();
        }

        /// <summary>
        /// Adds an <see cref="OMathParagraph"/> at the end of this field.
        /// </summary>
        /// <param name="equation">The built-in equation.</param>
        /// <returns>Returns new <see cref="OMathParagraph"/> representing the inserted mathematical object.</returns>
        public OMathParagraph AddOMathParagraph(OMathBuiltInEquation equation)
        {
            return GetRange().OMathParagraphs.Add(equation);
        }

        /// <summary>
        /// Adds an <see cref="OMath"/> at the end of this field.
        /// </summary>
        /// <returns>Returns new <see cref="OMath"/> representing the inserted mathematical object.</returns>
        public OMath AddOMath()
        {
            return GetRange().OMaths.Add();
        }

        /// <summary>
        /// Adds an <see cref="OMath"/> at the end of this field.
        /// </summary>
        /// <param name="equation">The built-in equation.</param>
        /// <returns>Returns new <see cref="OMath"/> representing the inserted mathematical object.</returns>
        public OMath AddOMath(OMathBuiltInEquation equation)
        {
            return GetRange().OMaths.Add(equation);
        }

        /// <summary>
        /// Adds a <see cref="Run"/> at the end of this field.
        /// </summary>
        /// <returns>Returns new <see cref="Run"/> representing the inserted range object.</returns>
        public Run AddRun()
        {
            return GetRange().Runs.Add();
        }

        /// <summary>
        /// Adds a <see cref="Run"/> with text at the end of this field.
        /// </summary>
        /// <param name="text">The text of the new range.</param>
        /// <returns>Returns new <see cref="Run"/> representing the inserted range object.</returns>
        public Run AddRun(string text)
        {
            return GetRange().Runs.Add(text);
        }

        /// <summary>
        /// Adds a <see cref="Run"/> with style at the end of this field.
        /// </summary>
        /// <param name="style">The style of the new range.</param>
        /// <returns>Returns new <see cref="Run"/> representing the inserted range object.</returns>
        public Run AddRun(Style style)
        {
            return GetRange().Runs.Add(style);
        }

        /// <summary>
        /// Adds a <see cref="Run"/> with text and style at the end of this field.
        /// </summary>
        /// <param name="text">The text of the new range.</param>
        /// <param name="style">The style of the new range.</param>
        /// <returns>Returns new <see cref="Run"/> representing the inserted range object.</returns>
        public Run AddRun(string text, Style style)
        {
            return GetRange().Runs.Add(text, style);
        }

        /// <summary>
        /// Adds a <see cref="Footnote"/> at the end of this field.
        /// </summary>
        /// <param name="text">If the value is not null, this method adds text to the footnote by using <see cref="Range.InsertParagraph(string,InsertLocation)"/>.</param>
        /// <returns>Returns new <see cref="Footnote"/> representing the inserted footnote object.</returns>
        public Footnote AddFootnote(string text = null)
        {
            return GetRange().Footnotes.Add(text);
        }

        /// <summary>
        /// Adds a <see cref="Footnote"/> at the end of this field.
        /// </summary>
        /// <param name="text">A string that represents the text of the footnote content. If the value is not null, this method adds text to the footnote by using <see cref="Range.InsertParagraph(string,InsertLocation)"/>.</param>
        /// <param name="reference">A string that represents the text of the footnote reference mark.</param>
        /// <returns>Returns new <see cref="Footnote"/> representing the inserted footnote object.</returns>
        public Footnote AddFootnote(string text, string reference)
        {
            return GetRange().Footnotes.Add(text, reference);
        }

        /// <summary>
        /// Adds a <see cref="Footnote"/> at the end of this field.
        /// </summary>
        /// <param name="text">A string that represents the text of the footnote content. If the value is not null, this method adds a  text to the footnote by using <see cref="Range.InsertParagraph(string,InsertLocation)"/>.</param>
        /// <param name="referenceCharacter">A string that represents a character of the footnote reference mark.</param>
        /// <param name="referenceFontName">A string that represents the font name of footnote reference mark.
        /// 
        /// This property is effective for Word 2013 or higher. In addition, if a specified font is not found on the device, the font specified by the theme will be used.</param>
        /// <returns>Returns new <see cref="Footnote"/> representing the inserted footnote object.</returns>
        public Footnote AddFootnote(string text, char referenceCharacter, string referenceFontName)
        {
            return GetRange().Footnotes.Add(text, referenceCharacter, referenceFontName);
        }

        /// <summary>
        /// Adds a <see cref="Endnote"/> at the end of this field.
        /// </summary>
        /// <param name="text">If the value is not null, this method adds text to the endnote by using <see cref="Range.InsertParagraph(string,InsertLocation)"/>.</param>
        /// <returns>Returns new <see cref="Endnote"/> representing the inserted endnote object.</returns>
        public Endnote AddEndnote(string text = null)
        {
            return GetRange().Endnotes.Add(text);
        }

        /// <summary>
        /// Adds a <see cref="Endnote"/> at the end of this field.
        /// </summary>
        /// <param name="text">A string that represents the text of the endnote content. If the value is not null, this method adds text to the endnote by using <see cref="Range.InsertParagraph(string,InsertLocation)"/>.</param>
        /// <param name="reference">A string that represents the text of the endnote reference mark.</param>
        /// <returns>Returns new <see cref="Endnote"/> representing the inserted endnote object.</returns>
        public Endnote AddEndnote(string text, string reference)
        {
            return GetRange().Endnotes.Add(text, reference);
        }

        /// <summary>
        /// Adds a <see cref="Endnote"/> at the end of this field.
        /// </summary>
        /// <param name="text">A string that represents the text of the endnote content. If the value is not null, this method adds text to the endnote by using <see cref="Range.InsertParagraph(string,InsertLocation)"/>.</param>
        /// <param name="referenceCharacter">A string that represents a character of the endnote reference mark.</param>
        /// <param name="referenceFontName">A string that represents the font name of endnote reference mark.
        /// 
        /// This property is effective for Word 2013 or higher. In addition, if a specified font is not found on the device, the font specified by the theme will be used.</param>
        /// <returns>Returns new <see cref="Endnote"/> representing the inserted endnote object.</returns>
        public Endnote AddEndnote(string text, char referenceCharacter, string referenceFontName)
        {
            return GetRange().Endnotes.Add(text, referenceCharacter, referenceFontName);
        }

        /// <summary>
        /// Inserts a complex field at the end of this field.
        /// </summary>
        /// <param name="code">The field code.</param>
        /// <returns>The new field object which represents the added field.</returns>
        public ComplexField AddComplexField(string code)
        {
            return GetRange().ComplexFields.Add(code, null);
        }

        /// <summary>
        /// Inserts a complex field and the result at the end of this field.
        /// </summary>
        /// <param name="code">The field code.</param>
        /// <param name="result">The field result.</param>
        /// <returns>The new field object which represents the added field.</returns>
        public ComplexField AddComplexField(string code, string result)
        {
            return GetRange().ComplexFields.Add(code, result);
        }

        /// <summary>
        /// Inserts a complex field at the end of this field.
        /// </summary>
        /// <param name="options">The field options.</param>
        /// <returns>The new field object which represents the added field.</returns>
        public ComplexField AddComplexField(Fields.IFieldOptions options)
        {
            return GetRange().ComplexFields.Add(options);
        }

        /// <summary>
        /// Inserts a content control that contains the content of this field.
        /// </summary>
        /// <param name="type">The content control type to embrace the field object.</param>
        /// <param name="fillContent">true to embrace the contents of the field in the control; otherwise, false. The default is true.</param>
        /// <returns>Returns a new <see cref="ContentControl"/> instance represents the inserted content control.</returns>
        public ContentControl AddContentControl(ContentControlType type, bool fillContent = true)
        {
            return GetRange().ContentControls.Add(type, fillContent);
        }

        /// <summary>
        /// Indicate types of content objects that this content object can contains as children.
        /// </summary>
        internal override ContentKind ContentKind
        {
            get
            {
                return ContentKind.f;
            }
        }

        /// <summary>
        /// Gets valid direct children who can be put in the collection.
        /// </summary>
        internal override Type[] AllowedChildTypes { get { return _childTypes; } }

        /// <summary>
        /// Gets content control type whose runs can contain the content object.
        /// </summary>
        internal override ContentControlLevel[] ChildLevels { get { return _childLevels; } }

        /// <summary>
        /// Indicates whether the content object is ignorable if its content is empty.
        /// <para>Simple fields always not ignorable, because they are should be detected by fields analysis even if they are empty.</para>
        /// </summary>
        internal override bool AllowsNesting { get { return false; } }

        internal override ContentObject AsContentObject()
        {
            return this;
        }

        internal override ContentCategory Category
        {
            get
            {
                return ContentCategory.b;
            }
        }

        internal override ContentObject CreateCopy(Body body)
        {
            // The copy keeps the nullable flags as they are and leaves _needsParse at true, so it
            // re-parses its code on first access instead of sharing parsed state.
            return new SimpleField(body) { _locked = _locked, _isDirty = _isDirty, _code = _code, CustomData = CustomData };
        }

        internal override bool IsEquivalent(ContentObject ct)
        {
            // Assumes ct is a SimpleField; any other type gives null and the next line throws
            // NullReferenceException.
            var sf = ct as SimpleField;
            // Nullable comparison: an unset flag and an explicit false count as different.
            if (_isDirty != sf._isDirty)
                return false;
            if (_locked != sf._locked)
                return false;
            // Compares CustomData and code by string value, with null equal only to null.
            if (CustomData != sf.CustomData)
                return false;
            return _code == sf._code;
        }

        internal bool HasDirtyValue { get { return _isDirty.HasValue; } }
        internal bool HasLockedValue { get { return _locked.HasValue; } }

        private bool? _locked;
        private bool? _isDirty;
        private string _code;
        private string _name;
        private InlineRichTextList _style;
        private FieldSwitchList _formatting;
        private List<IKindOwner> _elements;
        private bool _needsParse = true;

        /// <summary>
        /// Children allowed directly inside a simple field, which include nested simple fields.
        /// </summary>
        static readonly Type[] _childTypes = new Type[] { typeof(Paragraph),
                                                 typeof(SimpleField),
                                                 typeof(Hyperlink),
                                                 typeof(ControlContent),
                                                 typeof(BidirectionalOverride),
                                                 typeof(OMath),
                                                 typeof(OMathElement) };
        static readonly ContentControlLevel[] _childLevels = new ContentControlLevel[] { ContentControlLevel.Inline };
    }

    /// <summary>
    /// Represents a collection of the <see cref="SimpleField"/> objects.
    /// </summary>
    public class SimpleFieldCollection : ContentObjectCollection<SimpleField>
    {
        internal SimpleFieldCollection(RangeBase range) : base(range)
        {
        }

        internal SimpleFieldCollection(RangeBase range,Func<ContentFactory<SimpleField>> f):base(range,f)
        {
        }

        /// <summary>
        /// Adds a simple field at the end of this field.
        /// </summary>
        /// <param name="code">The field code.</param>
        /// <returns>The new field object which represents the added field.</returns>
        public SimpleField Add(string code)
        {
            return Insert(code, InsertLocation.End);
        }

        /// <summary>
        /// Adds a simple field and the result at the end of this field.
        /// </summary>
        /// <param name="code">The field code.</param>
        /// <param name="result">The field result.</param>
        /// <returns>The new field object which represents the added field.</returns>
        public SimpleField Add(string code, string result)
        {
            return Insert(code, result, InsertLocation.End);
        }

        /// <summary>
        /// Adds a simple field at the end of this field.
        /// </summary>
        /// <param name="options">The field options.</param>
        /// <returns>The new field object which represents the added field.</returns>
        public SimpleField Add(Fields.IFieldOptions options)
        {
            // Null options give a null code, which the Code setter stores as an empty string.
            return Add(options != null ? options.ToString() : null);
        }

        /// <summary>
        /// Inserts a simple field in a specified location of this collection.
        /// </summary>
        /// <param name="code">The field code.</param>
        /// <param name="location">The position where the new field code will be inserted.</param>
        /// <returns>The new field object which represents the inserted field.</returns>
        public SimpleField Insert(string code, InsertLocation location)
        {
            return Insert(code, null, location);
        }

        /// <summary>
        /// Inserts a simple field and result in a specified location of this collection.
        /// </summary>
        /// <param name="code">The field code.</param>
        /// <param name="result">The field result.</param>
        /// <param name="location">The position where the new field code will be inserted.</param>
        /// <returns>The new field object which represents the inserted field.</returns>
        public SimpleField Insert(string code, string result, InsertLocation location)
        {
            var field = m(new SimpleField(Range.Body), location);
            field.Code = code;
            // With no result, the field holds no runs; otherwise the result text goes into one run
            // at the end of the field.
            if (result != null)
            {
                field.GetRange().Runs.Insert(result, InsertLocation.End);
            }

            return field;
        }

        /// <summary>
        /// Inserts a simple field in a specified location of this collection.
        /// </summary>
        /// <param name="options">The field options.</param>
        /// <param name="location">The position where the new field code will be inserted.</param>
        /// <returns>The new field object which represents the inserted field.</returns>
        public SimpleField Insert(Fields.IFieldOptions options, InsertLocation location)
        {
            return Insert(options != null ? options.ToString() : null, location);
        }

        internal bool CanInsert(InsertLocation location, out Exception e)
        {
            // A throwaway field is used to test whether insertion at the location would succeed,
            // without adding anything.
            return n(new SimpleField(Range.Body), location, out e);
        }
    }
}
