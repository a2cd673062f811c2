using GrapeCity.Documents.Fields;

namespace GrapeCity.Documents.Word.Fields
{
    /// <summary>
    /// Options for the field that shows the current section number; it has only the shared
    /// formatting switches.
    /// </summary>
    public class SectionFieldOptions : FieldFormatOptions
    {
        /// <summary>
        /// Creates <see cref="SectionFieldOptions"/>.
        /// </summary>
        /// <param name="doc">The Document.</param>
        /// <remarks>
        /// <para>The '<b>SECTION</b>' field displays the current section number.</para>
        /// </remarks>
        public SectionFieldOptions(DocumentBase doc) : base("SECTION", doc) { }

        /// <summary>
        /// Creates <see cref="SectionFieldOptions"/> from a <see cref="SimpleField"/> instance.
        /// </summary>
        /// <param name="field">The field to load options from.</param>
        public SectionFieldOptions(SimpleField field) : base("SECTION", field) { }

        /// <summary>
        /// Creates <see cref="SectionFieldOptions"/> from a <see cref="ComplexField"/> instance.
        /// </summary>
        /// <param name="field">The field to load options from.</param>
        public SectionFieldOptions(ComplexField field) : base("SECTION", field) { }

        internal SectionFieldOptions(IDocumentPart field) : base("SECTION", field) { }
    }
}
