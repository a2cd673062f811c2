/*
 * Numbers SEQ fields per Body and caches the results. ScanSequenceFields walks a body, tracks the
 * outline levels of paragraphs between fields and stores a SequenceResult for each SEQ field
 * through CreateEntry. Results are keyed by body, then sequence id (case-insensitive), then field,
 * and are read back with TryGetEntry. RegisterBookmark and TryGetBookmark map a body, sequence id
 * and bookmark to a field.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Fields;

namespace GrapeCity.Documents.Fields
{
    internal class SequenceFieldCache : ResetBroadcaster.IResettable
    {
        /// <summary>
        /// Inner dictionaries are created on first use. A second call for the same field replaces
        /// the earlier result, and the new result is returned.
        /// </summary>
        public FieldUpdater.SequenceResult CreateEntry(Body body, string sequenceId, IDocumentPart field, int number, int displayNumber, string text)
        {
            Dictionary<string, Dictionary<IDocumentPart, FieldUpdater.SequenceResult>> sequences;
            if (!this.entries.TryGetValue(body, out sequences))
            {
                sequences = new Dictionary<string, Dictionary<IDocumentPart, FieldUpdater.SequenceResult>>(StringComparer.InvariantCultureIgnoreCase);
                this.entries[body] = sequences;
            }

            Dictionary<IDocumentPart, FieldUpdater.SequenceResult> dictionary;
            if (!sequences.TryGetValue(sequenceId, out dictionary))
            {
                dictionary = new Dictionary<IDocumentPart, FieldUpdater.SequenceResult>();
                sequences[sequenceId] = dictionary;
            }

            FieldUpdater.SequenceResult result = new FieldUpdater.SequenceResult(number, displayNumber, text);
            dictionary[field] = result;
            return result;
        }

        public void RegisterBookmark(Body body, string sequenceId, string bookmark, IDocumentPart field)
        {
            this.bookmarks[new SequenceFieldCache.BookmarkKey(body, sequenceId, bookmark)] = field;
        }

        public bool IsScanned(Body body)
        {
            return this.scannedBodies.Contains(body);
        }

        /// <summary>
        /// outlineLevel holds the numerically smallest level below 9 seen on a paragraph since the
        /// last SEQ field, or BodyText if there was none. It is reset after every SEQ field of any
        /// id. dictionary holds the running number per id, starting at 0.
        /// </summary>
        public void ScanSequenceFields(Body body)
        {
            OutlineLevel outlineLevel = OutlineLevel.BodyText;
            Dictionary<string, int> dictionary = new Dictionary<string, int>();
            // The body is marked before the walk, so IsScanned is already true while the walk
            // runs.
            this.scannedBodies.Add(body);
            foreach (ContentObject contentObject in body)
            {
                // Paragraphs of kind e only update outlineLevel and are never checked for a field.
                if (contentObject.Kind == ContentKind.e)
                {
                    Paragraph paragraph = contentObject as Paragraph;
                    if (paragraph != null)
                    {
                        OutlineLevel level = paragraph.Format.OutlineLevel;
                        if ((int)level < 9 && (outlineLevel == OutlineLevel.BodyText || (int)level < (int)outlineLevel))
                        {
                            outlineLevel = level;
                        }
                        continue;
                    }
                }
                IDocumentPart field;
                if (FieldUpdater.TryGetField(contentObject, out field, false))
                {
                    // The comparison is ordinal, so the name must be exactly "SEQ" in upper case.
                    if (field.Name != "SEQ")
                    {
                        continue;
                    }
                    SeqFieldOptions seqFieldOptions = new SeqFieldOptions(field);
                    string id = seqFieldOptions.Id;
                    int number = dictionary.ContainsKey(id) ? dictionary[id] : 0;
                    // previous is the number before this field, and it is what CreateEntry stores
                    // as number. counted is false for a field that HasMultipleSequences reports
                    // on.
                    int previous = number;
                    int displayNumber = -1;
                    bool counted = !FieldUpdater.HasMultipleSequences(field);
                    // By default, two plain fields of one id give entries (0, 1) and (1, 2).
                    // ResetTo sets the running number to ResetTo, and Repeat leaves it unchanged.
                    // For ResetAt and Bookmark, a ResetAt of BodyText changes nothing. Otherwise,
                    // when outlineLevel is numerically at most ResetAt, a counted field restarts
                    // at 1; if not, it adds 1. An uncounted field keeps its number and gets
                    // displayNumber -2 in the first case and -1 in the second.
                    switch (seqFieldOptions.Behavior)
                    {
                    case SeqFieldBehavior.ResetTo:
                        number = seqFieldOptions.ResetTo;
                        break;
                    case SeqFieldBehavior.ResetAt:
                    case SeqFieldBehavior.Bookmark:
                        if (seqFieldOptions.ResetAt == OutlineLevel.BodyText)
                        {
                            break;
                        }
                        if ((int)outlineLevel <= (int)seqFieldOptions.ResetAt)
                        {
                            number = (counted ? 1 : number);
                            displayNumber = -2;
                        } else
                        {
                            if (!counted)
                            {
                                break;
                            }
                            number++;
                        }
                        break;
                    case SeqFieldBehavior.Repeat:
                        break;
                    default:
                        number++;
                        break;
                    }
                    outlineLevel = OutlineLevel.BodyText;
                    // The options' ErrorResource is passed as the entry text.
                    this.CreateEntry(body, seqFieldOptions.Id, field, previous, counted ? number : displayNumber, seqFieldOptions.ErrorResource);
                    // The running number is stored after the entry, so the next field of this id
                    // starts from it.
                    dictionary[id] = number;
                }
            }
        }

        /// <summary>
        /// Returns false when the body, id or field has no entry; result is then null.
        /// </summary>
        public bool TryGetEntry(Body body, string sequenceId, IDocumentPart field, out FieldUpdater.SequenceResult result)
        {
            result = null;
            Dictionary<string, Dictionary<IDocumentPart, FieldUpdater.SequenceResult>> sequences;
            if (!this.entries.TryGetValue(body, out sequences))
            {
                return false;
            }

            Dictionary<IDocumentPart, FieldUpdater.SequenceResult> dictionary;
            return sequences.TryGetValue(sequenceId, out dictionary) && dictionary.TryGetValue(field, out result);
        }

        public bool TryGetBookmark(Body body, string sequenceId, string bookmark, out IDocumentPart field)
        {
            return this.bookmarks.TryGetValue(new SequenceFieldCache.BookmarkKey(body, sequenceId, bookmark), out field);
        }

        public void Reset()
        {
            this.entries.Clear();
            this.bookmarks.Clear();
        }

        private readonly Dictionary<Body, Dictionary<string, Dictionary<IDocumentPart, FieldUpdater.SequenceResult>>> entries = new Dictionary<Body, Dictionary<string, Dictionary<IDocumentPart, FieldUpdater.SequenceResult>>>();
        private readonly HashSet<Body> scannedBodies = new HashSet<Body>();
        private readonly Dictionary<SequenceFieldCache.BookmarkKey, IDocumentPart> bookmarks = new Dictionary<SequenceFieldCache.BookmarkKey, IDocumentPart>();

        /// <summary>
        /// Equals and GetHashCode must agree. Both compare the body with object.Equals and both
        /// strings with InvariantCultureIgnoreCase, so "Figure" and "FIGURE" give the same key.
        /// Hashes combine as hash * 31 + next, with 0 for a null part.
        /// </summary>
        private class BookmarkKey
        {
            public Body Body
            {
                get
                {
                    return this.body;
                }
            }

            public string SequenceId
            {
                get
                {
                    return this.sequenceId;
                }
            }

            public string Bookmark
            {
                get
                {
                    return this.bookmark;
                }
            }

            public BookmarkKey(Body body, string sequenceId, string bookmark)
            {
                this.body = body;
                this.sequenceId = sequenceId;
                this.bookmark = bookmark;
            }

            public override bool Equals(object obj)
            {
                BookmarkKey other = obj as BookmarkKey;
                return other != null
                    && object.Equals(this.body, other.body)
                    && StringComparer.InvariantCultureIgnoreCase.Equals(this.sequenceId, other.sequenceId)
                    && StringComparer.InvariantCultureIgnoreCase.Equals(this.bookmark, other.bookmark);
            }

            public override int GetHashCode()
            {
                int hash = this.body != null ? this.body.GetHashCode() : 0;
                hash = hash * 31 + (this.sequenceId != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(this.sequenceId) : 0);
                hash = hash * 31 + (this.bookmark != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(this.bookmark) : 0);
                return hash;
            }

            private readonly Body body;

            private readonly string sequenceId;

            private readonly string bookmark;
        }
    }
}
