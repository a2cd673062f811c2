/*
 * Mutable holder for one span along an axis: where it starts, its length, and two padding amounts
 * kept apart from that length. End and TotalPadding are computed on each read from the stored
 * values, so they follow any later setter or Set call.
 */
namespace GrapeCity.Documents.Fields
{
    internal class BoxSpacing
    {
        private float origin;

        private float size;

        private float padding;

        private float trailing;

        /// <summary>
        /// Padding is not part of the span: origin 10 and size 50 give an End of 60 whatever
        /// padding and trailing hold.
        /// </summary>
        internal float End
        {
            get
            {
                return this.origin + this.size;
            }
        }

        internal float TotalPadding
        {
            get
            {
                return this.padding + this.trailing;
            }
        }

        internal float Origin
        {
            get
            {
                return this.origin;
            }
            set
            {
                this.origin = value;
            }
        }

        internal float Size
        {
            get
            {
                return this.size;
            }
            set
            {
                this.size = value;
            }
        }

        internal float Padding
        {
            get
            {
                return this.padding;
            }
            set
            {
                this.padding = value;
            }
        }

        internal float Trailing
        {
            get
            {
                return this.trailing;
            }
            set
            {
                this.trailing = value;
            }
        }

        /// <summary>
        /// Leaves all four values at 0 until the setters or Set fill them.
        /// </summary>
        internal BoxSpacing()
        {
        }

        internal BoxSpacing(float origin, float size, float padding, float trailing)
        {
            this.origin = origin;
            this.size = size;
            this.padding = padding;
            this.trailing = trailing;
        }

        /// <summary>
        /// Overwrites all four values at once, the same as the four-argument constructor, so an
        /// existing instance can be reused.
        /// </summary>
        internal void Set(float origin, float size, float padding, float trailing)
        {
            this.origin = origin;
            this.size = size;
            this.padding = padding;
            this.trailing = trailing;
        }
    }
}
