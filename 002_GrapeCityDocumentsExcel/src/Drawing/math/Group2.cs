/*
 * Holds a Frame and three Shape2 references, and Clone gives the copy new Frame and Shape2 objects
 * by calling their Clone methods.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class Group2
    {
        private Frame frame;

        private Shape2 first;

        private Shape2 second;

        private Shape2 third;

        public Frame Frame { get => frame; set => frame = value; }

        public Shape2 First { get => first; set => first = value; }

        public Shape2 Second { get => second; set => second = value; }

        public Shape2 Third { get => third; set => third = value; }

        public Group2 Clone()
        {
            // Each non-null child is replaced by its own Clone, and null children stay null. This
            // goes one level deep. Frame.Clone is a plain MemberwiseClone, and Shape2.Clone copies
            // only its object list, so labels, fills and slots such as a Shape2's Group or Drawing
            // are still shared with the original.
            Group2 clone = (Group2)MemberwiseClone();
            clone.frame = frame == null ? null : frame.Clone();
            clone.first = this.first == null ? null : this.first.Clone();
            clone.second = this.second == null ? null : this.second.Clone();
            clone.third = this.third == null ? null : this.third.Clone();
            return clone;
        }
    }
}
