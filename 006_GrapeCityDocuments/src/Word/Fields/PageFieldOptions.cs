using GrapeCity.Documents.Fields;

namespace GrapeCity.Documents.Word.Fields
{
    /// <summary>
    /// Options for the field that shows the current page number; it has only the shared formatting
    /// switches.
    /// </summary>
    public class PageFieldOptions : FieldFormatOptions
    {
        /// <summary>
        /// Creates <see cref="PageFieldOptions"/>.
        /// </summary>
        /// <param name="doc">The Document.</param>
        /// <remarks>
        /// <para>The '<b>PAGE</b>' field displays the number of the page in field.</para>
        /// </remarks>
        public PageFieldOptions(DocumentBase doc) : base("PAGE", doc) { }

        /// <summary>
        /// Creates <see cref="PageFieldOptions"/> from a <see cref="SimpleField"/> instance.
        /// </summary>
        /// <param name="field">The field to load options from.</param>
        public PageFieldOptions(SimpleField field) : base("PAGE", field) { }

        /// <summary>
        /// Creates <see cref="PageFieldOptions"/> from a <see cref="ComplexField"/> instance.
        /// </summary>
        /// <param name="field">The field to load options from.</param>
        public PageFieldOptions(ComplexField field) : base("PAGE", field) { }

        internal PageFieldOptions(IDocumentPart field) : base("PAGE", field) { }
    }
}
