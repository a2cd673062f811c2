using GrapeCity.Documents.Fields;

namespace GrapeCity.Documents.Word.Fields
{
    /// <summary>
    /// The base of the field options classes: options made for a new field, or loaded from the code
    /// of a field, which they keep as their source.
    /// </summary>
    public abstract class BaseFieldOptions
    {
        /// <summary>
        /// Options for a new field, with no source.
        /// </summary>
        internal BaseFieldOptions()
        {
        }

        internal BaseFieldOptions(SimpleField field)
            : this((IDocumentPart)field)
        {
        }

        internal BaseFieldOptions(ComplexField field)
            : this((IDocumentPart)field)
        {
        }

        internal BaseFieldOptions(IDocumentPart field)
        {
            Source = field;
        }

        /// <summary>
        /// Gets the parsed field the options were loaded from; null for options made for a new field.
        /// </summary>
        internal IDocumentPart Source { get; }

        /// <summary>
        /// Tells whether a switch letter of the field's code takes an argument. The options of a
        /// field kind with switches of their own answer for them; here no switch takes one.
        /// </summary>
        internal virtual bool IsSwitchChar(char @switch) => false;
    }
}
