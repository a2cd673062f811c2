using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Word
{
    using Layout;
    using GrapeCity.Documents.Fields;

    /// <summary>
    /// A field bounded by Begin and End FieldChars, with an optional Separator between them. The
    /// code lies between Begin and Separator, or between Begin and End when there is no separator,
    /// and the result lies between Separator and End.
    /// </summary>
    public class ComplexField : ContentRange, IBrowsable<ComplexField>, IDocumentPart
    {
        #region internal fields and properties

        private bool? _isLocked;
        private bool? _isDirty;
        private FieldCodeCollection _fieldCodes;
        private string _fieldName;
        private InlineRichTextList _fieldArgs;
        private FieldSwitchList _fieldSwitches;
        private List<IKindOwner> _statementStrings;
        /// <summary>
        /// Starts as true so that the first read of the parsed parts runs the conversion.
        /// </summary>
        private bool _codeIsDirty = true;

        /// <summary>
        /// Despite its name, this spans the code part, from after Begin up to the Separator, or up
        /// to End when there is no separator. It is created once, cached, and disposed in Unlink.
        /// </summary>
        internal PersistentRange ResultPersistentRange
        {
            get
            {
                if (_codeRangeValue == null)
                    _codeRangeValue = this.ParentBody.GetPersistentRange(BeginChar.ParentContent.End, this.SeparatorChar?.ParentContent.Start ?? EndChar.ParentContent.Start);
                return _codeRangeValue;
            }
        }

        /// <summary>
        /// Each mark's back-reference is cleared before the mark is detached, so nothing left
        /// behind still points at this field.
        /// </summary>
        internal override void Unlink(bool recursive)
        {
            foreach (var fc in this.CodeFields.ToArray())
            {
                fc.Field = null;
                fc.Detach(true);
            }

            if (_codeRangeValue != null)
                _codeRangeValue.Dispose();

            if (this.SeparatorChar != null)
            {
                this.SeparatorChar.Field = null;
                this.SeparatorChar.Detach(true);
            }

            this.BeginChar.Field = null;
            this.BeginChar.Detach(true);

            this.EndChar.Field = null;
            this.EndChar.Detach(true);
        }

        internal bool IsStale
        {
            get => _codeIsDirty;
            set => _codeIsDirty = value;
        }

        /// <summary>
        /// For rich text, the old code content is bounded before the copy is appended after it,
        /// then cleared. Every copied Text becomes a FieldCode that keeps its span formatting.
        /// </summary>
        internal void SetCodeFromRichText(InlineRichText richText)
        {
            if (richText.IsPlainText)
            {
                this.Code = richText.Text;
            }
            else
            {
                RangeBase range = this.GetCodeRange();

                // These are taken before the copy, so they mark only the old content and the
                // appended copy survives the clear.
                var start = range.Start.Next;
                var end = range.End.Previous;

                var copyService = new CopyService(FormattingCopyStrategy.Copy);
                range = copyService.CopyTo(richText.ContentRange, range, InsertLocation.End);

                foreach (var t in range.Texts.ToArray())
                {
                    var newText = new FieldCode(this.ParentBody, t.Value, true, this);
                    range.Texts.InsertWithSpan(newText, InsertLocation.After, t.GetRange(), true);
                    t.Delete();
                }

                var cr = new RangeBase(this.ParentBody, start, end);
                cr.ClearContents(true);
            }
            IsStale = true;
        }

        internal bool HasDirtyFlag
        {
            get { return _isDirty != null; }
        }

        internal bool HasLockedFlag
        {
            get { return _isLocked != null; }
        }

        #endregion implementation

        internal ComplexField(Body parentBody) : base(parentBody)
        {
        }

        #region IBrowsable

        /// <summary>
        /// Gets the <see cref="ComplexField" /> object representing the complex field that starts before the current field in the document.
        /// </summary>
        /// <value><see cref="ComplexField" /> object representing the field that starts before the current field, or a null reference (<see langword="Nothing" /> in Visual Basic) if there isn't a previous complex field in the document.</value>
        [PublicApi]
        public ComplexField Previous
        {
            get
            {
                var before = this.Start.Start;
                var prevFieldBegin = ParentBody.FindPreviousContent<FieldChar>(before, null, null);
                // Skips Separator and End chars of enclosing or earlier fields until a Begin char
                // is found.
                while (prevFieldBegin != null && prevFieldBegin.Type != FieldCharType.Begin)
                    prevFieldBegin = ParentBody.FindPreviousContent<FieldChar>(prevFieldBegin.Start, null, null);
                return prevFieldBegin?.Field;
            }
        }

        /// <summary>
        /// Gets the <see cref="ComplexField" /> object representing the complex field that starts after the current field in the document.
        /// </summary>
        /// <value><see cref="ComplexField" /> object representing the field that starts after the current field, or a null reference (<see langword="Nothing" /> in Visual Basic) if there isn't a following complex field in the document.</value>
        [PublicApi]
        public ComplexField Next
        {
            get
            {
                var after = this.Start.End;
                var nextFieldEnd = ParentBody.FindNextContent<FieldChar>(after, null, null);
                // Only Begin chars count, so the End chars of nested fields are passed over.
                while (nextFieldEnd != null && nextFieldEnd.Type != FieldCharType.Begin)
                    nextFieldEnd = ParentBody.FindNextContent<FieldChar>(nextFieldEnd.End, null, null);
                return nextFieldEnd?.Field;
            }
        }

        #endregion IBrowsable

        #region IField

        /// <summary>
        /// Determines whether or not the field result (cached) displayed in the document is updated. When this property is true then the field result should be updated the next time Word reads in the field.
        /// </summary>
        public bool IsDirty
        {
            get => _isDirty ?? false;
            set => _isDirty = value;
        }

        /// <summary>
        /// Determines whether or not the field is locked. If the field is locked, its code does not update when
        /// <see cref="M:GrapeCity.Documents.Word.ComplexField.Update(GrapeCity.Documents.Word.Layout.WordLayoutSettings)" /> is called.
        /// <see cref="F:GrapeCity.Documents.Word.FieldType.FieldHyperlink" /> is always considered locked.
        /// </summary>
        public bool Locked
        {
            get => _isLocked ?? false;
            set => _isLocked = value;
        }

        public string CustomData { get; set; }

        /// <summary>
        /// On set, a null value becomes empty. The first FieldCode receives the whole value and the
        /// runs holding the other FieldCodes are deleted. Parsed parts are marked stale.
        /// </summary>
        public string Code
        {
            get => this.GetCodeRange().Text;
            set
            {
                value = value ?? string.Empty;
                var codeFields = this.CodeFields.ToArray();
                if (codeFields.Length == 0)
                {
                    this.CodeFields.Add(value);
                }
                else
                {
                    codeFields[0].Value = value;
                    for (int i = 1; i < codeFields.Length; i++)
                        codeFields[i].ParentRun.Delete();
                }
                IsStale = true;
            }
        }

        /// <summary>
        /// Determines whether or not the field can be updated.
        /// </summary>
        public bool CanUpdate => !this.Locked && FieldUpdater.IsUpdatable(this);

        /// <summary>
        /// Updates the field.
        /// </summary>
        /// <param name="layoutSettings"></param>
        public void Update(WordLayoutSettings layoutSettings = null)
        {
            // Throws when the field is locked or of a type that cannot be updated. The interface
            // method returns false in the same cases.
            if (!(this as IDocumentPart).ArrangeLayout(layoutSettings)) throw new InvalidOperationException(FieldMessages.CannotUpdateField);
        }

        bool IDocumentPart.ArrangeLayout(WordLayoutSettings layoutSettings)
        {
            if (!this.CanUpdate) return false;
            FieldUpdater.UpdateField(this, layoutSettings);
            return true;
        }

        /// <summary>
        /// Reparses the code lazily, only when it has been marked stale. Clearing the flag first
        /// stops the conversion from parsing again if it reads these parts.
        /// </summary>
        string IDocumentPart.Name
        {
            get
            {
                if (IsStale)
                {
                    IsStale = false;
                    FieldConversion.ConvertFields(this);
                }
                return _fieldName;
            }
            set
            {
                _fieldName = value;
            }
        }
        InlineRichTextList IDocumentPart.Style
        {
            get
            {
                if (_fieldArgs == null)
                {
                    _fieldArgs = new InlineRichTextList();
                }
                if (IsStale)
                {
                    IsStale = false;
                    FieldConversion.ConvertFields(this);
                }
                return _fieldArgs;
            }
        }
        FieldSwitchList IDocumentPart.Formatting
        {
            get
            {
                if (_fieldSwitches == null)
                {
                    _fieldSwitches = new FieldSwitchList();
                }
                if (IsStale)
                {
                    IsStale = false;
                    FieldConversion.ConvertFields(this);
                }
                return _fieldSwitches;
            }
        }
        List<IKindOwner> IDocumentPart.Elements
        {
            get
            {
                if (_statementStrings == null)
                {
                    _statementStrings = new List<IKindOwner>();
                }
                if (IsStale)
                {
                    IsStale = false;
                    // This list is cleared before reparsing, but the argument and switch lists are
                    // not.
                    _statementStrings.Clear();
                    FieldConversion.ConvertFields(this);
                }
                return _statementStrings;
            }
        }

        #endregion IField

        #region IComplexField

        /// <summary>
        /// Gets the range that covers both the wrapper and content.
        /// </summary>
        /// <returns>A Range.</returns>
        public override Range GetRange()
        {
            return new Range(this.ParentBody, this.Start.ParentContent.Start, this.End.ParentContent.End);
        }

        /// <summary>
        /// Gets the field code range.
        /// </summary>
        /// <returns>A Range representing the code.</returns>
        public Range GetCodeRange()
        {
            return new Range(this.ParentBody, this.Start.ParentContent.End, this.SeparatorChar?.ParentContent.Start ?? this.End.ParentContent.Start);
        }

        /// <summary>
        /// Gets the field result range.
        /// </summary>
        /// <returns>A Range representing the result.</returns>
        public Range GetResultRange()
        {
            // Reading the result of a field with no result inserts a Separator at the end of the
            // code, so this call can change the document.
            if (this.SeparatorChar == null)
            {
                var newRun = this.GetCodeRange().Runs.Add();
                new FieldChar(this.ParentBody, this, FieldCharType.Separator).InsertInto(newRun, InsertLocation.Start, false, false);
            }
            return new Range(this.ParentBody, this.SeparatorChar?.ParentContent.End ?? this.Start.ParentContent.End, this.End.ParentContent.Start);
        }

        /// <summary>
        /// Returns the <see cref="T:GrapeCity.Documents.Word.FieldChar" /> object representing the beginning character of a complex field.
        /// </summary>
        public FieldChar BeginChar => (FieldChar)this.Start;

        /// <summary>
        /// Returns the <see cref="T:GrapeCity.Documents.Word.FieldChar" /> object representing the end character of a complex field.
        /// </summary>
        public FieldChar EndChar => (FieldChar)this.End;

        /// <summary>
        /// Deletes the field. All content in this range is deleted.
        /// </summary>
        public override void Delete()
        {
            // A persistent range is used so the bounds stay valid while the deletion removes the
            // runs holding them.
            using (var tmp = this.ParentBody.GetPersistentRange(this.BeginChar.ParentContent, this.EndChar.ParentContent))
                tmp.Delete();
        }

        /// <summary>
        /// Gets the <see cref="F:GrapeCity.Documents.Word.FieldType.SeparatorChar" /> object representing the separator character of a complex field.
        /// </summary>
        public FieldChar SeparatorChar { get; internal set; }

        /// <summary>
        /// Gets <see cref="F:GrapeCity.Documents.Word.FieldType.FieldCode" /> fields in this field.
        /// </summary>
        public FieldCodeCollection CodeFields
        {
            get
            {
                if (_fieldCodes == null)
                {
                    _fieldCodes = new FieldCodeCollection(this);
                }
                return _fieldCodes;
            }
        }

        /// <summary>
        /// Gets the parent field of this field, or <see langword="null" /> in Visual Basic) if any.
        /// </summary>
        public ComplexField ParentField
        {
            // A field whose Begin char comes earlier in the same paragraph is the parent if, after
            // this field's End char, the next char found is that field's Separator, or its End
            // when it has no separator. So only nesting inside code counts, and only within one
            // paragraph.
            get
            {
                var para = this.BeginChar.GetAncestor<Paragraph>();
                HashSet<ComplexField> fieldsStartedBefore = new HashSet<ComplexField>();
                var fc = this.ParentBody.FindPreviousContent<FieldChar>(this.Start.Start, para.Start, MarkerType.Whole);
                while (fc != null)
                {
                    if (fc.Type == FieldCharType.Begin)
                        fieldsStartedBefore.Add(fc.Field);
                    fc = this.ParentBody.FindPreviousContent<FieldChar>(fc.Start, para.Start, MarkerType.Whole);
                }

                if (fieldsStartedBefore.Count == 0)
                    return null;

                var endFld = this.ParentBody.FindNextContent<FieldChar>(this.End.End, para.End, MarkerType.Whole);
                while (endFld != null)
                {
                    var thisField = endFld.Field;
                    if (fieldsStartedBefore.Contains(thisField))
                    {
                        if (endFld.Type == FieldCharType.Separator || thisField.SeparatorChar == null)
                            return thisField;
                    }
                    endFld = this.ParentBody.FindNextContent<FieldChar>(endFld.End, para.End, MarkerType.Whole);
                }
                return null;
            }
        }

        /// <summary>
        /// Gets fields in the field code of this field.
        /// </summary>
        public IEnumerable<ComplexField> ChildFields
        {
            // Walks the code range, so only fields nested in the code are yielded.
            get
            {
                var walker = new ContentWalker(ResultPersistentRange, false, true, false);
                while (walker.MoveNext())
                    yield return walker.Current as ComplexField;
            }
        }

        #endregion IComplexField

        #region IContentObject

        internal override ContentMark CreateBeginMark(Body addTo)
        {
            return new FieldChar(addTo, this, FieldCharType.Begin);
        }

        internal override ContentMark CreateEndMark(Body addTo)
        {
            return new FieldChar(addTo, this, FieldCharType.End);
        }

        #endregion IContentObject

        #region implementation

        PersistentRange _codeRangeValue;

        #endregion implementation
    }

    public class ComplexFieldCollection : ContentRangeCollection<ComplexField>
    {
        #region internal

        internal ComplexFieldCollection(RangeBase parentRange) : base(parentRange)
        {
        }

        #endregion internal

        /// <summary>
        /// Adds a complex field with the field code and the field result to the end of this collection.
        /// <para>The result can be <see langword="null" />. If it is <see langword="null" />, and the collection belongs to a range other than empty content or something covering content, such as a paragraph or a table row, the field result is automatically inherited from the result of the adjacent field.</para>
        /// <para>If the collection belongs to empty content, or something covering empty content, such as an empty paragraph or an empty table cell, even an automatic inheritance mechanism can not determine the result.</para>
        /// <para>If the result is not available, the field is created with no result. Do not confuse it with the field that has the empty result, as they are handled differently as explained in the remarks. </para>
        /// </summary>
        /// <param name="code">Field code.</param>
        /// <param name="result">Field result.</param>
        /// <returns>A new complex field.</returns>
        public ComplexField Add(string code, string result = null)
        {
            return this.Insert(code, result, InsertLocation.End);
        }

        /// <summary>
        /// Adds a complex field constructed from <see cref="T:GrapeCity.Documents.Word.Fields.IFieldOptions" />.
        /// </summary>
        /// <param name="options">Field options.</param>
        /// <returns>A new complex field.</returns>
        public ComplexField Add(Fields.IFieldOptions options)
        {
            return this.Insert(options, InsertLocation.End);
        }

        /// <summary>
        /// Inserts a complex field with the field code to the location specified.
        /// </summary>
        /// <param name="code">Field code.</param>
        /// <param name="location">Location to insert. The result is inherited from the adjacent field.</param>
        /// <returns>A new complex field.</returns>
        public ComplexField Insert(string code, InsertLocation location)
        {
            return this.Insert(code, null, location);
        }

        /// <summary>
        /// Inserts a complex field with the field code and the field result.
        /// <para>The result can be <see langword="null" />. If it is <see langword="null" />, and the collection belongs to a range other than empty content or something covering content, such as a paragraph or a table row, the field result is automatically inherited from the result of the adjacent field.</para>
        /// <para>If the collection belongs to empty content, or something covering empty content, such as an empty paragraph or an empty table cell, even an automatic inheritance mechanism can not determine the result.</para>
        /// <para>If the result is not available, the field is created with no result. Do not confuse it with the field that has the empty result, as they are handled differently as explained in the remarks. </para>
        /// </summary>
        /// <param name="code">Field code.</param>
        /// <param name="result">Field result.</param>
        /// <param name="location">Location to insert.</param>
        /// <returns>A new field.</returns>
        public ComplexField Insert(string code, string result, InsertLocation location)
        {
            return this.Insert(code, result, (RangeLocation)location);
        }

        /// <summary>
        /// Inserts a complex field constructed from <see cref="T:GrapeCity.Documents.Word.Fields.IFieldOptions" /> to the location specified.
        /// </summary>
        /// <param name="options">Field options.</param>
        /// <param name="location">Location to insert. The result is inherited from the adjacent field.</param>
        /// <returns>A new complex field.</returns>
        public ComplexField Insert(Fields.IFieldOptions options, InsertLocation location)
        {
            var res = this.Insert(string.Empty, location);
            if (options != null)
            {
                options.Save(res);
            }

            return res;
        }

        /// <summary>
        /// Inserts a complex field with the field code and the field result at the range location specified.
        /// </summary>
        /// <param name="code">Field code.</param>
        /// <param name="result">Field result.</param>
        /// <param name="location">Range location to insert.</param>
        /// <returns>A new field.</returns>
        public ComplexField Insert(string code, string result, RangeLocation location)
        {
            Exception exception;
            if (!CanInsertBothMarks(location, out exception))
                throw exception;

            code = code ?? string.Empty;
            // When no result is given, a separator is still added if the collection's range is not
            // empty and the location covers its content. Otherwise the field has no result at all,
            // which differs from an empty result.
            bool hasResult = result != null || !this.Range.IsEmpty && (location == RangeLocation.Content || location == RangeLocation.Whole);

            var field = new ComplexField(this.Range.Body);
            // The Begin mark is placed before the End mark. Both were checked up front so a
            // failure cannot leave half a field.
            Run beginRun = this.Range.Runs.Insert(this.Range.ToInsertLocation(location, false));
            field.BeginChar.InsertInto(beginRun, InsertLocation.Start, true, false);

            Run codeRun = beginRun.GetRange().Runs.Insert(InsertLocation.After);
            new FieldCode(this.Range.Body, code, true, field).InsertInto(codeRun, InsertLocation.Start, true, false);

            if (hasResult)
            {
                Run separatorRun = codeRun.GetRange().Runs.Insert(InsertLocation.After);
                new FieldChar(this.Range.Body, field, FieldCharType.Separator).InsertInto(separatorRun, InsertLocation.Start, true, false);
                if (result != null)
                    separatorRun.GetRange().Runs.Insert(result, InsertLocation.After);
            }

            // The End run is placed from the range's own end location, not after the code, so
            // Content and Whole locations end up wrapping the existing content as the result.
            Run endRun = this.Range.Runs.Insert(this.Range.ToInsertLocation(location, true));
            field.EndChar.InsertInto(endRun, InsertLocation.Start, true, false);
            return field;
        }

        internal bool CanInsertAt(InsertLocation location, out Exception exception)
        {
            return this.Range.Runs.TryCanInsertContent(location, out exception);
        }

        /// <summary>
        /// Checks both the opening and the closing position before anything is inserted.
        /// </summary>
        internal bool CanInsertBothMarks(RangeLocation location, out Exception exception)
        {
            if (!this.Range.Runs.TryCanInsertContent(this.Range.ToInsertLocation(location, false), out exception))
                return false;
            if (!this.Range.Runs.TryCanInsertContent(this.Range.ToInsertLocation(location, true), out exception))
                return false;
            return true;
        }
    }
}
