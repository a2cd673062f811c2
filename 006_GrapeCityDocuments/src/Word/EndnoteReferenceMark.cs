/*
 * Defines a marker object that may sit only inside a run. Previous and Next search the parent body
 * backward from its start, or forward from its end, for the nearest other mark. Cloning builds a
 * new mark bound to the destination body.
 */
using System;

namespace GrapeCity.Documents.Word
{
    using GrapeCity.Documents.Fields;

    public class EndnoteReferenceMark : ContentObject, IBrowsable<EndnoteReferenceMark>
    {
        internal EndnoteReferenceMark(Body parentBody) : base(parentBody, true)
        {
        }

        [PublicApi]
        public EndnoteReferenceMark Previous
        {
            get
            {
                return this.ParentBody.FindPreviousContent<EndnoteReferenceMark>(this.Start, null, null);
            }
        }

        [PublicApi]
        public EndnoteReferenceMark Next
        {
            get
            {
                return this.ParentBody.FindNextContent<EndnoteReferenceMark>(this.End, null, null);
            }
        }

        [PublicApi]
        public Run ParentRun
        {
            get
            {
                return this.ParentContent as Run;
            }
        }

        #region implementation

        internal override ContentKind ContentKind
        {
            get => ContentKind.EndnoteReferenceMark;
        }

        /// <summary>
        /// Run is the only allowed parent type, which is why ParentRun can cast ParentContent to
        /// Run.
        /// </summary>
        private static readonly Type[] containers = new[] { typeof(Run) };

        internal override Type[] SupportedParentTypes
        {
            get { return containers; }
        }

        internal override ContentObject CloneFor(Body destination)
        {
            return new EndnoteReferenceMark(destination);
        }

        #endregion
    }
}
