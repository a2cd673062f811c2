/*
 * Plain mutable bag of six floats for four edge values plus a spacing and an offset, with no
 * validation or derived values; every field starts at 0 and changes only through its setter.
 */
namespace GrapeCity.Documents.Fields
{
    internal class GeometryValues
    {
        private float left;

        private float top;

        private float right;

        private float bottom;

        private float spacing;

        private float offset;

        /// <summary>
        /// Setters accept any float; nothing ties Left to Right or Top to Bottom, so any ordering,
        /// including one that gives a negative width, is stored as given.
        /// </summary>
        internal float Left
        {
            get
            {
                return this.left;
            }
            set
            {
                this.left = value;
            }
        }

        internal float Top
        {
            get
            {
                return this.top;
            }
            set
            {
                this.top = value;
            }
        }

        internal float Right
        {
            get
            {
                return this.right;
            }
            set
            {
                this.right = value;
            }
        }

        internal float Bottom
        {
            get
            {
                return this.bottom;
            }
            set
            {
                this.bottom = value;
            }
        }

        /// <summary>
        /// Spacing and Offset are independent of the four edges; setting them moves no edge.
        /// </summary>
        internal float Spacing
        {
            get
            {
                return this.spacing;
            }
            set
            {
                this.spacing = value;
            }
        }

        internal float Offset
        {
            get
            {
                return this.offset;
            }
            set
            {
                this.offset = value;
            }
        }
    }
}
