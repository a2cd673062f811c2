using GrapeCity.Documents.Fields;

namespace GrapeCity.Documents.Word.Fields
{
    /// <summary>
    /// Options for the field that shows the page count of the current section; it has only the
    /// shared formatting switches.
    /// </summary>
    public class SectionPagesFieldOptions : FieldFormatOptions
    {
        /// <summary>
        /// Creates <see cref="SectionPagesFieldOptions"/>.
        /// </summary>
        /// <param name="doc">The Document.</param>
        /// <remarks>
        /// <para>The '<b>SECTIONPAGES</b>' field displays the number of pages in current section.</para>
        /// </remarks>
        public SectionPagesFieldOptions(DocumentBase doc) : base("SECTIONPAGES", doc) { }

        /// <summary>
        /// Creates <see cref="SectionPagesFieldOptions"/> from a <see cref="SimpleField"/> instance.
        /// </summary>
        /// <param name="field">The field to load options from.</param>
        public SectionPagesFieldOptions(SimpleField field) : base("SECTIONPAGES", field) { }

        /// <summary>
        /// Creates <see cref="SectionPagesFieldOptions"/> from a <see cref="ComplexField"/> instance.
        /// </summary>
        /// <param name="field">The field to load options from.</param>
        public SectionPagesFieldOptions(ComplexField field) : base("SECTIONPAGES", field) { }

        internal SectionPagesFieldOptions(IDocumentPart field) : base("SECTIONPAGES", field) { }
    }
}
