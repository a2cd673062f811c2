using System;
using GrapeCity.Documents.Fields;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// Represents a collection of the <see cref="FieldCode"/> objects.
    /// </summary>
    public class FieldCodeCollection : ContentObjectCollection<FieldCode>
    {
        /// <summary>
        /// The collection spans the field's persistent result range; Insert and the default
        /// enumerator both work inside it.
        /// </summary>
        internal FieldCodeCollection(ComplexField field) : base(field.ResultPersistentRange)
        {
            _f = field;
        }
        internal FieldCodeCollection(ComplexField field, Func<ContentFactory<FieldCode>> collection) : this(field)
        {
            aya = collection;
        }
        internal FieldCodeCollection(RangeBase range, Func<ContentFactory<FieldCode>> collection) :base(range,collection)
        {
        }

        /// <summary>
        /// Adds a code at the end of the field code.
        /// </summary>
        /// <param name="code">Field code string.</param>
        /// <returns>Returns new <see cref="FieldCode"/> object representing the inserted code.</returns>
        public FieldCode Add(string code)
        {
            return Insert(code, null);
        }
        /// <summary>
        /// Inserts the field code at the location specified by the before object.
        /// </summary>
        /// <param name="code">Field code string.</param>
        /// <param name="before">The <see cref="FieldCode"/> object that specifies the position where the new field code will be inserted. If it is null, the new field code is inserted at the end of the field.</param>
        /// <returns>Returns new <see cref="FieldCode"/> object representing the inserted code.</returns>
        public FieldCode Insert(string code, FieldCode before)
        {
            // A code owned by another complex field gives no valid position in this field, so it
            // is rejected before anything is inserted.
            if (before != null && before.Field != _f)
            {
                throw new InvalidInsertPositionException(string.Format(FieldMessages.fr, nameof(before)));
            }

            // An empty run is inserted first and the new code is then placed at its start, so the
            // code always lands inside a run at the chosen position.
            var run = new Run(Range.Body);
            if (before == null)
            {
                Range.Runs.m(run, InsertLocation.End);
            }
            else
            {
                // The run goes before the whole range of the run that holds the given code, so the
                // new code precedes it instead of splitting that run.
                Range.Runs.m(run, InsertLocation.Before, before.ParentContent.GetRange(), true);
            }

            var newCode = new FieldCode(Range.Body, code, true, _f);
            newCode.y(run, InsertLocation.Start, false, false);

            return newCode;
        }
        internal override ContentFactory<FieldCode> CreateEnumerator()
        {
            // A factory passed to the constructor replaces the default enumerator that filters by
            // field.
            if(this.aya!=null)
            {
                return aya();
            }

            return new FieldCodeEnumerator(_f,Range);
        }

        private ComplexField _f;

        /// <summary>
        /// Enumerates field codes in the range but yields only those whose Field is this complex
        /// field, so codes of nested fields in the same range are skipped.
        /// </summary>
        class FieldCodeEnumerator : ay<FieldCode>
        {
            ComplexField _f;
            public FieldCodeEnumerator(ComplexField field,RangeBase range):base(range,false)
            {
                _f = field;
            }

            protected override bool Matches(ContentObject a)
            {
                if(!base.Matches(a))
                {
                    return false;
                }

                return ((FieldCode)a).Field == _f;
            }
        }
    }
}
