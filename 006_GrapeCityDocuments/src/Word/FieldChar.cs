/*
 * Marks where a ComplexField begins, where its code gives way to its result, or where it ends.
 * Constructing a separator with an owner registers it as that field's SeparatorChar, and detaching
 * any char that has a field unlinks the whole field. AppendText renders begin as "{", separator as
 * "}", and end as "}" only when the field has no separator. So a field with code X and result Y
 * renders as {X}Y, and one without a separator as {X}.
 */
using System.Text;
using GrapeCity.Documents.Fields;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// Represents a field begin/end/separator character in a range of text.
    /// </summary>
    public class FieldChar : ContentMark
    {
        /// <summary>
        /// Field is assigned through its setter, so a(ownerField) also runs for a non-null owner.
        /// </summary>
        internal FieldChar(Body parentBody, ComplexField ownerField, FieldCharType type) : base(parentBody, ownerField)
        {
            this.Type = type;
            this.Field = ownerField;
            if (ownerField != null && type == FieldCharType.Separator)
            {
                ownerField.SeparatorChar = this;
            }
        }

        /// <summary>
        /// Gets a field which contains this character.
        /// </summary>
        public ComplexField Field
        {
            get
            {
                return this.field;
            }
            internal set
            {
                this.field = value;
                if (this.field != null)
                {
                    this.a(this.field);
                }
            }
        }

        /// <summary>
        /// Gets the type of this field character.
        /// </summary>
        /// <seealso cref="FieldCharType"/>
        public FieldCharType Type { get; }

        internal override ContentKind Kind
        {
            get
            {
                return ContentKind.n;
            }
        }

        internal override System.Type[] AllowedChildTypes
        {
            get
            {
                return FieldChar.AllowedTypes;
            }
        }

        /// <summary>
        /// The clone has no owner field, so a cloned separator is not registered as any field's
        /// SeparatorChar; only Type and FieldState carry over.
        /// </summary>
        internal override ContentObject Clone(Body body)
        {
            return new FieldChar(body, null, this.Type)
            {
                FieldState = this.FieldState
            };
        }

        /// <summary>
        /// With an owner field, Unlink(true) is called on that field instead of detaching only this
        /// char. The argument is not used: true is passed in both branches.
        /// </summary>
        internal override void Detach(bool value)
        {
            if (this.Field != null)
            {
                this.Field.Unlink(true);
            }
            else
            {
                base.Detach(true);
            }
        }

        internal override void AppendText(StringBuilder builder, ContentCheck check)
        {
            switch (this.Type)
            {
            case FieldCharType.Begin:
                builder.Append("{");
                return;
            case FieldCharType.Separator:
                builder.Append("}");
                return;
            default:
                builder.Append((this.Field != null && this.Field.SeparatorChar != null) ? string.Empty : "}");
                return;
            }
        }

        internal override bool IsNotSeparator
        {
            get
            {
                return this.Type != FieldCharType.Separator;
            }
        }

        /// <summary>
        /// Expects content to be a FieldChar; any other type makes the as-cast null, and reading
        /// its Type throws NullReferenceException.
        /// </summary>
        internal override bool HasSameType(ContentObject content)
        {
            FieldChar fieldChar = content as FieldChar;
            return this.Type == fieldChar.Type;
        }

        internal ClonedElement FieldState;

        private ComplexField field;

        private static readonly System.Type[] AllowedTypes = new System.Type[]
        {
            typeof(Run)
        };
    }
}
