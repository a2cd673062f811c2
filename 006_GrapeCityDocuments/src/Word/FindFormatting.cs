/*
 * Holds search criteria in two dictionaries: direct font and paragraph values that arrive through
 * the IFormattingSource members, and style names kept in _otherValues under per-type style keys.
 * FindRanges walks the markers of a range, resolves each marker to an ITableFormattingSource and
 * yields each stretch of consecutive matching markers as a Range. MatchesFormatting requires every
 * direct value to match, and at least one style entry when any exist. FindOptions bundles the
 * search flags, creates a FindFormatting for its document on first access and maps the flags to
 * RegexOptions.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Fields;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    ///  Specifies the formatting to search for.
    /// </summary>
    public class FindFormatting : IFormattingSource
    {
        internal FindFormatting(DocumentBase document)
        {
            _document = document;
        }

        /// <summary>
        /// Gets or sets the paragraph or character style to search for.
        /// </summary>
        public Style Style
        {
            get
            {
                // The stored name is looked up only when a name exists for the current _type; a
                // style whose type is neither Character nor Paragraph is reported as null.
                var st = _name != null ? _document.Styles.d(_name) : null;
                if (!IsSupportedStyle(st))
                    st = null;
                return st;
            }
            set
            {
                // Null is accepted; it sets _type to null, and the _name setter then removes both
                // the character and the paragraph style keys.
                if (!IsSupportedStyle(value))
                    throw new ArgumentException(FieldMessages.a(FieldMessages.eg, "Character", "Paragraph", "Style"));

                // _type must be assigned before _name, because the _name setter chooses the key
                // from _type; assigning a paragraph style stores its name under the paragraph key
                // and drops any character key.
                _type = value?.Type;
                _name = value?.aa;

                // Runs after _name, so for a character style with a non-empty ac that value
                // replaces the entry under the character key; for a paragraph style with a
                // non-empty ac the character key is removed.
                SetCharacterStyle(value);
            }
        }

        /// <summary>
        /// Gets font options.
        /// </summary>
        public Font Font
        {
            get
            {
                // Created once and cached, so criteria set through repeated Font calls accumulate
                // on the same object.
                if (_font == null)
                    _font = new Font(this, string.Empty);
                return _font;
            }
        }
        /// <summary>
        /// Gets paragraph format options.
        /// </summary>
        public ParagraphFormat ParagraphFormat
        {
            get
            {
                if (_paragraphFormat == null)
                    _paragraphFormat = new ParagraphFormat(this, string.Empty);
                return _paragraphFormat;
            }
        }

        /// <summary>
        /// Clears formatting options.
        /// </summary>
        public void Clear()
        {
            // Both dictionaries and the style type are reset, but the cached Font and
            // ParagraphFormat objects are kept and stay bound to this instance.
            _type = null;
            _otherValues.Clear();
            _directFormattingValues.Clear();
        }

        /// <summary>
        /// Indicates whether this Find Formatting object has any formatting options to be specified.
        /// </summary>
        public bool HasValue
        {
            get
            {
                // With no direct values, the result depends only on whether a style type is set;
                // _otherValues is not inspected.
                if (_directFormattingValues.Count == 0)
                {
                    return _type.HasValue;
                }

                return true;
            }
        }

        #region IFormattingSource
        DocumentBase IFormattingSource.Document { get { return _document; } }

        Dictionary<string, object> IFormattingSource.Properties { get { return _directFormattingValues; } }

        /// <summary>
        /// Properties returns _directFormattingValues, so values set here are the same entries
        /// MatchesFormatting later compares.
        /// </summary>
        void IFormattingSource.SetProperty(string key, object value)
        {
            ((IFormattingSource)this).Properties[key] = value;
        }

        void IFormattingSource.RemoveProperty(string key)
        {
            ((IFormattingSource)this).Properties.Remove(key);
        }

        void IFormattingSource.CopyFrom(IFormattingSource overridingFormatting)
        {
            // With no direct values there is nothing to copy; otherwise each of this object's keys
            // is handed to FormattingBag.d together with both property dictionaries.
            if (!((IFormattingSource)this).HasDirectFormatting(null))
            {
                return;
            }

            var thisDirectFormatting = ((IFormattingSource)this).Properties;
            var thatDirectFormatting = overridingFormatting.Properties;
            foreach (var key in thisDirectFormatting.Keys)
            {
                FormattingBag.d(thisDirectFormatting, thatDirectFormatting, key);
            }
        }

        /// <summary>
        /// The source is flat: a present key resolves to this object itself rather than to a nested
        /// child.
        /// </summary>
        IFormattingSource IFormattingSource.GetChild(string key)
        {
            if (!_directFormattingValues.ContainsKey(key))
            {
                return null;
            }

            return this;
        }

        /// <summary>
        /// Priority 0 for present keys and int.MaxValue for absent ones, the same values
        /// TryGetValue reports.
        /// </summary>
        int IFormattingSource.GetIndex(string key)
        {
            if (!_directFormattingValues.ContainsKey(key))
            {
                return int.MaxValue;
            }

            return 0;
        }

        bool IFormattingSource.HasDirectFormatting(string prefix)// checks if there are properties with specified prefix e.g. "Font"
        {
            if (_directFormattingValues.Count == 0)
            {
                return false;
            }

            if (string.IsNullOrEmpty(prefix))
            {
                prefix = "";
            }
            else // to ensure that there will be only complete words in prefix: "Font" + "."
            {
                prefix = FormattingBag.a(prefix);
            }


            // An empty or null prefix becomes "", which every key starts with, so any non-empty
            // dictionary returns true.
            foreach (var key in _directFormattingValues.Keys)
            {
                if (key.StartsWith(prefix))
                {
                    return true;
                }
            }

            return false;
        }

        T IFormattingSource.GetValue<T>(string key, T defaultValue)
        {
            int dummy;
            return ((IFormattingSource)this).TryGetValue<T>(key, defaultValue, out dummy);
        }

        T IFormattingSource.TryGetValue<T>(string key, T defaultValue, out int priority)
        {
            if (_directFormattingValues.ContainsKey(key))
            {
                priority = 0;
                // The stored object is cast to T, so the caller must ask for the exact type that
                // was stored; a boxed int cannot be read back as a long.
                return (T)_directFormattingValues[key];
            }
            priority = int.MaxValue;
            return defaultValue;
        }

        Dictionary<string, object> IFormattingSource.GetProperties(string prefix)
        {
            var result = new Dictionary<string, object>();

            foreach (var key in _directFormattingValues.Keys)
            {
                // The prefix is used as given; MatchesFormatting passes string.Empty to get a copy
                // of every entry.
                if (key.StartsWith(prefix))
                {
                    result[key] = _directFormattingValues[key];
                }
            }

            return result;
        }
        #endregion

        /// <summary>
        /// A marker with no formatting source neither starts nor ends a run, while a non-matching
        /// one closes it. Example: markers A match, B no source, C match, D no match, E match
        /// yields A..C and E..E.
        /// </summary>
        internal IEnumerable<Range> FindRanges(RangeBase range)
        {
            Marker first = null;
            Marker last = null;

            var marker = range.Start;
            // Comparing against End.Next rather than End makes the end marker itself part of the
            // scan.
            while (marker != range.End.Next)
            {
                var source = GetMarkerSource(marker);
                if (source != null)
                {
                    if (MatchesFormatting(source))
                    {
                        if (first == null)
                        {
                            first = marker;
                        }
                        last = marker;
                    }
                    else if (first != null)
                    {
                        // The range ends at the last matching marker, so markers without a source
                        // after it are left out.
                        yield return new Range(range.Body, first, last);
                        first = null;
                    }
                }

                marker = marker.Next;
            }

            // Emits a run that is still open when the scan reaches the end of the range.
            if (first != null)
            {
                yield return new Range(range.Body, first, last);
            }
        }

        /// <summary>
        /// Items without a source are skipped unless returnFalseOnNull is set, in which case the
        /// first one makes the result false; an empty list returns true.
        /// </summary>
        internal bool ContainsFormatting(IEnumerable<ContentObject> list, bool returnFalseOnNull = false)
        {
            foreach (var item in list)
            {
                ITableFormattingSource ctrl = GetFormattingSource(item);
                if (ctrl == null)
                {
                    if (returnFalseOnNull)
                        return false;
                    continue;
                }

                if (!MatchesFormatting(ctrl))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Direct values combine with AND and style entries with OR. Example: criteria Bold true
        /// plus a character-style entry match only a source whose properties hold an equal Bold
        /// value and an equal value under that style key.
        /// </summary>
        bool MatchesFormatting(ITableFormattingSource ctrl)
        {
            if (ctrl == null)
                return false;

            var thatDirectFormatting = ((IFormattingSource)ctrl).GetProperties(string.Empty);

            foreach (var thisFormatting in _directFormattingValues)
            {
                if (!thatDirectFormatting.ContainsKey(thisFormatting.Key))
                {
                    return false;
                }

                // Equals on boxed values also compares types, so a boxed int 12 does not equal a
                // boxed float 12.
                if (!thisFormatting.Value.Equals(thatDirectFormatting[thisFormatting.Key]))
                {
                    return false;
                }
            }

            var stylesMatch = _otherValues.Count == 0;

            if (!stylesMatch)
            {
                foreach (var thisFormatting in _otherValues)
                {
                    // The loop keeps going after a hit; the result is the same either way, since
                    // stylesMatch only ever becomes true here.
                    if (thatDirectFormatting.ContainsKey(thisFormatting.Key) && thisFormatting.Value.Equals(thatDirectFormatting[thisFormatting.Key]))
                    {
                        stylesMatch = true;
                    }
                }
            }

            return stylesMatch;
        }

        ITableFormattingSource GetMarkerSource(Marker marker)
        {
            // An End marker whose content has ContentKind.e is treated as a Paragraph, and its
            // Mark supplies the formatting instead of the content itself.
            if (marker.Type == MarkerType.End &&
                marker.Content != null &&
                marker.Content.ContentKind == ContentKind.e)
            {
                return (marker.Content as Paragraph).Mark;
            }

            return GetFormattingSource(marker.Content);
        }

        ITableFormattingSource GetFormattingSource(ContentObject c)
        {
            // Climbs the parent chain until some content implements ITableFormattingSource;
            // returns null for null input or when the root is reached without one.
            var ctrl = c as ITableFormattingSource;
            while (ctrl == null)
            {
                c = c?.ParentContent;
                if (c == null)
                    return null;
                ctrl = c as ITableFormattingSource;
            }

            return ctrl;
        }

        /// <summary>
        /// Has no storage of its own; it reads and writes the _otherValues entry for the key of the
        /// current _type, so a style name exists only while a type is set.
        /// </summary>
        private string _name
        {
            get
            {
                var key = GetStyleKey(_type);
                if (key == null || !_otherValues.ContainsKey(key))
                    return null;

                return _otherValues[key] as string;
            }
            set
            {
                var characterStyleKey = GetStyleKey(StyleType.Character);
                var paragraphStyleKey = GetStyleKey(StyleType.Paragraph);

                switch (_type)
                {
                    // With no type, any previously stored style name of either kind is discarded.
                    case null:
                        if (_otherValues.ContainsKey(characterStyleKey))
                            _otherValues.Remove(characterStyleKey);
                        if (_otherValues.ContainsKey(paragraphStyleKey))
                            _otherValues.Remove(paragraphStyleKey);
                        break;
                    case StyleType.Character:
                        _otherValues[characterStyleKey] = value;
                        if (_otherValues.ContainsKey(paragraphStyleKey))
                            _otherValues.Remove(paragraphStyleKey);
                        break;
                    case StyleType.Paragraph:
                        _otherValues[paragraphStyleKey] = value;
                        if (_otherValues.ContainsKey(characterStyleKey))
                            _otherValues.Remove(characterStyleKey);
                        break;
                }
            }
        }

        private void SetCharacterStyle(Style s)
        {
            // Returns for a null style or an empty ac, which leaves the entry written by the _name
            // setter in place.
            if (string.IsNullOrEmpty(s?.ac))
                return;

            var characterStyleFriendlyName = s?.Type == StyleType.Character ? s.ac : null;

            var characterStyleKey = GetStyleKey(StyleType.Character);
            if (characterStyleFriendlyName != null)
                _otherValues[characterStyleKey] = characterStyleFriendlyName;
            else
            {
                if (_otherValues.ContainsKey(characterStyleKey))
                    _otherValues.Remove(characterStyleKey);
            }
        }


        /// <summary>
        /// Returns null for a missing type, which makes the _name getter report no name.
        /// </summary>
        private string GetStyleKey(StyleType? styleType)
        {
            if (!styleType.HasValue)
                return null;
            else
                return Style.a(styleType.Value);
        }

        private StyleType? _type
        {
            get { return _styleType; }
            set
            {
                _styleType = value;
            }
        }


        private StyleType? _styleType;

        private Font _font;
        private DocumentBase _document;
        private ParagraphFormat _paragraphFormat;

        /// <summary>
        /// Every entry here must be present with an equal value in a source for it to match.
        /// </summary>
        private Dictionary<string, object> _directFormattingValues = new Dictionary<string, object>();
        /// <summary>
        /// Holds the style keys; when it is non-empty, a source must match at least one entry.
        /// </summary>
        private Dictionary<string, object> _otherValues = new Dictionary<string, object>();

        private bool IsSupportedStyle(Style s)
        {
            // Null counts as supported so that a style can be cleared through the Style setter.
            return s == null || s.Type == StyleType.Character || s.Type == StyleType.Paragraph;
        }
    }

    /// <summary>
    /// Represents a set of in-document search options.
    /// </summary>
    public class FindOptions
    {
        /// <summary>
        /// Initializes an instance of the <see cref="FindOptions"/> class.
        /// </summary>
        public FindOptions(DocumentBase document)
        {
            _document = document;
            RegularExpressions = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to search backwards.
        /// </summary>
        public bool SearchBackwards
        {
            get { return _searchBackwards; }
            set { _searchBackwards = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to ignore case.
        /// </summary>
        public bool IgnoreCase
        {
            get { return _ignoreCase; }
            set { _ignoreCase = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use culture-invariant evaluation.
        /// </summary>
        public bool UseCultureInvariant
        {
            get { return _cultureInvariant; }
            set { _cultureInvariant = value; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether to find text using regular expressions.
        /// </summary>
        public bool RegularExpressions
        {
            get { return _regularExpressions; }
            set { _regularExpressions = value; }
        }
        /// <summary>
        /// Gets a value that represents a collection of formatting options to search for.
        /// </summary>
        public FindFormatting FormattingOptions
        {
            get
            {
                // Created on first access for the options' document, so reading FormattingOptions
                // never returns null.
                if (_formatting == null)
                    _formatting = new FindFormatting(_document);
                return _formatting;
            }
            private set { _formatting = value; }
        }

        internal bool IgnoreFormatting
        {
            get { return _ignoreFormatting; }
            set { _ignoreFormatting = value; }
        }

        /// <summary>
        /// Only three flags are mapped; RegularExpressions and IgnoreFormatting do not change the
        /// options. Example: SearchBackwards and IgnoreCase set give RightToLeft combined with
        /// IgnoreCase.
        /// </summary>
        internal System.Text.RegularExpressions.RegexOptions ToRegexOptions()
        {
            var options = System.Text.RegularExpressions.RegexOptions.None;
            if (SearchBackwards)
                options |= System.Text.RegularExpressions.RegexOptions.RightToLeft;
            if (IgnoreCase)
                options |= System.Text.RegularExpressions.RegexOptions.IgnoreCase;
            if (UseCultureInvariant)
                options |= System.Text.RegularExpressions.RegexOptions.CultureInvariant;
            return options;
        }

        private bool _searchBackwards;
        private bool _ignoreCase;
        private bool _cultureInvariant;
        private bool _regularExpressions;
        private bool _ignoreFormatting;
        DocumentBase _document;

        private FindFormatting _formatting;
    }
}
