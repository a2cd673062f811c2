/*
 * Text holding part of a ComplexField's code. Any change to the code, whether by construction, a
 * new Value or removing one of several code parts, marks the field stale. Removing the only code
 * part removes the whole field instead. Splitting is refused with ContentNotSplittableException.
 */
using GrapeCity.Documents.Fields;
using System.Linq;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// Represents the field code text in a range of text.
    /// </summary>
    /// <seealso cref="Text"/>
    /// <seealso cref="Run"/>
    public class FieldCode : Text
    {
        /// <summary>
        /// field is dereferenced here, so it must be non-null at construction.
        /// </summary>
        internal FieldCode(Body parentBody, string value, bool isVisuallyReversed, ComplexField field) : base(parentBody, value, isVisuallyReversed)
        {
            this.Field = field;
            this.Field.IsStale = true;
        }

        /// <summary>
        /// Gets a field which contains this code text.
        /// </summary>
        public ComplexField Field { get; internal set; }

        /// <inheritdoc />
        public override string Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                // Assigning the same value returns early so the field is not marked stale.
                if (value == base.Value)
                {
                    return;
                }

                base.Value = value;
                if (this.Field != null)
                {
                    this.Field.IsStale = true;
                }
            }
        }

        /// <inheritdoc />
        public override void Delete()
        {
            // When CodeFields has a single entry the whole field is deleted; with several, only
            // this part is detached and the field is marked stale. Without a field, the parent run
            // is deleted if this is its only child, and otherwise just this text is detached.
            if (this.Field != null)
            {
                if (this.Field.CodeFields.Count == 1)
                {
                    this.Field.Delete();
                    return;
                }
                base.Detach(true);
                this.Field.IsStale = true;
                return;
            }

            if (System.Linq.Enumerable.Count<ContentObject>(this.ParentRun.Children) == 1)
            {
                this.ParentRun.Delete();
                return;
            }
            base.Detach(true);
        }

        /// <summary>
        /// This method is not supported.
        /// </summary>
        /// <param name="position">Not used.</param>
        /// <returns>Not used.</returns>
        public override Text Split(int position)
        {
            throw new ContentNotSplittableException();
        }

        internal override ContentKind Kind
        {
            get
            {
                return ContentKind.o;
            }
        }

        internal override ContentObject SplitTail()
        {
            throw new ContentNotSplittableException();
        }

        /// <summary>
        /// Mirrors Delete, but unlinks rather than deletes the field when one code part remains,
        /// and never removes the parent run.
        /// </summary>
        internal override void Detach(bool value)
        {
            if (this.Field != null)
            {
                if (this.Field.CodeFields.Count == 1)
                {
                    this.Field.Unlink(true);
                    return;
                }

                base.Detach(true);
                this.Field.IsStale = true;
                return;
            }

            base.Detach(true);
        }
    }
}
