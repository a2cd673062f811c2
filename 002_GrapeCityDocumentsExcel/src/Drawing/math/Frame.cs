/*
 * Holds a Label2, a Hyperlink2, three MathElementHolder references and a FillFormat, each nullable
 * and set directly through its property.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class Frame
    {
        private Label2 label;

        private Hyperlink2 hyperlink;

        private MathElementHolder position;

        private MathElementHolder size;

        private MathElementHolder anchor;

        private FillFormat fill;

        public Label2 Label { get => label; set => label = value; }

        public Hyperlink2 Hyperlink { get => hyperlink; set => hyperlink = value; }

        public MathElementHolder Position { get => position; set => position = value; }

        public MathElementHolder Size { get => size; set => size = value; }

        public MathElementHolder Anchor { get => anchor; set => anchor = value; }

        public FillFormat Fill { get => fill; set => fill = value; }

        /// <summary>
        /// Group2.Clone calls this for its frame, so a cloned group gets a new Frame object. That
        /// Frame's label, hyperlink, holders and fill are still the original's objects.
        /// </summary>
        public Frame Clone()
        {
            return (Frame)MemberwiseClone();
        }
    }
}
