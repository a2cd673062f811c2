using System.Linq;
using System.Text;
using GrapeCity.Documents.Fields;

namespace GrapeCity.Documents.Word.Fields
{
    /// <summary>
    /// Options for a page reference to a bookmark. The bookmark is written as the first argument,
    /// followed by the hyperlink and relative switches and then the formatting switches.
    /// </summary>
    public class PageRefFieldOptions : FieldFormatOptions
    {
        string _bookmark;
        bool _hyperLink;
        bool _relPage;

        /// <summary>
        /// Creates <see cref="PageRefFieldOptions"/>.
        /// </summary>
        /// <param name="doc">The Document.</param>
        /// <param name="bookmark">The bookmark name.</param>
        /// <remarks>
        /// <para>The '<b>PAGEREF</b>' field displays the page number for a given bookmark. </para>
        /// </remarks>
        public PageRefFieldOptions(DocumentBase doc, string bookmark) : base("PAGEREF", doc)
        {
            Bookmark = bookmark;
        }

        /// <summary>
        /// Creates <see cref="PageRefFieldOptions"/> from a <see cref="SimpleField"/> instance.
        /// </summary>
        /// <param name="field">The field to load options from.</param>
        public PageRefFieldOptions(SimpleField field) : base("PAGEREF", field) { }

        /// <summary>
        /// Creates <see cref="PageRefFieldOptions"/> from a <see cref="ComplexField"/> instance.
        /// </summary>
        /// <param name="field">The field to load options from.</param>
        public PageRefFieldOptions(ComplexField field) : base("PAGEREF", field) { }

        /// <summary>
        /// A missing bookmark does not throw here; it is reported through ErrorResource.
        /// </summary>
        internal PageRefFieldOptions(IDocumentPart field) : base("PAGEREF", field) { }

        internal class PageRefSwitches
        {
            public const char HyperlinkSwitch = 'h';
            public const char RelativeSwitch = 'p';
        }

        #region Override

        /// <summary>
        /// Saves the field format options to the specified field.
        /// </summary>
        /// <param name="field">The field to save options to.</param>
        /// <exception cref="PropertyNullOrWhiteSpaceException"><see cref="Bookmark"/> is null or whitespace.</exception>
        public override void Save(ComplexField field)
        {
            // A field code without a bookmark cannot be saved, although parsing may leave the
            // bookmark empty.
            if (string.IsNullOrWhiteSpace(_bookmark))
                throw new PropertyNullOrWhiteSpaceException(nameof(Bookmark));

            base.Save(field);
        }

        /// <summary>
        /// Saves the field format options to the specified field.
        /// </summary>
        /// <param name="field">The field to save options to.</param>
        /// <exception cref="PropertyNullOrWhiteSpaceException"><see cref="Bookmark"/> is null or whitespace.</exception>
        public override void Save(SimpleField field)
        {
            if (string.IsNullOrWhiteSpace(_bookmark))
                throw new PropertyNullOrWhiteSpaceException(nameof(Bookmark));

            base.Save(field);
        }

        /// <summary>
        /// The hyperlink and relative switches take no argument.
        /// </summary>
        internal override bool IsSwitchChar(char @switch)
        {
            switch (@switch)
            {
                case PageRefSwitches.HyperlinkSwitch:
                case PageRefSwitches.RelativeSwitch:
                    return false;

                default:
                    return base.IsSwitchChar(@switch);
            }
        }

        #endregion

        #region Field specific

        /// <summary>
        /// Gets or sets the bookmark name.
        /// </summary>
        /// <exception cref="PropertyNullOrWhiteSpaceException">The value is null or whitespace.</exception>
        public string Bookmark
        {
            get { return _bookmark; }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    throw new PropertyNullOrWhiteSpaceException();

                // Stored trimmed, so spaces around the name are never written out.
                _bookmark = value.Trim();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to make the result as a hyperlink to the location of the bookmark.
        /// </summary>
        public bool Hyperlink
        {
            get { return _hyperLink; }
            set { _hyperLink = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether adding <i>above</i>/<i>below</i> to bookmark page number.
        /// </summary>
        /// <remarks>
        /// <para>Setting this value to <see langword="true" /> will add <i>above</i>/<i>below</i> to the page number, depending on the relation.</para>
        /// </remarks>
        public bool DisplayRelative
        {
            get { return _relPage; }
            set { _relPage = value; }
        }

        private protected override void ParseFieldCode(IDocumentPart instr)
        {
            // Writes the backing field directly so an empty name from the code does not throw as
            // the setter would.
            _bookmark = FieldCodeText.GetFirstArgument(instr);
            if (string.IsNullOrWhiteSpace(_bookmark))
                ErrorResource = FieldMessages.DataErr;

            // switches
            Hyperlink = instr != null && instr.Formatting.HasSwitch(PageRefSwitches.HyperlinkSwitch);
            DisplayRelative = instr != null && instr.Formatting.HasSwitch(PageRefSwitches.RelativeSwitch);

            // The base call runs last and keeps the message set above, since it only fills an
            // empty one.
            base.ParseFieldCode(instr);
        }

        private protected override void AppendSwitches(StringBuilder sb)
        {
            sb.Append(FieldCodeText.QuoteValue(_bookmark));

            if (Hyperlink)
                sb.Append(FieldCodeText.FormatSwitch(PageRefSwitches.HyperlinkSwitch));

            if (DisplayRelative)
                sb.Append(FieldCodeText.FormatSwitch(PageRefSwitches.RelativeSwitch));
        }
        #endregion
    }
}
