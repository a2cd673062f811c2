/*
 * Holds a Label2, two MathPhantomHolder references and a FillFormat, all nullable with plain
 * get/set properties.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class ErrorBar
    {
        private Label2 label;

        private MathPhantomHolder plus;

        private MathPhantomHolder minus;

        private FillFormat fill;

        public Label2 Label { get => label; set => label = value; }

        public MathPhantomHolder Plus { get => plus; set => plus = value; }

        public MathPhantomHolder Minus { get => minus; set => minus = value; }

        public FillFormat Fill { get => fill; set => fill = value; }

        /// <summary>
        /// Every field is copied by reference, so the clone's Label2 and FillFormat are the same
        /// objects as the original's.
        /// </summary>
        public ErrorBar Clone()
        {
            return (ErrorBar)MemberwiseClone();
        }
    }
}
