/*
 * Holds a RangeBase and optionally an InlineRichText. Kind records which one EffectiveRange should
 * use.
 */
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    internal class RangeTarget
    {
        public TargetKind Kind
        {
            get
            {
                return this.kind;
            }
            private set
            {
                this.kind = value;
            }
        }

        public enum TargetKind
        {
            Range2 = 0,
            RichText = 1
        }

        public RangeTarget(RangeBase range)
        {
            this.Range = range;
            this.Kind = TargetKind.Range2;
        }

        /// <summary>
        /// The RichText setter always sets Kind to RichText, even for null, so Kind must be
        /// assigned after it; a null richText thus ends as Range2.
        /// </summary>
        public RangeTarget(InlineRichText richText, RangeBase range)
        {
            this.Range = range;
            this.RichText = richText;
            TargetKind targetKind;
            if (richText == null)
            {
                targetKind = TargetKind.Range2;
            }
            else
            {
                targetKind = TargetKind.RichText;
            }
            this.Kind = targetKind;
        }

        public InlineRichText RichText
        {
            get
            {
                if (this.Kind != TargetKind.RichText)
                {
                    return null;
                }
                return this.richText;
            }
            private set
            {
                this.richText = value;
                this.Kind = TargetKind.RichText;
            }
        }

        internal RangeBase Range
        {
            get
            {
                return this.range;
            }
            private set
            {
                this.range = value;
            }
        }

        /// <summary>
        /// For RichText the stored range is ignored and the rich text's ContentRange is read on
        /// each call.
        /// </summary>
        public RangeBase EffectiveRange
        {
            get
            {
                if (this.Kind != TargetKind.Range2)
                {
                    return this.RichText.ContentRange;
                }
                return this.range;
            }
        }

        private InlineRichText richText;

        private RangeBase range;

        private TargetKind kind;
    }
}
