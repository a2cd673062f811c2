using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using GrapeCity.Documents.Fields;

namespace GrapeCity.Documents.Word.Fields
{
    /// <summary>
    /// Controls the options of a TC field that marks an entry for a TOC.
    /// </summary>
    public class TcFieldOptions : BaseFieldOptions, IFieldOptions
    {
        internal class TcFieldSwitches
        {
            // Letter identifier of the entry type.
            public const char TypeSwitch = 'f';
            // Level at which the entry is displayed.
            public const char LevelSwitch = 'l';
            // Specifies that page numbers are not generated with the entry.
            public const char OmitPageSwitch = 'n';
        }

        private DocumentBase m_document;
        private InlineRichText m_content;
        private OutlineLevel m_displayLevel;
        private char? m_type;
        private bool m_omitPageNumber;

        public TcFieldOptions(DocumentBase doc)
        {
            Load(doc, null);
        }

        /// <summary>
        /// Loads the options from the specified field.
        /// </summary>
        public TcFieldOptions(SimpleField field) : base(field)
        {
            Load(field);
        }

        /// <summary>
        /// Loads the options from the specified field.
        /// </summary>
        public TcFieldOptions(ComplexField field) : base(field)
        {
            Load(field);
        }

        internal TcFieldOptions(IDocumentPart fieldData) : base(fieldData)
        {
            Load(fieldData.Document, fieldData);
        }

        /// <summary>
        /// Loads the field code properties.
        /// </summary>
        /// <param name="field">An instance of a simple field.</param>
        public void Load(SimpleField field)
        {
            Load(field.Document, field);
        }

        /// <summary>
        /// Loads the field code properties.
        /// </summary>
        /// <param name="field">An instance of a complex field.</param>
        public void Load(ComplexField field)
        {
            Load(field.Document, field);
        }

        /// <summary>
        /// Saves the field code corresponding to the current TcOptions into the specified field.
        /// </summary>
        public void Save(ComplexField field)
        {
            field.SetCodeFromRichText(BuildCode(field.Document));
        }

        /// <summary>
        /// Saves the field code corresponding to the current TcOptions into the specified field.
        /// </summary>
        public void Save(SimpleField field)
        {
            // A simple field stores plain text, so the rich formatting of the content is lost
            // here. The complex overload keeps it.
            field.Code = ToString();
        }

        /// <summary>
        /// Gets the entry text.
        /// </summary>
        public InlineRichText Content
        {
            get { return m_content; }
        }

        /// <summary>
        /// Gets or sets a letter identifier that can be used to specify a TC entry to be Collected.
        /// </summary>
        public char? Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        /// <summary>
        /// Gets or sets the level at which the entry will be displayed in the TOC.
        /// </summary>
        /// <remarks>This property cannot be set to OutlineLevel.BodyText.</remarks>
        public OutlineLevel DisplayLevel
        {
            get { return m_displayLevel; }
            set
            {
                // BodyText and any value above it are rejected, so only Level1 to Level9 can be
                // stored.
                if (value >= OutlineLevel.BodyText)
                {
                    throw new ArgumentOutOfRangeException(FieldMessages.FormatMessage(FieldMessages.ArgumentExceptionArgMustBeInRange, OutlineLevel.Level1, OutlineLevel.Level9, "DisplayLevel"));
                }

                m_displayLevel = value;
            }
        }

        /// <summary>
        /// Specifies that page numbers are not generated with the specified entry (omits page number).
        /// </summary>
        public bool OmitPageNumber
        {
            get { return m_omitPageNumber; }
            set { m_omitPageNumber = value; }
        }

        /// <summary>
        /// Returns the field code.
        /// </summary>
        public override string ToString()
        {
            return BuildCode(m_document).Text;
        }

        /// <summary>
        /// This lists which switches take an argument. \n is a flag.
        /// </summary>
        internal override bool IsFieldSwitch(char switchChar)
        {
            switch (switchChar)
            {
                case 'f':
                case 'l':
                    return true;
                case 'n':
                    return false;
                default:
                    return false;
            }
        }

        private void Load(DocumentBase doc, IDocumentPart fieldData)
        {
            if (doc == null)
            {
                throw new ArgumentNullException("doc");
            }

            m_document = doc;
            m_content = GetContent(fieldData);
            m_displayLevel = GetDisplayLevel(fieldData);

            // The \f value is read as a single letter. Null means no type is set.
            Type = FieldCodeText.GetSwitchValue(fieldData, TcFieldSwitches.TypeSwitch, false);
            // Without field data nothing is omitted.
            OmitPageNumber = fieldData != null && fieldData.Formatting.ContainsToken(TcFieldSwitches.OmitPageSwitch);
        }

        private OutlineLevel GetDisplayLevel(IDocumentPart fieldData)
        {
            OutlineLevel displayLevel = OutlineLevel.Level1;
            FieldSwitch t;
            if (fieldData != null && fieldData.Formatting.TryGetAtmostOneToken(TcFieldSwitches.LevelSwitch, out t))
            {
                string levelString = t.Result?.Text;
                OutlineLevel ol;
                if (FieldCodeText.TryParseOutlineLevel(levelString, out ol))
                {
                    displayLevel = ol;
                }
            }

            return displayLevel;
        }

        private InlineRichText GetContent(IDocumentPart fieldData)
        {
            // The entry text is the field's first argument. An empty argument list gives empty
            // text tied to the document.
            if (fieldData == null || fieldData.Style.Count == 0)
            {
                return new InlineRichText(m_document);
            }

            InlineRichText t = new InlineRichText(fieldData.Style[0]);
            // The escapes in the stored argument are removed so that Content holds plain text.
            // BuildCode escapes it again through AppendRichText.
            FieldCodeText.UnescapeRichText(t);
            return t;
        }

        private InlineRichText BuildCode(DocumentBase doc)
        {
            StringBuilder sb = new StringBuilder();
            // The leading and trailing spaces keep the switches apart from the surrounding field
            // delimiters.
            sb.Append(' ');
            sb.Append("TC");
            var ret = new InlineRichText(doc, sb.ToString());

            InlineRichText src = Content;
            InlineRichText dest = ret;
            FieldCodeText.AppendRichText(src, dest, null);

            sb.Clear();
            if (Type.HasValue)
            {
                sb.Append(FieldCodeText.SwitchWithChar(TcFieldSwitches.TypeSwitch, Type));
            }

            // Level1 is the implied default when \l is absent, so it is left out of the code.
            if (DisplayLevel != OutlineLevel.Level1) //if field switch \l not given, we use displayLevel = level1
            {
                sb.Append(FieldCodeText.SwitchWithLevel(TcFieldSwitches.LevelSwitch, DisplayLevel));
            }

            if (OmitPageNumber)
            {
                sb.Append(FieldCodeText.FormatSwitch(TcFieldSwitches.OmitPageSwitch));
            }

            sb.Append(' ');

            ret.AppendText(sb.ToString());
            return ret;
        }
    }

    /// <summary>
    /// Returns a range of OutlineLevels.
    /// </summary>
    public class OutlineLevelRange
    {
        private OutlineLevel m_from;
        private OutlineLevel m_to;

        internal OutlineLevelRange(bool initialized)
        {
            // Passing true builds an empty range; passing false builds the full Level1 to Level9
            // range.
            From = initialized ? OutlineLevel.BodyText : OutlineLevel.Level1;
            To = initialized ? OutlineLevel.BodyText : OutlineLevel.Level9;
        }

        /// <summary>
        /// OutlineLevel that begins this range. 
        /// </summary>
        /// <remarks>
        /// BodyText means an empty instance.
        /// </remarks>
        public OutlineLevel From
        {
            get { return m_from; }
            internal set { m_from = value; }
        }

        /// <summary>
        /// OutlineLevel that ends this range.
        /// </summary>
        /// <remarks>
        /// BodyText means an empty instance.
        /// </remarks>
        public OutlineLevel To
        {
            get { return m_to; }
            internal set { m_to = value; }
        }

        /// <summary>
        /// Returns true if there is no range.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return From == OutlineLevel.BodyText && To == OutlineLevel.BodyText;
            }
        }

        /// <summary>
        /// Returns true if From is Level1 and To is Level9.
        /// </summary>
        public bool IsMax
        {
            get
            {
                return From == OutlineLevel.Level1 && To == OutlineLevel.Level9;
            }
        }

        /// <summary>
        /// Empties this range instance.
        /// </summary>
        public void Empty()
        {
            From = OutlineLevel.BodyText;
            To = OutlineLevel.BodyText;
        }

        /// <summary>
        /// Sets this range to its maximum value.
        /// </summary>
        public void Max()
        {
            From = OutlineLevel.Level1;
            To = OutlineLevel.Level9;
        }

        /// <summary>
        /// Sets the value of this range.
        /// </summary>
        /// <param name="from">
        /// OutlineLevel that begins this range. 
        /// To specify an empty range, use Empty function.
        /// </param >
        /// <param name="to">
        /// OutlineLevel that ends this range.
        /// To specify an empty range, use Empty function.
        /// </param>
        public void Set(OutlineLevel from, OutlineLevel to)
        {
            if (from >= OutlineLevel.BodyText)
            {
                var msg = string.Format(FieldMessages.TocInvalidRange, "from", OutlineLevel.Level1, OutlineLevel.Level9);
                throw new ArgumentOutOfRangeException(msg);
            }

            if (to >= OutlineLevel.BodyText)
            {
                var msg = string.Format(FieldMessages.TocInvalidRange, "to", OutlineLevel.Level1, OutlineLevel.Level9);
                throw new ArgumentOutOfRangeException(msg);
            }

            // From must not be after To, so a single-level range is allowed.
            if (from > to)
            {
                var msg = string.Format(FieldMessages.TocFromGreaterThan, "from", "to");
                throw new ArgumentOutOfRangeException(msg);
            }

            From = from;
            To = to;
        }

        /// <summary>
        /// Returns true if the given OutlineLevel is in the range.
        /// </summary>
        /// <param name="level">OutlineLevel to check.</param>
        public bool InRange(OutlineLevel level)
        {
            return level >= From && level <= To;
        }

        /// <summary>
        /// Returns an array of outline levels in this range.
        /// </summary>
        public OutlineLevel[] ToArray()
        {
            if (IsEmpty)
            {
                return new OutlineLevel[0];
            }

            int i = 0;
            // The array length relies on the enum values being consecutive. For example, Level2 to
            // Level4 gives 3 entries.
            var array = new OutlineLevel[To - From + 1];
            for (var level = From; level <= To; level++)
            {
                array[i++] = level;
            }
            return array;
        }

        /// <summary>
        /// Returns the range in (x-y) form.
        /// </summary>
        public override string ToString()
        {
            if (IsEmpty)
            {
                return string.Empty;
            }

            // OutlineLevel is zero-based, so Level1 to Level3 prints as "1-3".
            return string.Format("{0}-{1}", (int)From + 1, (int)To + 1);
        }

        internal static bool TryParseRange(string range, bool hasAdditionalSwitches, out OutlineLevelRange outlineLevelRange)
        {
            // The range starts empty (BodyText to BodyText). An absent or blank range becomes Max
            // only when no other entry source is present, and that case still counts as success.
            outlineLevelRange = new OutlineLevelRange(initialized: true);
            if (string.IsNullOrWhiteSpace(range))
            {
                if (!hasAdditionalSwitches)
                {
                    outlineLevelRange.Max();
                }

                return true;
            }

            range = FieldCodeText.Unescape(range);
            var items = new List<string>(range.Split(new char[] { '-' }));
            // Input with no '-' gives a single item and fails. For example, "3" fails while "2-4"
            // parses to Level2 to Level4.
            if (items.Count < 2)
            {
                return false;
            }

            if (!FieldCodeText.TryParseOutlineLevel(items[0].Trim(), out var from))
            {
                return false;
            }

            if (!FieldCodeText.TryParseOutlineLevel(items[1].Trim(), out var to))
            {
                return false;
            }

            if (from > to)
            {
                return false;
            }

            outlineLevelRange.Set(from, to);
            return true;
        }
    }

    /// <summary>
    /// Indicates what additional information, if any, to include from the content of the source of your entries.
    /// </summary>
    public class TocEntryFormatting
    {
        internal class TocEntrySwitches
        {
            // Hyperlinks will be created for the text of the TOC that corresponds to each of the source locations, including allowance for TCFields.
            public const char HyperlinkSwitch = 'h';
            // Preserves any tab (ASCII character 9) characters in the text of the paragraph that contains a TC field and the text of any paragraph that with a style name that matches any of the criteria matched.
            public const char TabsSwitch = 'w';
            // Preserves any new line (ASCII character 11) characters in the text of the paragraph that contains a TC field and the text of any paragraph that with a style name that matches any of the criteria matched.
            public const char NewLinesSwitch = 'x';
            // Hides tab leader and page number in Web Layout view.
            public const char WebViewSwitch = 'z';
        }

        private bool m_createHyperlink;
        private bool m_preserveTabs;
        private bool m_preserveNewLines;
        private bool m_hidePageNumbersInWebView;

        internal TocEntryFormatting(IDocumentPart fieldData)
        {
            if (fieldData == null)
            {
                return;
            }

            CreateHyperlink = fieldData.Formatting.ContainsToken(TocEntrySwitches.HyperlinkSwitch);
            PreserveTabs = fieldData.Formatting.ContainsToken(TocEntrySwitches.TabsSwitch);
            PreserveNewLines = fieldData.Formatting.ContainsToken(TocEntrySwitches.NewLinesSwitch);
            HidePageNumbersInWebView = fieldData.Formatting.ContainsToken(TocEntrySwitches.WebViewSwitch);
        }

        /// <summary>
        /// Creates hyperlink for the text of TOC.
        /// </summary>
        public bool CreateHyperlink
        {
            get { return m_createHyperlink; }
            set { m_createHyperlink = value; }
        }

        /// <summary>
        /// Preserves tabs in the text of the paragraph that contains a TOC field.
        /// </summary>
        public bool PreserveTabs
        {
            get { return m_preserveTabs; }
            set { m_preserveTabs = value; }
        }

        /// <summary>
        /// Preserves new lines in the text of the paragraph that contains a TOC field.
        /// </summary>
        public bool PreserveNewLines
        {
            get { return m_preserveNewLines; }
            set { m_preserveNewLines = value; }
        }

        /// <summary>
        /// Hides tab leader and page number in Web Layout view.
        /// </summary>
        public bool HidePageNumbersInWebView
        {
            get { return m_hidePageNumbersInWebView; }
            set { m_hidePageNumbersInWebView = value; }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (CreateHyperlink)
            {
                sb.Append(FieldCodeText.FormatSwitch(TocEntrySwitches.HyperlinkSwitch));
            }
            if (PreserveTabs)
            {
                sb.Append(FieldCodeText.FormatSwitch(TocEntrySwitches.TabsSwitch));
            }
            if (PreserveNewLines)
            {
                sb.Append(FieldCodeText.FormatSwitch(TocEntrySwitches.NewLinesSwitch));
            }
            if (HidePageNumbersInWebView)
            {
                sb.Append(FieldCodeText.FormatSwitch(TocEntrySwitches.WebViewSwitch));
            }

            return sb.ToString();
        }
    }

    public class TocFieldOptions : BaseFieldOptions, IFieldOptions
    {
        private bool m_flatList;
        private string m_bookmark;
        private TocTcOptions m_tcOptions;
        private TocSeqOptions m_seqOptions;
        private TocStyleLevelCollection m_styles;
        private TocPageNumberOptions m_pageNumberOptions;
        private TocEntryFormatting m_entryFormatting;
        private string m_bookmarkErrorMessage;

        internal class TocFieldSwitches
        {
            public const char BookmarkSwitch = 'b';
        }

        public TocFieldOptions(DocumentBase doc)
        {
            Load(doc, null);
        }

        public TocFieldOptions(SimpleField field) : base(field)
        {
            Load(field);
        }

        public TocFieldOptions(ComplexField field) : base(field)
        {
            Load(field);
        }

        internal TocFieldOptions(IDocumentPart fieldData) : base(fieldData)
        {
            Load(fieldData.Document, fieldData);
        }

        public void Load(SimpleField field)
        {
            Load(field.Document, field);
        }

        public void Load(ComplexField field)
        {
            Load(field.Document, field);
        }

        public void Save(ComplexField field)
        {
            field.Code = ToString();
        }

        public void Save(SimpleField field)
        {
            field.Code = ToString();
        }

        internal override bool IsFieldSwitch(char switchChar)
        {
            switch (switchChar)
            {
                case 'a':
                case 'b':
                case 'c':
                case 'd':
                case 'f':
                case 'l':
                case 'n':
                case 'o':
                case 'p':
                case 's':
                case 't':
                    return true;
                case 'h':
                case 'u':
                case 'w':
                case 'x':
                case 'z':
                    return false;
                default:
                    return false;
            }
        }

        public TocStyleLevelCollection Styles
        {
            get { return m_styles; }
        }

        public TocTcOptions TcFields
        {
            get { return m_tcOptions; }
        }

        public TocSeqOptions SeqFields
        {
            get { return m_seqOptions; }
        }

        public TocPageNumberOptions PageNumbers
        {
            get { return m_pageNumberOptions; }
        }

        public TocEntryFormatting EntryFormatting
        {
            get { return m_entryFormatting; }
        }

        public string Bookmark
        {
            get { return m_bookmark; }
            set
            {
                // A whitespace-only bookmark is stored as null, so no \b switch is written.
                if (value != null)
                {
                    value = value.Trim();
                    if (value == string.Empty)
                    {
                        value = null;
                    }
                }

                m_bookmark = value;
            }
        }

        public bool FlatList
        {
            // Collecting SEQ entries always forces a flat list, whatever m_flatList holds.
            get { return m_seqOptions.Collect || m_flatList; }
            set { m_flatList = value; }
        }

        /// <summary>
        /// Returns the field code.
        /// </summary>
        /// <returns>Field code.</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(' ');
            sb.Append("TOC");

            if (m_bookmark != null)
            {
                sb.Append(FieldCodeText.SwitchWithValue(TocFieldSwitches.BookmarkSwitch, m_bookmark, false, false));
            }

            sb.Append(m_styles);
            sb.Append(m_tcOptions);
            sb.Append(m_seqOptions);
            sb.Append(m_pageNumberOptions);
            sb.Append(m_entryFormatting);
            // \c is written only when SEQ collection is off. When it is on, the \c or \a switch
            // comes from the SEQ options instead.
            if (!m_seqOptions.Collect && m_flatList)
            {
                sb.Append(FieldCodeText.FormatSwitch('c'));
            }

            sb.Append(' ');
            return sb.ToString();
        }

        internal string ResolvedBookmark
        {
            get { return m_bookmarkErrorMessage; }
            private set { m_bookmarkErrorMessage = value; }
        }

        private void Load(DocumentBase doc, IDocumentPart fieldData)
        {
            if(doc == null)
            {
                throw new ArgumentNullException("doc");
            }

            m_bookmark = null;
            m_flatList = false;
            m_tcOptions = new TocTcOptions(fieldData);
            m_seqOptions = new TocSeqOptions(fieldData);
            m_styles = new TocStyleLevelCollection(fieldData, this, doc.Styles);
            m_pageNumberOptions = new TocPageNumberOptions(fieldData);
            m_entryFormatting = new TocEntryFormatting(fieldData);

            if (fieldData != null)
            {
                // Parse bookmark
                FieldSwitch t;
                if (fieldData.Formatting.TryGetAtmostOneToken(TocFieldSwitches.BookmarkSwitch, out t))
                {
                    // A \b switch with an empty value still records an error, and the bookmark
                    // stays empty.
                    m_bookmark = FieldCodeText.Unescape(t.Result?.Text)?.Trim();
                    if (string.IsNullOrEmpty(m_bookmark))
                    {
                        ResolvedBookmark = FieldMessages.BookmarksAreTheOnlyTocLocations;
                    }
                }

                // Parse flat list
                m_flatList = fieldData.Formatting.ContainsToken('a') || fieldData.Formatting.ContainsToken('c');
            }

            // Parse error
            ResolvedBookmark = ResolvedBookmark ?? m_styles.LoadErrorMessage ?? m_tcOptions.FallbackText ?? m_pageNumberOptions.ParseErrorMessage;
        }
    }

    /// <summary>
    /// Controls additional page number formatting options used when generating a TOC.
    /// </summary>
    public class TocPageNumberOptions
    {
        internal class TocPageNumberSwitches
        {
            // Omits page numbers from entries.
            public const char OmitSwitch = 'n';
            // Escaped character as a seperator between the header and page number. Tab (ASCII(9))  character is used by default.
            public const char SeparatorSwitch = 'p';
            // Prefixes page number with sequence identifier
            public const char SequenceSwitch = 's';
            // Changes the separator between the sequence identifier and the page numbers.Can be only a single character. If no separator is specified, a hyphen is used.
            public const char PrefixSwitch = 'd';
        }

        private const char DefaultSeperator = '\t';
        private const char DefaultPrefixSeparator = '-';
        private char m_level2Seperator;
        private string m_prefixSequenceId;
        private OutlineLevelRange m_omitLevels;
        private char m_seperator;
        private readonly string m_errorMessage;

        internal TocPageNumberOptions(IDocumentPart fieldData)
        {
            // Each parse step below keeps an earlier error message and records only the first
            // failure.
            if (!OmitPageNumberLevels(fieldData, out m_omitLevels))
            {
                m_errorMessage = FieldMessages.InvalidTOCOptionsMsg;
            }

            if (!TryGetPrefixSequenceIdSeperator(fieldData, out m_prefixSequenceId))
            {
                m_errorMessage = ParseErrorMessage ?? FieldMessages.InvalidTocSequenceIdMsg;
            }

            if (!TryGetIdSequenceSeperator(fieldData, out m_level2Seperator))
            {
                m_errorMessage = ParseErrorMessage ?? FieldMessages.InvalidTocSeparatorMsg;
            }

            Separator = GetSeperator(fieldData);
        }

        /// <summary>
        /// True if page numbers are displayed with the entries in the TOC.
        /// </summary>
        public bool ShowPageNumbers
        {
            get
            {
                // Page numbers count as shown unless every level is omitted. A partial omit range
                // still reports true.
                return !m_omitLevels.IsMax;
            }
            set
            {
                if (ShowPageNumbers == value)
                {
                    return;
                }

                if (value)
                {
                    // Setting this to true clears every omitted level, not just the full range.
                    m_omitLevels.Empty();
                }
                else
                {
                    m_omitLevels.Max();
                }
            }
        }

        /// <summary>
        /// Entries in the TOC with the specified level ranges in this collection will omit page numbers.
        /// </summary>
        public OutlineLevelRange OmitLevels
        {
            get { return m_omitLevels; }
        }

        /// <summary>
        /// Seperator used to seperate header from the page number. Tab (ASCII(9))  character is used by default.
        /// </summary>
        public char Separator
        {
            get { return m_seperator; }
            set { m_seperator = value; }
        }

        /// <summary>
        /// Sequence identifier prefix to be used ahead of each TOC entry including the level1 header.
        /// </summary>
        public string PrefixSequenceId
        {
            get { return m_prefixSequenceId; }
            set { m_prefixSequenceId = value?.Trim() ?? string.Empty; }
        }

        /// <summary>
        /// Separator between the sequence identifier prefix and the page number.
        /// </summary>
        /// <remarks>Escaped characters get parsed as a single character.</remarks>
        public char PrefixSeparator
        {
            get { return m_level2Seperator; }
            set { m_level2Seperator = value; }
        }

        /// <summary>
        /// Returns the field code TOC switches for page numbers.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // A bare \n means all levels are omitted. For example, Level2 to Level4 is written as
            // \n "2-4", since levels are stored zero-based.
            if (!m_omitLevels.IsEmpty)
            {
                sb.Append(FieldCodeText.FormatSwitch(TocPageNumberSwitches.OmitSwitch));
                if (!m_omitLevels.IsMax)
                {
                    sb.Append(FieldCodeText.QuoteValue(m_omitLevels.ToString(), true, false));
                }
            }

            // Defaults (tab, and '-' for the prefix separator) are left out, so loading and saving
            // round-trip without extra switches.
            if (Separator != DefaultSeperator)
            {
                sb.Append(FieldCodeText.SwitchWithChar(TocPageNumberSwitches.SeparatorSwitch, Separator));
            }

            if (!string.IsNullOrEmpty(PrefixSequenceId))
            {
                sb.Append(FieldCodeText.SwitchWithValue(TocPageNumberSwitches.SequenceSwitch, PrefixSequenceId, false, false));
            }

            if (PrefixSeparator != DefaultPrefixSeparator)
            {
                sb.Append(FieldCodeText.SwitchWithChar(TocPageNumberSwitches.PrefixSwitch, PrefixSeparator));
            }

            return sb.ToString();
        }

        internal string ParseErrorMessage
        {
            get { return m_errorMessage; }
        }

        private static bool OmitPageNumberLevels(IDocumentPart fieldData, out OutlineLevelRange range)
        {
            if (fieldData == null)
            {
                // returns default = none
                return OutlineLevelRange.TryParseRange(null, true, out range);
            }

            string parameter = null;
            // TryGetAtmostOneToken returning false is treated as additional switches being
            // present. The range then stays empty when \n is absent, and a bare \n parses as Max.
            bool hasAdditionalSwitches = !fieldData.Formatting.TryGetAtmostOneToken(TocPageNumberSwitches.OmitSwitch, out FieldSwitch t);
            parameter = t?.Result?.Text;
            return OutlineLevelRange.TryParseRange(parameter, hasAdditionalSwitches, out range);
        }

        private static bool TryGetPrefixSequenceIdSeperator(IDocumentPart fieldData, out string id)
        {
            id = string.Empty;
            if (fieldData == null)
            {
                return true;
            }

            if (!fieldData.Formatting.TryGetAtmostOneToken(TocPageNumberSwitches.SequenceSwitch, out FieldSwitch t))
            {
                return true;
            }

            string value = FieldCodeText.Unescape(t.Result?.Text)?.Trim();
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            id = value.Trim();
            return true;
        }

        private static bool TryGetIdSequenceSeperator(IDocumentPart fieldData, out char x)
        {
            x = DefaultPrefixSeparator;

            if (fieldData == null)
            {
                return true;
            }

            if (!fieldData.Formatting.TryGetAtmostOneToken(TocPageNumberSwitches.PrefixSwitch, out FieldSwitch t))
            {
                return true;
            }

            string value = FieldCodeText.Unescape(t.Result?.Text);
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            // Only the first character of the unescaped value is used. An empty value is an error
            // here, while in GetSeperator it falls back to tab.
            x = value[0];
            return true;
        }

        private static char GetSeperator(IDocumentPart fieldData)
        {
            char x = DefaultSeperator;
            if (fieldData == null)
            {
                return x;
            }

            if (!fieldData.Formatting.TryGetAtmostOneToken(TocPageNumberSwitches.SeparatorSwitch, out FieldSwitch t))
            {
                return x;
            }

            string value = FieldCodeText.Unescape(t.Result?.Text);
            if (string.IsNullOrEmpty(value))
            {
                return x;
            }

            return value[0];
        }
    }

    /// <summary>
    /// Controls the use of TCField and SeqField in the generation of a TOC.
    /// </summary>
    public class TocSeqOptions
    {
        internal class TocSeqSwitches
        {
            public const char AllSwitch = 'a';
            public const char CaptionSwitch = 'c';
        }

        private string m_sequenceId;
        private bool m_includeLabelAndNumber;

        internal TocSeqOptions(IDocumentPart fieldData)
        {
            m_sequenceId = TocSeqOptions.GetSequenceId(fieldData);
            // \a and \c share one value. When both are present \a wins, so the label and number
            // are not included.
            IncludeLabelAndNumber = fieldData != null && fieldData.Formatting.ContainsToken(TocSeqSwitches.CaptionSwitch)
                && !fieldData.Formatting.ContainsToken(TocSeqSwitches.AllSwitch); // a takes precedence over c
        }

        /// <summary>
        /// When false, TOC does not include entries from SEQ fields.
        /// </summary>
        public bool Collect
        {
            // An empty sequence id means no SEQ collection. The setter stores "" in place of null.
            get { return m_sequenceId != string.Empty; }
        }

        /// <summary>
        /// Collects sequence entries with the specified sequence identifier and builds a TOC from these entries rather than the Heading styles.
        /// </summary>
        public string SequenceId
        {
            get { return m_sequenceId; }
            set { m_sequenceId = value?.Trim() ?? string.Empty; }
        }

        /// <summary>
        /// If true, includes the label and number for the sequence entries.
        /// </summary>
        public bool IncludeLabelAndNumber
        {
            get { return m_includeLabelAndNumber; }
            set { m_includeLabelAndNumber = value; }
        }

        /// <summary>
        /// Returns the field code TOC switches for seq fields.
        /// </summary>
        public override string ToString()
        {
            if (!Collect)
            {
                return string.Empty;
            }

            return FieldCodeText.SwitchWithValue(IncludeLabelAndNumber ? TocSeqSwitches.CaptionSwitch : TocSeqSwitches.AllSwitch, SequenceId, false, false);
        }

        private static string GetSequenceId(IDocumentPart fieldData)
        {
            string seqId = string.Empty;
            if (fieldData != null)
            {
                // Every \a or \c switch is scanned and the last non-blank value wins.
                foreach (FieldSwitch t in fieldData.Formatting)
                {
                    if (t.Code == TocSeqSwitches.CaptionSwitch || t.Code == TocSeqSwitches.AllSwitch)
                    {
                        string value = FieldCodeText.Unescape(t.Result?.Text)?.Trim();
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            seqId = value.Trim();
                        }
                    }
                }
            }
            return seqId;
        }
    }

    /// <summary>
    /// Controls TOC styles used to generate TOC entries.
    /// </summary>
    public class TocStyleLevel
    {
        internal const char ListSeparator = ',';

        internal bool isCollected;
        internal OutlineLevel builtInLevel;
        private TocFieldOptions m_toc;
        private OutlineLevel m_displayLevel;
        private readonly string m_name;

        internal TocStyleLevel(string name, OutlineLevel level, OutlineLevel displayLevel, bool collect, TocFieldOptions toc)
        {
            m_name = name;
            builtInLevel = level;
            isCollected = collect;
            DisplayLevel = displayLevel;
            m_toc = toc;
        }

        /// <summary>
        /// Gets the name of the style.
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Whether or not to collect this style to the TOC.
        /// </summary>
        public bool Collect
        {
            get
            {
                // An uncollected Level1 heading is still reported as collected while no style is
                // explicitly collected and no TC or SEQ fields are gathered. This keeps the
                // default TOC from being empty.
                if (!isCollected && builtInLevel == OutlineLevel.Level1 && !m_toc.Styles.HasCollectedStyle)
                {
                    return !m_toc.Styles.IsCollectedByFields;
                }

                return isCollected;
            }
            set
            {
                isCollected = value;
            }
        }

        /// <summary>
        /// Level at which the entries from this style will be displayed in the TOC.
        /// </summary>
        /// <remarks>This property cannot be set to OutlineLevel.BodyText.</remarks>
        public OutlineLevel DisplayLevel
        {
            get { return m_displayLevel; }
            set
            {
                // Only BodyText is rejected here, unlike the TC display level, which also rejects
                // values above it.
                if (value == OutlineLevel.BodyText)
                {
                    throw new ArgumentOutOfRangeException(FieldMessages.FormatMessage(FieldMessages.ArgumentExceptionArgMustBeInRange, OutlineLevel.Level1, OutlineLevel.Level9, "DisplayLevel"));
                }

                m_displayLevel = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the style is a builtin style.
        /// </summary>
        public bool IsBuiltIn
        {
            get { return builtInLevel != OutlineLevel.BodyText; }
        }

        /// <summary>
        /// Gets the outline level of this style.
        /// </summary>
        public OutlineLevel? Level
        {
            get
            {
                if (!IsBuiltIn)
                {
                    return null;
                }

                return builtInLevel;
            }
        }

        /// <summary>
        /// Returns the style name and the display level as style_name,display_level.
        /// </summary>
        public override string ToString()
        {
            // Backslashes and commas in the name are escaped, so a name holding ',' does not split
            // the \t list.
            string stylename = FieldCodeText.EscapeChars(Name, new char[] { '\\', ListSeparator });
            return string.Format("{0}{1}{2}", stylename, ListSeparator, (int)DisplayLevel + 1);
        }

        internal bool IsDisplayLevelOverridden
        {
            get { return builtInLevel != DisplayLevel; }
        }
    }

    /// <summary>
    /// Represents a collection of TOC styles.
    /// </summary>
    public class TocStyleLevelCollection : IEnumerable<TocStyleLevel>
    {
        internal class TocStyleSwitches
        {
            // Builds a TOC from paragraphs with outline levels in the given range, e.g. "5-8".
            public const char OutlineSwitch = 'o';
            // Builds a TOC using the styles identified after /t by style name followed by the TOC level desired for entries with that style (e.g. StyleName, TOCLevel). String arguments must be enclosed in quotes. 
            public const char StyleSwitch = 't';
            // Use all paragraphs formatted with an outline level.
            public const char ParagraphSwitch = 'u';
        }

        private TocFieldOptions m_toc;
        private OutlineLevelRange m_outlineLevels;
        private Dictionary<string, TocStyleLevel> m_dictionary;
        private bool m_useParagraphOutlineLevel;
        private readonly string m_errorMessage;

        internal TocStyleLevelCollection(IDocumentPart fieldData, TocFieldOptions toc, StyleCollection styles)
        {
            m_toc = toc;
            // Style names match case-insensitively, so "heading 1" finds the built-in Heading 1.
            m_dictionary = new Dictionary<string, TocStyleLevel>(StringComparer.InvariantCultureIgnoreCase);

            if (!GetOutlineLevels(fieldData, m_toc, out m_outlineLevels))
            {
                m_errorMessage = FieldMessages.InvalidTOCOptionsMsg;
            }

            // BuiltInStyleId counts down from Heading1 to Heading9, so the loop decrements the id.
            // Each heading style is collected only when its paragraph outline level falls inside
            // the parsed \o range.
            for (var id = BuiltInStyleId.Heading1; id >= BuiltInStyleId.Heading9; id--)
            {
                var styleInfo = styles[id];
                var outlineLevel = styleInfo.ParagraphFormat.OutlineLevel;
                var collect = m_outlineLevels.InRange(outlineLevel);
                m_dictionary.Add(styleInfo.WordName, new TocStyleLevel(styleInfo.WordName, outlineLevel, outlineLevel, collect, m_toc));
            }

            if (fieldData != null)
            {
                foreach (var kvp in GetAdditionalStyles(fieldData))
                {
                    TocStyleLevel style;
                    if (!TryGetStyle(kvp.Key, out style))
                    {
                        // Styles named in \t that are not headings are added as custom styles.
                        // Their BodyText level marks them as not built-in.
                        m_dictionary.Add(kvp.Key, new TocStyleLevel(kvp.Key, OutlineLevel.BodyText, kvp.Value, true, m_toc));
                    }
                    else
                    {
                        // A heading named in \t keeps its built-in outline level but takes the
                        // display level from \t. This marks it as overridden.
                        style.DisplayLevel = kvp.Value;
                        style.Collect = true;
                    }
                }

                UseParagraphOutlineLevel = fieldData.Formatting.ContainsToken(TocStyleSwitches.ParagraphSwitch);
            }
        }

        /// <summary>
        /// Whether or not to collect entries from styles to the TOC.
        /// </summary>
        public bool Collect
        {
            get
            {
                if (HasCollectedStyle)
                {
                    return true;
                }

                // Paragraph outline levels count only when some range remains.
                if (UseParagraphOutlineLevel && !OutlineLevels.IsEmpty)
                {
                    return true;
                }

                return !IsCollectedByFields;
            }
            set
            {
                // The setter only acts when the value changes, and it then applies the value to
                // every style, built-in ones included.
                if (Collect == value)
                {
                    return;
                }

                foreach (var existing in this)
                {
                    existing.Collect = value;
                }
            }

        }
        /// <summary>
        /// Uses paragraph-specific formatting from paragraphs to include in the table of contents.
        /// </summary>
        public bool UseParagraphOutlineLevel
        {
            get { return m_useParagraphOutlineLevel; }
            set { m_useParagraphOutlineLevel = value; }
        }

        /// <summary>
        /// Gets the range of OutlineLevel to build the TOC.
        /// </summary>
        public OutlineLevelRange OutlineLevels
        {
            get { return m_outlineLevels; }
        }

        /// <summary>
        /// Gets the number of elements actually contained in the collection.
        /// </summary>
        public int Count
        {
            get { return m_dictionary.Count; }
        }

        /// <summary>
        /// Gets the <see cref="TocStyleLevel"/> with the specified name.
        /// </summary>
        public TocStyleLevel this[string name]
        {
            // Names are trimmed before lookup. A missing name throws, as for a normal dictionary
            // indexer.
            get { return m_dictionary[name?.Trim()]; }
        }

        /// <summary>
        /// Determines whether collection contains a style with given name.
        /// </summary>
        public bool Contains(string name)
        {
            return m_dictionary.ContainsKey(name?.Trim());
        }

        /// <summary>
        /// Gets the <see cref="TocStyleLevel"/> with the specified name.
        /// </summary>
        public bool TryGetStyle(string name, out TocStyleLevel item)
        {
            return m_dictionary.TryGetValue(name?.Trim(), out item);
        }

        /// <summary>
        /// Adds a new style to TOC to be displayed at given display level.
        /// </summary>
        /// <param name="name">The name of the style.</param>
        /// <param name="displayLevel">Display level of the style. Cannot be equal to <see cref="OutlineLevel.BodyText"/></param>
        /// <exception cref="ArgumentException">name is empty or null -or- name refers to an existing element.</exception>
        /// <exception cref="ArgumentOutOfRangeException">level cannot be equal to OutlineLevel.BodyText</exception>
        public TocStyleLevel Add(string name, OutlineLevel displayLevel)
        {
            // The name is trimmed before storing, so " X " and "X" are the same style.
            if(string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException(FieldMessages.NameIsNullOrEmpty);
            }

            name = name.Trim();
            if (m_dictionary.ContainsKey(name))
            {
                throw new ArgumentException(string.Format(FieldMessages.StyleAlreadyExists, name));
            }

            // The display level is checked in the TocStyleLevel constructor, which throws for
            // BodyText.
            var style = new TocStyleLevel(name, OutlineLevel.BodyText, displayLevel, true, m_toc);
            m_dictionary.Add(name, style);
            return style;
        }

        /// <summary>
        /// Removes a style from the list.
        /// </summary>
        /// <remarks>Buildin styles or styles that does not exist are not removed.</remarks>
        /// <returns>Returns true if a style is removed.</returns>
        public bool Remove(string name)
        {
            TocStyleLevel style;
            if (!TryGetStyle(name, out style))
            {
                return false;
            }

            // Built-in heading styles always stay in the collection. Use Collect to exclude them.
            if (style.IsBuiltIn)
            {
                return false;
            }

            return m_dictionary.Remove(name.Trim());
        }

        /// <summary>
        /// Returns the field code TOC switches for styles.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            var outlineLevels = m_outlineLevels;

            // get direct outlineLevels to include
            if (!UseParagraphOutlineLevel)
            {
                outlineLevels = new OutlineLevelRange(initialized: true);
                foreach (var style in this)
                {
                    if (style.IsBuiltIn && style.Collect && !style.IsDisplayLevelOverridden)
                    {
                        if (outlineLevels.IsEmpty)
                        {
                            outlineLevels.Set(style.builtInLevel, style.builtInLevel);
                        }
                        else if (style.builtInLevel == outlineLevels.To + 1)
                        {
                            outlineLevels.To = style.builtInLevel;
                        }
                    }
                }
            }

            // add outline level group
            if (!outlineLevels.IsEmpty)
            {
                // The full range is implicit and is left out. It is still written as a bare \o
                // when fields also collect entries, because otherwise reloading would default to
                // no outline levels.
                if (!outlineLevels.IsMax || IsCollectedByFields)
                {
                    sb.Append(FieldCodeText.FormatSwitch(TocStyleSwitches.OutlineSwitch));
                    if (!outlineLevels.IsMax)
                    {
                        sb.Append(FieldCodeText.QuoteValue(outlineLevels.ToString(), true, false));
                    }
                }
            }

            // add additional style names
            var sb2 = new StringBuilder();
            foreach (var styleInfo in this)
            {
                if (styleInfo.Collect)
                {
                    // A style goes to the \t list only if the \o range cannot express it: its
                    // display level differs from its outline level, or its level lies outside the
                    // range. Custom styles have BodyText, which is never inside a range that ends
                    // at Level9 or below.
                    if (styleInfo.IsDisplayLevelOverridden || !outlineLevels.InRange(styleInfo.builtInLevel))
                    {
                        if (sb2.Length != 0)
                        {
                            sb2.Append(TocStyleLevel.ListSeparator);
                        }
                        sb2.Append(styleInfo);
                    }
                }
            }
            if (sb2.Length != 0)
            {
                sb.Append(FieldCodeText.SwitchWithValue(TocStyleSwitches.StyleSwitch, sb2.ToString(), true, true));
            }

            if (UseParagraphOutlineLevel)
            {
                sb.Append(FieldCodeText.FormatSwitch(TocStyleSwitches.ParagraphSwitch));
            }

            return sb.ToString();
        }

        public IEnumerator<TocStyleLevel> GetEnumerator()
        {
            return m_dictionary.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_dictionary.Values.GetEnumerator();
        }

        internal string LoadErrorMessage
        {
            get { return m_errorMessage; }
        }

        internal bool IsCollectedByFields
        {
            get { return m_toc.TcFields.Collect || m_toc.SeqFields.Collect; }
        }

        internal bool HasCollectedStyle
        {
            get
            {
                foreach (var styleLevel in m_dictionary.Values)
                {
                    // This reads the raw flag and not Collect, which avoids recursing through the
                    // Level1 default.
                    if (styleLevel.isCollected)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        private static bool GetOutlineLevels(IDocumentPart fieldData, TocFieldOptions toc, out OutlineLevelRange range)
        {
            if (fieldData == null)
            {
                // returns default = Heading1 - Heading9
                return OutlineLevelRange.TryParseRange(null, false, out range);
            }

            FieldSwitch t;
            // A TC, SEQ or non-empty \t switch counts as an additional source. A bare TOC then
            // defaults to no outline levels instead of Level1 to Level9.
            bool hasAdditionalSwitches = toc.TcFields.Collect || toc.SeqFields.Collect || (fieldData.Formatting.TryGetAtmostOneToken(TocStyleSwitches.StyleSwitch, out t) && !string.IsNullOrWhiteSpace(t.Result?.Text));
            FieldSwitch o;
            // An explicit \o switch overrides that, so an empty \o value still means the full
            // Level1 to Level9 range.
            if (fieldData.Formatting.TryGetAtmostOneToken(TocStyleSwitches.OutlineSwitch, out o))
            {
                hasAdditionalSwitches = false;
            }

            return OutlineLevelRange.TryParseRange(o?.Result?.Text, hasAdditionalSwitches, out range);
        }

        private static Dictionary<string, OutlineLevel> GetAdditionalStyles(IDocumentPart fieldData)
        {
            var dict = new Dictionary<string, OutlineLevel>(StringComparer.OrdinalIgnoreCase);

            List<FieldSwitch> t;
            if (!fieldData.Formatting.TryGetTokens(TocStyleSwitches.StyleSwitch, out t))
            {
                return dict;
            }

            foreach (var token in t)
            {
                string lastStyle = null;
                // A token with no result gives null through the null-conditional and is skipped.
                string data = token.Result?.Text.Trim();
                if (!string.IsNullOrEmpty(data))
                {
                    // The \t value alternates between a name and a level. For example, "A,2,B"
                    // gives A at Level2 and B with no level.
                    bool expectingStyleLevel = false;
                    foreach (var item in FieldCodeText.SplitEscaped(data, TocStyleLevel.ListSeparator, false, '\0'))
                    {
                        string data2 = item.Trim();
                        if (!expectingStyleLevel)
                        {
                            if (string.IsNullOrEmpty(data2))
                            {
                                continue;
                            }

                            if (!dict.ContainsKey(data2))
                            {
                                dict.Add(data2, OutlineLevel.BodyText);
                            }
                            lastStyle = data2;
                            expectingStyleLevel = true;
                        }
                        else
                        {
                            OutlineLevel level;
                            // Only the first level given for a style name is kept. Later
                            // duplicates and unparsable levels leave the entry as BodyText, which
                            // is turned into Level1 below.
                            if (!string.IsNullOrEmpty(data2) && FieldCodeText.TryParseOutlineLevel(data2, out level) && dict[lastStyle] == OutlineLevel.BodyText)
                            {
                                dict[lastStyle] = level;
                            }
                            expectingStyleLevel = false;
                        }
                    }
                }
            }

            // empty level specifier defaults to level1
            foreach (var name in dict.Keys.ToArray())
            {
                if (dict[name] == OutlineLevel.BodyText)
                {
                    dict[name] = OutlineLevel.Level1;
                }
            }

            return dict;
        }
    }
}
