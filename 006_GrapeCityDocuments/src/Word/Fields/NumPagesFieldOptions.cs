using GrapeCity.Documents.Fields;

namespace GrapeCity.Documents.Word.Fields
{
    /// <summary>
    /// Options for the field that shows the total page count; it has only the shared formatting
    /// switches.
    /// </summary>
    public class NumPagesFieldOptions : FieldFormatOptions
    {
        /// <summary>
        /// Creates <see cref="NumPagesFieldOptions"/>.
        /// </summary>
        /// <param name="doc">The Document.</param>
        /// <remarks>
        /// <para>The '<b>NUMPAGES</b>' field displays and automatically updates the total number of pages in a document. </para>
        /// </remarks>
        public NumPagesFieldOptions(DocumentBase doc) : base("NUMPAGES", doc) { }

        /// <summary>
        /// Creates <see cref="NumPagesFieldOptions"/> from a <see cref="SimpleField"/> instance.
        /// </summary>
        /// <param name="field">The field to load options from.</param>
        public NumPagesFieldOptions(SimpleField field) : base("NUMPAGES", field) { }

        /// <summary>
        /// Creates <see cref="NumPagesFieldOptions"/> from a <see cref="ComplexField"/> instance.
        /// </summary>
        /// <param name="field">The field to load options from.</param>
        public NumPagesFieldOptions(ComplexField field) : base("NUMPAGES", field) { }

        internal NumPagesFieldOptions(IDocumentPart field) : base("NUMPAGES", field) { }
    }
}
