using System;
using System.Text;
using GrapeCity.Documents.Fields;

namespace GrapeCity.Documents.Word.Fields
{
    /// <summary>
    /// Options for a sequence counter. The id comes first, then either a bookmark or one behavior
    /// switch, then the hidden switch and the formatting switches.
    /// </summary>
    public class SeqFieldOptions : FieldFormatOptions
    {
        string _id;

        string _bookmark;
        SeqFieldBehavior? _behavior;

        int _resetTo;
        OutlineLevel _resetAt;

        /// <summary>
        /// Stored apart from Hidden, which also depends on formatting.
        /// </summary>
        bool hidden;
        /// <summary>
        /// Creates <see cref="SeqFieldOptions"/>.
        /// </summary>
        /// <param name="doc">The Document.</param>
        /// <param name="id">The identifier for identifying the sequence of items whose numbers are to be tracked.</param>
        /// <remarks>
        /// <para>The '<b>SEQ</b>' field is used to number some table elements such as figures, tables, equations, including graphic.</para>
        /// </remarks>
        public SeqFieldOptions(DocumentBase doc, string id) : base("SEQ", doc)
        {
            Id = id;
            // The loading constructors get their behavior from ParseFieldCode, which defaults it
            // to Next.
            _behavior = SeqFieldBehavior.Next;
        }

        /// <summary>
        /// Creates <see cref="SeqFieldOptions"/> from a <see cref="SimpleField"/> instance.
        /// </summary>
        /// <param name="field">The field to load options from.</param>
        public SeqFieldOptions(SimpleField field) : base("SEQ", field) { }

        /// <summary>
        /// Creates <see cref="SeqFieldOptions"/> from a <see cref="ComplexField"/> instance.
        /// </summary>
        /// <param name="field">The field to load options from.</param>
        public SeqFieldOptions(ComplexField field) : base("SEQ", field) { }

        internal SeqFieldOptions(IDocumentPart field) : base("SEQ", field) { }

        internal class SeqSwitches
        {
            public const char NextSwitch = 'n';
            public const char RepeatSwitch = 'c';
            public const char ResetToSwitch = 'r';
            public const char ResetAtSwitch = 's';
            public const char HiddenSwitch = 'h';
        }

        #region Override

        /// <summary>
        /// Saves the field format options to the specified field.
        /// </summary>
        /// <param name="field">The field to save options to.</param>
        /// <exception cref="PropertyNullOrWhiteSpaceException"><see cref="Id"/> is null or whitespace.</exception>
        public override void Save(ComplexField field)
        {
            if (string.IsNullOrWhiteSpace(_id))
                throw new PropertyNullOrWhiteSpaceException(nameof(Id));

            base.Save(field);
        }

        /// <summary>
        /// Saves the field format options to the specified field.
        /// </summary>
        /// <param name="field">The field to save options to.</param>
        /// <exception cref="PropertyNullOrWhiteSpaceException"><see cref="Id"/> is null or whitespace.</exception>
        public override void Save(SimpleField field)
        {
            if (string.IsNullOrWhiteSpace(_id))
                throw new PropertyNullOrWhiteSpaceException(nameof(Id));

            base.Save(field);
        }

        /// <summary>
        /// Reset to and reset at take an argument; next, repeat and hidden do not.
        /// </summary>
        internal override bool IsSwitchChar(char @switch)
        {
            switch (@switch)
            {
                case SeqSwitches.ResetToSwitch:
                case SeqSwitches.ResetAtSwitch:
                    return true;

                case SeqSwitches.NextSwitch:
                case SeqSwitches.RepeatSwitch:
                case SeqSwitches.HiddenSwitch:
                    return false;

                default:
                    return base.IsSwitchChar(@switch);
            }
        }

        #endregion

        #region Field specific

        /// <summary>
        /// Gets or sets the identifier for identifying the sequence of items whose numbers are to be tracked.
        /// </summary>
        /// <exception cref="PropertyNullOrWhiteSpaceException">The value is null or whitespace.</exception>
        public string Id
        {
            get { return _id; }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    throw new PropertyNullOrWhiteSpaceException();

                _id = value.Trim();
            }
        }

        /// <summary>
        /// Gets or sets name of the bookmark that references the least recent. sequence field in the current document.
        /// </summary>
        /// <remarks>
        /// <para>If the bookmark is absent, it is ignored.</para>
        /// <para>Setting this value to null removes the bookmark name.</para>
        /// </remarks>
        /// <exception cref="PropertyNullOrWhiteSpaceException"><see cref="Behavior"/> is <see cref="SeqFieldBehavior.Bookmark"/> and bookmark is null or whitespace.</exception>
        public string Bookmark
        {
            get { return _bookmark; }
            set
            {
                if (value != null)
                {
                    value = value.Trim();
                    if (value == string.Empty)
                        value = null;
                }

                if (value == null && _behavior == SeqFieldBehavior.Bookmark)
                    throw new PropertyNullOrWhiteSpaceException();

                _bookmark = value;
            }
        }

        /// <summary>
        /// Gets or sets numbering behavior for the sequence field.
        /// </summary>
        /// <exception cref="PropertyNullOrWhiteSpaceException">Value is <see cref="SeqFieldBehavior.Bookmark"/> and <see cref="Bookmark"/> is not set.</exception>
        public SeqFieldBehavior Behavior
        {
            get
            {
                // A bookmark always makes the behavior Bookmark, whatever was set, and clearing
                // the bookmark brings back the stored behavior.
                if (_bookmark == null)
                    return (SeqFieldBehavior)_behavior;

                return SeqFieldBehavior.Bookmark;
            }
            set
            {
                // Setting Bookmark requires the bookmark to be set first.
                if (value == SeqFieldBehavior.Bookmark && string.IsNullOrEmpty(_bookmark))
                    throw new PropertyNullOrWhiteSpaceException(nameof(Bookmark));

                _behavior = value;
            }
        }

        /// <summary>
        /// Gets or sets the specific number to reset the sequence field to.
        /// </summary>
        /// <remarks>
        /// <para>This value is used when <see cref="Behavior"/> is <see cref="SeqFieldBehavior.ResetTo"/>.</para>
        /// <para>Setting this value to 0 removes the reset number.</para>
        /// </remarks>
        /// <exception cref="ArgumentOutOfRangeException">Value is negative.</exception>
        public int ResetTo
        {
            get { return _resetTo; }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException(FieldMessages.Format(FieldMessages.NegativeValueErr, null, null, nameof(ResetTo)));

                _resetTo = value;
            }
        }

        /// <summary>
        /// Gets or sets the specified outline header style to restart the sequence field number at.
        /// </summary>
        /// <remarks>
        /// <para>This value is used when <see cref="Behavior"/> is <see cref="SeqFieldBehavior.ResetAt"/>.</para>
        /// </remarks>
        /// <exception cref="ArgumentOutOfRangeException">OutlineLevel is invalid.</exception>
        public OutlineLevel ResetAt
        {
            get { return _resetAt; }
            set
            {
                // Only the upper bound is checked here.
                if (value > OutlineLevel.Level9)
                    throw new ArgumentOutOfRangeException(FieldMessages.Format(FieldMessages.RangeErr, OutlineLevel.Level1, OutlineLevel.Level9, nameof(ResetAt)));

                _resetAt = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the sequence field is hidden.
        /// </summary>
        public bool Hidden
        {
            get
            {
                // The hidden switch is reported only when no formatting is set, so a formatted
                // field is never written as hidden.
                if (!hidden)
                    return false;
                return !HasFormatting;
            }
            set { hidden = value; }
        }

        private protected override void ParseFieldCode(IDocumentPart instr)
        {
            _bookmark = null;
            _behavior = null;
            _resetTo = 0;
            _resetAt = OutlineLevel.Level1;
            hidden = false;

            _id = FieldCodeText.GetFirstArgument(instr);
            if (string.IsNullOrWhiteSpace(_id))
                ErrorResource = ErrorResource ?? FieldMessages.SeqIdErr;

            if (instr != null)
            {
                // second argument = Bookmark
                if (instr.Style.Count > 1)
                {
                    // A second argument that is empty after trimming is recorded as an error but
                    // left as an empty string; Behavior then reports Bookmark because the value is
                    // not null.
                    _bookmark = FieldCodeText.Unescape(instr.Style[1].Text).Trim();
                    if (string.IsNullOrEmpty(_bookmark))
                        ErrorResource = ErrorResource ?? FieldMessages.BookmarkErr;
                }

                // options
                foreach (FieldSwitch pi in instr.Formatting)
                {
                    switch (pi.Code)
                    {
                        case SeqSwitches.NextSwitch:
                            // Only the first behavior switch counts; later ones are ignored.
                            if (_behavior == null)
                                _behavior = SeqFieldBehavior.Next;
                            break;

                        case SeqSwitches.RepeatSwitch:
                            if (_behavior == null)
                                _behavior = SeqFieldBehavior.Repeat;
                            break;

                        case SeqSwitches.ResetToSwitch:
                            if (_behavior == null)
                            {
                                // An argument that is not a number parses as 0, and a negative one
                                // is made positive, so ResetTo never holds a negative value.
                                int.TryParse(FieldCodeText.Unescape(pi.Result?.Text)?.Trim(), out var value);
                                _behavior = SeqFieldBehavior.ResetTo;
                                _resetTo = Math.Abs(value);
                            }
                            break;

                        case SeqSwitches.ResetAtSwitch:
                            if (_behavior == null)
                            {
                                // A bad level leaves the behavior unset, so a later behavior
                                // switch can still take effect.
                                if (FieldCodeText.TryParseOutlineLevel(pi.Result?.Text, out var level))
                                {
                                    _behavior = SeqFieldBehavior.ResetAt;
                                    _resetAt = level;
                                }
                            }
                            break;

                        case SeqSwitches.HiddenSwitch:
                            hidden = true;
                            break;
                    }
                }
            }

            // default
            if (_behavior == null)
                _behavior = SeqFieldBehavior.Next;

            base.ParseFieldCode(instr);
        }

        private protected override void AppendSwitches(StringBuilder sb)
        {
            sb.Append(FieldCodeText.QuoteValue(_id));

            // Next is the default and writes nothing, so it round-trips as the absent-switch
            // default.
            switch (Behavior)
            {
                case SeqFieldBehavior.Bookmark:
                    sb.Append(FieldCodeText.QuoteValue(_bookmark));
                    break;

                case SeqFieldBehavior.Repeat:
                    sb.Append(FieldCodeText.FormatSwitch(SeqSwitches.RepeatSwitch));
                    break;

                case SeqFieldBehavior.ResetTo:
                    // A value of 0 is still written when the behavior is ResetTo.
                    sb.Append(FieldCodeText.SwitchWithValue(SeqSwitches.ResetToSwitch, ResetTo.ToString()));
                    break;

                case SeqFieldBehavior.ResetAt:
                    sb.Append(FieldCodeText.SwitchWithLevel(SeqSwitches.ResetAtSwitch, ResetAt));
                    break;
            }

            if (Hidden)
                sb.Append(FieldCodeText.FormatSwitch(SeqSwitches.HiddenSwitch));
        }
        #endregion
    }
}
