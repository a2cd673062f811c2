/*
 * Creates endnotes in a range and looks them up by ID. Each insert first makes sure the document's
 * separator, continuation separator and continuation notice bodies exist. It then adds a reference
 * run styled EndnoteReference and attaches a new Endnote to it. Finally it fills the note body
 * with the given text and a leading reference run. The predefined notes, the ID table and the ID
 * source all live on the document's shared _predefinedNotes object. The three Insert forms differ
 * only in the reference shown: an automatic EndnoteReferenceMark, custom text, or a symbol. The
 * last two set IsAuto to false.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Word
{
    using GrapeCity.Documents.Fields;

    public class EndnoteCollection : ContentObjectCollection<Endnote>
    {
        internal EndnoteCollection(RangeBase parentRange) : base(parentRange)
        {
        }
        internal EndnoteCollection(RangeBase parentRange, Func<ContentFactory<Endnote>> enumerable) : base(parentRange, enumerable)
        {
        }
        public Body Separator
        {
            get
            {
                // Called for its side effect: it creates the separator note on first access, so
                // the next line finds it set.
                GetPredefinedNote(BodyType.EndnoteSeparator);
                return this.Range.Document._predefinedNotes.EndnoteSeparator.Body;
            }
        }

        public Body ContinuationSeparator
        {
            get
            {
                GetPredefinedNote(BodyType.EndnoteContinuationSeparator);
                return this.Range.Document._predefinedNotes.EndnoteContinuationSeparator.Body;
            }
        }

        public Body ContinuationNotice
        {
            get
            {
                GetPredefinedNote(BodyType.EndnoteContinuationNotice);
                return this.Range.Document._predefinedNotes.EndnoteContinuationNotice.Body;
            }
        }

        public Endnote GetByID(long id)
        {
            // The indexer is read before the loop, so an ID missing from the document-wide table
            // fails here. A known ID with no matching endnote-type entry in this collection
            // reaches the KeyNotFoundException below.
            IBodyHolder note = this.Range.Document._predefinedNotes._notesByID[id];
            foreach (var endnote in this)
            {
                if (note.ID == endnote.ID && endnote.Body.Type == BodyType.Endnote)
                    return note as Endnote;
            }
            throw new KeyNotFoundException();
        }

        public bool Contains(long id)
        {
            // The document-wide table is checked first as a quick exit. True also needs a matching
            // endnote in this collection whose body type is Endnote.
            if (!this.Range.Document._predefinedNotes._notesByID.ContainsKey(id))
                return false;

            foreach (var endnote in this)
            {
                if (endnote.ID == id && endnote.Body.Type == BodyType.Endnote)
                    return true;
            }

            return false;
        }

        public Endnote Add(string text = null)
        {
            return Insert(text, InsertLocation.End);
        }

        public Endnote Insert(InsertLocation location)
        {
            return Insert(null, location);
        }

        public Endnote Insert(string text, InsertLocation location)
        {
            var endnote = InsertInternal(null, location);
            var textRun = CreateBody(endnote.Body, text);
            new EndnoteReferenceMark(endnote.Body).InsertInto(textRun, InsertLocation.End, false, false);
            return endnote;
        }

        public Endnote Add(string text, string reference)
        {
            return Insert(text, reference, InsertLocation.End);
        }

        public Endnote Insert(string text, string reference, InsertLocation location)
        {
            // Checked before InsertInternal, so a bad argument leaves the document unchanged.
            if (string.IsNullOrEmpty(reference))
                throw new ArgumentException(string.Format(FieldMessages.InvalidArgument, "reference"));

            // The reference string becomes the text of the reference run in the main body, and it
            // is repeated as a Text in the note body's reference run.
            var endnote = InsertInternal(reference, location);
            var textRun = CreateBody(endnote.Body, text);
            new Text(endnote.Body, reference).InsertInto(textRun, InsertLocation.End, false, false);
            endnote.IsAuto = false;
            return endnote;
        }

        public Endnote Add(string text, char referenceCharacter, string referenceFontName)
        {
            return Insert(text, referenceCharacter, referenceFontName, InsertLocation.End);
        }

        public Endnote Insert(string text, char referenceCharacter, string referenceFontName, InsertLocation location)
        {
            var endnote = InsertInternal(null, location);
            // One Symbol is placed in the main-body run after the endnote, and a second Symbol
            // with the same character and font goes into the note body's reference run.
            new Symbol(this.Range.Body, referenceCharacter, referenceFontName).InsertInto(endnote.ParentRun, InsertLocation.End, false, false);
            var textRun = CreateBody(endnote.Body, text);
            new Symbol(endnote.Body, referenceCharacter, referenceFontName).InsertInto(textRun, InsertLocation.End, false, false);
            endnote.IsAuto = false;
            return endnote;
        }

        internal bool TryInsertRuns(InsertLocation location, out Exception exception)
        {
            return this.Range.Runs.TryCanInsertContent(location, out exception);
        }

        private Endnote InsertInternal(string referenceOrLabel, InsertLocation location)
        {
            // On the first insert the three separator notes are created here, so they draw IDs
            // before this note's ID.
            CheckPredefinedNotes();
            // With a null referenceOrLabel, the run has no text and carries only the style and the
            // Endnote.
            Run mark = this.Range.Runs.Insert(referenceOrLabel, location);
            mark.Style = this.Range.Document.Styles[BuiltInStyleId.EndnoteReference];
            Endnote footnote = new Endnote(this.Range.Body, GetNextAvailableId());
            footnote.InsertInto(mark, InsertLocation.End, true, false);
            footnote.IsParsed = true;
            return footnote;
        }

        private Run CreateBody(Body body, string reference)
        {
            // The parameter named reference receives the note text, which is added with the
            // EndnoteText style. The returned run is a new run at the start of the first
            // paragraph, where callers put the mark, text or symbol.
            var styles = this.Range.Document.Styles;
            Text.Create(body, reference, styles[BuiltInStyleId.EndnoteText]);
            Run runWithMark = body.Paragraphs.First.GetRange().Runs.Insert(styles[BuiltInStyleId.EndnoteReference], InsertLocation.Start);
            return runWithMark;
        }

        private void CheckPredefinedNotes()
        {
            GetPredefinedNote(BodyType.EndnoteSeparator);
            GetPredefinedNote(BodyType.EndnoteContinuationSeparator);
            GetPredefinedNote(BodyType.EndnoteContinuationNotice);
        }

        /// <summary>
        /// Returns the stored note for one of the three endnote body types. If none exists, it
        /// builds one with a fresh ID and one paragraph with no space after and Auto spacing at 1.
        /// It adds an empty run to that paragraph. The run gets a ContinuationSeparatorMark or
        /// SeparatorMark for the two separator types and stays empty for the notice. The note is
        /// then stored, registered in _notesByID and marked IsMain.
        /// </summary>
        private PredefinedNote GetPredefinedNote(BodyType bodyType)
        {
            var pn = this.Range.Document._predefinedNotes;

            PredefinedNote note = null;
            switch (bodyType)
            {
                case BodyType.EndnoteContinuationNotice:
                    note = pn.EndnoteContinuationNotice;
                    break;
                case BodyType.EndnoteContinuationSeparator:
                    note = pn.EndnoteContinuationSeparator;
                    break;
                case BodyType.EndnoteSeparator:
                    note = pn.EndnoteSeparator;
                    break;
            }

            if (note == null)
            {
                note = new PredefinedNote(this.Range.Document, GetNextAvailableId(), bodyType);
                var noteBody = note.Body; //initialize some stuff

                var para = note.Body.Paragraphs.Add();
                var spacing = para.Format.Spacing;
                spacing.SpaceAfter = 0;
                spacing.LineSpacingRule = LineSpacingRule.Auto;
                spacing.LineSpacing = 1;

                Run content = new Run(note.Body);
                content.InsertInto(para, InsertLocation.End, false, false);
                switch (bodyType)
                {
                    case BodyType.EndnoteContinuationNotice:
                        pn.EndnoteContinuationNotice = note;
                        break;
                    case BodyType.EndnoteContinuationSeparator:
                        new ContinuationSeparatorMark(note.Body).InsertInto(content, InsertLocation.End, false, false);
                        pn.EndnoteContinuationSeparator = note;
                        break;
                    case BodyType.EndnoteSeparator:
                        new SeparatorMark(note.Body).InsertInto(content, InsertLocation.End, false, false);
                        pn.EndnoteSeparator = note;
                        break;
                }
                pn._notesByID.Add(note.ID, note);
                note.IsMain = true;
            }
            return note;
        }

        private long GetNextAvailableId()
        {
            return this.Range.Document._predefinedNotes.GetNextAvailableId();
        }
    }
}
